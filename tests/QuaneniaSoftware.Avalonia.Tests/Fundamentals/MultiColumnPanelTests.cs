/*
 * Tests how MultiColumnPanel splits its children into columns. Show adds one Border per given
 * height and places the panel in a StackPanel inside a 400 px wide window. Bounds returns each
 * child's final rectangle. The tests check column widths, the spacing between columns, balanced
 * filling, and the limits that MinColumnWidth and CanRemoveEmptyColumns set on the column count.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Layout;
using Avalonia.Threading;
using QuaneniaSoftware.UI.Avalonia.Controls;
using Xunit;

namespace QuaneniaSoftware.Tests.Fundamentals;

public class MultiColumnPanelTests
{
	private static MultiColumnPanel Show(MultiColumnPanel panel, params double[] heights)
	{
		foreach (var height in heights)
			panel.Children.Add(new Border { Height = height });
		// Inside a vertical StackPanel the panel is not limited in height, so its height is the
		// height it measured for itself.
		var window = new Window { Width = 400, Height = 600, Content = new StackPanel { Children = { panel } } };
		window.Show();
		Dispatcher.UIThread.RunJobs();
		return panel;
	}

	private static Rect[] Bounds(Panel panel) => panel.Children.Select(c => c.Bounds).ToArray();

	[AvaloniaFact]
	public void Children_FlowIntoBalancedColumns()
	{
		var panel = Show(new MultiColumnPanel { HorizontalSpacing = 20, VerticalSpacing = 10 }, 40, 40, 40, 40);
		var bounds = Bounds(panel);

		// Two columns of 190 each, two children in each, and the panel as tall as one column
		Assert.Equal(new Rect(0, 0, 190, 40), bounds[0]);
		// Second child: 40 px tall plus 10 px spacing, so it starts at y 50.
		Assert.Equal(new Rect(0, 50, 190, 40), bounds[1]);
		// (400 - 20) / 2 = 190 px per column, so the second column starts at 190 + 20 = 210.
		Assert.Equal(new Rect(210, 0, 190, 40), bounds[2]);
		Assert.Equal(new Rect(210, 50, 190, 40), bounds[3]);
		// Two children and one gap: 40 + 10 + 40 = 90.
		Assert.Equal(90, panel.Bounds.Height);
	}

	[AvaloniaFact]
	public void ATallChild_GetsAColumnOfItsOwn()
	{
		// With no spacing the columns are 200 wide. The 120 px child is taller than the other
		// three together (90 px).
		var bounds = Bounds(Show(new MultiColumnPanel(), 120, 30, 30, 30));

		Assert.Equal(0, bounds[0].X);
		Assert.All(bounds.Skip(1), b => Assert.Equal(200, b.X));
	}

	[AvaloniaFact]
	public void ColumnCount_IsLimitedByMinColumnWidthAndByEmptyColumns()
	{
		var narrow = Bounds(Show(new MultiColumnPanel { MaxColumnCount = 3, MinColumnWidth = 150 }, 20, 20, 20, 20));
		// Three columns would be 133 px each, below the 150 minimum, so only two columns of 200
		// are used.
		Assert.All(narrow, b => Assert.Equal(200, b.Width));

		var single = Bounds(Show(new MultiColumnPanel { MaxColumnCount = 3, CanRemoveEmptyColumns = true }, 20));
		// One child leaves two of the three columns empty. Removing them gives the child the full
		// 400 px.
		Assert.Equal(new Rect(0, 0, 400, 20), single[0]);
	}
}
