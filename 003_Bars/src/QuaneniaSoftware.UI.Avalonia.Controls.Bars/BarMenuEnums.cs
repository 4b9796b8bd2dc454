namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies the kind of menu described by a <see cref="BarMenuEventArgs"/>.
/// </summary>
public enum BarMenuKind
{
	/// <summary>The context menu of a control.</summary>
	ControlContextMenu,

	/// <summary>The submenu of a menu item.</summary>
	MenuItemSubmenu,

	/// <summary>The menu of a popup button.</summary>
	PopupButtonMenu,

	/// <summary>The context menu of a <see cref="RecentDocumentItem"/>.</summary>
	RecentDocumentItemContextMenu,

	/// <summary>The menu of a ribbon group's overflow button.</summary>
	RibbonGroupOverflowButtonMenu,

	/// <summary>The menu of the ribbon's options button.</summary>
	RibbonOptionsButtonMenu,

	/// <summary>The menu of the Quick Access Toolbar's customize button.</summary>
	RibbonQuickAccessToolBarCustomizeButtonMenu,

	/// <summary>The menu of a ribbon tab's overflow button.</summary>
	RibbonTabItemOverflowButtonMenu,
}

/// <summary>
/// Specifies where the focus goes after a bar control is invoked.
/// </summary>
public enum InvocationFocusBehavior
{
	/// <summary>The focus returns to the main focus scope (the document).</summary>
	Default,

	/// <summary>The focus is not changed.</summary>
	None,

	/// <summary>The invoked control takes the focus.</summary>
	Self,
}

/// <summary>
/// Specifies how a <see cref="BarGalleryItem"/> is laid out among its neighbors.
/// </summary>
public enum BarGalleryItemLayoutBehavior
{
	/// <summary>The item stands alone.</summary>
	Default,

	/// <summary>The item starts a group of adjoining items.</summary>
	GroupStart,

	/// <summary>The item is inside a group of adjoining items.</summary>
	GroupInner,

	/// <summary>The item ends a group of adjoining items.</summary>
	GroupEnd,

	/// <summary>The item looks like a menu item.</summary>
	MenuItem,
}
