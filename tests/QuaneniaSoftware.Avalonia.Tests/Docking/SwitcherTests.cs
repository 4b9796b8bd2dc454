/*
 * Tests the Ctrl+Tab switcher of a DockingTestSite by sending key presses to the site's window.
 * SiteWithHistory activates three windows in a known order, so the switcher's list has a
 * predictable order. Items reads the Content of each StandardSwitcherItem in visual order, or only
 * the selected ones. The switcher stays open while Ctrl is held. Releasing Ctrl or pressing Enter
 * activates the selection, and Esc closes the switcher without changing the active window.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Headless;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using Xunit;

namespace QuaneniaSoftware.Tests.Docking;

/// <summary>
/// The Ctrl+Tab window switcher of the dock site.
/// </summary>
public class SwitcherTests
{
	/// <summary>Activates the windows in turn, so that Doc 2 is the most recent, then Left, then Doc 1.</summary>
	private static DockingTestSite SiteWithHistory()
	{
		var site = new DockingTestSite();
		site.Doc1.Activate();
		site.Layout();
		site.Left.Activate();
		site.Layout();
		site.Doc2.Activate();
		site.Layout();
		return site;
	}

	/// <summary>
	/// The Content of each item is cast to string, so the items must hold plain titles. With
	/// selectedOnly set, the list normally has one entry.
	/// </summary>
	private static List<string> Items(StandardSwitcher switcher, bool selectedOnly = false)
		=> switcher.GetVisualDescendants().OfType<StandardSwitcherItem>().Where(i => !selectedOnly || i.IsSelected).Select(i => (string)i.Content!).ToList();

	[AvaloniaFact]
	public void CtrlTab_ListsTheWindowsMostRecentFirst_TabMovesOn_AndReleasingCtrlActivatesTheSelection()
	{
		var site = SiteWithHistory();
		var switcher = Assert.IsType<StandardSwitcher>(site.DockSite.Switcher);

		site.Window.KeyPress(Key.Tab, RawInputModifiers.Control, PhysicalKey.Tab, null);
		site.Layout();
		Assert.True(switcher.IsOpen);
		// The windows come most recent first: Doc 2, Left, Doc 1. Bottom and Right were never
		// activated, so they follow.
		Assert.Equal(new[] { "Doc 2", "Left", "Doc 1", "Bottom", "Right" }, Items(switcher));
		// The first Ctrl+Tab selects the second entry, not the window that is already active.
		Assert.Equal(new[] { "Left" }, Items(switcher, true));

		site.Window.KeyPress(Key.Tab, RawInputModifiers.Control, PhysicalKey.Tab, null);
		site.Layout();
		Assert.Equal(new[] { "Doc 1" }, Items(switcher, true));

		// Releasing Ctrl commits the selection. No Enter is needed.
		site.Window.KeyRelease(Key.LeftCtrl, RawInputModifiers.None, PhysicalKey.ControlLeft, null);
		site.Layout();
		Assert.False(switcher.IsOpen);
		Assert.Same(site.Doc1, site.DockSite.ActiveWindow);
	}

	[AvaloniaFact]
	public void ArrowKeysMoveTheSelection_AndEnterActivatesIt()
	{
		var site = SiteWithHistory();
		var switcher = Assert.IsType<StandardSwitcher>(site.DockSite.Switcher);

		site.Window.KeyPress(Key.Tab, RawInputModifiers.Control, PhysicalKey.Tab, null);
		site.Layout();
		// Trace from Left: Down selects Doc 1, and Right then selects Bottom. Up and then Left
		// lead back to Left.
		site.Key(Key.Down, RawInputModifiers.Control);
		Assert.Equal(new[] { "Doc 1" }, Items(switcher, true));
		site.Key(Key.Right, RawInputModifiers.Control);
		Assert.Equal(new[] { "Bottom" }, Items(switcher, true));
		site.Key(Key.Up, RawInputModifiers.Control);
		site.Key(Key.Left, RawInputModifiers.Control);
		Assert.Equal(new[] { "Left" }, Items(switcher, true));

		site.Key(Key.Enter, RawInputModifiers.Control);
		Assert.False(switcher.IsOpen);
		Assert.Same(site.Left, site.DockSite.ActiveWindow);
	}

	[AvaloniaFact]
	public void Esc_ClosesTheSwitcher_AndKeepsTheActiveWindow()
	{
		var site = SiteWithHistory();
		var switcher = site.DockSite.Switcher!;

		// Ctrl+Shift+Tab also opens the switcher.
		site.Window.KeyPress(Key.Tab, RawInputModifiers.Control | RawInputModifiers.Shift, PhysicalKey.Tab, null);
		site.Layout();
		Assert.True(switcher.IsOpen);
		site.Key(Key.Escape, RawInputModifiers.Control);

		Assert.False(switcher.IsOpen);
		Assert.Same(site.Doc2, site.DockSite.ActiveWindow);
	}
}
