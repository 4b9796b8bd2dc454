namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using global::Avalonia;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Controls.Templates;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Input;
using Side = global::Avalonia.Controls.Dock;

/// <summary>
/// Represents a tool window, which docks around the documents, auto-hides to a side or floats.
/// </summary>
public class ToolWindow : DockingWindow
{
	private DelegateCommand<object>? autoHideCommand;
	private DelegateCommand<object>? dockCommand;
	private Side? lastSide;

	/// <summary>Identifies the <see cref="DefaultDockSide"/> property.</summary>
	public static readonly StyledProperty<Side> DefaultDockSideProperty = AvaloniaProperty.Register<ToolWindow, Side>(nameof(DefaultDockSide), Side.Right);
	/// <summary>Identifies the <see cref="ToolWindowContainerTabContextContentTemplate"/> property.</summary>
	public static readonly StyledProperty<IDataTemplate?> ToolWindowContainerTabContextContentTemplateProperty = AvaloniaProperty.Register<ToolWindow, IDataTemplate?>(nameof(ToolWindowContainerTabContextContentTemplate));

	/// <summary>
	/// Initializes a new instance of the <see cref="ToolWindow"/> class.
	/// </summary>
	public ToolWindow()
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="ToolWindow"/> class.
	/// </summary>
	/// <param name="isContainerForItem">Whether the window is created by the dock site for an item of its items source.</param>
	public ToolWindow(bool isContainerForItem)
	{
		this.IsContainerForItem = isContainerForItem;
	}

	/// <summary>
	/// Gets the command that toggles the window between auto-hidden and docked.
	/// </summary>
	public ICommand AutoHideCommand
		=> this.autoHideCommand ??= new DelegateCommand<object>(_ => this.ToggleAutoHide(), _ => this.DockSite?.CanToolWindowsAutoHide ?? false);

	/// <summary>
	/// Gets or sets the side of the dock host the window docks to when it has no former place.
	/// </summary>
	public Side DefaultDockSide
	{
		get => this.GetValue(DefaultDockSideProperty);
		set => this.SetValue(DefaultDockSideProperty, value);
	}

	/// <summary>
	/// Gets the command that docks the window at its last docked place.
	/// </summary>
	public ICommand DockCommand
		=> this.dockCommand ??= new DelegateCommand<object>(_ => this.Dock(), _ => this.CanDockResolved);

	/// <summary>
	/// Gets or sets the template of the context content shown in the window's tab in a tool window container.
	/// </summary>
	public IDataTemplate? ToolWindowContainerTabContextContentTemplate
	{
		get => this.GetValue(ToolWindowContainerTabContextContentTemplateProperty);
		set => this.SetValue(ToolWindowContainerTabContextContentTemplateProperty, value);
	}

	/// <summary>
	/// Auto-hides the window (with the other windows of its container when <see cref="DockSite.AutoHidePerContainer"/> is set)
	/// to the specified side.
	/// </summary>
	/// <param name="side">The side of the dock host, or <c>null</c> for the side the window is docked at.</param>
	public void AutoHide(Side? side = null)
	{
		var site = this.DockSite;
		if (site == null)
			return;

		if (site.AutoHidePerContainer)
			site.CreateDockSiteAdapter().AutoHideToolWindows(this.GetPerContainerWindows().ToList(), side);
		else
			site.CreateDockSiteAdapter().AutoHideToolWindow(this, side);
	}

	/// <summary>
	/// Docks the window at its last docked place, or at its default place.
	/// </summary>
	public void Dock()
	{
		var site = this.DockSite;
		if (site == null)
			return;

		if ((this.State == DockingWindowState.AutoHide) && site.AutoHidePerContainer)
			site.CreateDockSiteAdapter().PlaceWindowsWithState(this.GetPerContainerWindows().ToList(), DockingWindowState.Docked, null);
		else
			site.CreateDockSiteAdapter().PlaceToolWindow(this, DockingWindowState.Docked, null);
	}

	/// <summary>
	/// Docks the window at the specified side of a dock target.
	/// </summary>
	/// <param name="target">The target: a dock host, a container or a window.</param>
	/// <param name="side">The side of the target.</param>
	public void Dock(IDockTarget target, Side side)
		=> this.DockSite?.CreateDockSiteAdapter().TryDockWindow(this, target, side);

	/// <summary>
	/// Returns the side of the dock host the window is at.
	/// </summary>
	/// <returns>The side, or <c>null</c> when the window is not docked at a side.</returns>
	internal Side? GetCurrentSide()
	{
		if (this.ParentContainer is not ToolWindowContainer container)
			return null;

		return container.GetAutoHideSide() ?? container.DockHost?.GetToolWindowContainerDock(container);
	}

	/// <summary>
	/// Returns the side the window is at, or the side it was at when it left its container.
	/// </summary>
	/// <returns>The side, if known.</returns>
	internal Side? GetPreferredSide()
		=> this.GetCurrentSide() ?? this.lastSide;

	/// <summary>
	/// Refreshes the window after a tool window setting of the dock site changed.
	/// </summary>
	internal void RefreshState()
	{
		(this.ParentContainer as ToolWindowContainer)?.RefreshState();
		this.RaiseCommandsCanExecuteChanged();
	}

	/// <summary>
	/// Docks the window when it is auto-hidden and the dock site no longer allows auto-hide.
	/// </summary>
	internal void ResetAutoHideState()
	{
		this.autoHideCommand?.RaiseCanExecuteChanged();

		if ((this.State == DockingWindowState.AutoHide) && this.IsCurrentlyOpen && (this.DockSite is { CanToolWindowsAutoHide: false } site))
			site.CreateDockSiteAdapter().PlaceToolWindow(this, DockingWindowState.Docked, null);
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer()
		=> new ToolWindowAutomationPeer(this);

	/// <inheritdoc/>
	private protected override void OnContainerLeaving()
	{
		this.lastSide = this.GetCurrentSide() ?? this.lastSide;
	}

	/// <inheritdoc/>
	private protected override void RaiseCommandsCanExecuteChanged()
	{
		base.RaiseCommandsCanExecuteChanged();
		this.autoHideCommand?.RaiseCanExecuteChanged();
		this.dockCommand?.RaiseCanExecuteChanged();
	}

	private IEnumerable<ToolWindow> GetPerContainerWindows()
		=> (this.ParentContainer is ToolWindowContainer container) ? container.WindowsCore.OfType<ToolWindow>() : new SetterList<ToolWindow>(this);

	private void ToggleAutoHide()
	{
		if (this.State == DockingWindowState.AutoHide)
			this.Dock();
		else
			this.AutoHide();
	}
}
