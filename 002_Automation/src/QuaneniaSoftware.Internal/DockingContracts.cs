namespace QuaneniaSoftware.Internal;

using System.Collections.Generic;
using global::Avalonia;
using global::Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Represents a node of the docking layout tree.
/// </summary>
internal interface IDockSiteCore
{
	/// <summary>
	/// Gets the child nodes.
	/// </summary>
	IEnumerable<IDockSiteCore> ChildNodes { get; }
}

/// <summary>
/// Represents an element that is placed in the layout of a <see cref="DockHost"/> and takes part in its sizing.
/// </summary>
internal interface DockedElement : IDockSiteCore
{
	/// <summary>
	/// Gets a value indicating whether the element contains docking windows.
	/// </summary>
	bool ContainsDockingWindows { get; }

	/// <summary>
	/// Gets a value indicating whether the element contains the workspace.
	/// </summary>
	bool ContainsWorkspace { get; }

	/// <summary>
	/// Gets or sets the <see cref="DockHost"/> that contains the element.
	/// </summary>
	DockHost? DockHost { get; set; }

	/// <summary>
	/// Gets or sets the size of the element in its split container.
	/// </summary>
	Size DockedSize { get; set; }

	/// <summary>
	/// Gets the maximum size of the element.
	/// </summary>
	Size MaxSize { get; }

	/// <summary>
	/// Gets the minimum size of the element.
	/// </summary>
	Size MinSize { get; }

	/// <summary>
	/// Returns the number of visible tool window containers in the element.
	/// </summary>
	/// <returns>The number of visible tool window containers.</returns>
	int GetVisibleToolWindowContainerCount();
}

/// <summary>
/// Represents the MDI host of a <see cref="DockHost"/>, which holds its documents.
/// </summary>
internal interface DockHostLayout : IDockSiteCore
{
	/// <summary>
	/// Gets a value indicating whether the documents can be cascaded.
	/// </summary>
	bool CanCascade { get; }

	/// <summary>
	/// Gets a value indicating whether the documents can be tiled.
	/// </summary>
	bool CanTile { get; }

	/// <summary>
	/// Gets or sets the <see cref="DockHost"/> that contains the host.
	/// </summary>
	DockHost? DockHost { get; set; }

	/// <summary>
	/// Gets the kind of MDI.
	/// </summary>
	MdiKind Kind { get; }

	/// <summary>
	/// Gets the primary document window.
	/// </summary>
	DockingWindow? PrimaryWindow { get; }

	/// <summary>
	/// Adds the specified windows as documents.
	/// </summary>
	/// <param name="windowsToAdd">The windows to add.</param>
	void AddRange(IEnumerable<DockingWindow>? windowsToAdd);

	/// <summary>
	/// Brings the specified document to the front.
	/// </summary>
	/// <param name="window">The document.</param>
	/// <returns><c>true</c> if the document was brought to the front; otherwise, <c>false</c>.</returns>
	bool BringToFront(DockingWindow window);

	/// <summary>
	/// Cascades the documents.
	/// </summary>
	void Cascade();

	/// <summary>
	/// Creates a host of the same kind, bound to this host's settings, for a floating dock host.
	/// </summary>
	/// <returns>The new host.</returns>
	DockHostLayout CloneForFloatingDockHost();

	/// <summary>
	/// Clears the settings bound by <see cref="CloneForFloatingDockHost"/>.
	/// </summary>
	void DetachFromPrimaryDockHost();

	/// <summary>
	/// Returns the target new documents are placed in.
	/// </summary>
	/// <returns>The target, if any.</returns>
	IDockTarget? GetDefaultDockTarget();

	/// <summary>
	/// Returns the documents.
	/// </summary>
	/// <returns>The documents.</returns>
	IList<DockingWindow> GetDocuments();

	/// <summary>
	/// Returns the index of the specified document in its container.
	/// </summary>
	/// <param name="window">The document.</param>
	/// <returns>The index, or <c>-1</c>.</returns>
	int GetIndexInContainer(DockingWindow window);

	/// <summary>
	/// Notifies the host that its dock host changed its layout.
	/// </summary>
	void NotifyDockHostInvalidated();

	/// <summary>
	/// Removes the specified document.
	/// </summary>
	/// <param name="window">The document.</param>
	/// <param name="leaveBreadcrumb">Whether to leave a breadcrumb where it was.</param>
	void Remove(DockingWindow window, bool leaveBreadcrumb);

	/// <summary>
	/// Places the specified window at the default location of documents.
	/// </summary>
	/// <param name="window">The window.</param>
	/// <returns><c>true</c> if the window was placed; otherwise, <c>false</c>.</returns>
	bool RestoreToDefaultLocation(DockingWindow window);

	/// <summary>
	/// Tiles the documents horizontally.
	/// </summary>
	void TileHorizontally();

	/// <summary>
	/// Tiles the documents vertically.
	/// </summary>
	void TileVertically();
}

/// <summary>
/// Represents an element that holds documents of an MDI host.
/// </summary>
internal interface ContentNode
{
	/// <summary>
	/// Gets the MDI host the element belongs to.
	/// </summary>
	DockHostLayout? MdiHost { get; }
}

/// <summary>
/// Represents an element that directly holds docking windows and can be active.
/// </summary>
internal interface ActivatableWindow
{
	/// <summary>
	/// Gets the <see cref="DockHost"/> that contains the element.
	/// </summary>
	DockHost? DockHost { get; }

	/// <summary>
	/// Gets or sets a value indicating whether the element is active.
	/// </summary>
	bool IsActive { get; set; }

	/// <summary>
	/// Removes the specified window from the element.
	/// </summary>
	/// <param name="window">The window.</param>
	/// <returns><c>true</c> if the window was removed; otherwise, <c>false</c>.</returns>
	bool RemoveWindow(DockingWindow window);
}

/// <summary>
/// Represents a container that keeps the breadcrumbs of the windows it held.
/// </summary>
internal interface BreadcrumbContainer
{
	/// <summary>
	/// Gets the <see cref="DockHost"/> that contains the container.
	/// </summary>
	DockHost? DockHost { get; }

	/// <summary>
	/// Gets the state of the windows in the container.
	/// </summary>
	DockingWindowState State { get; }

	/// <summary>
	/// Removes the specified breadcrumb.
	/// </summary>
	/// <param name="breadcrumb">The breadcrumb.</param>
	void RemoveBreadcrumb(WindowBreadcrumb breadcrumb);
}

/// <summary>
/// Represents a container that shows its windows in a tab control.
/// </summary>
internal interface TabbedContainer : IDockGuideHost
{
	/// <summary>
	/// Gets the size of the tab panel.
	/// </summary>
	Size TabPanelSize { get; }

	/// <summary>
	/// Gets the placement of the tab strip.
	/// </summary>
	Dock TabStripPlacement { get; }

	/// <summary>
	/// Returns the extent of the specified size along the tab strip's ascent.
	/// </summary>
	/// <param name="size">The size.</param>
	/// <returns>The extent.</returns>
	double GetSizeAscent(Size size);

	/// <summary>
	/// Returns whether the specified point, in container coordinates, is over the tab strip.
	/// </summary>
	/// <param name="point">The point.</param>
	/// <returns><c>true</c> if the point is over the tab strip; otherwise, <c>false</c>.</returns>
	bool IsOverTabStrip(Point point);

	/// <summary>
	/// Returns whether the specified point, in container coordinates, is over the title bar.
	/// </summary>
	/// <param name="point">The point.</param>
	/// <returns><c>true</c> if the point is over the title bar; otherwise, <c>false</c>.</returns>
	bool IsOverTitleBar(Point point);
}
