using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls.Primitives;
using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>
	/// Represents a button used to present dialog UI to a user for customizing the QuickAccessToolBar available controls.
	/// </summary>
	/// <widgetCategory>Controls</widgetCategory>
	/// <remarks>
	/// <para>
	/// The button provides ability to open a menu with allowing users to select from a list of commandable controls available
	/// to be displayed in the Quick Access Toolbar in Microsoft Office.
	/// </para>
	/// </remarks>
	/// <see cref="RibbonQuickAccessToolBar"/>
	/// <see cref="Ribbon"/>
	/// <see cref="RibbonOptionsButton"/>
	public class RibbonQuickAccessToolBarCustomizeButton : BarPopupButtonBase, ISupportsCoerceKeyTipText
	{
		private static RibbonQuickAccessToolBarCustomizeButton SingletonInstance = null;

		/// <summary>
		/// Initializes static members of the RibbonQuickAccessToolBarCustomizeButton class.
		/// </summary>
		static RibbonQuickAccessToolBarCustomizeButton()
		{
			// This button counts as part of the Quick Access Toolbar by default, so the host does
			// not have to set the attached property on it.
			BarControlService.IsInRibbonQuickAccessToolBarProperty.OverrideDefaultValue<RibbonQuickAccessToolBarCustomizeButton>(true);
			ScreenTipService.ConfigureScreenTipProperties<RibbonQuickAccessToolBarCustomizeButton>();
		}

		#region Overrides

		/// <summary>
		/// Called when a <see cref="Button"/> control is clicked by the user.
		/// </summary>
		protected override void OnClick()
		{
			// Open is called only when the popup is closed, so clicking an already open button
			// never opens it a second time. The base click handling always runs afterwards.
			if (!IsOpen)
			{
				Open();
			}
			base.OnClick();
		}

		/// <summary>
		/// This is null when the root bar control is missing or is not a Ribbon, so every use goes
		/// through a null check.
		/// </summary>
		private Ribbon Ribbon => BarControlService.GetRootBarControl(this) as Ribbon;

        /// <summary>
        /// Creates an appropriate <see cref="AutomationPeer"/> for this control as part of the provider model.
        /// </summary>
        /// <returns>
        /// A <see cref="AutomationPeer"/> for this control.
        /// </returns>
        protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new Automation.Peers.RibbonQuickAccessToolBarCustomizeButtonAutomationPeer(this);
		}

		/// <summary>
		/// Raises the Opening event.
		/// </summary>
		/// <param name="e">A CancelRoutedEventArgs that contains the event data.</param>
		protected override void OnOpening(global::Avalonia.Interactivity.CancelRoutedEventArgs e)
		{
			// The base call runs first so a handler that marks the opening as handled stops the
			// menu from being filled.
			base.OnOpening(e);

			// Populate the embedded context menu
			if (e?.Handled != true)
				Ribbon?.InitializeQuickAccessToolBarCustomizeButtonMenu(this);
		}

		/// <summary>
		/// Raises the KeyTipOpening event.
		/// </summary>
		/// <param name="e">A KeyTipOpeningEventArgs that contains the event data.</param>
		protected override void OnKeyTipOpening(KeyTipOpeningEventArgs e)
		{
			// Only this button's own key tip is affected. It shows when the button is enabled and
			// the toolbar reports its customize button as visible; a missing Ribbon or toolbar
			// yields false.
			if (e.Source == this)
				e.IsVisible = this.IsEnabled && this.Ribbon?.QuickAccessToolBar?.IsCustomizeButtonVisible == true;
		}

        #endregion
    }
}
