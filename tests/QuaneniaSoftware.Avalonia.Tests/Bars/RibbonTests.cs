using Avalonia;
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

/// <summary>
/// The ribbon in its plainest form: tabs of groups of buttons, shown in a window and driven with the pointer.
/// </summary>
public class RibbonTests
{
	[AvaloniaFact]
	public void Ribbon_ShowsItsTabAndGroup_AndTheButtonsRunTheirCommands()
	{
		var pasted = 0;
		var paste = new BarButton { Label = "Paste", Command = new DelegateCommand<object?>(_ => pasted++) };
		var group = new RibbonGroup { Label = "Clipboard", Items = { paste, new BarButton { Label = "Copy" } } };
		var tab = new RibbonTabItem { Label = "Home", Items = { group } };
		var ribbon = new Ribbon { Items = { tab } };
		ShowRibbon(ribbon);

		// The first tab is selected without any selection being set.
		Assert.Same(tab, ribbon.SelectedItem);
		Assert.Equal("Home", HeaderOf(ribbon, tab).GetVisualDescendants().OfType<TextBlock>().First().Text);
		Assert.True(IsShown(group));
		Assert.Equal(VariantSize.Large, paste.VariantSize);
		Click(paste);
		Assert.Equal(1, pasted);
		// The application button shows its default label, and the groups sit below the tab row
		var applicationButton = ribbon.GetVisualDescendants().OfType<RibbonApplicationButton>().Single();
		Assert.Contains(":label-only", applicationButton.Classes);
		Assert.True(group.TranslatePoint(default, ribbon)!.Value.Y >= HeaderOf(ribbon, tab).Bounds.Bottom);
		// Without a backstage, the application button runs its command
		applicationButton.Command = new DelegateCommand<object?>(_ => pasted++);
		Click(applicationButton);
		Assert.Equal(2, pasted);
	}

	[AvaloniaFact]
	public void NarrowRibbon_CollapsesGroupsIntoButtons_WhosePopupShowsTheGroupsItems()
	{
		var cut = new BarButton { Label = "Cut" };
		var clipboard = new RibbonGroup { Label = "Clipboard", Items = { cut, new BarButton { Label = "Copy" } } };
		var font = new RibbonGroup { Label = "Font", Items = { new BarButton { Label = "Bold" }, new BarButton { Label = "Italic" } } };
		var ribbon = new Ribbon { IsCollapsible = false, Items = { new RibbonTabItem { Label = "Home", Items = { clipboard, font } } } };
		// At 150 pixels wide, neither group fits, so both collapse into buttons.
		var window = ShowRibbon(ribbon, 150);

		Assert.Equal(VariantSize.Collapsed, clipboard.VariantSize);
		Assert.Equal(VariantSize.Collapsed, font.VariantSize);
		Assert.False(IsShown(cut));
		var collapsedButton = clipboard.GetVisualDescendants().OfType<RibbonGroupCollapsedButton>().Single();
		Assert.True(IsShown(collapsedButton));
		Assert.Equal("Clipboard", collapsedButton.Label);

		// The collapsed button's popup shows the group's items, in their largest size
		Click(collapsedButton);
		Assert.True(clipboard.IsPopupOpen);
		Assert.True(IsShown(cut));
		Assert.Equal(VariantSize.Large, cut.VariantSize);

		// Widening expands the groups: the popup closes and the items come back into the group
		window.Width = 800;
		// Lets the resize and the layout it triggers run before the checks.
		Dispatcher.UIThread.RunJobs();
		Assert.Equal(VariantSize.Large, clipboard.VariantSize);
		Assert.False(clipboard.IsPopupOpen);
		Assert.False(IsShown(collapsedButton));
		Assert.True(IsShown(cut));
		// The item must be back in the group's own visual tree, not left inside the popup.
		Assert.True(clipboard.IsVisualAncestorOf(cut));
	}
}
