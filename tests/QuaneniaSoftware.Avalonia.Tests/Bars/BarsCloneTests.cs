/*
 * Headless tests that show the source control where needed, clone it through a ribbon's
 * CloneService or a new BarsCloneService, and compare the clone's type, values and items with the
 * original. CloneOptions choose the target type with CloneType and supply the instance to fill
 * with InstanceFactory. Two more options decide what happens to objects that are not controls.
 * Some clones are shown and clicked afterwards to prove they still run the original's command with
 * its parameter.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Input;
using Xunit;
using static QuaneniaSoftware.Tests.Bars.BarsTestHelper;

namespace QuaneniaSoftware.Tests.Bars;

/// <summary>
/// The ribbon's clone service (<see cref="BarsCloneService"/>): bar items cloned with the properties set on them, menu
/// items turned into bar items, gallery hosts turned into menu items, and the options that steer it.
/// </summary>
public class BarsCloneTests
{
	/// <summary>
	/// A single shared image instance, so the tests can use Assert.Same to show that clones
	/// reference this icon and do not hold a copy.
	/// </summary>
	private static readonly IImage Icon = new DrawingImage(new GeometryDrawing { Brush = Brushes.Red, Geometry = new RectangleGeometry(new Rect(0, 0, 16, 16)) });

	[AvaloniaFact]
	public void CreateClone_CopiesABarItem_TurnsAMenuItemIntoAButton_AndAGalleryIntoAMenuItemWithAGallery()
	{
		var runs = new List<object?>();
		var command = new DelegateCommand<object?>(runs.Add);
		var paste = new BarButton { Key = "Paste", Label = "Paste", SmallIcon = Icon, KeyTipText = "V", Command = command, CommandParameter = "text" };
		var styles = new RibbonGallery { Key = "Styles", Label = "Styles", MaxMenuColumnCount = 2, ItemsSource = new[] { "Red", "Green", "Blue" } };
		var ribbon = new Ribbon { Items = { new RibbonTabItem { Label = "Home", Items = { new RibbonGroup { Label = "Edit", Items = { paste, styles } } } } } };
		// The ribbon is laid out in a window 1000 wide before anything is cloned.
		Show(ribbon, 1000);

		// A bar button: a new button with the values set on the original
		var pasteClone = Assert.IsType<BarButton>(ribbon.CloneService.CreateClone(paste));
		Assert.NotSame(paste, pasteClone);
		Assert.Equal(("Paste", "Paste", "V"), (pasteClone.Key, pasteClone.Label, pasteClone.KeyTipText));
		Assert.Same(Icon, pasteClone.SmallIcon);
		// The clone is shown in its own window and clicked. runs then holds exactly one entry,
		// "text", so command and parameter both came across.
		Show(pasteClone);
		Click(pasteClone);
		Assert.Equal(new object?[] { "text" }, runs);

		// A menu item, as a bar button: header, icon and gesture become the bar item's label, icon and gesture
		var menuItem = new MenuItem { Header = "Copy", Icon = new Image { Source = Icon }, InputGesture = new KeyGesture(Key.C, KeyModifiers.Control), Command = command };
		var copy = Assert.IsType<BarButton>(ribbon.CloneService.CreateClone(menuItem, new CloneOptions { CloneType = typeof(BarButton) }));
		Assert.Equal("Copy", copy.Label);
		Assert.Same(Icon, copy.SmallIcon);
		Assert.Equal(new KeyGesture(Key.C, KeyModifiers.Control), copy.InputGesture);
		Assert.Same(command, copy.Command);

		// A gallery, as a menu item: the item holds a menu gallery over the same items
		var stylesItem = Assert.IsType<BarMenuItem>(ribbon.CloneService.CreateClone(styles, new CloneOptions { CloneType = typeof(BarMenuItem) }));
		Assert.Equal("Styles", stylesItem.Label);
		var menuGallery = Assert.IsType<BarMenuGallery>(Assert.Single(stylesItem.Items));
		Assert.Equal(new[] { "Red", "Green", "Blue" }, menuGallery.ItemsSource!.Cast<string>());
		// MaxMenuColumnCount on the ribbon gallery becomes MaxColumnCount on the menu gallery,
		// here 2.
		Assert.Equal(2, menuGallery.MaxColumnCount);
		// The menu item is put in a flyout and its submenu opened, with a dispatcher run after
		// each step, so the gallery creates BarGalleryItem containers whose Content can be
		// compared.
		var flyout = new BarMenuFlyout { Items = { stylesItem } };
		var window = Show(new Border());
		flyout.ShowAt(window);
		Dispatcher.UIThread.RunJobs();
		stylesItem.Open();
		Dispatcher.UIThread.RunJobs();
		Assert.Equal(new[] { "Red", "Green", "Blue" }, menuGallery.GetVisualDescendants().OfType<BarGalleryItem>().Select(i => i.Content));
	}

	[AvaloniaFact]
	public void OnlyValuesSetOnTheOriginalCome_LooksOnlyToTheSameType_AndRibbonStateStaysBehind()
	{
		// Width, Margin and Background are set locally and the help text is an attached property,
		// so values of both kinds are checked to come across.
		var cut = new BarButton { Label = "Cut", Width = 90, Margin = new Thickness(3), Background = Brushes.Gold };
		AutomationProperties.SetHelpText(cut, "Cut the selection");
		var ribbon = new Ribbon { LayoutMode = RibbonLayoutMode.Simplified, Items = { new RibbonTabItem { Label = "Home", Items = { new RibbonGroup { Label = "Edit", Items = { cut } } } } } };
		Show(ribbon, 1000);
		// Once shown, the button's root bar control is the ribbon. The clone must not take that
		// over.
		Assert.Same(ribbon, BarControlService.GetRootBarControl(cut));

		var clone = Assert.IsType<BarButton>(ribbon.CloneService.CreateClone(cut));
		Assert.Equal((90d, new Thickness(3)), (clone.Width, clone.Margin));
		Assert.Same(Brushes.Gold, clone.Background);
		Assert.Equal("Cut the selection", AutomationProperties.GetHelpText(clone));

		// The ribbon's own state stays with the original, the generated key comes along
		Assert.Null(BarControlService.GetRootBarControl(clone));
		// The Simplified mode set on the ribbon does not reach the clone, which reads Classic, and
		// VariantSize is left unset on it.
		Assert.Equal(RibbonLayoutMode.Classic, clone.GetValue(Ribbon.LayoutModeProperty));
		Assert.False(clone.IsSet(BarControlService.VariantSizeProperty));
		// No Key was given to cut, yet it has one after being shown, and the clone gets the same
		// value.
		Assert.False(string.IsNullOrEmpty(cut.Key));
		Assert.Equal(cut.Key, clone.Key);

		// Size and looks belong to the type: a menu item made from the button takes only its meaning
		var menuItem = Assert.IsType<BarMenuItem>(ribbon.CloneService.CreateClone(cut, new CloneOptions { CloneType = typeof(BarMenuItem) }));
		Assert.Equal("Cut", menuItem.Label);
		// None of the three size and look properties is set locally on the menu item made from the
		// button.
		Assert.False(menuItem.IsSet(Layoutable.WidthProperty) || menuItem.IsSet(Layoutable.MarginProperty) || menuItem.IsSet(TemplatedControl.BackgroundProperty));
	}

	[AvaloniaFact]
	public void ToAPlainMenuItem_LabelIconAndCheckStateMove_AndAToggleShowsACheckBox()
	{
		var bold = new BarToggleButton { Label = "Bold", SmallIcon = Icon, IsChecked = true, InputGesture = new KeyGesture(Key.B, KeyModifiers.Control) };
		// A BarsCloneService created on its own, with no ribbon, converts the toggle button into
		// an Avalonia MenuItem.
		var item = Assert.IsType<MenuItem>(new BarsCloneService().CreateClone(bold, new CloneOptions { CloneType = typeof(MenuItem) }));
		Assert.Equal("Bold", item.Header);
		Assert.Same(Icon, Assert.IsType<Image>(item.Icon).Source);
		// Because the source is a toggle button, the menu item takes its check state and gets a
		// CheckBox toggle type.
		Assert.True(item.IsChecked);
		Assert.Equal(MenuItemToggleType.CheckBox, item.ToggleType);
		Assert.Equal(new KeyGesture(Key.B, KeyModifiers.Control), item.InputGesture);

		// ... and back: a checked menu item as a toggle button
		var toggle = Assert.IsType<BarToggleButton>(new BarsCloneService().CreateClone(item, new CloneOptions { CloneType = typeof(BarToggleButton) }));
		Assert.Equal(("Bold", true), (toggle.Label, toggle.IsChecked));
		Assert.Same(Icon, toggle.SmallIcon);
	}

	[AvaloniaFact]
	public void Options_NameTheInstance_AndDecideOnObjectsThatAreNotControls()
	{
		var service = new BarsCloneService();
		var instance = new BarButton();
		// InstanceFactory supplies the object to fill: CreateClone returns that exact instance,
		// with the label copied into it.
		Assert.Same(instance, service.CreateClone(new BarButton { Label = "Cut" }, new CloneOptions { InstanceFactory = () => instance }));
		Assert.Equal("Cut", instance.Label);

		// A data object is shared, or dropped when asked
		var data = new List<string> { "a" };
		// List<string> does not implement ICloneable, so by default the original itself is
		// returned. With UseOriginalObjectWhenCloneUnavailable off, the result is null.
		Assert.Same(data, service.CreateClone(data));
		Assert.Null(service.CreateClone(data, new CloneOptions { UseOriginalObjectWhenCloneUnavailable = false }));

		// A cloneable object clones itself, unless told not to
		var cloneable = new[] { "a", "b" };
		// Arrays implement ICloneable, so the service returns a new array with equal elements.
		// IgnoreCloneableObjects makes it return the original instead.
		var copy = Assert.IsType<string[]>(service.CreateClone(cloneable));
		Assert.NotSame(cloneable, copy);
		Assert.Equal(cloneable, copy);
		Assert.Same(cloneable, service.CreateClone(cloneable, new CloneOptions { IgnoreCloneableObjects = true }));
	}

	[AvaloniaFact]
	public void ChildItems_AreClonedInDepth_ButItemsOfAnItemsSourceAreNot_AndAGalleryKeepsTheItemsAroundIt()
	{
		var service = new BarsCloneService();
		var paste = new BarPopupButton { Label = "Paste", Items = { new BarMenuItem { Label = "Paste Special" } } };
		var pasteClone = Assert.IsType<BarPopupButton>(service.CreateClone(paste));
		var special = Assert.IsType<BarMenuItem>(Assert.Single(pasteClone.Items));
		// Items added directly are cloned in depth: the clone's single item is a new object with
		// the same label.
		Assert.NotSame(paste.Items[0], special);
		Assert.Equal("Paste Special", special.Label);

		var fonts = new List<string> { "Arial", "Courier" };
		var font = new BarComboBox { Label = "Font", ItemsSource = fonts };
		var fontClone = Assert.IsType<BarComboBox>(service.CreateClone(font));
		// An ItemsSource is shared, not copied, and the clone's Items show the same two strings.
		Assert.Same(fonts, fontClone.ItemsSource);
		Assert.Equal(fonts, fontClone.Items);

		var styles = new RibbonGallery
		{
			Label = "Styles",
			ItemsSource = new[] { "Red", "Green" },
			AboveMenuItems = new List<object> { new BarMenuItem { Label = "Above" } },
			BelowMenuItems = new List<object> { new BarMenuSeparator(), new BarMenuItem { Label = "Below" } },
		};
		var menuItem = Assert.IsType<BarMenuItem>(service.CreateClone(styles, new CloneOptions { CloneType = typeof(BarMenuItem) }));
		// The menu item lists AboveMenuItems first, then the menu gallery, then BelowMenuItems,
		// which gives item, gallery, separator, item.
		Assert.Equal(new[] { typeof(BarMenuItem), typeof(BarMenuGallery), typeof(BarMenuSeparator), typeof(BarMenuItem) }, menuItem.Items.Select(i => i!.GetType()));
		Assert.Equal(new[] { "Above", "Below" }, menuItem.Items.OfType<BarMenuItem>().Select(i => i.Label));
		// The surrounding items are cloned, not moved, so the clone's first item is a different
		// object from the original's first above item.
		Assert.NotSame(styles.AboveMenuItems[0], menuItem.Items[0]);
	}
}
