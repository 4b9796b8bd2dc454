/*
 * Headless xUnit tests for the bar menu controls: a main menu, a menu flyout, popup-button menus
 * and the context menu of a tool bar item. Each test builds its controls in code and shows them
 * through the helper's Show. It drives them with simulated clicks from Click, then checks open
 * state, command runs and which panel or presenter hosts the items in the visual tree. The
 * MenuOpening tests route the tool bar's event through a handler that records each menu kind and
 * can add items or cancel the opening.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using Xunit;
using static QuaneniaSoftware.Tests.Bars.BarsTestHelper;

namespace QuaneniaSoftware.Tests.Bars;

public class BarMenuTests
{
	[AvaloniaFact]
	public void MainMenu_OpensASubmenuOfBarItems_AndAnItemRunsItsCommandAndClosesTheMenu()
	{
		var opened = new List<string?>();
		// The command parameter lets the test check that this exact value reaches the command when
		// the item is clicked.
		var open = new BarMenuItem { Label = "Open", Command = new DelegateCommand<object?>(p => opened.Add(p as string)), CommandParameter = "a.txt" };
		var zoom = new TextBox { Text = "100%" };
		var file = new BarMenuItem
		{
			Label = "File",
			Items = { new BarMenuHeading("Recent"), open, new BarMenuSeparator(), new BarSplitMenuItem { Label = "Export", Items = { new BarMenuItem { Label = "PDF" } } }, zoom },
		};
		var menu = new BarMainMenu { Items = { file } };
		Show(new DockPanel { Children = { menu } });

		Assert.Equal("File", file.Header);
		Click(file);
		Assert.True(file.IsSubMenuOpen);
		// A plain control is not placed straight on the panel: the TextBox's visual grandparent is
		// a BarMenuControlWrapper, while a bar item's visual parent is the BarMenuPanel itself.
		Assert.IsType<BarMenuControlWrapper>(zoom.GetVisualParent()?.GetVisualParent());
		Assert.IsType<BarMenuPanel>(open.GetVisualParent());

		Click(open);

		Assert.Equal(new[] { "a.txt" }, opened);
		// Clicking the item runs its command once with "a.txt" and closes the whole submenu.
		Assert.False(file.IsSubMenuOpen);
	}

	[AvaloniaFact]
	public void MenuFlyout_ShowsItsItemsOnABarMenuPanel()
	{
		var runs = 0;
		var target = new Button { Content = "Target" };
		var flyout = new BarMenuFlyout { Items = { new BarMenuItem { Label = "Cut", Command = new DelegateCommand<object?>(_ => runs++) }, new BarMenuSeparator(), new BarMenuItem { Label = "Copy" } } };
		Show(new StackPanel { Children = { target } });

		flyout.ShowAt(target);
		// ShowAt opens a popup, and RunJobs runs the queued dispatcher work so the presenter and
		// its panel exist before the checks.
		Dispatcher.UIThread.RunJobs();
		var cut = (BarMenuItem)flyout.Items[0]!;
		// The logical parent is the flyout presenter, while the visual parent is the bar menu
		// panel.
		Assert.IsType<BarMenuFlyoutPresenter>(cut.Parent);
		Assert.IsType<BarMenuPanel>(cut.GetVisualParent());

		Click(cut);
		Assert.Equal(1, runs);
		Assert.False(flyout.IsOpen);
	}

	[AvaloniaFact]
	public void MenuOpening_LetsTheAppChangeOrCancelAMenuOrASubmenu()
	{
		var kinds = new List<BarMenuKind>();
		var cancel = false;
		var sub = new BarMenuItem { Label = "More", Items = { new BarMenuItem { Label = "One" } } };
		var popup = new BarPopupButton { Label = "Insert", Items = { new BarMenuItem { Label = "Table" }, sub } };
		var toolBar = new StandaloneToolBar { Items = { popup } };
		BarMenuEventArgs? submenuArgs = null;
		// The handler records every kind it sees. For a submenu it cancels at once; for other
		// menus it appends Picture and cancels only when the test has set cancel.
		toolBar.MenuOpening += (_, e) =>
		{
			kinds.Add(e.Kind);
			if (e.Kind == BarMenuKind.MenuItemSubmenu)
			{
				submenuArgs = e;
				e.Cancel = true;
				return;
			}
			e.Items!.Add(new BarMenuItem { Label = "Picture" });
			e.Cancel = cancel;
		};
		Show(toolBar);

		Click(popup);
		Assert.True(popup.IsOpen);
		// Picture comes after the two declared items, so what the handler adds to e.Items ends up
		// in the popup's own Items.
		Assert.Equal(new[] { "Table", "More", "Picture" }, popup.Items.OfType<BarMenuItem>().Select(i => i.Label));
		// Opening the submenu raises the event with the submenu item as Menu, and the handler's
		// cancel keeps it closed.
		sub.Open();
		Assert.Same(sub, submenuArgs?.Menu);
		Assert.False(sub.IsSubMenuOpen);
		popup.Close();

		cancel = true;
		// This time the handler cancels, so the popup stays closed. The kinds list holds one entry
		// per opening attempt, including the canceled ones.
		popup.Open();
		Assert.False(popup.IsOpen);
		Assert.Equal(new[] { BarMenuKind.PopupButtonMenu, BarMenuKind.MenuItemSubmenu, BarMenuKind.PopupButtonMenu }, kinds);
	}

	[AvaloniaFact]
	public void CheckableItems_ToggleOnClick()
	{
		var runs = 0;
		var ruler = new BarMenuItem { Label = "Ruler", ToggleType = MenuItemToggleType.CheckBox, Command = new DelegateCommand<object?>(_ => runs++) };
		var split = new BarSplitMenuItem { Label = "Track changes", ToggleType = MenuItemToggleType.CheckBox, Command = new DelegateCommand<object?>(_ => runs++), Items = { new BarMenuItem { Label = "For everyone" } } };
		var popup = new BarPopupButton { Label = "View", Items = { ruler, split } };
		Show(new StackPanel { Children = { popup } });

		Click(popup);
		Click(ruler);
		Assert.True(ruler.IsChecked);
		Assert.Equal(1, runs);

		popup.Open();
		Dispatcher.UIThread.RunJobs();
		// Clicking the label text inside PART_LayoutRoot acts on the split item's main part: it
		// toggles the check state and runs the command.
		Click(Part<Control>(split, "PART_LayoutRoot").GetVisualDescendants().OfType<TextBlock>().First());
		Assert.True(split.IsChecked);
		Assert.Equal(2, runs);

		popup.Open();
		Dispatcher.UIThread.RunJobs();
		// PART_PopupToggle only opens the submenu, so the check state and the run count stay as
		// they were.
		Click(Part<Control>(split, "PART_PopupToggle"));
		Assert.True(split.IsSubMenuOpen);
		Assert.True(split.IsChecked);
		Assert.Equal(2, runs);
	}

	[AvaloniaFact]
	public void ContextMenuOfAToolBarItem_IsBuiltThroughMenuOpening()
	{
		var button = new BarButton { Label = "Bold" };
		var toolBar = new StandaloneToolBar { Items = { button } };
		object? owner = null;
		var addItem = false;
		toolBar.MenuOpening += (_, e) =>
		{
			// Only control context menus matter here. The handler records the owner and adds an
			// item only when addItem is set.
			if (e.Kind != BarMenuKind.ControlContextMenu)
				return;
			owner = e.Owner;
			if (addItem)
				e.Items!.Add(new BarMenuItem { Label = "Customize" });
		};
		var window = Show(toolBar);

		// A right click on the button's label asks for its context menu. With no items added, no
		// flyout presenter appears in the window.
		Click(Part<TextBlock>(button, "PART_Label"), Avalonia.Input.MouseButton.Right);
		Assert.Same(button, owner);
		Assert.Empty(window.GetVisualDescendants().OfType<BarMenuFlyoutPresenter>());

		addItem = true;
		Click(Part<TextBlock>(button, "PART_Label"), Avalonia.Input.MouseButton.Right);
		// With one item added the menu opens, and its only item is the one the handler supplied.
		var presenter = window.GetVisualDescendants().OfType<BarMenuFlyoutPresenter>().Single();
		Assert.Equal(new[] { "Customize" }, presenter.Items.OfType<BarMenuItem>().Select(i => i.Label));
	}
}
