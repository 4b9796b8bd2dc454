/*
 * Exercises RibbonSerializer against a ribbon shown in a window. Each test builds a ribbon,
 * changes its state, writes it to XML with Serialize or hand-writes a document, then calls
 * Deserialize and asserts the ribbon's properties and the Quick Access Toolbar's item keys.
 * Dispatcher.UIThread.RunJobs runs after changes, so queued UI work finishes before the next save
 * or assertion. Tool bar contents are compared as ordered key arrays, so both order and duplicates
 * count.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Input;
using Xunit;
using static QuaneniaSoftware.Tests.Bars.BarsTestHelper;

namespace QuaneniaSoftware.Tests.Bars;

/// <summary>
/// <see cref="RibbonSerializer"/>: a ribbon's customization saved to XML and restored, the options that limit it, and
/// how the Quick Access Toolbar's items are found again by their keys.
/// </summary>
public class RibbonSerializerTests
{
	/// <summary>
	/// Yields one entry per tool bar item, in order, read through BarControlService.GetKey. An item
	/// without a key gives null, so the arrays compared catch missing keys as well as wrong order.
	/// </summary>
	private static string?[] KeysOf(RibbonQuickAccessToolBar toolBar)
		=> toolBar.Items.Cast<AvaloniaObject>().Select(BarControlService.GetKey).ToArray();

	/// <summary>
	/// Wraps hand-written content in the Ribbon root with Version 1 that the restore tests feed to
	/// Deserialize. A root of another name is ignored, as the last step of the unknown-keys test
	/// shows.
	/// </summary>
	private static string Layout(string content)
		=> "<Ribbon Version=\"1\">" + content + "</Ribbon>";

	[AvaloniaFact]
	public void SaveAndRestore_BringBackTheLayoutAndTheToolBarItems()
	{
		// Counts runs of cut's command, so running the restored clone's command can be shown to
		// reach the same delegate.
		var cutCount = 0;
		// Cut has no Key. It receives one when added to the tool bar, and that key is read back
		// later as cut.Key.
		var cut = new BarButton { Label = "Cut", Command = new DelegateCommand<object?>(_ => cutCount++) };
		var copy = new BarButton { Key = "Copy", Label = "Copy" };
		var styles = new RibbonGallery { Key = "Styles", Label = "Styles", ItemsSource = new[] { "Red", "Green", "Blue" } };
		var clipboard = new RibbonGroup { Key = "Clipboard", Label = "Clipboard", Items = { cut, copy } };
		// Save sits in both CommonItems and Items. The first customization step removes the Items
		// copy, so the saved list starts with the user's additions.
		var toolBar = new RibbonQuickAccessToolBar { CommonItems = { new BarButton { Key = "Save", Label = "Save" } }, Items = { new BarButton { Key = "Save", Label = "Save" } } };
		var ribbon = new Ribbon
		{
			QuickAccessToolBarContent = toolBar,
			Items = { new RibbonTabItem { Label = "Home", Items = { clipboard, new RibbonGroup { Label = "Styles", Items = { styles } } } } },
		};
		// A RibbonWindow puts the tool bar in the title bar while its location is Above. After
		// Below is restored, the final checks expect it out of the title bar.
		ShowRibbon(ribbon, 1000, new RibbonWindow());
		Assert.True(toolBar.IsInWindowTitleBar);

		// The user customizes the ribbon (a command without a key gets one of its own)
		ribbon.RemoveFromQuickAccessToolBarCommand.Execute(toolBar.Items[0]);
		// The order of adding becomes the saved order: cut, Styles, Clipboard.
		foreach (var item in new AvaloniaObject[] { cut, styles, clipboard })
			ribbon.AddToQuickAccessToolBarCommand.Execute(item);
		ribbon.QuickAccessToolBarLocation = RibbonQuickAccessToolBarLocation.Below;
		ribbon.AllowLabelsOnQuickAccessToolBar = true;
		ribbon.LayoutMode = RibbonLayoutMode.Simplified;
		ribbon.IsMinimized = true;
		Dispatcher.UIThread.RunJobs();
		var xml = new RibbonSerializer().Serialize(ribbon);

		// ... changes it again
		ribbon.RemoveFromQuickAccessToolBarCommand.Execute(toolBar.Items[0]);
		ribbon.AddToQuickAccessToolBarCommand.Execute(copy);
		ribbon.QuickAccessToolBarLocation = RibbonQuickAccessToolBarLocation.Above;
		ribbon.AllowLabelsOnQuickAccessToolBar = false;
		ribbon.LayoutMode = RibbonLayoutMode.Classic;
		ribbon.IsMinimized = false;
		// Hidden is set only after saving. The restore brings the mode back to Visible, so the
		// mode is part of the saved properties.
		ribbon.QuickAccessToolBarMode = RibbonQuickAccessToolBarMode.Hidden;
		Dispatcher.UIThread.RunJobs();
		Assert.Equal(new[] { "Styles", "Clipboard", "Copy" }, KeysOf(toolBar));

		// ... and restores what was saved
		new RibbonSerializer().Deserialize(ribbon, xml);
		Dispatcher.UIThread.RunJobs();
		Assert.Equal(RibbonQuickAccessToolBarLocation.Below, ribbon.QuickAccessToolBarLocation);
		Assert.True(ribbon.AllowLabelsOnQuickAccessToolBar);
		Assert.Equal(RibbonLayoutMode.Simplified, ribbon.LayoutMode);
		Assert.True(ribbon.IsMinimized);
		Assert.Equal(RibbonQuickAccessToolBarMode.Visible, ribbon.QuickAccessToolBarMode);
		// The restored list matches the saved one, not the later Styles, Clipboard, Copy:
		// restoring replaces the items instead of appending to them.
		Assert.Equal(new[] { cut.Key, "Styles", "Clipboard" }, KeysOf(toolBar));
		Assert.False(toolBar.IsInWindowTitleBar);

		// The restored items are working clones, shown on the tool bar
		var cutClone = Assert.IsType<BarButton>(toolBar.Items[0]);
		Assert.NotSame(cut, cutClone);
		Assert.Equal(VariantSize.Medium, cutClone.VariantSize);
		Assert.True(cutClone.IsEffectivelyVisible && (cutClone.GetVisualRoot() is not null));
		cutClone.Command!.Execute(null);
		Assert.Equal(1, cutCount);
		Assert.IsType<RibbonGallery>(toolBar.Items[1]);
		Assert.Equal(VariantSize.Collapsed, Assert.IsType<RibbonGroup>(toolBar.Items[2]).VariantSize);
	}

	[AvaloniaFact]
	public void Options_LimitWhatIsSavedAndWhatIsRestored()
	{
		var toolBar = new RibbonQuickAccessToolBar { CommonItems = { new BarButton { Key = "Save", Label = "Save" }, new BarButton { Key = "Undo", Label = "Undo" } } };
		var ribbon = new Ribbon { QuickAccessToolBarContent = toolBar, Items = { new RibbonTabItem { Label = "Home", Items = { new RibbonGroup { Label = "Edit", Items = { new BarButton { Label = "Cut" } } } } } } };
		ShowRibbon(ribbon, 1000);
		toolBar.Items.Add(new BarButton { Key = "Save", Label = "Save" });
		ribbon.LayoutMode = RibbonLayoutMode.Simplified;
		ribbon.QuickAccessToolBarLocation = RibbonQuickAccessToolBarLocation.Below;

		// With only these two flags, the XML holds the layout mode and the item keys. The location
		// and minimized state are absent from the string.
		var xml = new RibbonSerializer().Serialize(ribbon, RibbonSerializerOptions.LayoutMode | RibbonSerializerOptions.QuickAccessToolBarItems);
		Assert.Contains("<LayoutMode>Simplified</LayoutMode>", xml);
		Assert.Contains("<Key>Save</Key>", xml);
		Assert.DoesNotContain("QuickAccessToolBarLocation", xml);
		Assert.DoesNotContain("IsMinimized", xml);

		// Only the parts named by the options are restored
		xml = new RibbonSerializer().Serialize(ribbon);
		ribbon.LayoutMode = RibbonLayoutMode.Classic;
		ribbon.QuickAccessToolBarLocation = RibbonQuickAccessToolBarLocation.Above;
		toolBar.Items.Clear();
		toolBar.Items.Add(new BarButton { Key = "Undo", Label = "Undo" });
		// Only the location is restored. The layout mode stays Classic and the tool bar keeps its
		// Undo item.
		new RibbonSerializer().Deserialize(ribbon, xml, RibbonSerializerOptions.QuickAccessToolBarLocation);
		Assert.Equal(RibbonQuickAccessToolBarLocation.Below, ribbon.QuickAccessToolBarLocation);
		Assert.Equal(RibbonLayoutMode.Classic, ribbon.LayoutMode);
		Assert.Equal(new[] { "Undo" }, KeysOf(toolBar));

		// None restores nothing, so Classic remains.
		new RibbonSerializer().Deserialize(ribbon, xml, RibbonSerializerOptions.None);
		Assert.Equal(RibbonLayoutMode.Classic, ribbon.LayoutMode);

		// The items flag replaces Undo with Save. Save is found again although the tool bar was
		// cleared, through the matching key in CommonItems.
		new RibbonSerializer().Deserialize(ribbon, xml, RibbonSerializerOptions.QuickAccessToolBarItems | RibbonSerializerOptions.LayoutMode);
		Assert.Equal(RibbonLayoutMode.Simplified, ribbon.LayoutMode);
		Assert.Equal(new[] { "Save" }, KeysOf(toolBar));
	}

	[AvaloniaFact]
	public void Restore_SkipsUnknownKeysAndValues_AndKeysAlreadyOnTheToolBar()
	{
		var toolBar = new RibbonQuickAccessToolBar();
		var ribbon = new Ribbon { QuickAccessToolBarContent = toolBar, Items = { new RibbonTabItem { Label = "Home", Items = { new RibbonGroup { Label = "Edit", Items = { new BarButton { Key = "Cut", Label = "Cut" } } } } } } };
		ShowRibbon(ribbon, 1000);

		// Sideways is no location and maybe is no boolean, so both properties keep their defaults;
		// the unknown Color element is skipped. Among the items, Missing matches nothing,
		// UnsupportedItem and the empty key add nothing, the first Cut is added, and the second
		// Cut is skipped because that key is already on the tool bar.
		new RibbonSerializer().Deserialize(ribbon, Layout(
			"<Properties><QuickAccessToolBarLocation>Sideways</QuickAccessToolBarLocation><IsMinimized>maybe</IsMinimized><Color>Red</Color></Properties>"
			+ "<QuickAccessToolBarItems><Key>Missing</Key><UnsupportedItem>Some item</UnsupportedItem><Key></Key><Key>Cut</Key><Key>Cut</Key></QuickAccessToolBarItems>"));
		Assert.Equal(RibbonQuickAccessToolBarLocation.Above, ribbon.QuickAccessToolBarLocation);
		Assert.False(ribbon.IsMinimized);
		Assert.Equal(new[] { "Cut" }, KeysOf(toolBar));

		// A document of another kind changes nothing
		new RibbonSerializer().Deserialize(ribbon, "<Layout><QuickAccessToolBarItems /></Layout>");
		Assert.Equal(new[] { "Cut" }, KeysOf(toolBar));
	}

	[AvaloniaFact]
	public void Restore_FindsItemsByKeyInEveryTab_InTheCommonItems_AndInTheBackstage()
	{
		var toolBar = new RibbonQuickAccessToolBar { CommonItems = { new BarButton { Key = "Save", Label = "Save" } } };
		var ribbon = new Ribbon
		{
			QuickAccessToolBarContent = toolBar,
			BackstageContent = new RibbonBackstage { Items = { new RibbonBackstageTabItem { Header = "Print", Content = new BarButton { Key = "Print", Label = "Print" } } } },
			Items =
			{
				new RibbonTabItem { Label = "Home", Items = { new RibbonGroup { Label = "Edit", Items = { new BarButton { Key = "Cut", Label = "Cut" } } } } },
				new RibbonTabItem { Label = "Insert", Items = { new RibbonGroup { Key = "Tables", Label = "Tables", Items = { new BarButton { Key = "Table", Label = "Table" } } } } },
			},
		};
		ShowRibbon(ribbon, 1000);

		// Each key is found somewhere different. Table is in the unselected Insert tab, Tables is
		// a group's key, Save is in CommonItems, and Print is the content of a backstage tab.
		new RibbonSerializer().Deserialize(ribbon, Layout("<QuickAccessToolBarItems><Key>Table</Key><Key>Tables</Key><Key>Save</Key><Key>Print</Key></QuickAccessToolBarItems>"));
		Dispatcher.UIThread.RunJobs();
		Assert.Equal(new[] { "Table", "Tables", "Save", "Print" }, KeysOf(toolBar));
		// Each label here equals its key, so this checks that the restored items carry their
		// labels too.
		Assert.Equal(new[] { "Table", "Tables", "Save", "Print" }, toolBar.Items.Cast<AvaloniaObject>().Select(i => BarControlService.GetLabel(i)));
		// Every restored item is marked through BarControlService as being on the ribbon's Quick
		// Access Toolbar.
		Assert.All(toolBar.Items.Cast<AvaloniaObject>(), i => Assert.True(BarControlService.GetIsInRibbonQuickAccessToolBar(i)));
	}
}
