/*
 * Headless Avalonia tests check how a tool bar moves commands into an overflow menu when its
 * window narrows and back when it widens. They also check that a separator at the cut is hidden,
 * that separators become horizontal lines in a vertical bar, and that popup buttons are forced
 * small. Most tests build the same bar, show it, resize the window and flush the dispatcher before
 * asserting. Whether an item has overflowed is read from its visual parent.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using Xunit;
using static QuaneniaSoftware.Tests.Bars.BarsTestHelper;

namespace QuaneniaSoftware.Tests.Bars;

public class StandaloneToolBarTests
{
	/// <summary>
	/// Buttons 0–2 come before the separator and 3–5 after it, so index 2 is the last item before
	/// the cut and index 3 the first one after it.
	/// </summary>
	private static StandaloneToolBar CreateToolBar(out BarButton[] buttons, out BarSeparator separator)
	{
		buttons = Enumerable.Range(1, 6).Select(i => new BarButton { Label = "Command " + i }).ToArray();
		separator = new BarSeparator();
		var toolBar = new StandaloneToolBar { HorizontalAlignment = HorizontalAlignment.Left };
		foreach (var button in buttons.Take(3))
			toolBar.Items.Add(button);
		toolBar.Items.Add(separator);
		foreach (var button in buttons.Skip(3))
			toolBar.Items.Add(button);
		return toolBar;
	}

	private static bool IsInOverflowPanel(Control item) => item.GetVisualParent() is StandaloneToolBarOverflowPanel;

	[AvaloniaFact]
	public void ItemsThatDoNotFit_MoveToTheOverflowMenu_AndComeBackWhenWidened()
	{
		var toolBar = CreateToolBar(out var buttons, out _);
		var window = Show(toolBar, width: 1000);
		Assert.False(toolBar.IsOverflowed);
		Assert.All(buttons, b => Assert.False(IsInOverflowPanel(b)));
		// While everything fits, the overflow button must not take clicks.
		Assert.False(Part<StandaloneToolBarOverflowButton>(toolBar, "PART_OverflowButton").IsHitTestVisible);

		// Forty pixels past the third button leaves no room for the separator and the later
		// buttons, so button 5 must overflow while button 0 stays.
		window.Width = buttons[2].Bounds.Right + 40;
		// Resizing only schedules layout, so pending jobs are run to let the overflow state settle
		// before the asserts.
		Dispatcher.UIThread.RunJobs();

		Assert.True(toolBar.IsOverflowed);
		Assert.False(IsInOverflowPanel(buttons[0]));
		Assert.True(IsInOverflowPanel(buttons[5]));
		var overflowButton = Part<StandaloneToolBarOverflowButton>(toolBar, "PART_OverflowButton");
		Click(overflowButton);
		Assert.True(overflowButton.Flyout!.IsOpen);
		Assert.True(buttons[5].IsEffectivelyVisible);

		Click(buttons[5]);
		// Invoking a command from the overflow menu closes the menu.
		Assert.False(overflowButton.Flyout.IsOpen);

		window.Width = 1000;
		Dispatcher.UIThread.RunJobs();

		Assert.False(toolBar.IsOverflowed);
		Assert.All(buttons, b => Assert.False(IsInOverflowPanel(b)));
	}

	[AvaloniaFact]
	public void ASeparatorAtTheCut_IsHidden()
	{
		var toolBar = CreateToolBar(out var buttons, out var separator);
		var window = Show(toolBar, width: 1000);
		Assert.True(separator.Bounds.Width > 0);

		// Room for the three buttons before the separator, but not for the one after it
		window.Width = buttons[2].Bounds.Right + separator.Bounds.Width + 40;
		Dispatcher.UIThread.RunJobs();

		Assert.True(toolBar.IsOverflowed);
		Assert.False(IsInOverflowPanel(buttons[2]));
		Assert.True(IsInOverflowPanel(buttons[3]));
		// The separator collapses to zero width rather than trailing the last visible button.
		Assert.Equal(0, separator.Bounds.Width);
	}

	[AvaloniaFact]
	public void InAVerticalToolBar_ASeparatorIsAHorizontalLine()
	{
		var toolBar = CreateToolBar(out var buttons, out var separator);
		toolBar.Orientation = Orientation.Vertical;
		Show(toolBar, height: 600);

		Assert.False(IsInOverflowPanel(buttons[3]));
		var line = Part<Border>(separator, "PART_Line");
		// In vertical orientation the separator's line is one pixel tall and spans the bar's
		// width.
		Assert.Equal(1, line.Bounds.Height);
		Assert.True(line.Bounds.Width > 1);
	}

	[AvaloniaFact]
	public void PopupButtonsInAToolBar_AreSmallAndVisible_AndOpenTheirMenu()
	{
		var popup = new BarPopupButton { Label = "Paste", VariantSize = VariantSize.Large, Items = { new BarMenuItem { Label = "Paste Special" } } };
		var toolBar = new StandaloneToolBar { Items = { new BarButton { Label = "Cut" }, popup } };
		Show(toolBar);

		// The explicit Large size is overridden to Small inside the tool bar.
		Assert.Equal(VariantSize.Small, popup.VariantSize);
		Assert.True(popup.IsEffectivelyVisible);
		Click(popup);
		Assert.True(popup.IsOpen);
	}
}
