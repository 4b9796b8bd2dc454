/*
 * Headless tests for auto-hiding tool windows in a docking test site. Auto-hiding takes the window
 * out of the visual tree and shows a tab on the strip for its edge; clicking or hovering that tab
 * opens the window in a popup. Escape, a click elsewhere, or the pointer leaving closes the popup.
 * Other tests check that docking restores the old bounds, that AutoHidePerContainer decides
 * whether sibling windows go along, that WindowsAutoHiding can cancel, and that the popup's
 * splitter resizes it.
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
/// Auto-hiding tool windows to the tab strips on the dock site's edges and showing them in the popup.
/// </summary>
public class AutoHideTests
{
	private static AutoHideTabStrip Strip(DockingTestSite site, Dock side)
		=> site.Find<AutoHideTabStrip>(s => s.Side == side);

	/// <summary>
	/// Finds the button on that edge's strip whose content equals the title; First throws when none
	/// matches.
	/// </summary>
	private static Button Tab(DockingTestSite site, Dock side, string title)
		=> Strip(site, side).GetVisualDescendants().OfType<Button>().First(b => Equals(b.Content, title));

	[AvaloniaFact]
	public void AutoHide_TurnsTheWindowIntoATabOnItsEdge_AndTheTabOpensItInThePopupUntilEsc()
	{
		var site = new DockingTestSite();
		var events = new List<string>();
		site.DockSite.WindowAutoHidePopupOpened += (_, e) => events.Add("opened " + e.Window!.Title);
		site.DockSite.WindowAutoHidePopupClosed += (_, e) => events.Add("closed " + e.Window!.Title);

		site.Left.AutoHideCommand.Execute(null);
		site.Layout();
		Assert.Equal(DockingWindowState.AutoHide, site.Left.State);
		// Once auto-hidden, the window has no visual root until its popup opens.
		Assert.Null(site.Left.GetVisualRoot());
		Assert.True(Strip(site, Dock.Left).IsVisible);
		Assert.False(Strip(site, Dock.Right).IsVisible);

		site.Click(Tab(site, Dock.Left, "Left"));
		var popup = site.Find<AutoHidePopupPanel>();
		Assert.NotNull(site.Left.GetVisualRoot());
		// The popup opens against the left edge, less than 40 pixels from it.
		Assert.True(site.BoundsOf(popup).Left < 40);

		site.Key(Key.Escape);
		Assert.Null(site.FindOrNull<AutoHidePopupPanel>());
		// Exactly one opened event and one closed event, in that order.
		Assert.Equal(new[] { "opened Left", "closed Left" }, events);
	}

	[AvaloniaFact]
	public void Dock_RestoresAnAutoHiddenWindowToItsPlaceAndSize()
	{
		var site = new DockingTestSite();
		var bounds = site.BoundsOf(site.Left);

		site.Left.AutoHide();
		site.Layout();
		site.Left.DockCommand.Execute(null);
		site.Layout();

		Assert.Equal(DockingWindowState.Docked, site.Left.State);
		// The restored bounds must equal exactly those measured before auto-hiding.
		Assert.Equal(bounds, site.BoundsOf(site.Left));
		Assert.False(Strip(site, Dock.Left).IsVisible);
	}

	[AvaloniaTheory]
	[InlineData(true)]
	[InlineData(false)]
	public void AutoHidePerContainer_DecidesWhetherTheContainersOtherWindowsGoAlong(bool perContainer)
	{
		var site = new DockingTestSite();
		var left2 = new ToolWindow { Name = "left2", Title = "Left 2" };
		site.Left.ParentContainer!.Windows.Add(left2);
		site.DockSite.AutoHidePerContainer = perContainer;
		site.Layout();

		site.Left.AutoHide();
		site.Layout();

		Assert.Equal(DockingWindowState.AutoHide, site.Left.State);
		// Left 2 shares Left's container. With per-container auto-hide it is auto-hidden along
		// with Left; without it, it stays docked.
		Assert.Equal(perContainer ? DockingWindowState.AutoHide : DockingWindowState.Docked, left2.State);
	}

	[AvaloniaFact]
	public void WindowsAutoHiding_CanCancelTheAutoHide()
	{
		var site = new DockingTestSite();
		site.DockSite.WindowsAutoHiding += (_, e) => e.Cancel = true;

		site.Left.AutoHide();
		site.Layout();

		Assert.Equal(DockingWindowState.Docked, site.Left.State);
		Assert.False(Strip(site, Dock.Left).IsVisible);
	}

	[AvaloniaFact]
	public void HoveringTheTab_OpensThePopupAfterTheDelay_ItsSplitterResizesIt_AndLeavingClosesIt()
	{
		var site = new DockingTestSite();
		site.DockSite.AutoHidePopupOpensOnMouseHover = true;
		site.DockSite.AutoHidePopupOpenDelay = 100;
		site.Left.AutoHide();
		site.Layout();

		site.Window.MouseMove(site.Center(Tab(site, Dock.Left, "Left")), RawInputModifiers.None);
		// Waiting 300 ms covers the 100 ms open delay.
		site.Wait(300);
		var popup = site.Find<AutoHidePopupPanel>();
		var width = popup.Bounds.Width;

		var splitter = site.Find<AutoHidePopupSplitter>();
		var grip = site.Center(splitter);
		// The splitter is pressed, moved 10 and then 60 pixels right and released, so the popup
		// must widen by 60 within 1.
		site.Press(grip, grip + new Point(10, 0), grip + new Point(60, 0));
		site.Release(grip + new Point(60, 0));
		Assert.Equal(width + 60, popup.Bounds.Width, 1);

		// Once the pointer leaves the popup, it closes after the close delay
		site.Window.MouseMove(site.Center(site.Right), RawInputModifiers.None);
		// The pointer moves onto the Right window, and 800 ms is allowed for the popup to close.
		site.Wait(800);
		Assert.Null(site.FindOrNull<AutoHidePopupPanel>());
	}

	[AvaloniaFact]
	public void ClickingElsewhere_ClosesThePopup()
	{
		var site = new DockingTestSite();
		site.Left.AutoHide();
		site.Layout();
		site.Click(Tab(site, Dock.Left, "Left"));
		Assert.NotNull(site.FindOrNull<AutoHidePopupPanel>());

		site.Click(site.Doc1);

		// A click on a document outside the popup closes it.
		Assert.Null(site.FindOrNull<AutoHidePopupPanel>());
	}
}
