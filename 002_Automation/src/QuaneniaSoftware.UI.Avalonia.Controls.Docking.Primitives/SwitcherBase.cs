namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

using System;
using System.Collections.Generic;
using System.Linq;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Input;
using global::Avalonia.Interactivity;
using global::Avalonia.LogicalTree;

/// <summary>
/// Serves as the base class of a window switcher: Ctrl+Tab opens it over the dock site with the open windows, the most
/// recently active first; Tab and the arrow keys move the selection, releasing Ctrl or pressing Enter activates the
/// selected window and Esc closes it without change.
/// </summary>
public abstract class SwitcherBase : TemplatedControl
{
	/// <summary>
	/// Identifies the <see cref="IsOpen"/> direct property.
	/// </summary>
	public static readonly DirectProperty<SwitcherBase, bool> IsOpenProperty =
		AvaloniaProperty.RegisterDirect<SwitcherBase, bool>(nameof(IsOpen), o => o.IsOpen);

	private readonly List<DockingWindow> windows = new();
	private bool isOpen;
	private TopLevel? keyTopLevel;
	private Popup? popup;
	private int selectedIndex = -1;

	/// <summary>
	/// Gets a value indicating whether the switcher is open.
	/// </summary>
	public bool IsOpen
	{
		get => this.isOpen;
		private set => this.SetAndRaise(IsOpenProperty, ref this.isOpen, value);
	}

	/// <summary>
	/// Gets the selected window.
	/// </summary>
	protected DockingWindow? SelectedWindow => (this.selectedIndex >= 0) && (this.selectedIndex < this.windows.Count) ? this.windows[this.selectedIndex] : null;

	/// <summary>
	/// Gets the windows listed by the open switcher, the most recently active first.
	/// </summary>
	protected IReadOnlyList<DockingWindow> Windows => this.windows;

	/// <summary>
	/// Closes the switcher without activating a window.
	/// </summary>
	public void Close()
	{
		if (!this.IsOpen)
			return;

		this.IsOpen = false;
		this.SetKeyTopLevel(null);

		var popup = this.popup;
		this.popup = null;
		if (popup != null)
		{
			popup.Closed -= this.OnPopupClosed;
			popup.IsOpen = false;
			popup.Child = null;
			((ISetLogicalParent)popup).SetParent(null);
		}

		this.windows.Clear();
		this.selectedIndex = -1;
		this.OnWindowsChanged();
	}

	/// <summary>
	/// Opens the switcher if a key event of a dock host is Ctrl+Tab (Ctrl+Shift+Tab selects the least recent window).
	/// </summary>
	/// <param name="dockSite">The dock site whose windows are listed.</param>
	/// <param name="e">The key event data, marked handled when the switcher opens.</param>
	public void ShowSwitcher(DockSite dockSite, KeyEventArgs e)
	{
		if (e.Handled || this.IsOpen)
			return;

		if ((e.Key != Key.Tab) || !e.KeyModifiers.HasFlag(KeyModifiers.Control))
			return;

		var openWindows = dockSite.GetAllWindows().Where(w => w.IsCurrentlyOpen).OrderByDescending(w => w.LastActiveDateTime).ToArray();
		if (openWindows.Length == 0)
			return;

		e.Handled = true;
		this.windows.AddRange(openWindows);
		this.selectedIndex = e.KeyModifiers.HasFlag(KeyModifiers.Shift) ? openWindows.Length - 1 : Math.Min(1, openWindows.Length - 1);
		this.IsOpen = true;
		this.OnWindowsChanged();
		this.OnSelectedWindowChanged();

		this.popup = new Popup
		{
			Child = this,
			IsLightDismissEnabled = true,
			Placement = PlacementMode.Center,
			PlacementTarget = dockSite,
			ShouldUseOverlayLayer = dockSite.ShouldHostPopups(),
		};
		((ISetLogicalParent)this.popup).SetParent(dockSite);
		this.popup.Closed += this.OnPopupClosed;
		this.popup.IsOpen = true;

		this.SetKeyTopLevel(TopLevel.GetTopLevel(dockSite));
	}

	/// <summary>
	/// Closes the switcher and activates the selected window.
	/// </summary>
	protected void ActivateSelectedWindow()
	{
		var window = this.SelectedWindow;
		this.Close();
		window?.Activate(true);
	}

	/// <summary>
	/// Called when the listed windows change, to show them.
	/// </summary>
	protected abstract void OnWindowsChanged();

	/// <summary>
	/// Called when the selected window changes, to show the selection.
	/// </summary>
	protected virtual void OnSelectedWindowChanged()
	{
	}

	/// <summary>
	/// Selects one of the listed windows.
	/// </summary>
	/// <param name="window">The window.</param>
	protected void SelectWindow(DockingWindow window)
	{
		var index = this.windows.IndexOf(window);
		if ((index == -1) || (index == this.selectedIndex))
			return;

		this.selectedIndex = index;
		this.OnSelectedWindowChanged();
	}

	private void MoveSelection(int delta)
	{
		if (this.windows.Count == 0)
			return;

		this.selectedIndex = (this.selectedIndex + delta + this.windows.Count) % this.windows.Count;
		this.OnSelectedWindowChanged();
	}

	private void OnPopupClosed(object? sender, EventArgs e) => this.Close();

	private void OnTopLevelKeyDown(object? sender, KeyEventArgs e)
	{
		switch (e.Key)
		{
			case Key.Tab:
				this.MoveSelection(e.KeyModifiers.HasFlag(KeyModifiers.Shift) ? -1 : 1);
				break;
			case Key.Down:
			case Key.Right:
				this.MoveSelection(1);
				break;
			case Key.Up:
			case Key.Left:
				this.MoveSelection(-1);
				break;
			case Key.Enter:
				this.ActivateSelectedWindow();
				break;
			case Key.Escape:
				this.Close();
				break;
			default:
				return;
		}

		e.Handled = true;
	}

	private void OnTopLevelKeyUp(object? sender, KeyEventArgs e)
	{
		if ((e.Key == Key.LeftCtrl) || (e.Key == Key.RightCtrl))
		{
			e.Handled = true;
			this.ActivateSelectedWindow();
		}
	}

	private void SetKeyTopLevel(TopLevel? topLevel)
	{
		if (this.keyTopLevel != null)
		{
			this.keyTopLevel.RemoveHandler(KeyDownEvent, this.OnTopLevelKeyDown);
			this.keyTopLevel.RemoveHandler(KeyUpEvent, this.OnTopLevelKeyUp);
		}

		this.keyTopLevel = topLevel;
		if (this.keyTopLevel != null)
		{
			this.keyTopLevel.AddHandler(KeyDownEvent, this.OnTopLevelKeyDown, RoutingStrategies.Tunnel);
			this.keyTopLevel.AddHandler(KeyUpEvent, this.OnTopLevelKeyUp, RoutingStrategies.Tunnel);
		}
	}
}
