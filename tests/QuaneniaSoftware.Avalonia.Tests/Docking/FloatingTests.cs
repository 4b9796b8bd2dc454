/*
 * Tests floating windows hosted inside the dock site. Windows float by command, by a double click
 * on the title bar, or by dragging a title bar or document tab out. The tests check where each
 * floating window appears. They then drag floating windows over the dock guides to dock them back,
 * cancel with Escape, filter the guides in WindowsDragOver, or drop on a linked dock site. Drags
 * use DockingTestSite.Press, MoveTo and Release, which lay out after every step, so the guides
 * appearing mid-drag can be found and checked.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using Xunit;

namespace QuaneniaSoftware.Tests.Docking;

/// <summary>
/// Floating windows hosted in the dock site, dragged with the mouse and docked back with the dock guides.
/// </summary>
public class FloatingTests
{
	private static Control TitleBar(DockingTestSite site, DockingWindow window)
		=> DockingTestSite.Part<Control>(window.ParentContainer!, "PART_TitleBar");

	/// <summary>
	/// The floating window holding a window is a visible FloatingWindowControl among that window's
	/// visual ancestors. The result is null when the window is not floating.
	/// </summary>
	private static FloatingWindowControl? FloatingWindowOf(DockingTestSite site, DockingWindow window)
		=> site.Window.GetVisualDescendants().OfType<FloatingWindowControl>().FirstOrDefault(f => f.IsVisible && window.GetVisualAncestors().Contains(f));

	/// <summary>Drags the title bar of a window's container from its center by the offsets, leaving the button pressed.</summary>
	private static Point DragTitleBar(DockingTestSite site, DockingWindow window, params Point[] offsets)
	{
		// Offsets are relative to the title bar's center. The last offset gives the returned
		// point, so at least one offset is needed.
		var start = site.Center(TitleBar(site, window));
		site.Press(start, offsets.Select(o => start + o).ToArray());
		return start + offsets[^1];
	}

	[AvaloniaFact]
	public void FloatCommand_FloatsTheWindowInTheDockSite_AndDockCommandPutsItBack()
	{
		var site = new DockingTestSite();
		var bounds = site.BoundsOf(site.Left);
		// The handler fixes the size of the floating window that is about to open, which the size
		// check below relies on.
		site.DockSite.FloatingWindowOpening += (_, e) => e.Size = new Size(320, 240);

		site.Left.FloatCommand.Execute(null);
		site.Layout();
		var floatingWindow = FloatingWindowOf(site, site.Left);
		Assert.NotNull(floatingWindow);
		Assert.True(site.Left.IsFloating);
		// Because floating windows are hosted, the floating window must lie within the dock site's
		// own area.
		Assert.True(new Rect(site.DockSite.Bounds.Size).Contains(site.BoundsOf(floatingWindow!)));
		Assert.Equal(new Size(320, 240), floatingWindow!.Bounds.Size);
		Assert.Equal("Left", floatingWindow.Title);
		Assert.True(site.Left.IsEffectivelyVisible);

		site.Left.DockCommand.Execute(null);
		site.Layout();
		Assert.False(site.Left.IsFloating);
		Assert.Null(FloatingWindowOf(site, site.Left));
		// Docking back restores exactly the bounds the window had before it floated.
		Assert.Equal(bounds, site.BoundsOf(site.Left));
	}

	[AvaloniaFact]
	public void DoubleClickingTheTitleBar_FloatsTheWindow_AndClosingItClosesTheFloatingWindow()
	{
		var site = new DockingTestSite();
		var titleBar = site.Center(TitleBar(site, site.Left));

		// The Click is the first press; the press and release that follow at the same point make
		// it a double click.
		site.Click(TitleBar(site, site.Left));
		site.Window.MouseDown(titleBar, MouseButton.Left);
		site.Window.MouseUp(titleBar, MouseButton.Left);
		site.Layout();
		Assert.True(site.Left.IsFloating);
		Assert.NotNull(FloatingWindowOf(site, site.Left));

		site.Left.Close();
		site.Layout();
		Assert.False(site.Left.IsOpen);
		// Closing the window also hides its floating window.
		Assert.DoesNotContain(site.Window.GetVisualDescendants().OfType<FloatingWindowControl>(), f => f.IsVisible);

		site.Left.Open();
		site.Layout();
		// Reopening brings the window back in its last state, floating.
		Assert.True(site.Left.IsFloating);
	}

	[AvaloniaFact]
	public void DraggingTheTitleBarOut_FloatsTheWindowWhereItIsDropped()
	{
		var site = new DockingTestSite();

		// A short move starts the drag, and the far one carries the title bar out of the dock
		// site's panes before the drop.
		var drop = DragTitleBar(site, site.Left, new Point(30, 10), new Point(400, 200));
		site.Release(drop);

		var floatingWindow = FloatingWindowOf(site, site.Left);
		Assert.NotNull(floatingWindow);
		// The new floating window must cover the point where the mouse was released.
		Assert.True(site.BoundsOf(floatingWindow!).Contains(drop), $"{site.BoundsOf(floatingWindow!)} {drop}");
	}

	[AvaloniaFact]
	public void DraggingAFloatingWindow_ShowsTheDockGuides_AndDroppingOnAGuideDocksIt()
	{
		var site = new DockingTestSite();
		var events = new List<string>();
		site.DockSite.WindowsDragging += (_, e) => events.Add("dragging " + string.Join(",", e.Windows.Select(w => w.Title)));
		site.DockSite.WindowsDragOver += (_, e) => { if (!events.Contains("over")) events.Add("over"); };
		site.DockSite.WindowsDragged += (_, e) => events.Add("dragged " + string.Join(",", e.Windows.Select(w => w.Title)));
		site.Left.Float();
		site.Layout();

		var start = site.Center(TitleBar(site, site.Left));
		// Two small moves start dragging the floating window, which shows the dock guides.
		site.Press(start, start + new Point(10, 10), start + new Point(20, 20));
		var rightGuide = site.Find<DockGuideOuterRight>(g => g.IsEffectivelyVisible);
		site.MoveTo(site.Center(rightGuide));
		Assert.True(rightGuide.IsSelected);
		// While a guide is selected, a dock preview with a geometry shows where the drop would go.
		Assert.Contains(site.Window.GetVisualDescendants().OfType<DockPreview>(), p => p.Geometry != null);
		site.Release(site.Center(rightGuide));

		Assert.False(site.Left.IsFloating);
		// Dropping on the outer right guide docks Left at the window's right edge, within 10
		// units.
		Assert.True(site.BoundsOf(site.Left).Right > site.Window.Bounds.Width - 10);
		Assert.Empty(site.Window.GetVisualDescendants().OfType<DockGuideBase>());
		// The drag-over handler records "over" only once, so the list holds exactly one entry for
		// each stage of the drag.
		Assert.Equal(new[] { "dragging Left", "over", "dragged Left" }, events);
	}

	[AvaloniaFact]
	public void Esc_CancelsTheDrag_AndTheLayoutStaysAsItWas()
	{
		var site = new DockingTestSite();
		var layout = site.DockSite.ToHierarchyString();

		var point = DragTitleBar(site, site.Left, new Point(30, 10), new Point(600, 300));
		Assert.NotEmpty(site.Window.GetVisualDescendants().OfType<DockGuideBase>());
		// Escape cancels the drag while the button is still held, so the later release docks and
		// floats nothing.
		site.Key(Key.Escape);
		site.Release(point);

		Assert.Empty(site.Window.GetVisualDescendants().OfType<DockGuideBase>());
		Assert.DoesNotContain(site.Window.GetVisualDescendants().OfType<FloatingWindowControl>(), f => f.IsVisible);
		// The hierarchy string, sizes included, matches the one taken before the drag.
		Assert.Equal(layout, site.DockSite.ToHierarchyString());
	}

	[AvaloniaFact]
	public void DraggingADocumentTabOut_FloatsTheDocument()
	{
		var site = new DockingTestSite();
		var tab = DockingTestSite.TabOf(site.Doc2);
		var workspace = site.BoundsOf(site.Workspace);
		var start = site.Center(tab);
		// The drop point lies inside the workspace, 20 right and 80 down from its top-left corner.
		var drop = workspace.TopLeft + new Point(20, 80);

		// The first move goes 30 down from the tab's center, pulling the tab off the strip before
		// it moves to the drop point.
		site.Press(start, start + new Point(0, 30), drop);
		site.Release(drop);

		Assert.True(site.Doc2.IsFloating);
		Assert.True(site.Doc1.IsOpen && !site.Doc1.IsFloating);
		Assert.NotNull(FloatingWindowOf(site, site.Doc2));
	}

	[AvaloniaFact]
	public void DockingAtANewOuterSide_KeepsTheMdiKindAndTheFloatingDocument()
	{
		var site = new DockingTestSite();
		var kinds = new List<MdiKind>();
		// Every MdiKind change is recorded, so an empty list means the kind never changed.
		site.DockSite.MdiKindChanged += (_, _) => kinds.Add(site.DockSite.MdiKind);
		site.Doc1.Float();
		site.Layout();

		// The horizontal root split is nested in a new vertical one
		site.Right.Dock(site.DockSite.PrimaryDockHost!, Dock.Top);
		site.Layout();

		Assert.Equal(MdiKind.Tabbed, site.DockSite.MdiKind);
		Assert.Empty(kinds);
		Assert.True(site.DockSite.CascadeDocumentsCommand.CanExecute(null));
		Assert.True(site.Doc1.IsFloating);
		Assert.NotNull(FloatingWindowOf(site, site.Doc1));
	}

	[AvaloniaFact]
	public void WindowsDragOver_DecidesWhichDockGuidesShow()
	{
		var site = new DockingTestSite();
		// The &= can only remove guide kinds, leaving outer left and center where they were
		// allowed.
		site.DockSite.WindowsDragOver += (_, e) => e.AllowedDockGuideKinds &= DockGuideKinds.OuterLeft | DockGuideKinds.Center;

		// The Bottom pane's title bar is dragged up and left, far enough that the guides show.
		DragTitleBar(site, site.Bottom, new Point(30, -10), new Point(-200, -400));

		var guides = site.Window.GetVisualDescendants().OfType<DockGuideBase>().Where(g => g.IsEffectivelyVisible).ToList();
		Assert.Contains(guides, g => g is DockGuideOuterLeft);
		Assert.Contains(guides, g => g is DockGuideCenter);
		Assert.DoesNotContain(guides, g => g is DockGuideOuterRight || g is DockGuideOuterTop || g is DockGuideOuterBottom || g is DockGuideInnerLeft);
	}

	[AvaloniaFact]
	public void DroppingOnALinkedDockSite_MovesTheWindowToIt()
	{
		var site = new DockingTestSite();
		// The second site has only a workspace with an empty tabbed MDI host, so docking there
		// creates its first tool pane.
		var other = new DockSite { UseHostedFloatingWindows = true, IsDockGuideAnimationEnabled = false, Child = new Workspace { Content = new TabbedMdiHost() } };
		var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*") };
		// The two sites sit side by side in a two-column grid, each taking half of the window.
		site.Window.Content = grid;
		grid.Children.Add(site.DockSite);
		Grid.SetColumn(other, 1);
		grid.Children.Add(other);
		// Linking lets a drag from this site show guides on the other site and drop there.
		site.DockSite.LinkDockSite(other);
		site.Left.Float();
		site.Layout();

		var start = site.Center(TitleBar(site, site.Left));
		// Moving over the other site's center shows its guides, which are then looked up inside
		// that site.
		site.Press(start, start + new Point(-10, 10), site.Center(other));
		var rightGuide = other.GetVisualDescendants().OfType<DockGuideOuterRight>().First(g => g.IsEffectivelyVisible);
		site.MoveTo(site.Center(rightGuide));
		site.Release(site.Center(rightGuide));

		// The drop moves the window's registration to the other site and places it in that site's
		// primary dock host. No floating dock host is left on this site.
		Assert.Contains(site.Left, other.ToolWindows);
		Assert.DoesNotContain(site.Left, site.DockSite.ToolWindows);
		Assert.Same(other.PrimaryDockHost, site.Left.DockHost);
		Assert.Empty(site.DockSite.FloatingDockHosts);
	}
}
