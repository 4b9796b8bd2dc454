/*
 * Tests Badge and NumericBadge, both alone and attached to a control through BadgeService. An
 * attached badge is placed in the adorner layer above its control, and its Canvas offsets follow
 * the chosen alignment and the control's size. Show hosts content in a 400 × 300 window and runs
 * the dispatcher. Text joins the visible texts in a badge. PixelAt renders a frame and reads one
 * pixel, so the tests can check that the badge is really drawn at a point.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System.Runtime.InteropServices;
using QuaneniaSoftware.UI.Avalonia.Controls;
using Xunit;

namespace QuaneniaSoftware.Tests.Fundamentals;

public class BadgeTests
{
	private static Window Show(Control content)
	{
		var window = new Window { Width = 400, Height = 300, Content = content };
		window.Show();
		Dispatcher.UIThread.RunJobs();
		return window;
	}

	private static string Text(Badge badge)
		=> string.Concat(badge.GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible).Select(t => t.Text));

	/// <summary>
	/// Forces a render tick, then captures the window's frame. It translates the point from the
	/// visual's coordinates to the window and reads 4 bytes at Y × RowBytes + X × 4.
	/// </summary>
	private static Color PixelAt(Window window, Visual visual, Point point)
	{
		AvaloniaHeadlessPlatform.ForceRenderTimerTick();
		Dispatcher.UIThread.RunJobs();
		var at = visual.TranslatePoint(point, window)!.Value;
		using var frame = window.CaptureRenderedFrame()!.Lock();
		var pixel = (uint)Marshal.ReadInt32(frame.Address, (int)at.Y * frame.RowBytes + (int)at.X * 4);
		// In Bgra8888, the little-endian uint already has the 0xAARRGGBB layout that FromUInt32
		// expects. Any other format is read as RGBA, so the bytes are reordered.
		return frame.Format == PixelFormat.Bgra8888 ? Color.FromUInt32(pixel)
			: Color.FromArgb((byte)(pixel >> 24), (byte)pixel, (byte)(pixel >> 8), (byte)(pixel >> 16));
	}

	[AvaloniaFact]
	public void AttachedNumericBadge_IsDrawnAtTheChosenCornerOfTheControlAndFollowsIt()
	{
		var button = new Button { Content = "Inbox", Width = 100, Height = 40, Margin = new Thickness(30, 0, 0, 0), HorizontalAlignment = HorizontalAlignment.Left };
		var badge = new NumericBadge { Count = 5 };
		BadgeService.SetBadge(button, badge);
		var window = Show(new StackPanel { Children = { button } });
		// The badge's direct parent is the adorner element, and that element sits in the
		// AdornerLayer.
		var adorner = badge.GetVisualParent()!;

		Assert.True(badge.IsEffectivelyVisible);
		Assert.Equal("5", Text(badge));
		Assert.Same(button, AdornerLayer.GetAdornedElement(adorner));
		Assert.IsType<AdornerLayer>(adorner.GetVisualParent());

		// By default (CenterRight, CenterTop) the badge starts at the horizontal centre and ends at the vertical centre
		Assert.Equal(50, Canvas.GetLeft(badge));
		Assert.Equal(20 - badge.Bounds.Height, Canvas.GetTop(badge));

		// Outside the control, the badge is drawn (not clipped to the control)
		BadgeService.SetHorizontalAlignment(button, AdornmentHorizontalAlignment.RightOutside);
		BadgeService.SetVerticalAlignment(button, AdornmentVerticalAlignment.Center);
		// RightOutside starts the badge at the button's right edge, x 100.
		Assert.Equal(100, Canvas.GetLeft(badge));
		// A point 3 px inside the badge's left edge at mid-height. Its background colour there
		// shows the badge is not clipped to the button.
		var insideBadge = new Point(100 + 3, 20);
		Assert.Equal(((ISolidColorBrush)badge.Background!).Color, PixelAt(window, button, insideBadge));

		button.Width = 200;
		Dispatcher.UIThread.RunJobs();
		// The badge tracks the button's width: at 200 px its left offset becomes 200.
		Assert.Equal(200, Canvas.GetLeft(badge));

		button.IsVisible = false;
		Dispatcher.UIThread.RunJobs();
		// Hiding the control hides its badge too.
		Assert.False(badge.IsVisible);
	}

	[AvaloniaFact]
	public void AttachedBadge_FollowsItsControlWhenMovedElsewhereAndBack()
	{
		var button = new Button { Content = "Inbox", Width = 100, Height = 40, HorizontalAlignment = HorizontalAlignment.Left };
		var badge = new NumericBadge { Count = 5 };
		BadgeService.SetBadge(button, badge);
		// A panel with its own adorner layer, moved as docking moves a tool window's content
		var panel = new VisualLayerManager { Child = new StackPanel { Margin = new Thickness(0, 20, 0, 0), Children = { button } } };
		var first = new Border { Child = panel };
		var second = new Border();
		var window = Show(new StackPanel { Children = { first, second } });

		// Moves the panel between the two borders three times. Each time the badge must land in
		// the button's current adorner layer and be drawn at its offsets.
		foreach (var (from, to) in new[] { (first, second), (second, first), (first, second) })
		{
			from.Child = null;
			to.Child = panel;
			Dispatcher.UIThread.RunJobs();

			Assert.Same(AdornerLayer.GetAdornerLayer(button), badge.GetVisualParent()!.GetVisualParent());
			var insideBadge = new Point(Canvas.GetLeft(badge) + 3, Canvas.GetTop(badge) + badge.Bounds.Height / 2);
			Assert.Equal(((ISolidColorBrush)badge.Background!).Color, PixelAt(window, button, insideBadge));
		}

		// Into another window, as a floated tool window's content: the badge joins that window's adorner layer
		((StackPanel)panel.Child).Children.Remove(button);
		// Show opens a second window. The badge must move into that window's adorner layer.
		Show(new StackPanel { Children = { button } });
		Assert.Same(AdornerLayer.GetAdornerLayer(button), badge.GetVisualParent()!.GetVisualParent());
	}

	[AvaloniaFact]
	public void NumericBadge_ShowsOverflowTextAndHidesAtZero()
	{
		var badge = new NumericBadge { Count = 150 };
		Show(new StackPanel { Children = { badge } });
		// With the default overflow, 150 is shown as "99+".
		Assert.Equal("99+", Text(badge));

		badge.OverflowCount = 200;
		// 150 does not exceed 200, so the count is shown as it is.
		Assert.Equal("150", Text(badge));

		badge.OverflowCount = 9;
		badge.OverflowStringFormat = "{0} or more";
		badge.Count = 12;
		// 12 exceeds 9, so the format receives the overflow count 9, not the count 12.
		Assert.Equal("9 or more", Text(badge));

		badge.Count = 0;
		Dispatcher.UIThread.RunJobs();
		// A zero count hides the badge unless IsActiveWhenZero is set.
		Assert.False(badge.IsVisible);

		badge.IsActiveWhenZero = true;
		Dispatcher.UIThread.RunJobs();
		Assert.True(badge.IsVisible);
		Assert.Equal("0", Text(badge));
	}

	[AvaloniaFact]
	public void BadgeWithoutContent_IsADotOfDotLength()
	{
		var badge = new Badge { DotLength = 10 };
		Show(new StackPanel { Children = { badge } });

		Assert.Contains(":dot", badge.Classes);
		// Without content the badge gets the :dot class, and its first Border is DotLength square.
		Assert.Equal(new Size(10, 10), badge.GetVisualDescendants().OfType<Border>().First().Bounds.Size);

		badge.Content = "New";
		Dispatcher.UIThread.RunJobs();
		Assert.DoesNotContain(":dot", badge.Classes);
		Assert.Equal("New", Text(badge));
	}
}
