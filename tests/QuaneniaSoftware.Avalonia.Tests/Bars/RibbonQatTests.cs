/*
 * Tests the Quick Access Toolbar by right-clicking ribbon commands, clicking entries of the menus
 * that open, and calling the ribbon's add and remove commands directly. Items reach the tool bar
 * as clones. The tests check the clone types and sizes, that clones share state with their
 * originals until removed, and that an ItemAdding handler can cancel or replace an item. Other
 * tests cover the customize menu, the overflow panel and its popup, the title-bar host of a
 * RibbonWindow, and the events raised when the location or mode changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using Xunit;
using static QuaneniaSoftware.Tests.Bars.BarsTestHelper;

namespace QuaneniaSoftware.Tests.Bars;

/// <summary>
/// The ribbon's Quick Access Toolbar: commands added from their context menus, the customize menu, overflow, the
/// title bar of a <see cref="RibbonWindow"/>, and the rules the clones and events follow.
/// </summary>
public class RibbonQatTests
{
	/// <summary>
	/// Puts every given control, in order, into one group with key "Edit" on a single Home tab.
	/// </summary>
	private static Ribbon RibbonWith(params Control[] items)
	{
		var group = new RibbonGroup { Key = "Edit", Label = "Edit" };
		foreach (var item in items)
			group.Items.Add(item);
		return new Ribbon { Items = { new RibbonTabItem { Label = "Home", Items = { group } } } };
	}

	/// <summary>
	/// Several tests set no QuickAccessToolBarContent and still find exactly one tool bar here.
	/// </summary>
	private static RibbonQuickAccessToolBar ToolBarOf(Ribbon ribbon)
		=> ribbon.GetVisualDescendants().OfType<RibbonQuickAccessToolBar>().Single();

	/// <summary>Right-clicks a control and returns the context menu the ribbon opened for it.</summary>
	private static MenuFlyout ContextMenuOf(Ribbon ribbon, Control target)
	{
		// The handler is attached only around this right-click, so it captures this click's menu
		// alone. A menu that is not a MenuFlyout leaves null, and the assertion fails.
		MenuFlyout? menu = null;
		void OnMenuOpening(object? sender, BarMenuEventArgs e) => menu = e.Menu as MenuFlyout;
		ribbon.MenuOpening += OnMenuOpening;
		Click(target, MouseButton.Right);
		ribbon.MenuOpening -= OnMenuOpening;
		Assert.NotNull(menu);
		Assert.True(menu!.IsOpen);
		return menu;
	}

	/// <summary>
	/// Entries are matched by Key, not by label, and exactly one must match.
	/// </summary>
	private static BarMenuItem Entry(IEnumerable<object?> items, string key)
		=> items.OfType<BarMenuItem>().Single(i => i.Key == key);

	private static RibbonQuickAccessToolBarCustomizeButton OpenCustomizeMenu(RibbonQuickAccessToolBar toolBar)
	{
		var button = toolBar.GetVisualDescendants().OfType<RibbonQuickAccessToolBarCustomizeButton>().Single(b => b.Name == "PART_InlineCustomizeButton");
		Thread.Sleep(250); // the button does not reopen a menu closed a moment ago
		Click(button);
		Assert.True(button.IsOpen);
		return button;
	}

	[AvaloniaFact]
	public void AddFromTheContextMenu_PutsAWorkingCloneOnTheToolBar_AndRemoveTakesItOff()
	{
		var pasted = 0;
		var paste = new BarButton { Key = "Paste", Label = "Paste", Command = new DelegateCommand<object?>(_ => pasted++) };
		var ribbon = RibbonWith(paste);
		ShowRibbon(ribbon, 900);
		var toolBar = ToolBarOf(ribbon);

		var menu = ContextMenuOf(ribbon, paste);
		Assert.Equal("Add to Quick Access Toolbar", Entry(menu.Items, "AddToQuickAccessToolBar").Label);
		Click(Entry(menu.Items, "AddToQuickAccessToolBar"));

		// Adding puts a clone on the tool bar, not the original. The clone is sized Small, and
		// clicking it runs the same command, so pasted becomes 1.
		var clone = Assert.IsType<BarButton>(Assert.Single(toolBar.Items));
		Assert.NotSame(paste, clone);
		Assert.Equal("Paste", clone.Label);
		Assert.Equal(VariantSize.Small, clone.VariantSize);
		Assert.True(IsShown(clone));
		Click(clone);
		Assert.Equal(1, pasted);

		// The original is on the tool bar already: adding it again is disabled
		menu = ContextMenuOf(ribbon, paste);
		// The original already has a clone on the bar, so its add entry is present but disabled.
		// Hide closes the menu before the next right-click.
		Assert.False(Entry(menu.Items, "AddToQuickAccessToolBar").IsEffectivelyEnabled);
		menu.Hide();

		menu = ContextMenuOf(ribbon, clone);
		// The clone's own context menu offers the remove entry.
		Click(Entry(menu.Items, "RemoveFromQuickAccessToolBar"));
		Assert.Empty(toolBar.Items);
	}

	[AvaloniaFact]
	public void AGalleryAComboBoxAndAGroup_AreAddedFromTheirContextMenus()
	{
		var gallery = new RibbonGallery { Key = "Styles", Label = "Styles", ItemsSource = new[] { "Red", "Green", "Blue" } };
		var font = new BarComboBox { Key = "Font", Label = "Font", ItemsSource = new[] { "Arial", "Courier" } };
		var cut = new BarButton { Key = "Cut", Label = "Cut" };
		var clipboard = new RibbonGroup { Key = "Clipboard", Label = "Clipboard", Items = { cut } };
		var ribbon = new Ribbon { Items = { new RibbonTabItem { Label = "Home", Items = { clipboard, new RibbonGroup { Label = "Edit", Items = { gallery, font } } } } } };
		ShowRibbon(ribbon, width: 1000);
		var toolBar = ToolBarOf(ribbon);

		// A gallery item stands for its gallery, the combo box's drop-down button for the combo box, the label for the group
		var menu = ContextMenuOf(ribbon, gallery.GetVisualDescendants().OfType<BarGalleryItem>().First());
		// The label names the kind of control being added, here the gallery the clicked item
		// belongs to.
		Assert.Equal("Add Gallery to Quick Access Toolbar", Entry(menu.Items, "AddToQuickAccessToolBar").Label);
		Click(Entry(menu.Items, "AddToQuickAccessToolBar"));
		Click(Entry(ContextMenuOf(ribbon, font).Items, "AddToQuickAccessToolBar"));
		menu = ContextMenuOf(ribbon, clipboard.GetVisualDescendants().OfType<TextBlock>().First(t => t.Text == "Clipboard"));
		Assert.Equal("Add Group to Quick Access Toolbar", Entry(menu.Items, "AddToQuickAccessToolBar").Label);
		Click(Entry(menu.Items, "AddToQuickAccessToolBar"));

		// The clones keep their originals' keys, read through BarControlService.GetKey, in the
		// order they were added.
		Assert.Equal(new[] { "Styles", "Font", "Clipboard" }, toolBar.Items.Cast<AvaloniaObject>().Select(BarControlService.GetKey));
		Assert.IsType<RibbonGallery>(toolBar.Items[0]);
		Assert.IsType<BarComboBox>(toolBar.Items[1]);

		// The group shows as its collapsed button, whose popup holds clones of the group's items
		var groupClone = Assert.IsType<RibbonGroup>(toolBar.Items[2]);
		// The group clone is sized Collapsed, so it shows only its collapsed button, which is
		// sized Small.
		Assert.Equal(VariantSize.Collapsed, groupClone.VariantSize);
		var collapsedButton = groupClone.GetVisualDescendants().OfType<RibbonGroupCollapsedButton>().Single();
		Assert.True(IsShown(collapsedButton));
		Assert.Equal(VariantSize.Small, collapsedButton.VariantSize);
		Click(collapsedButton);
		Assert.True(groupClone.IsPopupOpen);
		var cutClone = Assert.IsType<BarButton>(Assert.Single(groupClone.Items));
		Assert.NotSame(cut, cutClone);
		Assert.True(IsShown(cutClone));
	}

	[AvaloniaFact]
	public void CustomizeMenu_TogglesCommonItems_MovesTheToolBar_ShowsLabels_AndHidesIt()
	{
		var ribbon = RibbonWith(new BarButton { Label = "Cut" });
		// The common items start off the bar and are offered as checkable entries of the customize
		// menu. Save's entry has the key ToggleSave.
		var toolBar = new RibbonQuickAccessToolBar { CommonItems = { new BarButton { Key = "Save", Label = "Save" }, new BarButton { Key = "Undo", Label = "Undo" } } };
		ribbon.QuickAccessToolBarContent = toolBar;
		ShowRibbon(ribbon, 900);

		var customize = OpenCustomizeMenu(toolBar);
		Assert.Equal("Customize Quick Access Toolbar", customize.Items.OfType<BarMenuHeading>().Single().Label);
		Assert.False(Entry(customize.Items, "ToggleSave").IsChecked);
		Click(Entry(customize.Items, "ToggleSave"));
		// Checking Save puts a Save button on the bar.
		Assert.Equal("Save", Assert.IsType<BarButton>(Assert.Single(toolBar.Items)).Label);

		customize = OpenCustomizeMenu(toolBar);
		Assert.True(Entry(customize.Items, "ToggleSave").IsChecked);
		Click(Entry(customize.Items, "ShowQuickAccessToolBarBelow"));
		Assert.Equal(RibbonQuickAccessToolBarLocation.Below, ribbon.QuickAccessToolBarLocation);

		// Below the ribbon, the labels can be shown
		customize = OpenCustomizeMenu(toolBar);
		// Once the bar is below, the menu has an entry to move it back above, and an entry to show
		// labels.
		Assert.NotNull(Entry(customize.Items, "ShowQuickAccessToolBarAbove"));
		Click(Entry(customize.Items, "ShowQuickAccessToolBarLabels"));
		Assert.True(ribbon.AllowLabelsOnQuickAccessToolBar);
		// Labels shown on the bar appear as the :image-and-label pseudo-class on its items.
		Assert.Contains(":image-and-label", ((BarButton)toolBar.Items[0]!).Classes);

		customize = OpenCustomizeMenu(toolBar);
		Click(Entry(customize.Items, "ToggleSave"));
		// Unchecking Save takes its button off the bar again.
		Assert.Empty(toolBar.Items);

		customize = OpenCustomizeMenu(toolBar);
		Click(Entry(customize.Items, "HideQuickAccessToolBar"));
		Assert.Equal(RibbonQuickAccessToolBarMode.Hidden, ribbon.QuickAccessToolBarMode);
		// Hidden mode detaches the tool bar from the visual tree.
		Assert.Null(toolBar.GetVisualRoot());

		// Any command's context menu shows it again
		var menu = ContextMenuOf(ribbon, ribbon.GetVisualDescendants().OfType<BarButton>().First(b => b.Label == "Cut"));
		Click(Entry(menu.Items, "ShowQuickAccessToolBar"));
		Assert.True(IsShown(toolBar));
	}

	[AvaloniaFact]
	public void TooManyItems_OverflowIntoThePopupOfTheOverflowButton()
	{
		var toolBar = new RibbonQuickAccessToolBar();
		// Thirty buttons in a 500-pixel-wide window are more than the row can hold.
		for (var index = 0; index < 30; index++)
			toolBar.Items.Add(new BarButton { Key = "Command" + index, Label = "Command " + index });
		var ribbon = RibbonWith(new BarButton { Label = "Cut" });
		ribbon.QuickAccessToolBarContent = toolBar;
		ShowRibbon(ribbon, width: 500);

		Assert.True(toolBar.IsOverflowed);
		var last = (Control)toolBar.Items[29]!;
		// The items that fit stay in RibbonQuickAccessToolBarPanel. The last item sits in the
		// overflow panel and has no visual root until the overflow button opens it.
		Assert.IsType<RibbonQuickAccessToolBarOverflowPanel>(last.GetVisualParent());
		Assert.IsType<RibbonQuickAccessToolBarPanel>(((Control)toolBar.Items[0]!).GetVisualParent());
		Assert.Null(last.GetVisualRoot());

		var overflowButton = toolBar.GetVisualDescendants().OfType<RibbonQuickAccessToolBarOverflowButton>().Single();
		Assert.True(IsShown(overflowButton));
		Click(overflowButton);
		Assert.True(IsShown(last));
	}

	[AvaloniaFact]
	public void InARibbonWindow_TheToolBarSitsInTheTitleBarHost_UntilItMovesBelow()
	{
		var ribbon = RibbonWith(new BarButton { Label = "Cut" });
		var toolBar = new RibbonQuickAccessToolBar { Items = { new BarButton { Key = "Save", Label = "Save" } } };
		ribbon.QuickAccessToolBarContent = toolBar;
		var window = ShowRibbon(ribbon, 900, new RibbonWindow());
		var host = window.GetVisualDescendants().OfType<RibbonQuickAccessToolBarHost>().Single();

		// In a RibbonWindow, external hosting is allowed and the bar moves into
		// RibbonQuickAccessToolBarHost. There it is outside the ribbon's tree and above the
		// ribbon.
		Assert.True(ribbon.AllowExternalQuickAccessToolBarHost);
		Assert.Same(toolBar, host.Child);
		Assert.True(toolBar.IsInWindowTitleBar);
		Assert.False(ribbon.IsVisualAncestorOf(toolBar));
		Assert.True(toolBar.TranslatePoint(default, window)!.Value.Y < ribbon.TranslatePoint(default, window)!.Value.Y);

		// Moving the bar below empties the host and puts the bar back inside the ribbon.
		ribbon.QuickAccessToolBarLocation = RibbonQuickAccessToolBarLocation.Below;
		Dispatcher.UIThread.RunJobs();
		Assert.Null(host.Child);
		Assert.False(toolBar.IsInWindowTitleBar);
		Assert.True(ribbon.IsVisualAncestorOf(toolBar));

		ribbon.QuickAccessToolBarLocation = RibbonQuickAccessToolBarLocation.Above;
		// Both properties change before RunJobs; with external hosting disallowed, even the Above
		// location keeps the bar inside the ribbon.
		ribbon.AllowExternalQuickAccessToolBarHost = false;
		Dispatcher.UIThread.RunJobs();
		Assert.Null(host.Child);
		Assert.True(ribbon.IsVisualAncestorOf(toolBar));
	}

	[AvaloniaFact]
	public void Clones_StayBoundToTheirOriginals_UntilRemoved()
	{
		var find = new BarTextBox { Key = "Find", Label = "Find", Text = "abc" };
		var font = new BarComboBox { Key = "Font", Label = "Font", ItemsSource = new[] { "Arial", "Courier", "Times" }, SelectedIndex = 0 };
		var styles = new RibbonGallery { Key = "Styles", Label = "Styles", ItemsSource = new[] { "Red", "Green", "Blue" } };
		var bold = new BarToggleButton { Key = "Bold", Label = "Bold" };
		var ribbon = RibbonWith(find, font, styles, bold);
		ShowRibbon(ribbon, width: 1000);
		var toolBar = ToolBarOf(ribbon);
		foreach (var item in new AvaloniaObject[] { find, font, styles, bold })
			ribbon.AddToQuickAccessToolBarCommand.Execute(item);
		Dispatcher.UIThread.RunJobs();
		var findClone = Assert.IsType<BarTextBox>(toolBar.Items[0]);
		var fontClone = Assert.IsType<BarComboBox>(toolBar.Items[1]);
		var stylesClone = Assert.IsType<RibbonGallery>(toolBar.Items[2]);

		// Text flows both ways between the text box clone and its original.
		Assert.Equal("abc", findClone.Text);
		findClone.Text = "xyz";
		Assert.Equal("xyz", find.Text);
		find.Text = "q";
		Assert.Equal("q", findClone.Text);

		// Selecting index 2 on the combo box clone sets the original's index, and its text becomes
		// the third entry, "Times".
		fontClone.SelectedIndex = 2;
		Assert.Equal(2, font.SelectedIndex);
		Assert.Equal("Times", font.Text);

		// Picking from the gallery clone's popup selects in the original gallery too
		Click(stylesClone.GetVisualDescendants().OfType<RibbonGalleryCollapsedButton>().Single());
		var popupGallery = stylesClone.GetVisualDescendants().OfType<RibbonGalleryCollapsedButton>().Single().Items.OfType<BarMenuGallery>().Single();
		Click(popupGallery.GetVisualDescendants().OfType<BarGalleryItem>().ElementAt(1));
		Assert.Equal(1, stylesClone.SelectedIndex);
		Assert.Equal(1, styles.SelectedIndex);

		// A toggle clone checks the original, and shows it checked from elsewhere
		var boldClone = Assert.IsType<BarToggleButton>(toolBar.Items[3]);
		Click(boldClone);
		Assert.True(bold.IsChecked);
		bold.IsChecked = false;
		// Unchecking the original shows in the clone too.
		Assert.False(boldClone.IsChecked);

		// After removal, the clone no longer follows changes to the original's text.
		ribbon.RemoveFromQuickAccessToolBarCommand.Execute(findClone);
		Assert.Empty(toolBar.Items.OfType<BarTextBox>());
		find.Text = "after";
		Assert.NotEqual("after", findClone.Text);
	}

	[AvaloniaFact]
	public void ItemAdding_CanCancelOrReplaceTheItem_AndItemAddedReportsTheClone()
	{
		var cut = new BarButton { Key = "Cut", Label = "Cut" };
		var copy = new BarButton { Key = "Copy", Label = "Copy" };
		var ribbon = RibbonWith(cut, copy);
		ShowRibbon(ribbon, 900);
		var toolBar = ToolBarOf(ribbon);
		var added = new List<(string Key, object Item)>();
		ribbon.QuickAccessToolBarItemAdded += (_, e) => added.Add((e.Key, e.Item));
		// The handler cancels Cut and replaces Copy's item with a new button that has another
		// label.
		ribbon.QuickAccessToolBarItemAdding += (_, e) =>
		{
			if (e.Key == "Cut")
				e.Cancel = true;
			else
				e.Item = new BarButton { Key = "Copy", Label = "Copy as Picture" };
		};

		// A cancelled item is not offered
		Assert.False(ribbon.AddToQuickAccessToolBarCommand.CanExecute(cut));
		var menu = ContextMenuOf(ribbon, cut);
		Assert.DoesNotContain(menu.Items.OfType<BarMenuItem>(), i => i.Key == "AddToQuickAccessToolBar");
		menu.Hide();

		ribbon.AddToQuickAccessToolBarCommand.Execute(copy);
		var clone = Assert.IsType<BarButton>(Assert.Single(toolBar.Items));
		Assert.Equal("Copy as Picture", clone.Label);
		// ItemAdded reports the key and the item actually placed on the bar, which carries the
		// replacement's label.
		Assert.Equal(("Copy", (object)clone), Assert.Single(added));
	}

	[AvaloniaFact]
	public void LocationAndMode_MoveTheToolBar_SizeItsItems_AndRaiseTheirEvents()
	{
		var ribbon = RibbonWith(new BarButton { Label = "Cut" });
		var toolBar = new RibbonQuickAccessToolBar { Items = { new BarButton { Key = "Save", Label = "Save" } } };
		ribbon.QuickAccessToolBarContent = toolBar;
		ribbon.AllowLabelsOnQuickAccessToolBar = true;
		ShowRibbon(ribbon, 900);
		var save = (BarButton)toolBar.Items[0]!;
		var events = new List<string>();
		ribbon.QuickAccessToolBarLocationChanged += (_, _) => events.Add("Location " + ribbon.QuickAccessToolBarLocation);
		ribbon.QuickAccessToolBarModeChanged += (_, _) => events.Add("Mode " + ribbon.QuickAccessToolBarMode);
		var tabRow = ribbon.GetVisualDescendants().OfType<RibbonTabHeaderItemsControl>().Single();

		// Above the tabs, labels or not, the items are small
		Assert.Equal(VariantSize.Small, save.VariantSize);
		// Above the tabs, the Save item stays Small even though labels are allowed.
		Assert.True(toolBar.TranslatePoint(default, ribbon)!.Value.Y < tabRow.TranslatePoint(default, ribbon)!.Value.Y);

		ribbon.QuickAccessToolBarLocation = RibbonQuickAccessToolBarLocation.Below;
		Dispatcher.UIThread.RunJobs();
		Assert.Equal(RibbonQuickAccessToolBarLocation.Below, toolBar.Location);
		// Below the ribbon with labels allowed, items grow to Medium, and the bar sits lower than
		// the group.
		Assert.Equal(VariantSize.Medium, save.VariantSize);
		Assert.True(toolBar.TranslatePoint(default, ribbon)!.Value.Y > ribbon.GetVisualDescendants().OfType<RibbonGroup>().Single().TranslatePoint(default, ribbon)!.Value.Y);

		ribbon.AllowLabelsOnQuickAccessToolBar = false;
		// Turning labels off brings the item back to Small.
		Assert.Equal(VariantSize.Small, save.VariantSize);

		ribbon.QuickAccessToolBarMode = RibbonQuickAccessToolBarMode.Hidden;
		Dispatcher.UIThread.RunJobs();
		// Hidden mode detaches the tool bar from the visual tree.
		Assert.Null(toolBar.GetVisualRoot());

		// Adding an item shows a hidden tool bar
		ribbon.AddToQuickAccessToolBarCommand.Execute(ribbon.GetVisualDescendants().OfType<BarButton>().First(b => b.Label == "Cut"));
		Dispatcher.UIThread.RunJobs();
		Assert.Equal(RibbonQuickAccessToolBarMode.Visible, ribbon.QuickAccessToolBarMode);
		Assert.True(IsShown(toolBar));
		// Each change raised one event, in this order. Changing AllowLabelsOnQuickAccessToolBar
		// raised none of them, and the add switched the mode back to Visible.
		Assert.Equal(new[] { "Location Below", "Mode Hidden", "Mode Visible" }, events);
	}
}
