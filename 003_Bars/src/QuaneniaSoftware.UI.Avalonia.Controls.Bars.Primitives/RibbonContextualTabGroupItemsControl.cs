namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	using global::Avalonia;
	using global::Avalonia.Controls;
	using global::Avalonia.VisualTree;
	using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
	using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
	using System.ComponentModel;

	/// <summary>
	/// Represents an <see cref="ItemsControl"/> for <see cref="RibbonContextualTabGroup"/> distribution.
	/// </summary>
	[ToolboxItem(false)]
	public class RibbonContextualTabGroupItemsControl : ItemsControl
	{
		/// <summary>
		/// Gets the owning <see cref="Ribbon"/>.
		/// </summary>
		/// <value>The owning <see cref="Ribbon"/>.</value>
		private Ribbon? Ribbon
			=> BarControlService.GetRootBarControl(this) as Ribbon;

		/// <summary>
		/// Undoes the effects of preparing the specified container for an item.
		/// </summary>
		/// <param name="container">The <see cref="T:Avalonia.Controls.Control" /> that is being cleared.</param>
		protected override void ClearContainerForItemOverride(Control container) {
			// Removes the layout-mode bindings added in PrepareContainerForItemOverride. The two
			// must stay paired or a recycled container keeps stale bindings.
			BarsHelper.ClearCommonParentElementPropertyBindings(container, Ribbon.LayoutModeProperty);

			base.ClearContainerForItemOverride(container);
		}

		/// <summary>
		/// Creates a container control.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <param name="index">The item index.</param>
		/// <param name="recycleKey">The identifier key.</param>
		/// <returns>A container control.</returns>
		protected override Control CreateContainerForItemOverride(object item, int index, object recycleKey) {
			// When there is no selector, or the selector yields no container, a
			// RibbonContextualTabGroup is created.
			var templateSelector = BarControlService.GetItemContainerTemplateSelector(this);
			return (templateSelector is not null ? BarsHelper.CreateItemsControlContainer(templateSelector, this, item) : null)
				?? new RibbonContextualTabGroup();
		}

		/// <summary>
		/// Returns a value indicating whether the given item needs to be wrapped in a container.
		/// </summary>
		/// <param name="item">The item to check.</param>
		/// <param name="index">The index of the item.</param>
		/// <param name="recycleKey">The identifier key.</param>
		/// <returns><see langword="true"/> if the item needs a container; otherwise, <see langword="false"/>.</returns>
		protected override bool NeedsContainerOverride(object item, int index, out object recycleKey) {
			// Visual items act as their own containers and are not recycled.
			if (item is Visual) {
				recycleKey = null;
				return false;
			}

			recycleKey = DefaultRecycleKey;
			return true;
		}

		/// <summary>
		/// Called when an element is added to a rooted visual tree or when the root of a tree changes.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e) {
			base.OnAttachedToVisualTree(e);

			// The root ribbon can only be resolved once attached. The call is skipped when the
			// control is not under a Ribbon.
			this.Ribbon?.RequestUpdateContextualTabGroups();
		}

		/// <summary>
		/// Prepares the specified container to display the specified item.
		/// </summary>
		/// <param name="container">The container element that's being prepared.</param>
		/// <param name="item">The item being displayed.</param>
		/// <param name="index">The index of the item.</param>
		protected override void PrepareContainerForItemOverride(Control container, object item, int index) {
			// Binds the container's layout mode to this control's, so the groups follow the
			// ribbon's layout.
			BarsHelper.BindToCommonPropertiesFromParentElement(container, this, Ribbon.LayoutModeProperty);

			base.PrepareContainerForItemOverride(container, item, index);
		}
	}
}
