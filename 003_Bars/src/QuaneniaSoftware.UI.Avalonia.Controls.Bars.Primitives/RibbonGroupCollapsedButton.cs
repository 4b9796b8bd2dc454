using System.ComponentModel;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Threading;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents a control that displays when a <see cref="RibbonGroup"/> is collapsed.
/// </summary>
[ToolboxItem(false)]
public class RibbonGroupCollapsedButton : BarButton, IHasNestedKeyTipElements
{
	/// <summary>
	/// Identifies the <see cref="IsPopupOpen"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> IsPopupOpenProperty;

	/// <summary>
	/// Gets or sets the last known context menu.
	/// </summary>
	private Control? _lastKnownContextMenu;

	/// <summary>
	/// Initializes static members on the <see cref="RibbonGroupCollapsedButton"/> class.
	/// </summary>
	static RibbonGroupCollapsedButton()
	{
		ScreenTipService.ConfigureScreenTipProperties<RibbonGroupCollapsedButton>();
		IsPopupOpenProperty = AvaloniaProperty.Register<RibbonGroupCollapsedButton, bool>(nameof(IsPopupOpen));
		IsPopupOpenProperty.Changed.AddClassHandler<RibbonGroupCollapsedButton>(
			static (x, e) => x.OnIsPopupOpenChanged());
	}

	/// <inheritdoc />
	InputElement? IHasNestedKeyTipElements.GetNestedKeyTipScope() => GetNestedKeyTipScope();

	/// <summary>
	/// Sets the specified context menu.
	/// </summary>
	private void SetContextMenu(Control? contextMenu = null)
	{
		// Remove event handler from old context menu
		if (_lastKnownContextMenu is not null)
		{
			// The old content is unhooked first so only the current flyout content forwards
			// context requests to this button.
			_lastKnownContextMenu.ContextRequested -= this.OnFlyoutContentContextRequested;
			_lastKnownContextMenu = null;
		}

		// Set new context menu
		_lastKnownContextMenu = contextMenu;

		// Assign new context menu event handler
		if (_lastKnownContextMenu is not null)
		{
			_lastKnownContextMenu.ContextRequested += this.OnFlyoutContentContextRequested;
		}
	}

	/// <summary>
	/// Gets the nested keytip scope for this control hierarchy.
	/// </summary>
	internal InputElement? GetNestedKeyTipScope()
	{
		// Key tips inside the popup are scoped to the flyout content. This is null when the flyout
		// is not a Flyout or its content is not a Control.
		var flyout = Flyout as Flyout;

		return flyout?.Content as Control;
	}

	/// <summary>
	/// Called when the popup is being asked for a context menu.
	/// </summary>
	private void OnFlyoutContentContextRequested(
		object? sender,
		ContextRequestedEventArgs e)
	{
		var ribbonGroup = TemplatedParent as RibbonGroup;
		if (ribbonGroup == null)
		{
			return;
		}

		// Requests are forwarded only when the group sits inside a Ribbon. Otherwise the event is
		// left unhandled here.
		var ribbon = BarControlService.GetRootBarControl(ribbonGroup) as Ribbon;
		if (ribbon == null)
		{
			return;
		}

		// Trigger the ribbon group context menu request event to let the app set up the context
		//   menu, and then that will get applied to the popup menu
		ribbon.NotifyContextRequested(e);
	}

	/// <summary>
	/// Called when the <see cref="IsPopupOpen"/> property value changes.
	/// </summary>
	private void OnIsPopupOpenChanged()
	{
		// OnFlyoutOpened and OnFlyoutClosed both write IsPopupOpen back, so this handler runs
		// again. The IsOpen check below stops it from showing or hiding a second time.
		var flyout = Flyout;
		if (flyout == null)
		{
			return;
		}

		// Quit if the flyout is already in the requested state
		if (flyout.IsOpen == IsPopupOpen)
		{
			return;
		}

		if (IsPopupOpen)
		{
			flyout.ShowAt(this);
		}
		else
		{
			flyout.Hide();
		}
	}

	/// <summary>
	/// Resets the cached automation children of this control.
	/// </summary>
	private void ResetAutomationChildrenCache()
	{
		if (ControlAutomationPeer.FromElement(this) is RibbonGroupCollapsedButtonAutomationPeer peer)
		{
			peer.ResetChildrenCache();
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether the popup is open.
	/// </summary>
	public bool IsPopupOpen
	{
		get => GetValue(IsPopupOpenProperty);
		set => SetValue(IsPopupOpenProperty, value);
	}

	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonGroupCollapsedButtonAutomationPeer(this);

	/// <inheritdoc />
	protected override void OnFlyoutClosed()
	{
		base.OnFlyoutClosed();

		SetContextMenu();
		// SetCurrentValue syncs the property to a flyout that closed on its own, without replacing
		// any binding on IsPopupOpen.
		SetCurrentValue(IsPopupOpenProperty, false);
		// This undoes the key tip input hookup made in OnFlyoutOpened.
		if ((Flyout as Flyout)?.Content is Control popupContentControl)
			KeyTipService.Current.UpdateAttachedInputEvents(popupContentControl, false);
	}

	/// <inheritdoc />
	protected override void OnFlyoutOpened()
	{
		base.OnFlyoutOpened();

		SetCurrentValue(IsPopupOpenProperty, true);

		var flyout = Flyout as Flyout;
		if (flyout?.Content is Control popupContentControl)
		{
			// Move focus into the popup
			popupContentControl.Focus();

			// Set flyout context menu
			SetContextMenu(popupContentControl);

			// Key tips are typed into the popup
			KeyTipService.Current.UpdateAttachedInputEvents(popupContentControl, true);
		}

		// Refresh the automation children once the popup content has loaded
		Dispatcher.UIThread.InvokeAsync(ResetAutomationChildrenCache, DispatcherPriority.Loaded);
	}

	/// <inheritdoc />
	protected override void OnKeyDown(
		KeyEventArgs e)
	{
		// Alt+Down opens and Alt+Up closes. The event is marked handled only when the state
		// actually changes, and the base handler runs in every case.
		switch (e.Key)
		{
			case global::Avalonia.Input.Key.Down when e.KeyModifiers.HasFlag(KeyModifiers.Alt):
				if (!IsPopupOpen)
				{
					WasPopupOpenedWithKeyboard = true;
					OpenFlyout();
					e.Handled = true;
				}
				break;

			case global::Avalonia.Input.Key.Up when e.KeyModifiers.HasFlag(KeyModifiers.Alt):
				if (IsPopupOpen)
				{
					WasPopupOpenedWithKeyboard = true;
					CloseFlyout();
					e.Handled = true;
				}
				break;
		}

		base.OnKeyDown(e);
	}

	/// <inheritdoc />
	protected override void OnKeyTipOpening(
		KeyTipOpeningEventArgs e)
	{
		if (e.Source == this)
		{
			// The key tip is shown only while this button is not scrolled out of view in an
			// enclosing overflow presenter.
			e.IsVisible = ScrollableOverflowPresenter.IsDescendantVisibleWithin(this);
			e.Handled = true;
		}

		base.OnKeyTipOpening(e);
	}
}
