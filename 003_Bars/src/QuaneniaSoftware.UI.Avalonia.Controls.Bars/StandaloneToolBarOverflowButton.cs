using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a <see cref="BarButton"/> with a special icon that represents an overflow indicator for
/// <see cref="StandaloneToolBar"/> and <see cref="StandaloneToolBarTray"/> controls.
/// </summary>
public class StandaloneToolBarOverflowButton : BarButton {
	/// <summary>
	/// This keeps the exact control whose key tip input events were attached, so the same one is
	/// detached on close even if the flyout content changes.
	/// </summary>
	private Control? lastFocusableScope;

	/// <summary>
	/// Called when the <see cref="StandaloneToolBarOverflowButton"/> class is initially loaded.
	/// </summary>
	static StandaloneToolBarOverflowButton() => ScreenTipService.ConfigureScreenTipProperties<StandaloneToolBarOverflowButton>();

	/// <summary>
	/// Gets or sets a value indicating whether the popup is currently open.
	/// </summary>
	/// <value>
	/// <see langword="true"/> if the popup is open; otherwise, <see langword="false"/>.
	/// </value>
	internal bool IsPopupOpen {
		get => this.Flyout?.IsOpen ?? false;
		set {
			// Only a Flyout can be shown or hidden here. For other flyout types the setter does
			// nothing.
			if (this.Flyout is Flyout flyout) {
				if (value)
					flyout.ShowAt(this);
				else
					flyout.Hide();
			}
		}
	}

	/// <summary>
	/// Creates an <see cref="AutomationPeer"/> associated with this control.
	/// </summary>
	/// <returns>An instance of a class representing a specialized <see cref="AutomationPeer"/> for this control.</returns>
	protected override AutomationPeer OnCreateAutomationPeer()
		=> new StandaloneToolBarOverflowButtonAutomationPeer(this);

	/// <summary>
	/// Called when the flyout portion of the <see cref="PopupControl"/> has closed.
	/// </summary>
	protected override void OnFlyoutClosed() {
		base.OnFlyoutClosed();

		// Closing without a recorded scope does nothing, so a second close cannot detach twice.
		if (this.lastFocusableScope != null) {
			KeyTipService.Current.UpdateAttachedInputEvents(this.lastFocusableScope, false);
			this.lastFocusableScope = null;
		}
	}

	/// <summary>
	/// Called when the flyout portion of the <see cref="PopupControl"/> has opened.
	/// </summary>
	protected override void OnFlyoutOpened() {
		base.OnFlyoutOpened();

		if (this.Flyout is Flyout popup && popup.Content is Control scope) {
			this.lastFocusableScope = scope;
			KeyTipService.Current.UpdateAttachedInputEvents(this.lastFocusableScope, true);
		}
	}

	/// <summary>
	/// Raises the <see cref="KeyTipService.KeyTipInvokedEvent"/> attached routed event.
	/// </summary>
	/// <param name="e">A <see cref="KeyTipInvokedEventArgs"/> that contains the event data.</param>
	protected override void OnKeyTipInvoked(KeyTipInvokedEventArgs e) {
		if (e.Source == this) {
			// Focus falls back to the button itself when it has no focusable descendant.
			var firstFocusableDescendant = this.GetFirstFocusableVisualDescendant();
			if (firstFocusableDescendant == null)
				this.Focus();
			else
				firstFocusableDescendant.Focus();
			OpenFlyout();
			e.Handled = true;

			// Key tip navigation continues inside the flyout content. This is null when the
			// content is not a Control.
			e.TargetScope = (this.Flyout as Flyout)?.Content as Control;

			// When the key tip scope is popped, focus returns to this button or its first
			// focusable descendant, and then the flyout closes.
			e.PopScopeAction = () => {
				var firstFocusableDescendant = this.GetFirstFocusableVisualDescendant();
				if (firstFocusableDescendant != null)
					firstFocusableDescendant.Focus();
				else
					this.Focus();

				CloseFlyout();
			};
		}
	}

	/// <summary>
	/// Raises the <see cref="KeyTipService.KeyTipOpeningEvent"/> attached routed event.
	/// </summary>
	/// <param name="e">A <see cref="KeyTipOpeningEventArgs"/> that contains the event data.</param>
	protected override void OnKeyTipOpening(KeyTipOpeningEventArgs e) {
		// The key tip shows only while enabled. Events from other sources pass through unchanged.
		if (e.Source == this)
			e.IsVisible = this.IsEnabled;

		base.OnKeyTipOpening(e);
	}
}
