/*
 * Headless tests for AdvancedTabControl. Each test shows tabs with the given headers, each
 * closable and holding a TextBox with its header as content, and drives them with simulated
 * pointer and key input. The tests cover closing, drag reordering within a layout kind, and
 * pinned, normal and preview ordering. They also cover the new tab button, every overflow
 * behaviour, Ctrl+Tab and Ctrl+digit navigation, tab chrome and a left strip. Headers gives item
 * order and ShownHeaders gives on-screen order, which differ once layout kinds mix; Layout is run
 * after input so that bounds are current.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using Xunit;

namespace QuaneniaSoftware.Tests.Docking;

public class AdvancedTabControlTests
{
	/// <summary>Shows a tab control holding tabs with the headers given, in a window of the width given.</summary>
	private static (Window Window, AdvancedTabControl TabControl) Show(double width, params string[] headers)
	{
		// Animation is off for every test; the new tab test turns it back on to check the fade-in.
		var tabControl = new AdvancedTabControl { IsAnimationEnabled = false };
		foreach (var header in headers)
			tabControl.Items.Add(new AdvancedTabItem { Header = header, CanClose = true, Content = new TextBox { Text = header } });

		var window = new Window { Width = width, Height = 300, Content = tabControl };
		window.Show();
		Dispatcher.UIThread.RunJobs();
		return (window, tabControl);
	}

	/// <summary>
	/// Runs jobs before and after a forced layout pass, so property changes made by a test are
	/// measured and arranged, and work posted during layout runs too.
	/// </summary>
	private static void Layout(Window window)
	{
		Dispatcher.UIThread.RunJobs();
		window.UpdateLayout();
		Dispatcher.UIThread.RunJobs();
	}

	private static T Part<T>(Control control, string name) where T : Control
		=> control.GetVisualDescendants().OfType<T>().First(c => c.Name == name);

	/// <summary>
	/// First throws when no tab has that header, which fails the test.
	/// </summary>
	private static AdvancedTabItem Tab(AdvancedTabControl tabControl, string header)
		=> tabControl.Items.OfType<AdvancedTabItem>().First(t => (string?)t.Header == header);

	private static string[] Headers(AdvancedTabControl tabControl)
		=> tabControl.Items.OfType<AdvancedTabItem>().Select(t => (string)t.Header!).ToArray();

	/// <summary>The headers in the order the tabs are shown on the strip.</summary>
	private static string[] ShownHeaders(AdvancedTabControl tabControl)
		=> tabControl.Items.OfType<AdvancedTabItem>().Where(t => t.IsVisible).OrderBy(t => t.Bounds.X).ThenBy(t => t.Bounds.Y).Select(t => (string)t.Header!).ToArray();

	private static Point Center(Window window, Control control)
		=> control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;

	private static void Click(Window window, Control control, MouseButton button = MouseButton.Left)
	{
		var point = Center(window, control);
		window.MouseDown(point, button);
		window.MouseUp(point, button);
		Dispatcher.UIThread.RunJobs();
	}

	private static void Drag(Window window, Point from, Point to)
	{
		window.MouseDown(from, MouseButton.Left);
		// Before jumping to the target, the pointer moves 12 pixels toward it on each axis, or 0
		// where both points agree. For example, a drag from (100, 20) to (300, 20) first moves to
		// (112, 20).
		window.MouseMove(from + new Vector(Math.Sign(to.X - from.X) * 12, Math.Sign(to.Y - from.Y) * 12), RawInputModifiers.LeftMouseButton);
		window.MouseMove(to, RawInputModifiers.LeftMouseButton);
		window.MouseUp(to, MouseButton.Left);
		Layout(window);
	}

	#region Jobs

	[AvaloniaFact]
	public void CloseButton_RaisesTabClosing_AndRemovesTheTab()
	{
		var (window, tabControl) = Show(600, "One", "Two", "Three");
		// Set after Show, which is why Layout runs before the close button is looked for.
		tabControl.HasTabCloseButtons = true;
		var closing = new List<string>();
		tabControl.TabClosing += (_, e) => closing.Add((string)e.TabItem.Header!);
		var two = Tab(tabControl, "Two");
		Layout(window);

		Assert.True(two.HasCloseButton);
		window.MouseMove(Center(window, two));
		Dispatcher.UIThread.RunJobs();
		Click(window, Part<Button>(two, "PART_CloseButton"));

		// TabClosing is raised once, for Two alone, and Two leaves Items.
		Assert.Equal(new[] { "Two" }, closing);
		Assert.Equal(new[] { "One", "Three" }, Headers(tabControl));

		// An embedded button theme set on the tab control reaches the close buttons
		var theme = new ControlTheme(typeof(Button));
		tabControl.EmbeddedButtonTheme = theme;
		// Checked on One, a tab that is still present after Two was removed.
		Assert.Same(theme, Part<Button>(Tab(tabControl, "One"), "PART_CloseButton").Theme);
	}

	[AvaloniaFact]
	public void DraggingATab_ReordersTheTabs_AndRaisesTabDragReordered()
	{
		var (window, tabControl) = Show(600, "One", "Two", "Three", "Four");
		tabControl.CanTabsDrag = true;
		AdvancedTabItem? reordered = null;
		tabControl.TabDragReordered += (_, e) => reordered = e.TabItem;
		var one = Tab(tabControl, "One");
		var three = Tab(tabControl, "Three");

		// Dropping 10 pixels right of Three's centre puts One after Three. Item order and shown
		// order agree, and the dragged tab becomes selected.
		Drag(window, Center(window, one), Center(window, three) + new Vector(10, 0));

		Assert.Same(one, reordered);
		Assert.Equal(new[] { "Two", "Three", "One", "Four" }, Headers(tabControl));
		Assert.Equal(new[] { "Two", "Three", "One", "Four" }, ShownHeaders(tabControl));
		Assert.Same(one, tabControl.SelectedItem);
	}

	[AvaloniaFact]
	public void DraggingADockedTab_RaisesTabDragStartingOnceItLeavesTheStrip_SoTheDockSiteTakesOverTheDrag()
	{
		var site = new DockingTestSite();
		var start = site.Center(DockingTestSite.TabOf(site.Doc1));
		var alongStrip = site.Center(DockingTestSite.TabOf(site.Doc2));
		// The drop point is 20 pixels right of and 80 pixels below the workspace's top-left
		// corner.
		var drop = site.BoundsOf(site.Workspace).TopLeft + new Point(20, 80);

		// Within the strip the tab control keeps the drag to itself
		site.Press(start, start + new Point(12, 0), alongStrip);
		Assert.Null(site.FindOrNull<FloatingWindowControl>(f => f.IsVisible));

		// Moving into the workspace brings up a visible floating window while the button is still
		// down. Releasing floats Doc1 and leaves Doc2 docked.
		site.MoveTo(drop);
		Assert.NotNull(site.FindOrNull<FloatingWindowControl>(f => f.IsVisible));
		site.Release(drop);
		Assert.True(site.Doc1.IsFloating);
		Assert.False(site.Doc2.IsFloating);
	}

	[AvaloniaFact]
	public void PinButton_PinsTheTab_WhichMovesBeforeTheNormalTabs()
	{
		var (window, tabControl) = Show(600, "One", "Two", "Three");
		tabControl.CanTabsPin = true;
		var three = Tab(tabControl, "Three");
		Layout(window);

		Assert.True(three.HasToggleLayoutKindButton);
		window.MouseMove(Center(window, three));
		Dispatcher.UIThread.RunJobs();
		Click(window, Part<Button>(three, "PART_ToggleLayoutKindButton"));
		Layout(window);

		Assert.Equal(TabLayoutKind.Pinned, three.LayoutKind);
		Assert.Contains(":pinned", three.Classes);
		// Pinning sets both the layout kind and the :pinned class, and the strip then shows Three
		// before the two normal tabs.
		Assert.Equal(new[] { "Three", "One", "Two" }, ShownHeaders(tabControl));
	}

	[AvaloniaFact]
	public void NewTabButton_RaisesNewTabRequested()
	{
		var (window, tabControl) = Show(600, "One");
		// The new tab button is in the template but hidden until HasNewTabButton is set.
		Assert.False(Part<NewTabButton>(tabControl, "PART_NewTabButton").IsVisible);
		tabControl.HasNewTabButton = true;
		// Animation is turned on here so that the new tab's fade-in is running when its opacity is
		// checked.
		tabControl.IsAnimationEnabled = true;
		var requests = 0;
		tabControl.NewTabRequested += (_, _) =>
		{
			requests++;
			// The handler adds the tab itself. ShownHeaders later lists one new tab only, so the
			// request adds no tab of its own.
			tabControl.Items.Add(new AdvancedTabItem { Header = "New" });
		};
		Layout(window);

		var newTabButton = Part<NewTabButton>(tabControl, "PART_NewTabButton");
		Assert.True(newTabButton.IsVisible);
		Click(window, newTabButton);
		Layout(window);

		Assert.Equal(1, requests);
		Assert.Equal(new[] { "One", "New" }, ShownHeaders(tabControl));
		Assert.True(newTabButton.Bounds.X >= Tab(tabControl, "New").Bounds.Right);

		// The new tab fades in to full opacity
		Assert.Equal(1d, Tab(tabControl, "New").GetBaseValue(Visual.OpacityProperty).Value);
	}

	[AvaloniaFact]
	public void MenuOverflow_ShowsTheMenuButton_WhoseMenuListsTheTabsAndSelectsOne()
	{
		// Four long headers cannot fit in a window 300 wide, so Menu makes the strip overflow.
		var (window, tabControl) = Show(300, "Alpha document", "Beta document", "Gamma document", "Delta document");
		tabControl.TabOverflowBehavior = TabOverflowBehavior.Menu;
		var openings = 0;
		tabControl.MenuOpening += (_, _) => openings++;
		Layout(window);

		Assert.True(tabControl.IsOverflowed);
		Assert.Contains(":overflowed", tabControl.Classes);
		var menuButton = Part<Button>(tabControl, "PART_MenuButton");
		Assert.True(menuButton.IsVisible);

		Click(window, menuButton);
		var menu = Assert.IsType<MenuFlyout>(menuButton.Flyout);
		var menuItems = menu.Items.OfType<MenuItem>().ToArray();
		// MenuOpening is raised once, by the click, before the menu's items are read.
		Assert.Equal(1, openings);
		Assert.Equal(new[] { "Alpha document", "Beta document", "Gamma document", "Delta document" }, menuItems.Select(m => (string)m.Header!));
		// The first tab, which is selected, is the checked entry in the menu.
		Assert.True(menuItems[0].IsChecked);

		// Runs the fourth entry's command as a click would; the flyout is then hidden directly.
		menuItems[3].Command!.Execute(menuItems[3].CommandParameter);
		menu.Hide();
		Layout(window);

		var delta = Tab(tabControl, "Delta document");
		Assert.Same(delta, tabControl.SelectedItem);
		// Selecting from the menu also scrolls Delta into the visible part of the header
		// presenter.
		Assert.True(ScrollableOverflowPresenter.IsDescendantVisibleWithin(delta));
	}

	[AvaloniaFact]
	public void CtrlTabAndCtrlShiftTab_ActivateTheNextAndPreviousTabs_InTheOrderShown()
	{
		var (window, tabControl) = Show(600, "Preview", "One", "Start", "Two");
		Tab(tabControl, "Preview").LayoutKind = TabLayoutKind.Preview;
		// Preview holds a TextBlock, which takes no focus, yet focus must still be within the tab
		// control when Preview becomes active.
		Tab(tabControl, "Preview").Content = new TextBlock { Text = "Takes no focus" };
		Tab(tabControl, "Start").LayoutKind = TabLayoutKind.Pinned;
		tabControl.SelectedItem = Tab(tabControl, "Start");
		Layout(window);
		((TextBox)Tab(tabControl, "Start").Content!).Focus();

		var visited = new List<object?>();
		// Shown order is Start (pinned), One, Two, Preview. Starting at Start, four Ctrl+Tab
		// presses give One, Two, Preview and then wrap to Start; the final Ctrl+Shift+Tab steps
		// back to Preview.
		foreach (var modifiers in new[] { RawInputModifiers.None, RawInputModifiers.None, RawInputModifiers.None, RawInputModifiers.None, RawInputModifiers.Shift })
		{
			window.KeyPress(Key.Tab, RawInputModifiers.Control | modifiers, PhysicalKey.Tab, null);
			visited.Add(((AdvancedTabItem)tabControl.SelectedItem!).Header);
		}

		Assert.Equal(new[] { "One", "Two", "Preview", "Start", "Preview" }, visited);
		Assert.True(tabControl.IsKeyboardFocusWithin);
	}

	[AvaloniaFact]
	public void TabChrome_ShowsIcons_HighlightsTheTabUnderThePointer_FlashesAndTints()
	{
		var (window, tabControl) = Show(600, "One", "Two");
		tabControl.HasTabIcons = true;
		var one = Tab(tabControl, "One");
		var two = Tab(tabControl, "Two");
		one.Icon = "\u2605";
		two.FlashMode = TabFlashMode.Flash;
		two.TintColor = Colors.Red;
		two.BackgroundPointerOver = Brushes.White;
		Layout(window);

		// Only One has an icon, so only its icon presenter shows, even though HasTabIcons is on
		// for both.
		Assert.True(Part<ContentPresenter>(one, "PART_IconPresenter").IsVisible);
		Assert.False(Part<ContentPresenter>(two, "PART_IconPresenter").IsVisible);

		window.MouseMove(Center(window, two));
		Dispatcher.UIThread.RunJobs();
		var chrome = Part<TabItemBorder>(two, "PART_TabChrome");
		// Hovering Two sets its highlight kind; its chrome takes the pointer-over brush and the
		// tint colour.
		Assert.Equal(TabHighlightKind.PointerOver, two.HighlightKind);
		Assert.Same(Brushes.White, chrome.Background);
		Assert.Equal(Colors.Red, chrome.TintColor);

		var flashOpacities = new HashSet<double>();
		// Twenty rounds of a 20 ms sleep and a forced render tick give the flash animation real
		// time to advance. At least one sampled opacity must be above zero.
		for (var i = 0; i < 20; i++)
		{
			Thread.Sleep(20);
			AvaloniaHeadlessPlatform.ForceRenderTimerTick();
			Dispatcher.UIThread.RunJobs();
			flashOpacities.Add(chrome.FlashOpacity);
		}
		Assert.Contains(flashOpacities, x => x > 0);
		// One has no flash mode set, so its chrome's flash opacity stays at zero.
		Assert.Equal(0d, Part<TabItemBorder>(one, "PART_TabChrome").FlashOpacity);
	}

	[AvaloniaFact]
	public void TabStripPlacementLeft_PutsTheStripLeftOfTheContent_AndStacksTheTabs()
	{
		var (window, tabControl) = Show(600, "One", "Two", "Three");
		tabControl.TabStripPlacement = Dock.Left;
		Layout(window);

		var panel = tabControl.GetVisualDescendants().OfType<AdvancedTabPanel>().Single();
		var strip = Part<DockPanel>(tabControl, "PART_TabStrip");
		var content = Part<ContentPresenter>(tabControl, "PART_SelectedContentPresenter");
		var one = Tab(tabControl, "One");
		var two = Tab(tabControl, "Two");

		Assert.Contains(":left", tabControl.Classes);
		Assert.Equal(Orientation.Vertical, panel.Orientation);
		// The strip's right edge must be at or before the content's left edge, both measured in
		// the tab control's coordinates.
		Assert.True(strip.Bounds.Right <= content.TranslatePoint(default, tabControl)!.Value.X);
		Assert.Equal(one.Bounds.X, two.Bounds.X);
		Assert.True(two.Bounds.Y >= one.Bounds.Bottom);
	}

	#endregion

	#region Rules

	[AvaloniaFact]
	public void Closing_IsCanceledByTabClosing_AndMiddleClickClosesOnlyWhenAllowedAndTheTabCanClose()
	{
		var (window, tabControl) = Show(600, "One", "Two");
		var cancel = false;
		var closing = 0;
		tabControl.TabClosing += (_, e) => { closing++; e.Cancel = cancel; };
		var one = Tab(tabControl, "One");
		var two = Tab(tabControl, "Two");
		Layout(window);

		Click(window, one, MouseButton.Middle);
		tabControl.HasTabCloseButtons = true;
		tabControl.CanTabsCloseOnMiddleClick = true;
		two.CanClose = false;
		// CanClose false hides the close button even with HasTabCloseButtons on.
		Assert.False(two.HasCloseButton);
		Click(window, two, MouseButton.Middle);
		Assert.Equal(new[] { "One", "Two" }, Headers(tabControl));

		cancel = true;
		Click(window, one, MouseButton.Middle);
		one.CloseCommand.Execute(null);
		// Only the last two attempts raised TabClosing, and both were cancelled. The first middle
		// click came before CanTabsCloseOnMiddleClick was set, and Two cannot close, so neither
		// raised the event.
		Assert.Equal(2, closing);
		Assert.Equal(new[] { "One", "Two" }, Headers(tabControl));

		cancel = false;
		Click(window, one, MouseButton.Middle);
		// With the handler no longer cancelling, the same middle click removes One.
		Assert.Equal(new[] { "Two" }, Headers(tabControl));
	}

	[AvaloniaFact]
	public void Tabs_AreShownPinnedThenNormalThenPreview_InTheirItemOrder()
	{
		var (window, tabControl) = Show(800, "Preview", "Normal 1", "Pinned 1", "Normal 2", "Pinned 2");
		Tab(tabControl, "Preview").LayoutKind = TabLayoutKind.Preview;
		Tab(tabControl, "Pinned 1").LayoutKind = TabLayoutKind.Pinned;
		Tab(tabControl, "Pinned 2").LayoutKind = TabLayoutKind.Pinned;
		Layout(window);

		// Pinned tabs come first, then normal tabs, then the preview tab, each group in item
		// order.
		Assert.Equal(new[] { "Pinned 1", "Pinned 2", "Normal 1", "Normal 2", "Preview" }, ShownHeaders(tabControl));
		Assert.Contains(":preview", Tab(tabControl, "Preview").Classes);

		// Promoting the preview tab makes it the last normal tab, unpinning a tab puts it back among the normal tabs
		Tab(tabControl, "Preview").ToggleLayoutKindCommand.Execute(null);
		Tab(tabControl, "Pinned 1").ToggleLayoutKindCommand.Execute(null);
		Layout(window);

		Assert.Equal(TabLayoutKind.Normal, Tab(tabControl, "Preview").LayoutKind);
		// Items are Preview, Normal 1, Pinned 1, Normal 2, Pinned 2. Pinned 2 is now the only
		// pinned tab, and the other four, all normal, show in item order after it.
		Assert.Equal(new[] { "Pinned 2", "Preview", "Normal 1", "Pinned 1", "Normal 2" }, ShownHeaders(tabControl));
	}

	[AvaloniaFact]
	public void DraggingATab_StaysWithinItsLayoutKind_AndDoesNothingWhenTabsCannotDrag()
	{
		var (window, tabControl) = Show(800, "Pinned", "One", "Two");
		Tab(tabControl, "Pinned").LayoutKind = TabLayoutKind.Pinned;
		var reorders = 0;
		tabControl.TabDragReordered += (_, _) => reorders++;
		Layout(window);

		Drag(window, Center(window, Tab(tabControl, "Two")), Center(window, Tab(tabControl, "One")) - new Vector(10, 0));
		// CanTabsDrag is still unset, so this drag changes nothing and raises no event.
		Assert.Equal(new[] { "Pinned", "One", "Two" }, Headers(tabControl));
		Assert.Equal(0, reorders);

		tabControl.CanTabsDrag = true;
		// Two is dragged to x = 1, left of the pinned tab. It stops at the front of the normal
		// tabs, after Pinned and before One.
		Drag(window, Center(window, Tab(tabControl, "Two")), new Point(1, Center(window, Tab(tabControl, "Two")).Y));
		Assert.Equal(new[] { "Pinned", "Two", "One" }, Headers(tabControl));
		Assert.Equal(new[] { "Pinned", "Two", "One" }, ShownHeaders(tabControl));
		Assert.Equal(1, reorders);
	}

	[AvaloniaFact]
	public void Overflow_ShrinkShrinksTheTabsDownToTheMinimum_WhileMenuAndScrollKeepTheirWidth()
	{
		var headers = new[] { "Alpha document", "Beta document", "Gamma document", "Delta document" };
		var (window, tabControl) = Show(300, headers);
		tabControl.HasTabCloseButtons = false;
		// A second window 900 wide with the same headers gives each tab's natural width for
		// comparison.
		var naturalWidths = Show(900, headers).TabControl.Items.OfType<AdvancedTabItem>().ToDictionary(t => (string)t.Header!, t => t.Bounds.Width);

		// Shrink: the tabs share the width, nothing overflows, no menu or scroll buttons
		Assert.Equal(TabOverflowBehavior.Shrink, tabControl.TabOverflowBehavior);
		var tabs = tabControl.Items.OfType<AdvancedTabItem>().ToArray();
		Assert.All(tabs, t => Assert.True(t.Bounds.Width < naturalWidths[(string)t.Header!]));
		// The tabs together fit in the header presenter, allowing 0.5 for rounding.
		Assert.True(tabs.Sum(t => t.Bounds.Width) <= Part<ScrollableOverflowPresenter>(tabControl, "PART_HeaderPresenter").Bounds.Width + 0.5);
		Assert.False(tabControl.IsOverflowed);
		Assert.False(Part<Button>(tabControl, "PART_MenuButton").IsVisible);

		// ... down to MinTabExtent, then the strip overflows
		tabControl.MinTabExtent = 100;
		Layout(window);
		// Four tabs at a minimum of 100 need 400, more than the 300-wide window, so every tab
		// stops at exactly 100 and the strip overflows.
		Assert.All(tabs, t => Assert.Equal(100, t.Bounds.Width));
		Assert.True(tabControl.IsOverflowed);

		// ShrinkWithMenu adds the menu button
		tabControl.TabOverflowBehavior = TabOverflowBehavior.ShrinkWithMenu;
		Layout(window);
		Assert.True(Part<Button>(tabControl, "PART_MenuButton").IsVisible);

		// Menu: the tabs keep their width and overflow, without scroll buttons
		tabControl.MinTabExtent = 30;
		tabControl.TabOverflowBehavior = TabOverflowBehavior.Menu;
		Layout(window);
		// Under Menu each tab is back at its natural width, within 0.5, instead of being shrunk.
		Assert.All(tabs, t => Assert.Equal(naturalWidths[(string)t.Header!], t.Bounds.Width, 0.5));
		Assert.True(tabControl.IsOverflowed);
		Assert.False(tabControl.AreScrollButtonsVisible);
		Assert.False(Part<RepeatButton>(tabControl, "PART_ScrollForwardButton").IsVisible);

		// Scroll: scroll buttons, no menu button; ScrollWithMenu: both
		tabControl.TabOverflowBehavior = TabOverflowBehavior.Scroll;
		Layout(window);
		Assert.True(Part<RepeatButton>(tabControl, "PART_ScrollForwardButton").IsVisible);
		Assert.False(Part<Button>(tabControl, "PART_MenuButton").IsVisible);

		tabControl.TabOverflowBehavior = TabOverflowBehavior.ScrollWithMenu;
		Layout(window);
		Assert.True(Part<RepeatButton>(tabControl, "PART_ScrollForwardButton").IsVisible);
		Assert.True(Part<Button>(tabControl, "PART_MenuButton").IsVisible);

		Click(window, Part<RepeatButton>(tabControl, "PART_ScrollForwardButton"));
		Layout(window);
		// A click on the forward button scrolls the strip, after which the backward button becomes
		// visible.
		Assert.True(Part<RepeatButton>(tabControl, "PART_ScrollBackwardButton").IsVisible);
	}

	[AvaloniaFact]
	public void CtrlDigits_ActivateTheTabAtThatIndex_AmongTheTabsOfTheLayoutKindTheModifiersChoose()
	{
		var (window, tabControl) = Show(900, "Pinned 1", "Pinned 2", "One", "Two", "Three", "Preview");
		Tab(tabControl, "Pinned 1").LayoutKind = TabLayoutKind.Pinned;
		Tab(tabControl, "Pinned 2").LayoutKind = TabLayoutKind.Pinned;
		Tab(tabControl, "Preview").LayoutKind = TabLayoutKind.Preview;
		Layout(window);
		((TextBox)Tab(tabControl, "Pinned 1").Content!).Focus();

		string Press(Key key, RawInputModifiers modifiers)
		{
			window.KeyPress(key, modifiers, PhysicalKey.None, null);
			return (string)((AdvancedTabItem)tabControl.SelectedItem!).Header!;
		}

		// Plain Ctrl+digit counts among the normal tabs One, Two and Three. 1 and 2 pick by
		// position, 9 picks the last, and 8, with only three normal tabs, picks One.
		Assert.Equal("One", Press(Key.D1, RawInputModifiers.Control));
		Assert.Equal("Two", Press(Key.D2, RawInputModifiers.Control));
		Assert.Equal("Three", Press(Key.D9, RawInputModifiers.Control));
		Assert.Equal("One", Press(Key.D8, RawInputModifiers.Control));
		// Ctrl+Alt+digit counts among the pinned tabs, and Ctrl+Shift+digit among the preview
		// tabs.
		Assert.Equal("Pinned 2", Press(Key.D2, RawInputModifiers.Control | RawInputModifiers.Alt));
		Assert.Equal("Preview", Press(Key.D1, RawInputModifiers.Control | RawInputModifiers.Shift));

		tabControl.IsTabKeyboardAccessEnabled = false;
		// With keyboard access off, Ctrl+1 leaves Preview selected.
		Assert.Equal("Preview", Press(Key.D1, RawInputModifiers.Control));
	}

	#endregion
}
