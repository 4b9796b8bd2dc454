/*
 * Checks how ribbon items change VariantSize as the window width changes, mostly on the shared
 * ExampleRibbon. Tests step the width with Resize between 1100 and 320 pixels, record sizes,
 * column counts or collapse widths at each step, then assert the order in which things shrink and
 * that widening or narrowing to a width gives the same result. Further tests cover tab-defined
 * variants, the overflow menus of the simplified layout, gallery scrolling and its menus,
 * control-group rows and labels, and the group launcher. ExampleRibbon exposes the controls it
 * builds, so tests can read their sizes directly.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using Xunit;
using static QuaneniaSoftware.Tests.Bars.BarsTestHelper;

namespace QuaneniaSoftware.Tests.Bars;

/// <summary>
/// The ribbon's size variants as the window narrows and widens: items step down, galleries lose columns, groups collapse,
/// items that no longer fit in the simplified layout go to an overflow menu.
/// </summary>
public class RibbonSizingTests
{
	[AvaloniaFact]
	public void NarrowingTheWindow_StepsItemsDownAndCollapsesGroups_WideningRestoresThem()
	{
		var example = new ExampleRibbon();
		var window = ShowRibbon(example.Ribbon, 1100);
		Assert.All(example.Groups, g => Assert.Equal(VariantSize.Large, g.VariantSize));
		Assert.Equal(VariantSize.Large, example.Paste.VariantSize);
		Assert.Equal(VariantSize.Medium, example.Cut.VariantSize);
		Assert.Equal(VariantSize.Small, example.Bold.VariantSize);
		// At 1100 pixels the gallery shows seven columns.
		Assert.Equal(7, ColumnCount(example.Gallery));

		// Narrow step by step: the gallery loses columns, the cut button goes from medium to small, then groups collapse
		var columnCounts = new List<int>();
		var cutSizes = new List<VariantSize>();
		var collapsedAt = new Dictionary<RibbonGroup, int>();
		// The loop visits 79 widths, from 1100 down to 320 in steps of 10. Column counts are kept
		// only while the gallery is large, cut sizes only while its group is expanded, and each
		// group's first collapsed width only once.
		for (var width = 1100; width >= 320; width -= 10)
		{
			Resize(window, width);
			if (example.Gallery.VariantSize == VariantSize.Large)
				columnCounts.Add(ColumnCount(example.Gallery));
			if (example.Clipboard.VariantSize != VariantSize.Collapsed)
				cutSizes.Add(example.Cut.VariantSize);
			foreach (var group in example.Groups.Where(g => (g.VariantSize == VariantSize.Collapsed) && !collapsedAt.ContainsKey(g)))
				collapsedAt[group] = width;
		}
		// Distinct keeps values in the order they first appear, so the gallery drops from 7 to 3
		// columns one at a time before it leaves its large size.
		Assert.Equal(new[] { 7, 6, 5, 4, 3 }, columnCounts.Distinct());
		// Cut starts medium because its control group is NeverLarge, and it reaches small before
		// the clipboard group collapses.
		Assert.Equal(new[] { VariantSize.Medium, VariantSize.Small }, cutSizes.Distinct());
		Assert.All(example.Groups, g => Assert.Equal(VariantSize.Collapsed, g.VariantSize));
		Assert.False(IsShown(example.Cut));

		// The last group collapses first; the clipboard group, which holds a split button, collapses too (once its items
		// are at their smallest, as the cut sizes show)
		var widths = example.Groups.Reverse().Select(g => collapsedAt[g]).ToList();
		Assert.Equal(widths.OrderDescending(), widths);

		// Widening brings everything back
		for (var width = 330; width <= 1100; width += 10)
			Resize(window, width);
		Assert.All(example.Groups, g => Assert.Equal(VariantSize.Large, g.VariantSize));
		Assert.Equal(VariantSize.Large, example.Paste.VariantSize);
		Assert.Equal(VariantSize.Medium, example.Cut.VariantSize);
		Assert.Equal(7, ColumnCount(example.Gallery));
		Assert.True(IsShown(example.Cut));
	}

	[AvaloniaFact]
	public void SizesAtAWidth_AreTheSameWhetherTheWindowNarrowedOrWidenedToIt()
	{
		// A button placed directly in a group is wider at medium size (one-line label) than at large size
		var example = new ExampleRibbon();
		// Replace all makes Editing hold a button placed directly in the group, whose medium form
		// is wider than its large one.
		example.Editing.Items.Add(Button("Replace all"));
		var window = ShowRibbon(example.Ribbon, 1100);
		var items = example.Ribbon.GetLogicalDescendants().OfType<IVariantSizeItem>().ToList();
		// Packs the size of every IVariantSizeItem in the ribbon, plus the gallery's column count,
		// into one string, so a whole layout compares in one assertion.
		string State() => string.Join(",", items.Select(i => i.VariantSize)) + "/" + ColumnCount(example.Gallery);

		var narrowing = new Dictionary<int, string>();
		// The loop covers 40 widths, 1100 down to 320 in steps of 20. The widening loop visits the
		// same keys, so each lookup exists.
		for (var width = 1100; width >= 320; width -= 20)
		{
			Resize(window, width);
			narrowing[width] = State();
		}
		for (var width = 320; width <= 1100; width += 20)
		{
			Resize(window, width);
			Assert.Equal(narrowing[width], State());
		}
	}

	[AvaloniaFact]
	public void TabVariants_SetTheOrderInWhichGroupsAndItemsShrink()
	{
		// Each group holds one vertical control group of three buttons. Its key, the group key
		// plus Items, is set with SetKey so a SizeVariant can name it.
		RibbonGroup Group(string key)
		{
			var controlGroup = new RibbonControlGroup { CanArrangeVertically = true, Items = { Button(key + " one"), Button(key + " two"), Button(key + " three") } };
			BarControlService.SetKey(controlGroup, key + "Items");
			return new RibbonGroup { Key = key, Label = key, Items = { controlGroup } };
		}

		var groups = new[] { Group("A"), Group("B"), Group("C") };
		var tab = new RibbonTabItem { Label = "Home" };
		foreach (var group in groups)
			tab.Items.Add(group);

		// First the first group collapses, then the items of the two others become small together
		tab.Variants.Add(new SizeVariant("A", VariantSize.Collapsed));
		tab.Variants.Add(new VariantSet(new SizeVariant("BItems", VariantSize.Small), new SizeVariant("CItems", VariantSize.Small)));
		var window = ShowRibbon(new Ribbon { Items = { tab } }, 1000);

		var states = new List<string>();
		for (var width = 1000; width >= 320; width -= 10)
		{
			Resize(window, width);
			// A collapsed group reads Collapsed; otherwise its control group's size is shown. A
			// state is kept only when it differs from the previous one, so the first three entries
			// are the first three distinct steps.
			var state = string.Join(",", groups.Select(g => (g.VariantSize == VariantSize.Collapsed) ? "Collapsed" : ((RibbonControlGroup)g.Items[0]!).VariantSize.ToString()));
			if ((states.Count == 0) || (states[^1] != state))
				states.Add(state);
		}
		Assert.Equal(new[] { "Large,Large,Large", "Collapsed,Large,Large", "Collapsed,Small,Small" }, states.Take(3));
	}

	[AvaloniaFact]
	public void SimplifiedLayout_ItemsThatDoNotFit_GoToTheTabsOrTheGroupsOverflowMenu()
	{
		RibbonGroup Group(string label)
		{
			var group = new RibbonGroup { Label = label };
			for (var index = 1; index <= 5; index++)
				group.Items.Add(Button(label + " " + index));
			return group;
		}

		var groups = new[] { Group("Alpha"), Group("Beta"), Group("Gamma") };
		var tab = new RibbonTabItem { Label = "Home", Items = { groups[0], groups[1], groups[2] } };
		// In the simplified layout, at 1000 pixels all fifteen buttons fit and the tab's overflow
		// button stays hidden.
		var window = ShowRibbon(new Ribbon { LayoutMode = RibbonLayoutMode.Simplified, Items = { tab } }, 1000);
		Assert.False(tab.IsOverflowButtonVisible);

		// At 400 pixels Gamma keeps its first button small and collapses the other four into
		// overflow.
		Resize(window, 400);
		var gamma = groups[2].Items.Cast<BarButton>().ToList();
		Assert.Equal(VariantSize.Small, gamma[0].VariantSize);
		Assert.All(gamma.Skip(1), b => Assert.Equal(VariantSize.Collapsed, b.VariantSize));
		Assert.True(tab.IsOverflowButtonVisible);

		// The tab's overflow menu holds the items that do not fit, under their group's heading
		var tabOverflowButton = tab.GetVisualDescendants().OfType<RibbonTabItemOverflowButton>().Single();
		Click(tabOverflowButton);
		Assert.True(tabOverflowButton.IsOpen);
		// The tab's menu lists a Gamma heading before the overflowed buttons, in group order.
		Assert.Equal(new[] { "Gamma", "Gamma 2", "Gamma 3", "Gamma 4", "Gamma 5" }, tabOverflowButton.Items.Select(MenuLabel));
		tabOverflowButton.Close();

		// A group that overflows to itself shows its own overflow button instead
		groups[2].OverflowsToSelf = true;
		Dispatcher.UIThread.RunJobs();
		Assert.False(tab.IsOverflowButtonVisible);
		var groupOverflowButton = groups[2].GetVisualDescendants().OfType<RibbonGroupOverflowButton>().Single();
		Assert.True(IsShown(groupOverflowButton));
		Click(groupOverflowButton);
		Assert.True(groupOverflowButton.IsOpen);
		Assert.Equal(new[] { "Gamma 2", "Gamma 3", "Gamma 4", "Gamma 5" }, groupOverflowButton.Items.Select(MenuLabel));
	}

	[AvaloniaFact]
	public void Gallery_ShowsRowsThatScroll_ItsMoreButtonOpensTheMenuGallery_AndItCollapsesIntoAButton()
	{
		var example = new ExampleRibbon();
		var window = ShowRibbon(example.Ribbon, 1100);
		var panel = (RibbonGalleryPanel)example.Gallery.ItemsPanelRoot!;
		var scrollUp = example.Gallery.GetVisualDescendants().OfType<RibbonGalleryScrollUpButton>().Single();
		var scrollDown = example.Gallery.GetVisualDescendants().OfType<RibbonGalleryScrollDownButton>().Single();
		var firstItem = panel.Children[0];
		// With seven columns, child 7 is the first item of the second row.
		var secondRowItem = panel.Children[7];
		Assert.True(secondRowItem.Bounds.Y > firstItem.Bounds.Y);
		Assert.False(scrollUp.IsEffectivelyEnabled);

		Click(scrollDown);
		// One click scrolls by one row, moving the first item's bottom edge to 0 or above, out of
		// the visible area.
		Assert.Equal(1, panel.FirstRowIndex);
		Assert.True(firstItem.Bounds.Bottom <= 0);
		Assert.True(scrollUp.IsEffectivelyEnabled);
		Click(scrollUp);
		Assert.Equal(0, panel.FirstRowIndex);

		var moreButton = example.Gallery.GetVisualDescendants().OfType<RibbonGalleryMoreButton>().Single();
		Click(moreButton);
		Assert.True(moreButton.IsOpen);
		Assert.True(IsShown(moreButton.Items.OfType<BarMenuGallery>().Single()));
		moreButton.Close();

		// Once narrow, the gallery is a button that opens the same menu gallery
		for (var width = 1100; example.Gallery.VariantSize == VariantSize.Large; width -= 10)
			Resize(window, width);
		var collapsedButton = example.Gallery.GetVisualDescendants().OfType<RibbonGalleryCollapsedButton>().Single();
		Assert.True(IsShown(collapsedButton));
		Assert.False(IsShown(scrollDown));
		Click(collapsedButton);
		Assert.True(collapsedButton.IsOpen);
		Assert.True(IsShown(collapsedButton.Items.OfType<BarMenuGallery>().Single()));
	}

	[AvaloniaFact]
	public void ControlGroups_StackInRows_LabelTheirBoxes_AndTheLauncherRunsItsCommand()
	{
		var example = new ExampleRibbon();
		var window = ShowRibbon(example.Ribbon, 1100);

		// The multi-row group shows its control groups in two rows, and three once medium
		var rows = example.FontRows.Items.Cast<RibbonControlGroup>().ToList();
		// Gives a control's vertical offset within FontRows. The number of distinct offsets counts
		// the rows: two at large size, and three at medium, one per control group.
		double Top(Control c) => c.TranslatePoint(default, example.FontRows)!.Value.Y;
		Assert.Equal(2, rows.Select(Top).Distinct().Count());
		for (var width = 1100; example.FontRows.VariantSize == VariantSize.Large; width -= 10)
			Resize(window, width);
		Assert.Equal(VariantSize.Medium, example.FontRows.VariantSize);
		Assert.Equal(3, rows.Select(Top).Distinct().Count());

		// A medium control group labels its combo and text boxes beside them
		for (var width = (int)window.Width; example.Zoom.VariantSize != VariantSize.Medium; width -= 10)
			Resize(window, width);
		var headers = example.Editing.GetVisualDescendants().OfType<ExternalHeaderPresenter>().ToList();
		// The headers show each box's label with a colon appended, compared in sorted order.
		Assert.Equal(new[] { "Find:", "Zoom:" }, headers.Select(h => h.Label).Order());
		var zoomHeader = headers.Single(h => h.Label == "Zoom:");
		// A negative X places the Zoom header to the left of its text box.
		Assert.True(zoomHeader.TranslatePoint(default, example.Zoom)!.Value.X < 0);

		// At 1100 pixels the Font group is expanded again, so its launcher button can be clicked.
		Resize(window, 1100);
		Click(example.Ribbon.GetVisualDescendants().OfType<RibbonGroupLauncherButton>().Single(b => b == example.FontLauncher));
		Assert.Equal(1, example.LaunchCount);
	}
}

/// <summary>
/// The example ribbon (as in the report's XAML): two tabs; groups with a large split button, medium and small buttons, a
/// multi-row group with a combo box, a gallery, a control group with combo and text boxes, and a dialog launcher.
/// </summary>
internal sealed class ExampleRibbon
{
	public ExampleRibbon()
	{
		this.Paste = new BarSplitButton { Label = "Paste", SmallIcon = Icon(16), LargeIcon = Icon(32), Items = { new BarMenuItem { Label = "Paste special" } } };
		this.Cut = Button("Cut");
		this.Clipboard = new RibbonGroup
		{
			Label = "Clipboard",
			Items =
			{
				this.Paste,
				new RibbonControlGroup { CanArrangeVertically = true, ItemVariantBehavior = ItemVariantBehavior.NeverLarge, Items = { this.Cut, Button("Copy"), Button("Format painter") } },
			},
		};

		this.Bold = Button("Bold");
		// Each launch raises LaunchCount, which the control-group test reads.
		this.FontLauncher = new RibbonGroupLauncherButton { Command = new DelegateCommand<object?>(_ => this.LaunchCount++) };
		this.FontRows = new RibbonMultiRowControlGroup
		{
			Items =
			{
				new RibbonControlGroup { Items = { new BarComboBox { Label = "Font", IsEditable = true, RequestedWidth = 120, Items = { "Arial", "Calibri", "Consolas" } } } },
				new RibbonControlGroup { ItemVariantBehavior = ItemVariantBehavior.AlwaysSmall, Items = { this.Bold, Button("Italic"), Button("Underline") } },
				new RibbonControlGroup { ItemVariantBehavior = ItemVariantBehavior.AlwaysSmall, Items = { Button("Grow"), Button("Shrink") } },
			},
		};
		this.Font = new RibbonGroup { Label = "Font", LauncherButton = this.FontLauncher, Items = { this.FontRows } };

		this.Gallery = new RibbonGallery { Label = "Styles", SmallIcon = Icon(16), LargeIcon = Icon(32), MinItemWidth = 48, MinItemHeight = 24 };
		// The 24 items fill four rows at seven columns (3 × 7 = 21 < 24), so the gallery has rows
		// below the first to scroll to.
		for (var index = 1; index <= 24; index++)
			this.Gallery.Items.Add(new BarGalleryItem { Content = "Style " + index });
		this.Styles = new RibbonGroup { Label = "Styles", Items = { this.Gallery } };

		this.Zoom = new BarTextBox { Label = "Zoom", Text = "100%", RequestedWidth = 60 };
		this.Editing = new RibbonGroup
		{
			Label = "Editing",
			Items =
			{
				new RibbonControlGroup { CanArrangeVertically = true, Items = { new BarComboBox { Label = "Find", IsEditable = true, RequestedWidth = 100 }, this.Zoom } },
				Button("Select all"),
			},
		};

		this.Ribbon = new Ribbon
		{
			Items =
			{
				new RibbonTabItem { Label = "Home", Items = { this.Clipboard, this.Font, this.Styles, this.Editing } },
				new RibbonTabItem { Label = "Insert", Items = { new RibbonGroup { Label = "Tables", Items = { Button("Table") } } } },
			},
		};
	}

	public BarButton Bold { get; }

	public RibbonGroup Clipboard { get; }

	public BarButton Cut { get; }

	public RibbonGroup Editing { get; }

	public RibbonGroup Font { get; }

	public RibbonGroupLauncherButton FontLauncher { get; }

	public RibbonMultiRowControlGroup FontRows { get; }

	public RibbonGallery Gallery { get; }

	/// <summary>
	/// A new array in tab order on each call; the sizing test reverses it to put the last group
	/// first.
	/// </summary>
	public RibbonGroup[] Groups => [this.Clipboard, this.Font, this.Styles, this.Editing];

	public int LaunchCount { get; private set; }

	public BarSplitButton Paste { get; }

	public Ribbon Ribbon { get; }

	public RibbonGroup Styles { get; }

	public BarTextBox Zoom { get; }
}
