using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using System.Windows.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>
	/// Represents a button in the QuickAccessToolBar to be a secondary open button for the OverflowButton.
	/// </summary>
	/// <widgetCategory>Controls</widgetCategory>
	/// <remarks>
	/// <para>
	/// With the RibbonQuickAccessToolBar HostType set to <see cref="RibbonQuickAccessToolBarHostType.BelowRibbon"/>
	/// there is a RibbonQuickAccessToolBarOverflowButton always visible as part of the QuickAccessToolBar.  This button's
	/// position is fixed after the controls in the QuickAccessToolBar.
	/// </para>
	/// </remarks>
	public class RibbonQuickAccessToolBarOverflowButton : BarButton
	{
		private Control? _flyoutLastInputElement;

		private static RibbonQuickAccessToolBarOverflowButton SingletonInstance = null;

		/// <summary>
		/// Initializes static members of the RibbonQuickAccessToolBarOverflowButton class.
		/// </summary>
		static RibbonQuickAccessToolBarOverflowButton()
		{
			// Instances count as being in the Quick Access ToolBar by default, so logic keyed on
			// that property applies without setting it.
			BarControlService.IsInRibbonQuickAccessToolBarProperty.OverrideDefaultValue<RibbonQuickAccessToolBarOverflowButton>(true);
			ScreenTipService.ConfigureScreenTipProperties<RibbonQuickAccessToolBarOverflowButton>();
		}

		/// <summary>
		/// Creates an appropriate <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers.RibbonQuickAccessToolBarOverflowButtonAutomationPeer"/> for this control .
		/// </summary>
		/// <returns>An object inheriting <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers.RibbonQuickAccessToolBarOverflowButtonAutomationPeer"/>.</returns>
		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers.RibbonQuickAccessToolBarOverflowButtonAutomationPeer((RibbonQuickAccessToolBarOverflowButton)this);
		}

		/// <summary>
		/// Raises the FlyoutClosed event.
		/// </summary>
		protected override void OnFlyoutClosed()
		{
			base.OnFlyoutClosed();
			// The element saved at open time is the one detached, so content swapped while the
			// flyout was open does not stay hooked.
			if (_flyoutLastInputElement is Control inputElement)
			{
				_flyoutLastInputElement = null;
				KeyTipService.Current.UpdateAttachedInputEvents(inputElement, false);
			}
		}

		/// <summary>
		/// Raises the FlyoutOpened event.
		/// </summary>
		protected override void OnFlyoutOpened()
		{
			base.OnFlyoutOpened();
			var contentAsControl = (Flyout as Flyout)?.Content as Control;
			if (contentAsControl != null)
			{
				_flyoutLastInputElement = contentAsControl;
				KeyTipService.Current.UpdateAttachedInputEvents(contentAsControl, true);
			}
		}

		/// <summary>
		/// Invoked when an unhandled <see cref="InputElement.KeyDown"/> routed event reaches an element in its route that is derived from this class.
		/// Implement this method to add class handling for this event.
		/// </summary>
		/// <param name="e">The <see cref="KeyEventArgs"/> that contains the event data.</param>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Unlike the collapsed group button, Alt+Up and Alt+Down are handled whether or not
			// the flyout is already open.
			switch (e.Key)
			{
				case global::Avalonia.Input.Key.Up:
					if (e.KeyModifiers.HasFlag(KeyModifiers.Alt))
					{
						CloseFlyout();
						e.Handled = true;
					}
					break;
				case global::Avalonia.Input.Key.Down:
					if (e.KeyModifiers.HasFlag(KeyModifiers.Alt))
					{
						OpenFlyout();
						e.Handled = true;
					}
					break;
			}
			base.OnKeyDown(e);
		}

		/// <summary>
		/// Raises the KeyTipInvoked event.
		/// </summary>
		/// <param name="e">A KeyTipInvokedEventArgs that contains the event data.</param>
		protected override void OnKeyTipInvoked(KeyTipInvokedEventArgs e)
		{
			if (e.Source == this)
			{
				// Change focus depending on whether focus can be placed on this element
				e.PopScopeAction = () =>
				{
					if (Focusable)
						Focus();
					else
						CloseFlyout();
				};

				// If this is the control with focus, change it to the first child if possible
				if (this.GetFirstFocusableVisualDescendant() is InputElement firstLogicalChild)
					firstLogicalChild.Focus();

				OpenFlyout();
				e.Handled = true;
				// Key tip navigation continues with the flyout content as the next scope.
				e.TargetScope = (Flyout as Flyout)?.Content as Control;
			}
		}

		/// <summary>
		/// Raises the KeyTipOpening event.
		/// </summary>
		/// <param name="e">A KeyTipOpeningEventArgs that contains the event data.</param>
		protected override void OnKeyTipOpening(KeyTipOpeningEventArgs e)
		{
			if (e.Source == this)
			{
				// A disabled button shows no key tip.
				e.IsVisible = this.IsEnabled;
				e.Handled = true;
			}
			base.OnKeyTipOpening(e);
		}
	}
}
