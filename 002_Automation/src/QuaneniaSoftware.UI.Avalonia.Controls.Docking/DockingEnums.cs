namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

using System;

/// <summary>
/// Specifies the state of a <see cref="DockingWindow"/>.
/// </summary>
public enum DockingWindowState
{
	/// <summary>The window is docked in a tool window container.</summary>
	Docked,

	/// <summary>The window is auto-hidden to a side tab strip.</summary>
	AutoHide,

	/// <summary>The window is a document in an MDI host.</summary>
	Document,
}

/// <summary>
/// Specifies the kind of layout a <see cref="DockHost"/> shows, which decides its chrome.
/// </summary>
public enum DockLayoutKind
{
	/// <summary>The primary dock host of a dock site.</summary>
	Primary,

	/// <summary>A floating dock host whose content has no more specific kind.</summary>
	Floating,

	/// <summary>Content made of docked tool windows (split or not).</summary>
	Docked,

	/// <summary>Content made of several panes in a split container.</summary>
	Split,

	/// <summary>Content made of tabbed documents.</summary>
	Tabbed,

	/// <summary>Content is an MDI host.</summary>
	Mdi,

	/// <summary>A single element whose own chrome is shown (no title bar of the host).</summary>
	Single,

	/// <summary>Content is a single container.</summary>
	SingleContainer,

	/// <summary>Content is a single window.</summary>
	SingleWindow,

	/// <summary>Content is a single container with a single tab, shown with minimal chrome.</summary>
	MinimalSingleTab,

	/// <summary>Content is a single container with several tabs, shown with minimal chrome.</summary>
	MinimalMultipleTabs,

	/// <summary>The host chrome is supplied by the theme.</summary>
	Themed,
}

/// <summary>
/// Specifies the kind of MDI used for documents.
/// </summary>
public enum MdiKind
{
	/// <summary>No MDI: documents are not supported.</summary>
	None,

	/// <summary>Tabbed MDI.</summary>
	Tabbed,

	/// <summary>Standard MDI: documents are shown as windows inside the workspace.</summary>
	Standard,
}

/// <summary>
/// Specifies the kind of a data-bound docking window item.
/// </summary>
public enum DockingWindowItemKind
{
	/// <summary>A document window.</summary>
	Document,

	/// <summary>A tool window.</summary>
	Tool,
}

/// <summary>
/// Specifies the dock guides that are allowed while dragging.
/// </summary>
[Flags]
public enum DockGuideKinds
{
	/// <summary>No guide.</summary>
	None = 0x0,

	/// <summary>The outer left guide.</summary>
	OuterLeft = 0x1,

	/// <summary>The outer top guide.</summary>
	OuterTop = 0x2,

	/// <summary>The outer right guide.</summary>
	OuterRight = 0x4,

	/// <summary>The outer bottom guide.</summary>
	OuterBottom = 0x8,

	/// <summary>All outer guides.</summary>
	Outer = OuterLeft | OuterTop | OuterRight | OuterBottom,

	/// <summary>The inner guides (left, top, right, bottom of the target).</summary>
	Inner = 0x10,

	/// <summary>The center guide, which attaches as a tab.</summary>
	Center = 0x20,
}

/// <summary>
/// Specifies what a layout serializer saves and restores.
/// </summary>
public enum DockSiteSerializationBehavior
{
	/// <summary>The windows and the whole layout.</summary>
	All,

	/// <summary>Only the windows; the current layout tree is kept.</summary>
	WindowsOnly,
}

/// <summary>
/// Specifies what happens to a serialized window that has no matching window.
/// </summary>
public enum DockingWindowDeserializationBehavior
{
	/// <summary>The serialized window is discarded.</summary>
	Discard,

	/// <summary>A window is created for it.</summary>
	AutoCreate,

	/// <summary>The data is kept and applied when a matching window registers later.</summary>
	LazyLoad,
}

/// <summary>
/// Specifies the reason a window is closed.
/// </summary>
public enum CloseOperation
{
	/// <summary>No specific reason.</summary>
	None,

	/// <summary>The window itself is closing (its close button or command).</summary>
	Closing,

	/// <summary>All windows are closing.</summary>
	ClosingAll,

	/// <summary>The window is closed by code.</summary>
	Programmatic,

	/// <summary>The window is being removed from the dock site.</summary>
	Removed,
}

/// <summary>
/// Specifies where a window sizes itself to its content.
/// </summary>
[Flags]
public enum SizeToContentModes
{
	/// <summary>Never.</summary>
	None = 0x0,

	/// <summary>When it opens floating.</summary>
	Floating = 0x1,
}

/// <summary>
/// Specifies how a tab strip with a single tab is shown.
/// </summary>
public enum SingleTabLayoutBehavior
{
	/// <summary>The tab strip is shown.</summary>
	Show,

	/// <summary>The tab strip is hidden.</summary>
	Hide,
}

/// <summary>
/// Specifies the alignment of context content in a title bar.
/// </summary>
public enum ContextContentAlignment
{
	/// <summary>At the far end, before the buttons.</summary>
	RightBottom,
}

/// <summary>
/// Specifies what a double-click on a floating tool window container title bar does.
/// </summary>
public enum FloatingWindowTitleBarDoubleClickMode
{
	/// <summary>Toggles the window between maximized and normal.</summary>
	ToggleMaximized,

	/// <summary>Restores the windows to their docked places.</summary>
	Restore,
}

/// <summary>
/// Specifies which window owns the floating windows.
/// </summary>
public enum FloatingWindowOwnerMode
{
	/// <summary>The window that contains the dock site.</summary>
	Default,

	/// <summary>The root window of the application.</summary>
	Root,
}

/// <summary>
/// Specifies whether floating windows show in the task bar.
/// </summary>
public enum FloatingWindowShowInTaskBarMode
{
	/// <summary>The platform default.</summary>
	Default,

	/// <summary>Never.</summary>
	Never,
}

/// <summary>
/// Specifies the docking menu that is opening.
/// </summary>
public enum DockingMenuKind
{
	/// <summary>The context menu of a window tab.</summary>
	TabContext,

	/// <summary>The context menu of a container title bar.</summary>
	TitleBarContext,

	/// <summary>The options menu of a tool window container.</summary>
	Options,

	/// <summary>A menu that lists windows.</summary>
	WindowList,
}
