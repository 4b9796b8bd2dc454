namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

using System;
using System.Collections.Generic;
using global::Avalonia;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Controls;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

/// <summary>
/// Represents the area of a dock host that holds the MDI host of the documents, and takes the space the docked panes leave.
/// </summary>
public class Workspace : ContentControl, DockedElement, IDockGuideHost
{
	private DockHost? dockHost;
	private Size dockedSize = new(200, 200);

	/// <summary>
	/// Gets the <see cref="Docking.DockHost"/> that contains the workspace.
	/// </summary>
	public DockHost? DockHost => this.dockHost;

	/// <summary>
	/// Gets the <see cref="Docking.DockSite"/> that contains the workspace.
	/// </summary>
	public DockSite? DockSite => this.dockHost?.DockSite;

	/// <summary>
	/// Returns the MDI host that is the content of the workspace.
	/// </summary>
	/// <returns>The MDI host, if any.</returns>
	internal DockHostLayout? GetParentMdiHost() => this.Content as DockHostLayout;

	/// <summary>
	/// Sets the MDI host that is the content of the workspace.
	/// </summary>
	/// <param name="value">The MDI host, or <c>null</c> to remove it.</param>
	internal void SetParentMdiHost(DockHostLayout? value) => this.Content = value;

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer()
		=> new WorkspaceAutomationPeer(this);

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);

		if (change.Property == ContentProperty)
		{
			// The MDI host belongs to the dock host of the workspace
			if ((change.OldValue is DockedElement oldElement) && (oldElement.DockHost == this.dockHost))
				oldElement.DockHost = null;
			if (change.NewValue is DockedElement newElement)
				newElement.DockHost = this.dockHost;

			if (this.dockHost is { IsPrimary: true } primaryDockHost)
				primaryDockHost.DockSite?.RefreshMdiState();
		}
	}

	#region Interface Implementations

	/// <inheritdoc/>
	IEnumerable<IDockSiteCore> IDockSiteCore.ChildNodes
	{
		get
		{
			if (this.Content is IDockSiteCore child)
				yield return child;
		}
	}

	/// <inheritdoc/>
	bool DockedElement.ContainsDockingWindows => (this.Content as DockedElement)?.ContainsDockingWindows ?? false;

	/// <inheritdoc/>
	bool DockedElement.ContainsWorkspace => true;

	/// <inheritdoc/>
	DockHost? DockedElement.DockHost
	{
		get => this.dockHost;
		set
		{
			this.dockHost = value;
			if (this.Content is DockedElement element)
				element.DockHost = value;
		}
	}

	/// <inheritdoc/>
	Size DockedElement.DockedSize
	{
		get => this.dockedSize;
		set => this.dockedSize = value;
	}

	/// <inheritdoc/>
	Size DockedElement.MaxSize => new(double.PositiveInfinity, double.PositiveInfinity);

	/// <inheritdoc/>
	Size DockedElement.MinSize => (this.Content as DockedElement)?.MinSize ?? default;

	/// <inheritdoc/>
	int DockedElement.GetVisibleToolWindowContainerCount() => (this.Content as DockedElement)?.GetVisibleToolWindowContainerCount() ?? 0;

	/// <inheritdoc/>
	DockingWindowState IDockTarget.GetState(Dock? side) => (side == null) ? DockingWindowState.Document : DockingWindowState.Docked;

	/// <inheritdoc/>
	bool IDockGuideHost.HasDockGuides => this.Content is not DockedElement;

	/// <inheritdoc/>
	bool IDockGuideHost.RequiresReverseOrderInsertion => false;

	/// <inheritdoc/>
	bool IDockGuideHost.SupportsAttach(DockHost? draggedDockHost) => false;

	/// <inheritdoc/>
	bool IDockGuideHost.SupportsInnerSideDock(DockHost? draggedDockHost) => false;

	/// <inheritdoc/>
	bool IDockGuideHost.SupportsOuterSideDock(DockHost? draggedDockHost) => draggedDockHost != null;

	#endregion
}
