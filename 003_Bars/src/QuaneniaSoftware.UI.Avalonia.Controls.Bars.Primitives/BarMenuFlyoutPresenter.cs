namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
	using global::Avalonia;
	using global::Avalonia.Automation.Peers;
	using global::Avalonia.Controls;
	using global::Avalonia.Controls.Templates;
	using System;

	/// <summary>
	/// Represents the presenter for a context menu.
	/// </summary>
	public class BarMenuFlyoutPresenter : global::Avalonia.Controls.MenuFlyoutPresenter
	{
		/// <summary>
		/// Identifies the <see cref="ItemContainerTemplateSelector"/> styled property.
		/// </summary>
		public static readonly StyledProperty<IItemContainerTemplateSelector?> ItemContainerTemplateSelectorProperty;

		static BarMenuFlyoutPresenter()
		{
			ItemContainerTemplateSelectorProperty = BarControlService.ItemContainerTemplateSelectorProperty.AddOwner<BarMenuFlyoutPresenter>();
			// Items are laid out in a BarMenuPanel unless the panel is overridden.
			ItemsControl.ItemsPanelProperty.OverrideDefaultValue(typeof(BarMenuFlyoutPresenter), new FuncTemplate<Panel>(() => new BarMenuPanel()));
			BarControlService.AllowContextMenuProperty.OverrideDefaultValue<BarMenuFlyoutPresenter>(false);
			// Marks this presenter as a host for menu items.
			BarControlService.IsMenuItemHostProperty.OverrideDefaultValue<BarMenuFlyoutPresenter>(true);
		}

		/// <summary>
		/// Undoes the effects of the <see cref="PrepareContainerForItemOverride"/> method.
		/// </summary>
		/// <param name="container">The container element.</param>
		protected override void ClearContainerForItemOverride(Control container)
		{
			// Removes the parent-property bindings added in PrepareContainerForItemOverride before
			// the base clears the container, reversing the prepare order.
			BarsHelper.ClearCommonParentElementPropertyBindings(container);

			base.ClearContainerForItemOverride(container);
		}

		/// <summary>
		/// Called when we are preparing to create a new container to use for an item.
		/// </summary>
		/// <param name="item">The item that will be added to the <see cref="P:Avalonia.Controls.ItemsControl.ItemContainerGenerator" />.</param>
		/// <param name="index">The index where the item will be added.</param>
		/// <param name="recycleKey">The recycle key for the item being added.</param>
		/// <returns>
		/// The new container.
		/// </returns>
		protected override Control CreateContainerForItemOverride(object item, int index, object recycleKey)
		{
			// Wrap in either BarMenuControlWrapper or BarMenuItem
			var selector = BarControlService.GetItemContainerTemplateSelector(this);
			// Fallback order: a selector-created container (wrapped unless it is already a menu
			// control), then a wrapper for a raw control item, then a plain BarMenuItem. A null
			// from any step falls through to the next one.
			return
				BarMenuControlWrapper.WrapContainer(selector != null ? BarsHelper.CreateItemsControlContainer(selector, this, item) : null) ??
				BarMenuControlWrapper.WrapItem(item) ??
				new BarMenuItem();
		}

		/// <summary>
		/// Gets or sets the <see cref="IItemContainerTemplateSelector"/> to select an item container template based on an item and store it in the generated item container.
		/// </summary>
		public IItemContainerTemplateSelector? ItemContainerTemplateSelector
		{
			get => GetValue(ItemContainerTemplateSelectorProperty);
			set => SetValue(ItemContainerTemplateSelectorProperty, value);
		}

		/// <summary>
		/// Determines if the container is (or should be) its own container.
		/// </summary>
		/// <param name="item">The item to test.</param>
		/// <param name="index">The zero-based index of the item.</param>
		/// <param name="recycleKey">The recycle key for the item being added.</param>
		/// <returns>
		/// A value indicating whether the container is (or should be) a container for the item.
		/// </returns>
		protected override bool NeedsContainerOverride(object item, int index, out object recycleKey)
		{
			// If not a container
			if (!base.NeedsContainerOverride(item, index, out var _) ||
				((item is AvaloniaObject avaloniaObject) && BarControlService.GetIsMenuControl(avaloniaObject)))
			{
				// Items the base treats as their own container, and objects already flagged as
				// menu controls, are used directly with no generated container.
				recycleKey = null;
				return false;
			}

			// Every generated container shares the default recycle key, so any recycled container
			// can be reused for any item.
			recycleKey = ItemsControl.DefaultRecycleKey;
			return true;
		}

		/// <summary>
		/// When implemented in a derived class, prepares the specified element to display the specified item.
		/// This method is called just before the element is added to the visual tree for rendering.
		/// </summary>
		/// <param name="container">The element used to display the specified item.</param>
		/// <param name="item">The item to display.</param>
		/// <param name="index">The index of the item to display.</param>
		protected override void PrepareContainerForItemOverride(Control container, object item, int index)
		{
			// Validation runs before any parent-property bindings are attached to the container.
			BarsHelper.ValidateContainerForMenuContext(container);

			BarsHelper.BindToCommonPropertiesFromParentElement(container, this);

			base.PrepareContainerForItemOverride(container, item, index);
		}

		/// <inheritdoc/>
		protected override Type StyleKeyOverride => typeof(global::Avalonia.Controls.MenuFlyoutPresenter);
	}
}
