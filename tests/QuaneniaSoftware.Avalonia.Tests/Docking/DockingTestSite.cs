/*
 * Builds the shared fixture for the docking tests: a shown 1000×700 headless window whose dock
 * site holds Left, Right and Bottom tool windows around Doc 1 and Doc 2 in tabbed MDI. Tests reach
 * the windows and containers through its properties. They feed mouse and key input through helpers
 * that call Layout afterwards, so dispatcher jobs, render ticks and layout settle before any
 * assertion. Bounds are reported in window coordinates, so tests can compare positions across
 * branches of the tree.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.Tests.Docking;

/// <summary>
/// A window with a dock site as the example lays it out: tool windows left, right and bottom around two documents in tabbed MDI,
/// with hosted floating windows and popups; and the user's mouse and keys on it.
/// </summary>
internal sealed class DockingTestSite
{
	public DockingTestSite()
	{
		this.Left = new ToolWindow { Name = "left", Title = "Left", Content = new TextBox() };
		this.Right = new ToolWindow { Name = "right", Title = "Right", Content = new TextBox() };
		this.Bottom = new ToolWindow { Name = "bottom", Title = "Bottom", Content = new TextBox() };
		this.Doc1 = new DocumentWindow { Name = "doc1", Title = "Doc 1", Content = new TextBox() };
		this.Doc2 = new DocumentWindow { Name = "doc2", Title = "Doc 2", Content = new TextBox() };

		// LeftContainer and MdiHost are kept so tests can reach them; the Bottom and Right
		// containers are reached through their windows.
		this.LeftContainer = new ToolWindowContainer { Windows = { this.Left } };
		this.MdiHost = new TabbedMdiHost { Child = new TabbedMdiContainer { Windows = { this.Doc1, this.Doc2 } } };
		this.Workspace = new Workspace { Content = this.MdiHost };
		// The vertical split stacks the workspace above the Bottom container. The root split left
		// unnamed below lays out Left, this center and Right across the width.
		var center = new SplitContainer { Orientation = Orientation.Vertical, Children = { this.Workspace, new ToolWindowContainer { Windows = { this.Bottom } } } };
		// Hosted floating windows and popups live inside this window's visual tree, where the
		// tests can find and click them. Dock guides appear without an animation.
		this.DockSite = new DockSite
		{
			UseHostedFloatingWindows = true,
			UseHostedPopups = true,
			IsDockGuideAnimationEnabled = false,
			Child = new SplitContainer { Children = { this.LeftContainer, center, new ToolWindowContainer { Windows = { this.Right } } } },
		};
		// Showing the window before the first Layout gives every control real bounds from the
		// start.
		this.Window = new Window { Width = 1000, Height = 700, Content = this.DockSite };
		this.Window.Show();
		this.Layout();
	}

	public ToolWindow Left { get; }
	public ToolWindow Right { get; }
	public ToolWindow Bottom { get; }
	public DocumentWindow Doc1 { get; }
	public DocumentWindow Doc2 { get; }
	public ToolWindowContainer LeftContainer { get; }
	public TabbedMdiHost MdiHost { get; }
	public Workspace Workspace { get; }
	public DockSite DockSite { get; }
	public Window Window { get; }

	/// <summary>
	/// Finds a named template part anywhere below the control. First throws when no such part
	/// exists.
	/// </summary>
	public static T Part<T>(Control control, string name) where T : Control
		=> control.GetVisualDescendants().OfType<T>().First(c => c.Name == name);

	/// <summary>
	/// Locates the tab whose Content is the window in its parent container. It needs the window to
	/// be in a container.
	/// </summary>
	public static DockingWindowContainerTabItem TabOf(DockingWindow window)
		=> window.ParentContainer!.GetVisualDescendants().OfType<DockingWindowContainerTabItem>().First(t => t.Content == window);

	/// <summary>Lets layout, bindings and posted work run.</summary>
	public void Layout()
	{
		// Each pass runs queued dispatcher jobs, ticks the render timer and updates layout.
		// Repeating the pass lets work posted during one pass run in the next.
		for (var i = 0; i < 3; i++)
		{
			Dispatcher.UIThread.RunJobs();
			AvaloniaHeadlessPlatform.ForceRenderTimerTick();
			this.Window.UpdateLayout();
		}
	}

	/// <summary>Runs the dispatcher, timers included, for a while.</summary>
	public void Wait(int milliseconds)
	{
		// MainLoop pumps the dispatcher until the token cancels after the given milliseconds, so
		// timers due in that span fire.
		using (var cts = new CancellationTokenSource(milliseconds))
			Dispatcher.UIThread.MainLoop(cts.Token);
		this.Layout();
	}

	/// <summary>
	/// With no predicate every visual of type T matches. Find throws when nothing matches, while
	/// FindOrNull returns null.
	/// </summary>
	public T Find<T>(Func<T, bool>? predicate = null) where T : Visual
		=> this.Window.GetVisualDescendants().OfType<T>().First(v => predicate?.Invoke(v) ?? true);

	public T? FindOrNull<T>(Func<T, bool>? predicate = null) where T : Visual
		=> this.Window.GetVisualDescendants().OfType<T>().FirstOrDefault(v => predicate?.Invoke(v) ?? true);

	/// <summary>
	/// Converts the visual's own center into window coordinates. .Value throws when the visual
	/// cannot be translated to the window.
	/// </summary>
	public Point Center(Visual visual)
		=> visual.TranslatePoint(new Point(visual.Bounds.Width / 2, visual.Bounds.Height / 2), this.Window)!.Value;

	/// <summary>
	/// Pairs the visual's origin, translated into window coordinates, with its own size.
	/// </summary>
	public Rect BoundsOf(Visual visual) => new(visual.TranslatePoint(default, this.Window)!.Value, visual.Bounds.Size);

	/// <summary>
	/// A press and release at the same point, then Layout, so whatever the click triggers has run.
	/// </summary>
	public void Click(Visual visual, MouseButton button = MouseButton.Left)
	{
		var point = this.Center(visual);
		this.Window.MouseDown(point, button);
		this.Window.MouseUp(point, button);
		this.Layout();
	}

	/// <summary>Presses the mouse at a point and moves it through the points, without releasing it.</summary>
	public void Press(Point from, params Point[] moves)
	{
		// The button stays pressed after the last move, so a drag stays live until Release.
		this.Window.MouseDown(from, MouseButton.Left);
		foreach (var point in moves)
		{
			this.Window.MouseMove(point, RawInputModifiers.LeftMouseButton);
			this.Layout();
		}
	}

	public void MoveTo(Point point)
	{
		this.Window.MouseMove(point, RawInputModifiers.LeftMouseButton);
		this.Layout();
	}

	public void Release(Point point)
	{
		this.Window.MouseUp(point, MouseButton.Left);
		this.Layout();
	}

	public void Key(Key key, RawInputModifiers modifiers = RawInputModifiers.None)
	{
		// The key is pressed and released with no physical key, then Layout runs.
		this.Window.KeyPress(key, modifiers, PhysicalKey.None, null);
		this.Window.KeyRelease(key, modifiers, PhysicalKey.None, null);
		this.Layout();
	}
}
