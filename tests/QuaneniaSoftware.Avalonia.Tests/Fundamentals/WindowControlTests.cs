/*
 * Tests the in-app window control, both on a canvas and inside an overlay host. The tests cover
 * moving it by its title bar, resizing it by its edges, and the minimum size that keeps the title
 * bar usable. They also cover the maximize, restore, minimize and close buttons with their events,
 * cancelled closing and reopening, and how the host centres or fills the control. Positions are
 * worked out in window coordinates, starting from the rectangle (40, 30, 300, 200) set by
 * ShowInCanvas or from the 900 by 700 window that the host tests assume.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using Xunit;
using static QuaneniaSoftware.Tests.Fundamentals.PromptTestHelper;

namespace QuaneniaSoftware.Tests.Fundamentals {

	/// <summary>
	/// The in-app window and the overlay host that floats it over a window, used as a program uses them.
	/// </summary>
	public class WindowControlTests {

		/// <summary>
		/// On a Canvas, Left and Top set the control's position, so its bounds start at (40, 30)
		/// with a size of 300 by 200.
		/// </summary>
		private static (Window Window, WindowControl WindowControl) ShowInCanvas() {
			var windowControl = new WindowControl { Title = "Tool", Left = 40, Top = 30, Width = 300, Height = 200, Content = new TextBlock { Text = "Body" } };
			var window = ShowWindow(new Canvas { Children = { windowControl } });
			return (window, windowControl);
		}

		/// <summary>
		/// Finds a caption button by its template part name; Single throws if there is none or more
		/// than one.
		/// </summary>
		private static Button CaptionButton(WindowControl windowControl, string name) =>
			windowControl.GetVisualDescendants().OfType<Button>().Single(b => b.Name == name);

		[AvaloniaFact]
		public void WindowControl_StandsAtItsLeftAndTop_MovesByItsTitleBar_AndResizesByItsEdges() {
			var (window, windowControl) = ShowInCanvas();
			var events = new List<string>();
			windowControl.DragMoved += (_, _) => events.Add("moved");
			windowControl.DragResized += (_, _) => events.Add("resized");

			Assert.Equal(new Rect(40, 30, 300, 200), windowControl.Bounds);
			Assert.Contains("Tool", Texts(windowControl));

			var titleBar = windowControl.GetVisualDescendants().OfType<ChromedTitleBar>().Single();
			// Grabs the title bar 20 px in from its left edge, halfway down.
			var grip = titleBar.TranslatePoint(new Point(20, titleBar.Bounds.Height / 2), window)!.Value;
			Drag(window, grip, grip + new Point(50, 20));
			// Dragging by (50, 20) moves the top-left corner from (40, 30) to (90, 50) without
			// changing the size.
			Assert.Equal(new Rect(90, 50, 300, 200), windowControl.Bounds);

			// This point lies 2 px inside the right edge at mid-height: x = 90 + 300 - 2 = 388 and
			// y = 50 + 100 = 150. Dragging it 60 px to the right widens the control from 300 to
			// 360.
			var rightEdge = new Point(90 + 300 - 2, 50 + 100);
			Drag(window, rightEdge, rightEdge + new Point(60, 0));
			Assert.Equal(new Rect(90, 50, 360, 200), windowControl.Bounds);

			// The top edge lies over the title bar: it resizes, it does not move
			var topEdge = new Point(90 + 180, 50 + 2);
			// Dragging the top edge up by 30 moves the top from 50 to 20 and grows the height from
			// 200 to 230, so the bottom stays at 250.
			Drag(window, topEdge, topEdge - new Point(0, 30));
			Assert.Equal(new Rect(90, 20, 360, 230), windowControl.Bounds);
			// A move and each resize raise their own event, once per drag.
			Assert.Equal(new[] { "moved", "resized", "resized" }, events);
		}

		[AvaloniaFact]
		public void DragResize_PastTheOppositeEdges_StopsWhereTheTitleBarStillFits() {
			var (window, windowControl) = ShowInCanvas();

			var bottomRight = new Point(40 + 300 - 2, 30 + 200 - 2);
			// Dragging the bottom-right corner 400 px left and 300 px up would give a negative
			// size, so the resize stops at 160 by 34 instead.
			Drag(window, bottomRight, bottomRight - new Point(400, 300));

			Assert.Equal(new Rect(40, 30, 160, 34), windowControl.Bounds);
			var closeButton = CaptionButton(windowControl, "PART_CloseButton");
			// The close button's bottom-right corner still lies within the shrunken bounds, and
			// clicking the button still closes the control.
			Assert.True(windowControl.Bounds.Contains(closeButton.TranslatePoint(new Point(closeButton.Bounds.Width, closeButton.Bounds.Height), window)!.Value));
			Click(window, closeButton);
			Assert.False(windowControl.IsVisible);
		}

		[AvaloniaFact]
		public void CaptionButtons_MaximizeRestoreMinimizeAndClose_TheWindowControl() {
			var (window, windowControl) = ShowInCanvas();
			var events = new List<string>();
			windowControl.StateChanged += (_, _) => events.Add(windowControl.WindowState.ToString());
			windowControl.Closing += (_, _) => events.Add("closing");
			windowControl.Closed += (_, _) => events.Add("closed");

			Click(window, CaptionButton(windowControl, "PART_MaximizeButton"));
			Assert.Contains(":maximized", windowControl.Classes);
			Click(window, CaptionButton(windowControl, "PART_RestoreButton"));
			// Restoring brings back the bounds from before the control was maximized.
			Assert.Equal(new Rect(40, 30, 300, 200), windowControl.Bounds);
			Click(window, CaptionButton(windowControl, "PART_MinimizeButton"));
			Assert.Equal(WindowControl.MinimizedWidth, windowControl.Bounds.Width);
			// When minimized, the control takes MinimizedWidth and no longer shows its content.
			Assert.DoesNotContain("Body", Texts(windowControl));

			Click(window, CaptionButton(windowControl, "PART_CloseButton"));
			Assert.False(windowControl.IsVisible);
			// StateChanged fires for each of the three state changes, then Closing and Closed fire
			// in that order.
			Assert.Equal(new[] { "Maximized", "Normal", "Minimized", "closing", "closed" }, events);
		}

		[AvaloniaFact]
		public void Close_CanBeCancelled_AndShowOpensAClosedWindowControlAgain() {
			var (_, windowControl) = ShowInCanvas();
			var opened = 0;
			windowControl.Opened += (_, _) => opened++;
			// CanResize serves here only as a switch that the test flips to refuse or allow the
			// close.
			windowControl.Closing += (_, e) => e.Cancel = !windowControl.CanResize;

			windowControl.CanResize = false;
			windowControl.Close();
			Assert.True(windowControl.IsVisible);

			windowControl.CanResize = true;
			windowControl.Close();
			Assert.False(windowControl.IsVisible);

			windowControl.Show();
			Assert.True(windowControl.IsVisible);
			// Opened is counted once, for the reopening after the close.
			Assert.Equal(1, opened);
		}

		[AvaloniaFact]
		public void OverlayHost_CentresItsWindowControl_UntilTheUserMovesIt() {
			var host = new WindowControlOverlayHost { Content = new Border { Width = 200, Height = 100 } };
			var window = ShowWindow(host);
			var windowControl = host.GetVisualDescendants().OfType<WindowControl>().Single();
			var size = windowControl.Bounds.Size;

			// The host centres the control in the 900 by 700 window, at ((900 - width) / 2, (700 -
			// height) / 2).
			Assert.Equal(new Point((900 - size.Width) / 2, (700 - size.Height) / 2), windowControl.Bounds.Position);

			var titleBar = windowControl.GetVisualDescendants().OfType<ChromedTitleBar>().Single();
			var grip = titleBar.TranslatePoint(new Point(20, titleBar.Bounds.Height / 2), window)!.Value;
			// After the user drags the control 100 px left and 100 px up, widening the window to
			// 1000 leaves it at the dragged position instead of re-centring it.
			Drag(window, grip, grip - new Point(100, 100));
			window.Width = 1000;
			Settle();

			Assert.Equal(new Point((900 - size.Width) / 2 - 100, (700 - size.Height) / 2 - 100), windowControl.Bounds.Position);
		}

		[AvaloniaFact]
		public void OverlayHost_KeepsAMaximizedWindowControlFilling_TheResizedWindow() {
			var host = new WindowControlOverlayHost { Content = new Border { Width = 200, Height = 100 } };
			var window = ShowWindow(host);
			var windowControl = host.GetVisualDescendants().OfType<WindowControl>().Single();

			Click(window, CaptionButton(windowControl, "PART_MaximizeButton"));
			// When maximized, the control fills the whole 900 by 700 window, and it follows the
			// window when that is resized to 600 by 500.
			Assert.Equal(new Rect(0, 0, 900, 700), windowControl.Bounds);

			window.Width = 600;
			window.Height = 500;
			Settle();
			Assert.Equal(new Rect(0, 0, 600, 500), windowControl.Bounds);
		}

	}

}
