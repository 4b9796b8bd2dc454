namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Specifies the layout kind of a tab.
/// </summary>
public enum TabLayoutKind
{
	/// <summary>A normal tab.</summary>
	Normal,

	/// <summary>A tab pinned before the normal tabs.</summary>
	Pinned,

	/// <summary>A preview tab, shown after the normal tabs.</summary>
	Preview,
}

/// <summary>
/// Specifies how a tab is highlighted.
/// </summary>
public enum TabHighlightKind
{
	/// <summary>Not highlighted.</summary>
	None,

	/// <summary>The pointer is over the tab.</summary>
	PointerOver,

	/// <summary>The pointer is over a preview tab.</summary>
	PointerOverPreview,

	/// <summary>A preview tab.</summary>
	Preview,

	/// <summary>The selected tab of an inactive tab control.</summary>
	InactiveSelected,

	/// <summary>The selected tab of the active tab control.</summary>
	ActiveSelected,

	/// <summary>The selected preview tab of the active tab control.</summary>
	ActiveSelectedPreview,
}

/// <summary>
/// Specifies how a tab flashes.
/// </summary>
public enum TabFlashMode
{
	/// <summary>The tab does not flash.</summary>
	None,

	/// <summary>The tab flashes.</summary>
	Flash,
}

/// <summary>
/// Specifies what a tab strip does when its tabs do not fit.
/// </summary>
public enum TabOverflowBehavior
{
	/// <summary>The tabs shrink down to their minimum extent.</summary>
	Shrink,

	/// <summary>The tabs that do not fit are listed in a menu.</summary>
	Menu,

	/// <summary>The tabs scroll.</summary>
	Scroll,

	/// <summary>The tabs scroll, and a menu lists all tabs.</summary>
	ScrollWithMenu,

	/// <summary>The tabs shrink, and a menu lists all tabs.</summary>
	ShrinkWithMenu,
}
