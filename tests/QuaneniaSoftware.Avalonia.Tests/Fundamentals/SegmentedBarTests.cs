/*
 * Exercises the segmented bar through its three segments, Day, Week and Month. The tests cover
 * selecting by mouse click, touch tap and arrow keys, scrolling a bar too narrow for its segments,
 * and the highlight that follows the selected segment. Show builds and lays out the bar with
 * animation turned off, so each check can read final bounds as soon as the dispatcher jobs have
 * run. Touch raises pointer events directly on a segment instead of going through the window.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls;
using Xunit;

namespace QuaneniaSoftware.Tests.Fundamentals;

public class SegmentedBarTests
{
	private static (Window, SegmentedBar) Show(bool wrapSelection = false)
	{
		var bar = new SegmentedBar { IsAnimationEnabled = false, WrapSelection = wrapSelection, ItemsSource = new[] { "Day", "Week", "Month" } };
		var window = new Window { Width = 400, Height = 200, Content = bar };
		window.Show();
		// Running the queued jobs applies templates and layout, so the segment containers and
		// their bounds exist by the time the test reads them.
		Dispatcher.UIThread.RunJobs();
		return (window, bar);
	}

	private static Point Center(Control control, Window window)
		=> control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;

	/// <summary>
	/// The highlight is the template part PART_SelectionPresenter, and First throws if the template
	/// lacks it.
	/// </summary>
	private static Control Highlight(SegmentedBar bar)
		=> bar.GetVisualDescendants().OfType<Control>().First(c => c.Name == "PART_SelectionPresenter");

	// A touch press and release on a segment, as the input system routes them
	private static void Touch(Window window, Control target, Point down, Point up)
	{
		// A fresh pointer id for each touch keeps every press and release pair apart from earlier
		// ones.
		var pointer = new Pointer(Pointer.GetNextFreeId(), PointerType.Touch, true);
		target.RaiseEvent(new PointerPressedEventArgs(target, pointer, window, down, 0,
			new PointerPointProperties(RawInputModifiers.LeftMouseButton, PointerUpdateKind.LeftButtonPressed), KeyModifiers.None));
		target.RaiseEvent(new PointerReleasedEventArgs(target, pointer, window, up, 0,
			new PointerPointProperties(RawInputModifiers.None, PointerUpdateKind.LeftButtonReleased), KeyModifiers.None, MouseButton.Left));
		Dispatcher.UIThread.RunJobs();
	}

	[AvaloniaFact]
	public void ClickingASegment_SelectsItAndMovesTheHighlightToIt()
	{
		var (window, bar) = Show();
		var month = (SegmentedBarItem)bar.ContainerFromIndex(2)!;

		Assert.Equal(0, bar.SelectedIndex);
		// Selection starts at the first segment, and the highlight already has that segment's
		// size.
		Assert.Equal(bar.ContainerFromIndex(0)!.Bounds.Size, Highlight(bar).Bounds.Size);

		var point = Center(month, window);
		window.MouseDown(point, MouseButton.Left);
		window.MouseUp(point, MouseButton.Left);
		Dispatcher.UIThread.RunJobs();

		Assert.Equal(2, bar.SelectedIndex);
		Assert.True(month.IsSelected);
		Assert.Contains(":selected", month.Classes);
		Assert.Equal(month.Bounds.Size, Highlight(bar).Bounds.Size);
		// Comparing the top-left corners in window coordinates shows that the highlight sits
		// exactly on Month.
		Assert.Equal(month.TranslatePoint(default, window), Highlight(bar).TranslatePoint(default, window));
	}

	[AvaloniaFact]
	public void NarrowBar_ScrollsToItsHiddenSegments()
	{
		var (window, bar) = Show();
		// At a width of 100 the three segments no longer fit, so Month is scrolled out of view and
		// the forward scroll button appears.
		bar.Width = 100;
		Dispatcher.UIThread.RunJobs();
		var month = (SegmentedBarItem)bar.ContainerFromIndex(2)!;
		var forward = bar.GetVisualDescendants().OfType<RepeatButton>().Single(b => b.Name == "PART_ScrollForwardButton");

		Assert.False(ScrollableOverflowPresenter.IsDescendantVisibleWithin(month));
		// The loop clicks forward until the button hides at the end of the scroll range, and the
		// cap of ten clicks keeps it from running on if the button never hides.
		for (var i = 0; (i < 10) && forward.IsVisible; i++)
		{
			window.MouseDown(Center(forward, window), MouseButton.Left);
			window.MouseUp(Center(forward, window), MouseButton.Left);
			Dispatcher.UIThread.RunJobs();
		}
		Assert.True(ScrollableOverflowPresenter.IsDescendantVisibleWithin(month));

		window.MouseDown(Center(month, window), MouseButton.Left);
		window.MouseUp(Center(month, window), MouseButton.Left);
		Dispatcher.UIThread.RunJobs();
		Assert.Equal(2, bar.SelectedIndex);
	}

	[AvaloniaFact]
	public void TouchTap_SelectsTheSegment_ButATouchThatMovesDoesNot()
	{
		var (window, bar) = Show();
		var item = bar.ContainerFromIndex(1)!;
		var week = Center(item, window);

		// Releasing 20 px to the right of the press does not count as a tap, while releasing 1 px
		// off in each direction does.
		Touch(window, item, week, week + new Point(20, 0));
		Assert.Equal(0, bar.SelectedIndex);

		Touch(window, item, week, week + new Point(1, 1));
		Assert.Equal(1, bar.SelectedIndex);
	}

	[AvaloniaFact]
	public void ArrowKeys_MoveTheSelection_WrappingOnlyWhenAllowed()
	{
		var (window, bar) = Show();
		bar.ContainerFromIndex(0)!.Focus();

		window.KeyPress(Key.Right, RawInputModifiers.None);
		window.KeyPress(Key.Right, RawInputModifiers.None);
		Assert.Equal(2, bar.SelectedIndex);
		// Without wrapping, Right on the last segment leaves the selection at 2.
		window.KeyPress(Key.Right, RawInputModifiers.None);
		Assert.Equal(2, bar.SelectedIndex);
		window.KeyPress(Key.Left, RawInputModifiers.None);
		Assert.Equal(1, bar.SelectedIndex);

		var (wrapWindow, wrapBar) = Show(wrapSelection: true);
		wrapBar.ContainerFromIndex(0)!.Focus();
		// With WrapSelection, Left on the first segment moves the selection to the last one.
		wrapWindow.KeyPress(Key.Left, RawInputModifiers.None);
		Assert.Equal(2, wrapBar.SelectedIndex);
	}
}
