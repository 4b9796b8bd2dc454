/*
 * Checks what a Ribbon draws around its tabs by laying out ribbons of Tab-built tabs and comparing
 * positions taken with PositionIn. The footer tests cover its placement below the groups and its
 * removal by the close button. The tab-row tool bar tests cover item size, layout mode and
 * position beside the headers. The contextual group tests cover a caption spanning its tabs,
 * visibility passed on to those tabs, and selection moving away from a tab that gets hidden.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using Xunit;
using static QuaneniaSoftware.Tests.Bars.BarsTestHelper;

namespace QuaneniaSoftware.Tests.Bars;

/// <summary>
/// What a <see cref="Ribbon"/> shows around its tabs: the footer, the tab-row tool bar and the contextual tab groups.
/// </summary>
public class RibbonChromeTests
{
	/// <summary>
	/// Each tab gets one group with one button, labelled from the tab, for example "Home Group" and
	/// "Home Command". The optional key ties the tab to a contextual tab group.
	/// </summary>
	private static RibbonTabItem Tab(string label, string? contextualTabGroupKey = null)
		=> new() { Label = label, ContextualTabGroupKey = contextualTabGroupKey, Items = { new RibbonGroup { Label = label + " Group", Items = { new BarButton { Label = label + " Command" } } } } };

	/// <summary>
	/// Translates the visual's own origin into relativeTo coordinates. Value is read without a
	/// check, so both visuals must share a visual tree.
	/// </summary>
	private static Point PositionIn(Visual visual, Visual relativeTo)
		=> visual.TranslatePoint(default, relativeTo)!.Value;

	[AvaloniaFact]
	public void FooterContent_ShowsUnderTheRibbon_AndItsCloseButtonClearsIt()
	{
		var footer = new TextBlock { Text = "This document is read-only." };
		var home = Tab("Home");
		var ribbon = new Ribbon { FooterContent = footer, Items = { home } };
		ShowRibbon(ribbon);

		Assert.True(ribbon.IsFooterVisible);
		Assert.True(IsShown(footer));
		var group = home.GetVisualDescendants().OfType<RibbonGroup>().Single();
		// The footer's top is at or below the bottom of the Home group, so it lies under the
		// ribbon's content.
		Assert.True(PositionIn(footer, ribbon).Y >= PositionIn(group, ribbon).Y + group.Bounds.Height);

		var footerControl = footer.FindAncestorOfType<RibbonFooterControl>()!;
		// The close button clears FooterContent itself, so IsFooterVisible turns false and the
		// footer text leaves the visual tree.
		Click(footerControl.GetVisualDescendants().OfType<Button>().Single(b => b.Name == "PART_CloseButton"));

		Assert.Null(ribbon.FooterContent);
		Assert.False(ribbon.IsFooterVisible);
		Assert.Null(footer.GetVisualRoot());
	}

	[AvaloniaFact]
	public void TabRowToolBarContent_ShowsSmallCommandsRightOfTheTabHeaders()
	{
		var shared = 0;
		var share = new BarButton { Label = "Share", Command = new DelegateCommand<object?>(_ => shared++) };
		var comments = new BarToggleButton { Label = "Comments" };
		var home = Tab("Home");
		var ribbon = new Ribbon { TabRowToolBarContent = new RibbonTabRowToolBar { Items = { share, comments } }, Items = { home, Tab("Insert") } };
		ShowRibbon(ribbon);

		Assert.True(IsShown(share));
		Assert.True(IsShown(comments));
		// Items of the tab-row tool bar are shown Small and read Simplified from
		// Ribbon.LayoutModeProperty, whatever the ribbon's own layout mode.
		Assert.Equal(VariantSize.Small, share.VariantSize);
		Assert.Equal(RibbonLayoutMode.Simplified, share.GetValue(Ribbon.LayoutModeProperty));
		var homeHeader = HeaderOf(ribbon, home);
		// Share starts right of the last tab header and its top lies within the height of the
		// header row.
		Assert.True(PositionIn(share, ribbon).X > PositionIn(ribbon.GetVisualDescendants().OfType<RibbonTabHeader>().Last(), ribbon).X);
		Assert.True(PositionIn(share, ribbon).Y < PositionIn(homeHeader, ribbon).Y + homeHeader.Bounds.Height);
		Assert.True(PositionIn(comments, ribbon).X > PositionIn(share, ribbon).X);

		Click(share);
		Assert.Equal(1, shared);
	}

	[AvaloniaFact]
	public void ContextualTabGroup_ShowsAColoredCaptionOverItsTabs()
	{
		var home = Tab("Home");
		var format = Tab("Format", "Picture");
		var arrange = Tab("Arrange", "Picture");
		var pictureTools = new RibbonContextualTabGroup { Key = "Picture", Label = "Picture Tools", Background = Brushes.Orange };
		var ribbon = new Ribbon { ContextualTabGroups = { pictureTools }, Items = { home, format, arrange } };
		ShowRibbon(ribbon);

		Assert.True(IsShown(pictureTools));
		Assert.Equal("Picture Tools", pictureTools.GetVisualDescendants().OfType<TextBlock>().Single().Text);
		Assert.Same(pictureTools, format.ContextualTabGroup);
		var formatHeader = HeaderOf(ribbon, format);
		var arrangeHeader = HeaderOf(ribbon, arrange);
		// The caption's left edge matches Format's header and its right edge matches Arrange's
		// header, each to one decimal place, so it spans both tabs.
		Assert.Equal(PositionIn(formatHeader, ribbon).X, PositionIn(pictureTools, ribbon).X, 1);
		Assert.Equal(PositionIn(arrangeHeader, ribbon).X + arrangeHeader.Bounds.Width, PositionIn(pictureTools, ribbon).X + pictureTools.Bounds.Width, 1);
		// The caption sits wholly above the headers of its tabs.
		Assert.True(PositionIn(pictureTools, ribbon).Y + pictureTools.Bounds.Height <= PositionIn(formatHeader, ribbon).Y);
	}

	[AvaloniaFact]
	public void ContextualTabs_FollowTheVisibilityOfTheirGroup_AndHandTheSelectionBackWhenHidden()
	{
		var home = Tab("Home");
		var design = Tab("Design", "Table");
		var layout = Tab("Layout", "Table");
		// "Missing" names no group in ContextualTabGroups, so Review is treated as an ordinary
		// tab.
		var orphan = Tab("Review", "Missing");
		var tableTools = new RibbonContextualTabGroup { Key = "Table", Label = "Table Tools", IsVisible = false };
		var ribbon = new Ribbon { ContextualTabGroups = { tableTools }, Items = { home, design, layout, orphan } };
		ShowRibbon(ribbon);

		// The tabs of a hidden group are hidden; a tab whose key names no group is an ordinary tab
		Assert.False(IsShown(tableTools));
		// The ribbon hides the tabs of the hidden group, and their headers are not effectively
		// visible either.
		Assert.False(design.IsVisible);
		Assert.False(HeaderOf(ribbon, layout).IsEffectivelyVisible);
		Assert.True(HeaderOf(ribbon, home).IsEffectivelyVisible);
		Assert.True(orphan.IsVisible);
		Assert.Null(orphan.ContextualTabGroup);

		tableTools.IsVisible = true;
		// RunJobs lets the group's new visibility reach its tabs before they are checked.
		Dispatcher.UIThread.RunJobs();
		Assert.True(design.IsVisible);
		// The first and last flags mark the ends of the group's run of tabs: Design is first and
		// Layout is last.
		Assert.True(design.IsFirstTabInContextualTabGroup);
		Assert.False(design.IsLastTabInContextualTabGroup);
		Assert.False(layout.IsFirstTabInContextualTabGroup);
		Assert.True(layout.IsLastTabInContextualTabGroup);

		Click(HeaderOf(ribbon, layout));
		Assert.Same(layout, ribbon.SelectedItem);
		tableTools.IsVisible = false;
		Dispatcher.UIThread.RunJobs();
		// Hiding the group while Layout is selected moves the selection to Home, and Home's group
		// is shown.
		Assert.Same(home, ribbon.SelectedItem);
		Assert.True(IsShown(home.GetVisualDescendants().OfType<RibbonGroup>().Single()));
	}
}
