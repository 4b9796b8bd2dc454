namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
	using global::Avalonia.Automation.Peers;

	/// <summary>
	/// Wraps a container that will be placed inside another, usually <see cref="BarMenuFlyoutPresenter"/>, to allow the container to
	/// effectively be a context menu item.
	/// </summary>
	[System.ComponentModel.ToolboxItem(false)]
	public class BarMenuControlWrapper : global::Avalonia.Controls.MenuItem
	{
		/// <summary>
		/// Wrappers flag themselves as menu controls by default, so WrapContainer returns an
		/// existing wrapper unchanged instead of nesting it in another.
		/// </summary>
		static BarMenuControlWrapper()
		{
			// Override default values
			BarControlService.IsMenuControlProperty.OverrideDefaultValue<BarMenuControlWrapper>(true);
			// Keeps the menu open when the hosted control is clicked, so interacting with it does
			// not dismiss the menu.
			global::Avalonia.Controls.MenuItem.StaysOpenOnClickProperty.OverrideDefaultValue<BarMenuControlWrapper>(true);
		}

		/// <summary>
		/// Wraps the specified container inside a <see cref="BarMenuControlWrapper"/>, if the container is not already wrapped.
		/// </summary>
		/// <param name="container">The container.</param>
		/// <returns>
		/// A wrapped container in a <see cref="BarMenuControlWrapper"/> or the original container.
		/// </returns>
		internal static global::Avalonia.Controls.Control WrapContainer(global::Avalonia.Controls.Control container)
		{
			// Null passes through, and so does any control already flagged as a menu control. A
			// control is therefore never wrapped twice.
			if ((container != null) && !BarControlService.GetIsMenuControl(container))
				return new BarMenuControlWrapper { Header = container };
			return container;
		}

		/// <summary>
		/// Wraps the specified item inside a <see cref="BarMenuControlWrapper"/>, if the item is a control that
		/// is not already wrapped.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <returns>
		/// A wrapped container in a <see cref="BarMenuControlWrapper"/> or <c>null</c>.
		/// </returns>
		internal static global::Avalonia.Controls.Control WrapItem(object item)
		{
			// Returns null for non-control items and for controls already flagged as menu
			// controls, so the caller can fall back to another container.
			if (item is global::Avalonia.Controls.Control control)
			{
				if (!BarControlService.GetIsMenuControl(control))
					return new BarMenuControlWrapper();
			}
			return null;
		}

		/// <summary>
		/// Returns the class-specific automation peer.
		/// </summary>
		/// <returns>The class-specific automation peer to return.</returns>
		protected override AutomationPeer OnCreateAutomationPeer()
			=> new BarMenuControlWrapperAutomationPeer(this);

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>
		/// A string that represents the current object.
		/// </returns>
		public override string ToString() => $"{this.GetType().FullName}[Header='{this.Header}']";
	}
}
