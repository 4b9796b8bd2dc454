/*
 * Covers the ribbon's tab row and its layout states, using ribbons from CreateRibbon and the
 * ExampleRibbon sample. The tests click headers, turn the wheel, resize the window and run the
 * ribbon's commands, then check selection, pseudo-classes, bounds and what is shown. After a
 * property or command change, several steps call Dispatcher.UIThread.RunJobs so pending work
 * finishes before bounds or visibility are read.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using Xunit;
using static QuaneniaSoftware.Tests.Bars.BarsTestHelper;

namespace QuaneniaSoftware.Tests.Bars;

/// <summary>
/// The ribbon's tab row, its classic and simplified layouts, and its minimized and collapsed states.
/// </summary>
public class RibbonLayoutTests
{
	/// <summary>
	/// Builds tabCount tabs, each with one group holding one button, numbered by index; tab 2, for
	/// example, holds "Group 2" and "Button 2".
	/// </summary>
	private static Ribbon CreateRibbon(int tabCount)
	{
		var ribbon = new Ribbon();
		for (var index = 0; index < tabCount; index++)
			ribbon.Items.Add(new RibbonTabItem { Label = "Tab number " + index, Items = { new RibbonGroup { Label = "Group " + index, Items = { Button("Button " + index) } } } });
		return ribbon;
	}

	/// <summary>
	/// Returns the first and only group of the tab at tabIndex, by casting the ribbon's and the
	/// tab's item lists.
	/// </summary>
	private static RibbonGroup GroupOf(Ribbon ribbon, int tabIndex) => (RibbonGroup)((RibbonTabItem)ribbon.Items[tabIndex]!).Items[0]!;

	private static List<RibbonTabHeader> Headers(Ribbon ribbon) => ribbon.GetVisualDescendants().OfType<RibbonTabHeader>().ToList();

	private static BarMenuItem OpenOptionsMenuItem(Ribbon ribbon, string label)
	{
		// While the ribbon is minimized, the options button shows in the minimized popup
		var popup = ribbon.GetVisualDescendants().OfType<Popup>().Single(p => p.Name == "PART_MinimizedPopup");
		// The button is searched in the ribbon and in the popup's child together. Single requires
		// exactly one match across both, whichever place it is in.
		var optionsButton = ribbon.GetVisualDescendants().Concat(popup.Child!.GetVisualDescendants()).OfType<RibbonOptionsButton>().Single();
		Click(optionsButton);
		Assert.True(optionsButton.IsOpen);
		return optionsButton.Items.OfType<BarMenuItem>().Single(i => i.Label == label);
	}

	[AvaloniaFact]
	public void TabRow_AClickSelectsATab_SelectionBarFollows_WheelSwitchesTabs_HeadersShrinkWhenShort()
	{
		var ribbon = CreateRibbon(6);
		var window = ShowRibbon(ribbon, 1000);
		var headers = Headers(ribbon);
		var selectionBar = ribbon.GetVisualDescendants().OfType<Control>().Single(c => c.Name == "PART_TabSelectionElement");
		// Gives the selection bar's left edge measured from the first header's origin. The InRange
		// checks compare it with a header's Bounds.
		double BarLeft() => selectionBar.TranslatePoint(default, headers[0])!.Value.X;

		// A click selects the tab and shows only its groups
		Click(headers[2]);
		Assert.Equal(2, ribbon.SelectedIndex);
		Assert.True(((RibbonTabItem)ribbon.Items[2]!).IsSelected);
		// A selected header carries the :selected pseudo-class, and the other headers do not.
		Assert.Contains(":selected", headers[2].Classes);
		Assert.DoesNotContain(":selected", headers[0].Classes);
		Assert.True(IsShown(GroupOf(ribbon, 2)));
		Assert.False(IsShown(GroupOf(ribbon, 0)));
		Assert.InRange(BarLeft(), headers[2].Bounds.Left, headers[2].Bounds.Right);
		Assert.True(selectionBar.Bounds.Width > 0);

		// The wheel over the headers moves to the next and previous tabs
		var point = headers[2].TranslatePoint(new Point(5, 5), window)!.Value;
		// A negative vertical wheel delta moves to the next tab (2 to 3), and a positive one moves
		// back (3 to 2).
		window.MouseWheel(point, new Vector(0, -1));
		Dispatcher.UIThread.RunJobs();
		Assert.Equal(3, ribbon.SelectedIndex);
		Assert.InRange(BarLeft(), headers[3].Bounds.Left, headers[3].Bounds.Right);
		window.MouseWheel(point, new Vector(0, 1));
		Dispatcher.UIThread.RunJobs();
		Assert.Equal(2, ribbon.SelectedIndex);
		Assert.True(IsShown(GroupOf(ribbon, 2)));

		// Short of space, the headers shrink and cut their labels short
		var wideWidth = headers[0].Bounds.Width;
		// At 450 pixels wide, all six headers become narrower than they were at 1000 and carry
		// :truncated. Widening the window again removes the class.
		Resize(window, 450);
		Assert.All(headers, h => Assert.True(h.Bounds.Width < wideWidth));
		Assert.All(headers, h => Assert.Contains(":truncated", h.Classes));
		// The selection bar still tracks tab 2 while the headers are shrunk.
		Assert.InRange(BarLeft(), headers[2].Bounds.Left, headers[2].Bounds.Right);
		Resize(window, 1000);
		Assert.All(headers, h => Assert.DoesNotContain(":truncated", h.Classes));
	}

	[AvaloniaFact]
	public void LayoutMode_SwitchesFromTheOptionsMenuAndTheCommand_GroupLabelModeHidesTheLabels()
	{
		var example = new ExampleRibbon();
		var window = ShowRibbon(example.Ribbon, 1100);
		var classicHeight = example.Ribbon.Bounds.Height;
		var clipboardLabel = example.Clipboard.GetVisualDescendants().OfType<TextBlock>().First(t => t.Text == "Clipboard");
		Assert.True(IsShown(clipboardLabel));
		Assert.Equal(VariantSize.Large, example.Paste.VariantSize);

		// Choosing "Simplified Ribbon" sets LayoutMode on the ribbon and its groups. It lowers the
		// ribbon, shrinks Paste below Large, hides the group label and turns Cut's control group
		// horizontal.
		Click(OpenOptionsMenuItem(example.Ribbon, "Simplified Ribbon"));
		Assert.Equal(RibbonLayoutMode.Simplified, example.Ribbon.LayoutMode);
		Assert.Equal(RibbonLayoutMode.Simplified, example.Clipboard.LayoutMode);
		Assert.True(example.Ribbon.Bounds.Height < classicHeight);
		Assert.NotEqual(VariantSize.Large, example.Paste.VariantSize);
		Assert.False(IsShown(clipboardLabel));
		Assert.Equal(Orientation.Horizontal, ((RibbonControlGroup)example.Cut.Parent!).Orientation);

		// SetLayoutModeCommand takes the mode as its parameter. Classic brings back the exact
		// original height, sizes and orientation.
		example.Ribbon.SetLayoutModeCommand.Execute(RibbonLayoutMode.Classic);
		Dispatcher.UIThread.RunJobs();
		Assert.Equal(classicHeight, example.Ribbon.Bounds.Height);
		Assert.Equal(VariantSize.Large, example.Paste.VariantSize);
		Assert.True(IsShown(clipboardLabel));
		Assert.Equal(Orientation.Vertical, ((RibbonControlGroup)example.Cut.Parent!).Orientation);

		// With GroupLabelMode Hidden, group labels disappear while the group's items stay shown.
		example.Ribbon.GroupLabelMode = RibbonGroupLabelMode.Hidden;
		Dispatcher.UIThread.RunJobs();
		Assert.False(IsShown(clipboardLabel));
		Assert.True(IsShown(example.Paste));
	}

	[AvaloniaFact]
	public void Minimize_ShowsOnlyTheTabRow_AClickedTabOpensItsGroupsInAPopup()
	{
		var ribbon = CreateRibbon(3);
		var window = ShowRibbon(ribbon);
		var headers = Headers(ribbon);
		var expandedHeight = ribbon.Bounds.Height;
		var minimizedChanges = 0;
		ribbon.IsMinimizedChanged += (_, _) => minimizedChanges++;

		// A double-click on a header minimizes the ribbon to its tab row
		Click(headers[0], clickCount: 2);
		Assert.True(ribbon.IsMinimized);
		// IsMinimizedChanged is raised once per change: once after minimizing, and twice in total
		// after the restore further on.
		Assert.Equal(1, minimizedChanges);
		Assert.Contains(":minimized", ribbon.Classes);
		// The minimized ribbon is less than half its expanded height, and no group is shown.
		Assert.True(ribbon.Bounds.Height < expandedHeight / 2);
		Assert.False(IsShown(GroupOf(ribbon, 0)));

		// A click on a tab opens its groups in a popup; a click outside closes it
		Click(headers[1]);
		Assert.Equal(1, ribbon.SelectedIndex);
		Assert.True(ribbon.IsMinimizedPopupOpen);
		var popup = ribbon.GetVisualDescendants().OfType<Popup>().Single(p => p.Name == "PART_MinimizedPopup");
		Assert.True(popup.IsOpen);
		Assert.True(IsShown(GroupOf(ribbon, 1)));
		// The group is hosted in the popup: the outermost Border among its ancestors is the
		// popup's child.
		Assert.Same(popup.Child, GroupOf(ribbon, 1).GetVisualAncestors().OfType<Border>().Last());
		// A click on the window's Document border, outside the popup, closes the popup.
		Click(window.GetVisualDescendants().OfType<Border>().Single(b => b.Name == "Document"));
		Assert.False(popup.IsOpen);
		Assert.False(ribbon.IsMinimizedPopupOpen);

		// The options menu, which shows in the popup, and the command restore it
		Click(headers[2]);
		// Header 2 is clicked first so the popup is open; OpenOptionsMenuItem finds the options
		// button there.
		Click(OpenOptionsMenuItem(ribbon, "Always Show Ribbon"));
		Assert.False(ribbon.IsMinimized);
		Assert.Equal(2, minimizedChanges);
		Assert.Equal(expandedHeight, ribbon.Bounds.Height);
		Assert.True(IsShown(GroupOf(ribbon, 2)));
		// SetIsMinimizedCommand takes the new state as its parameter.
		ribbon.SetIsMinimizedCommand.Execute(true);
		Dispatcher.UIThread.RunJobs();
		Assert.True(ribbon.IsMinimized);

		// A double-click on a header of the minimized ribbon restores it
		Click(headers[0], clickCount: 2);
		Assert.False(ribbon.IsMinimized);
		Assert.Equal(expandedHeight, ribbon.Bounds.Height);
	}

	[AvaloniaFact]
	public void Ribbon_CollapsesWhenTheWindowIsTooSmall_AndComesBack()
	{
		var ribbon = CreateRibbon(2);
		var window = ShowRibbon(ribbon);
		var collapsedChanges = 0;
		ribbon.IsCollapsedChanged += (_, _) => collapsedChanges++;
		Assert.False(ribbon.IsCollapsed);

		// At 200 pixels wide the ribbon collapses to zero height with no header shown, and
		// IsCollapsedChanged is raised once. At 800 pixels it comes back.
		Resize(window, 200);
		Assert.True(ribbon.IsCollapsed);
		Assert.Equal(1, collapsedChanges);
		Assert.Equal(0, ribbon.Bounds.Height);
		Assert.DoesNotContain(Headers(ribbon), IsShown);

		Resize(window, 800);
		Assert.False(ribbon.IsCollapsed);
		Assert.Equal(2, collapsedChanges);
		Assert.True(IsShown(GroupOf(ribbon, 0)));

		// A ribbon that may not collapse stays
		ribbon.IsCollapsible = false;
		Resize(window, 200);
		Assert.False(ribbon.IsCollapsed);
		// With IsCollapsible false, the same 200-pixel width leaves the headers shown.
		Assert.True(IsShown(Headers(ribbon)[0]));
	}
}
