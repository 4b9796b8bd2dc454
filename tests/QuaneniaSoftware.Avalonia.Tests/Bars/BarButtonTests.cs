/*
 * Headless Avalonia tests for the bar buttons. Each test builds controls, places them in a window
 * with the shared Show helper, drives them with Click or direct calls, and then checks command
 * runs, IsChecked and IsOpen, template parts found by Part, and pseudo-classes. Where a property
 * change or Open() must show up in layout or styles before an assertion, the test calls
 * Dispatcher.UIThread.RunJobs first.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Images;
using QuaneniaSoftware.UI.Avalonia.Input;
using Xunit;
using static QuaneniaSoftware.Tests.Bars.BarsTestHelper;

namespace QuaneniaSoftware.Tests.Bars;

public class BarButtonTests
{
	[AvaloniaFact]
	public void BarButton_RunsItsCommand_ShowsLabelAndIcon()
	{
		// Holds each command parameter, so one assertion checks both that the command ran exactly
		// once and that CommandParameter "doc" was passed.
		var runs = new List<object?>();
		// A 16x16 bitmap at 96 DPI used as the small icon. It is later compared with Assert.Same,
		// so IconResolved must return this exact instance.
		var icon = new WriteableBitmap(new Avalonia.PixelSize(16, 16), new Avalonia.Vector(96, 96));
		var save = new BarButton { Label = "Save", SmallIcon = icon, VariantSize = VariantSize.Medium, Command = new DelegateCommand<object?>(p => runs.Add(p)), CommandParameter = "doc" };
		// Has neither label nor icon, for the placeholder check at the end.
		var unnamed = new BarButton();
		var panel = new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Children = { save, unnamed } };
		Show(panel);

		Click(save);

		Assert.Equal(new object?[] { "doc" }, runs);
		Assert.Equal("Save", Part<TextBlock>(save, "PART_Label").Text);
		Assert.True(Part<TextBlock>(save, "PART_Label").IsEffectivelyVisible);
		Assert.Same(icon, save.IconResolved);
		// At Medium size, with both an icon and a label, the button carries :image-and-label.
		Assert.Contains(":image-and-label", save.Classes);
		// At the small size only the icon shows
		save.VariantSize = VariantSize.Small;
		// Lets the VariantSize change reach the template before the label's visibility is read.
		Dispatcher.UIThread.RunJobs();
		Assert.False(Part<TextBlock>(save, "PART_Label").IsEffectivelyVisible);
		// A button with neither icon nor label shows a placeholder icon
		Assert.IsType<MissingIcon16>(unnamed.IconResolved);
		// With no label, only the icon part is in use, so the class is :image-only.
		Assert.Contains(":image-only", unnamed.Classes);
	}

	[AvaloniaFact]
	public void ToggleButtonAndCheckBox_ToggleOnClick()
	{
		var toggle = new BarToggleButton { Label = "Bold" };
		var checkBox = new BarCheckBox { Label = "Ruler", IsChecked = true };
		// Counts IsCheckedChanged, so the test proves that one click raises the event once.
		var changes = 0;
		toggle.IsCheckedChanged += (_, _) => changes++;
		Show(new StackPanel { Children = { toggle, checkBox } });

		Click(toggle);
		Click(checkBox);

		// The toggle goes from its default state to checked. The check box starts as true, so one
		// click turns it to false.
		Assert.True(toggle.IsChecked);
		Assert.Contains(":checked", toggle.Classes);
		Assert.Equal(1, changes);
		Assert.False(checkBox.IsChecked);
		Assert.Contains(":unchecked", checkBox.Classes);
	}

	[AvaloniaFact]
	public void PopupButton_OpensItsMenu_AndAMenuItemRunsAndClosesIt()
	{
		var runs = 0;
		var item = new BarMenuItem { Label = "Paste Special", Command = new DelegateCommand<object?>(_ => runs++) };
		var popup = new BarPopupButton { Label = "Paste", Items = { item } };
		// A 100-high border with a background, so it can be hit by a click outside the popup.
		var elsewhere = new Border { Height = 100, Background = Avalonia.Media.Brushes.White };
		Show(new StackPanel { Children = { popup, elsewhere } });

		Click(popup);
		Assert.True(popup.IsOpen);
		// A click outside the open popup closes it.
		Click(elsewhere);
		Assert.False(popup.IsOpen);

		// Opens the popup without a click, then runs the queued jobs so the menu item is realized
		// and can be clicked.
		popup.Open();
		Dispatcher.UIThread.RunJobs();

		Click(item);
		Assert.Equal(1, runs);
		// Running a menu item's command also closes the popup that holds it.
		Assert.False(popup.IsOpen);
	}

	[AvaloniaFact]
	public void SplitButton_MainPartRunsTheCommand_ArrowOpensTheMenu()
	{
		var runs = 0;
		var split = new BarSplitButton { Label = "Undo", Command = new DelegateCommand<object?>(_ => runs++), Items = { new BarMenuItem { Label = "Undo typing" } } };
		var splitToggle = new BarSplitToggleButton { Label = "Highlight", Items = { new BarMenuItem { Label = "Yellow" } } };
		Show(new StackPanel { Children = { split, splitToggle } });

		// The main part runs the command and leaves the menu closed.
		Click(Part<Control>(split, "PART_Main"));
		Assert.Equal(1, runs);
		Assert.False(split.IsOpen);

		// The arrow part opens the menu and does not run the command; runs stays at 1.
		Click(Part<Control>(split, "PART_PopupToggle"));
		Assert.True(split.IsOpen);
		Assert.Equal(1, runs);
		split.Close();

		// On the split toggle button, the main part toggles IsChecked instead of opening the menu.
		Click(Part<Control>(splitToggle, "PART_Main"));
		Assert.True(splitToggle.IsChecked);
		Assert.False(splitToggle.IsOpen);
	}

	[AvaloniaFact]
	public void LabelAndKeyTip_AreGeneratedFromTheKey_WhenNotSet()
	{
		// With only Key set, the label is split into words and the acronym "PDF" stays whole. The
		// key tip is the first letter, "I".
		var button = new BarButton { Key = "InsertPDFFile" };
		Show(new StackPanel { Children = { button } });

		Assert.Equal("Insert PDF File", button.Label);
		Assert.Equal("I", button.KeyTipText);
	}
}
