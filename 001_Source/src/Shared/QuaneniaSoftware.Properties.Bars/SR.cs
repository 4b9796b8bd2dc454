/*
 * Maps a resource name to a fixed English text and, only when format arguments are given, formats
 * it with the current culture. There is no lookup table or resource file: every text is a literal
 * in one switch expression, so a new name needs a new arm, and a name without an arm throws
 * ArgumentOutOfRangeException.
 */
using System;
using System.Globalization;

namespace QuaneniaSoftware.Properties.Bars;

/// <summary>
/// Gives access to the Bars string resources.
/// </summary>
public static class SR
{
	/// <summary>
	/// Gets a string resource, formatted with the given arguments if there are any.
	/// </summary>
	/// <param name="name">The name of the resource.</param>
	/// <param name="args">The format arguments.</param>
	/// <returns>The text.</returns>
	public static string GetString(SRName name, params object?[] args)
	{
		// The texts are format strings only where they contain placeholders; for example,
		// GetString(SRName.UIExternalHeaderFormatText, "Font") yields "Font:", while without
		// arguments it returns "{0}:" unchanged.
		var text = name switch
		{
			SRName.UIApplicationButtonText => "File",
			SRName.UIExternalHeaderFormatText => "{0}:",
			SRName.UIRecentDocumentControlNameColumnText => "Name",
			SRName.UIRecentDocumentControlDateTimeColumnText => "Date",
			SRName.UIRecentDocumentGroupPinnedText => "Pinned",
			SRName.UIRecentDocumentGroupTodayText => "Today",
			SRName.UIRecentDocumentGroupYesterdayText => "Yesterday",
			SRName.UIRecentDocumentGroupOlderText => "Older",
			SRName.UIRecentDocumentGroupFutureText => "Upcoming",
			SRName.UIRecentDocumentGroupOtherText => "Other",
			SRName.UIRecentDocumentItemMenuItemOpenText => "Open",
			SRName.UIRecentDocumentItemMenuItemPinText => "Pin to list",
			SRName.UIRecentDocumentItemMenuItemUnpinText => "Unpin from list",
			SRName.UIRibbonMenuHeaderRibbonLayoutText => "Ribbon Layout",
			SRName.UIRibbonMenuHeaderShowRibbonText => "Show Ribbon",
			SRName.UIRibbonMenuHeaderCustomizeQatText => "Customize Quick Access Toolbar",
			SRName.UIRibbonMenuItemClassicRibbonText => "Classic Ribbon",
			SRName.UIRibbonMenuItemSimplifiedRibbonText => "Simplified Ribbon",
			SRName.UIRibbonMenuItemMinimizeText => "Show Tabs Only",
			SRName.UIRibbonMenuItemAlwaysShowRibbonText => "Always Show Ribbon",
			SRName.UIRibbonMenuItemShowQuickAccessToolBarText => "Show Quick Access Toolbar",
			SRName.UIRibbonMenuItemHideQuickAccessToolBarText => "Hide Quick Access Toolbar",
			SRName.UIRibbonMenuItemShowQuickAccessToolBarAboveText => "Show Above the Ribbon",
			SRName.UIRibbonMenuItemShowQuickAccessToolBarBelowText => "Show Below the Ribbon",
			SRName.UIRibbonMenuItemAllowLabelsOnQuickAccessToolBarText => "Show Command Labels",
			SRName.UIRibbonMenuItemRevertDefaultLabelsOnQuickAccessToolBarText => "Hide Command Labels",
			SRName.UIRibbonMenuItemAddButtonToQatText => "Add to Quick Access Toolbar",
			SRName.UIRibbonMenuItemAddGalleryToQatText => "Add Gallery to Quick Access Toolbar",
			SRName.UIRibbonMenuItemAddGroupToQatText => "Add Group to Quick Access Toolbar",
			SRName.UIRibbonMenuItemRemoveFromQatText => "Remove from Quick Access Toolbar",
			SRName.UIRibbonMenuItemShowQatText => "Show Quick Access Toolbar",
			SRName.UIRibbonMenuItemHideQatText => "Hide Quick Access Toolbar",
			SRName.UIRibbonMenuItemCollapseRibbonText => "Collapse the Ribbon",
			SRName.UIRibbonMenuItemAllFilterText => "All",
			_ => throw new ArgumentOutOfRangeException(nameof(name)),
		};

		// With no arguments (an empty params array or null), the text is returned as is, so braces
		// in it stay literal. With arguments, string.Format runs, and it throws FormatException if
		// the text has a placeholder index beyond the arguments.
		return args is { Length: > 0 } ? string.Format(CultureInfo.CurrentCulture, text, args) : text;
	}
}
