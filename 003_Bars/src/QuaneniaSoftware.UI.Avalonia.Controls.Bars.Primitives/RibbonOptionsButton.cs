using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls.Primitives;
using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>
	/// Represents a button used to present dialog UI to a user for Ribbon-specific options.
	/// </summary>
	/// <widgetCategory>Controls</widgetCategory>
	/// <remarks>
	/// <para>
	/// When opened, the button asks its root <see cref="Ribbon"/> to populate its menu with the Ribbon options.
	/// </para>
	/// </remarks>
	[System.ComponentModel.ToolboxItem(false)]
	public class RibbonOptionsButton : Primitives.BarPopupButtonBase, ISupportsCoerceKeyTipText
	{
		internal static RibbonOptionsButton SingletonInstance = null;

		/// <summary>
		/// Gets the <see cref="Ribbon"/> control.
		/// </summary>
		private Ribbon? Ribbon
			=> BarControlService.GetRootBarControl(this) as Ribbon;

		#region Overrides

		/// <summary>
		/// Creates an appropriate <see cref="AutomationPeer"/> for this control as part of the provider model.
		/// </summary>
		/// <returns>
		/// A <see cref="AutomationPeer"/> for this control.
		/// </returns>
		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new Automation.Peers.RibbonOptionsButtonAutomationPeer(this);
		}

		/// <summary>
		/// Raises the KeyTipOpening event.
		/// </summary>
		/// <param name="e">A KeyTipOpeningEventArgs that contains the event data.</param>
		protected override void OnKeyTipOpening(KeyTipOpeningEventArgs e)
		{
			// The event is routed, so key tips raised by other elements must keep their alignment;
			// only this button's own key tip is placed with its top at the button's bottom.
			if (e.Source == this)
				e.VerticalAlignment = KeyTipVerticalAlignment.KeyTipTopAtTargetBottom;
		}

		/// <summary>
		/// Raises the Opening event.
		/// </summary>
		/// <param name="e">A CancelRoutedEventArgs that contains the event data.</param>
		protected override void OnOpening(global::Avalonia.Interactivity.CancelRoutedEventArgs e)
		{
			// The base call runs first so a handler that marks the opening as handled stops the
			// Ribbon from filling the menu; without a root Ribbon the menu is left as is.
			base.OnOpening(e);

			// Populate the embedded context menu
			if (e?.Handled != true)
				this.Ribbon?.InitializeOptionsButtonMenu(this);
		}

		#endregion

		/// <summary>
		/// Initializes static members of the RibbonOptionsButton class.
		/// </summary>
		static RibbonOptionsButton()
		{
			ScreenTipService.ConfigureScreenTipProperties<RibbonOptionsButton>();
		}
	}
}
