namespace QuaneniaSoftware.Properties.Bars;

/// <summary>
/// The names of the Bars string resources.
/// </summary>
public enum SRName
{
	/// <summary>File</summary>
	UIApplicationButtonText,
	/// <summary>{0}:</summary>
	UIExternalHeaderFormatText,
	/// <summary>Name</summary>
	UIRecentDocumentControlNameColumnText,
	/// <summary>Date</summary>
	UIRecentDocumentControlDateTimeColumnText,
	/// <summary>Pinned</summary>
	UIRecentDocumentGroupPinnedText,
	/// <summary>Today</summary>
	UIRecentDocumentGroupTodayText,
	/// <summary>Yesterday</summary>
	UIRecentDocumentGroupYesterdayText,
	/// <summary>Older</summary>
	UIRecentDocumentGroupOlderText,
	/// <summary>Upcoming</summary>
	UIRecentDocumentGroupFutureText,
	/// <summary>Other</summary>
	UIRecentDocumentGroupOtherText,
	/// <summary>Open</summary>
	UIRecentDocumentItemMenuItemOpenText,
	/// <summary>Pin to list</summary>
	UIRecentDocumentItemMenuItemPinText,
	/// <summary>Unpin from list</summary>
	UIRecentDocumentItemMenuItemUnpinText,
	/// <summary>Ribbon Layout</summary>
	UIRibbonMenuHeaderRibbonLayoutText,
	/// <summary>Show Ribbon</summary>
	UIRibbonMenuHeaderShowRibbonText,
	/// <summary>Customize Quick Access Toolbar</summary>
	UIRibbonMenuHeaderCustomizeQatText,
	/// <summary>Classic Ribbon</summary>
	UIRibbonMenuItemClassicRibbonText,
	/// <summary>Simplified Ribbon</summary>
	UIRibbonMenuItemSimplifiedRibbonText,
	/// <summary>Show Tabs Only</summary>
	UIRibbonMenuItemMinimizeText,
	/// <summary>Always Show Ribbon</summary>
	UIRibbonMenuItemAlwaysShowRibbonText,
	/// <summary>Show Quick Access Toolbar</summary>
	UIRibbonMenuItemShowQuickAccessToolBarText,
	/// <summary>Hide Quick Access Toolbar</summary>
	UIRibbonMenuItemHideQuickAccessToolBarText,
	/// <summary>Show Above the Ribbon</summary>
	UIRibbonMenuItemShowQuickAccessToolBarAboveText,
	/// <summary>Show Below the Ribbon</summary>
	UIRibbonMenuItemShowQuickAccessToolBarBelowText,
	/// <summary>Show Command Labels</summary>
	UIRibbonMenuItemAllowLabelsOnQuickAccessToolBarText,
	/// <summary>Hide Command Labels</summary>
	UIRibbonMenuItemRevertDefaultLabelsOnQuickAccessToolBarText,
	/// <summary>Add to Quick Access Toolbar</summary>
	UIRibbonMenuItemAddButtonToQatText,
	/// <summary>Add Gallery to Quick Access Toolbar</summary>
	UIRibbonMenuItemAddGalleryToQatText,
	/// <summary>Add Group to Quick Access Toolbar</summary>
	UIRibbonMenuItemAddGroupToQatText,
	/// <summary>Remove from Quick Access Toolbar</summary>
	UIRibbonMenuItemRemoveFromQatText,
	/// <summary>Show Quick Access Toolbar</summary>
	UIRibbonMenuItemShowQatText,
	/// <summary>Hide Quick Access Toolbar</summary>
	UIRibbonMenuItemHideQatText,
	/// <summary>Collapse the Ribbon</summary>
	UIRibbonMenuItemCollapseRibbonText,
	/// <summary>All</summary>
	UIRibbonMenuItemAllFilterText
}
