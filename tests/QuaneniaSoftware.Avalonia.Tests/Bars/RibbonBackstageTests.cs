/*
 * Drives the ribbon's application button and the backstage it opens, inside windows from
 * ShowRibbon around a one-tab ribbon built by RibbonWith. The tests check that the backstage joins
 * the window's visual tree only while open and fills the window. They cover which tab it selects
 * on opening and how header buttons, separators and the close button behave. They also cover where
 * its adorners are drawn and how Escape and CanClose govern closing.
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
/// The application button of a <see cref="Ribbon"/> and the <see cref="RibbonBackstage"/> it opens over the window.
/// </summary>
public class RibbonBackstageTests
{
	/// <summary>
	/// One Home tab with a single group and button is enough for the ribbon to show its application
	/// button. The given backstage becomes BackstageContent.
	/// </summary>
	private static Ribbon RibbonWith(RibbonBackstage backstage)
		=> new() { BackstageContent = backstage, Items = { new RibbonTabItem { Label = "Home", Items = { new RibbonGroup { Label = "Edit", Items = { new BarButton { Label = "Cut" } } } } } } };

	private static RibbonApplicationButton ApplicationButtonOf(Ribbon ribbon)
		=> ribbon.GetVisualDescendants().OfType<RibbonApplicationButton>().Single();

	[AvaloniaFact]
	public void ApplicationButton_OpensTheBackstageOverTheWindow_AndEscapeOrTheCloseButtonClosesIt()
	{
		var saved = 0;
		var recent = new RecentDocumentControl { Items = { new RecentDocumentItem { Location = new Uri("file:///docs/report.txt") } } };
		var info = new RibbonBackstageTabItem { Header = "Info", IsEnabled = false, Content = new TextBlock { Text = "Info" } };
		var open = new RibbonBackstageTabItem { Header = "Open", Content = recent };
		var save = new RibbonBackstageHeaderButton { Content = "Save", Command = new DelegateCommand<object?>(_ => saved++) };
		var separator = new RibbonBackstageHeaderSeparator();
		var backstage = new RibbonBackstage { Items = { info, open, save, separator, new RibbonBackstageTabItem { Header = "Options", Content = new TextBlock { Text = "Options" } } } };
		var ribbon = RibbonWith(backstage);
		var window = ShowRibbon(ribbon);
		// Before it opens, the backstage has no visual root, so it is not part of the window's
		// tree.
		Assert.Null(backstage.GetVisualRoot());

		Click(ApplicationButtonOf(ribbon));

		Assert.True(backstage.IsOpen);
		Assert.Same(window, backstage.GetVisualRoot());
		// Once open, it is sized to the whole window.
		Assert.Equal(window.Bounds.Size, backstage.Bounds.Size);
		// The first enabled tab is selected and shows its page; header buttons and separators are not tabs
		Assert.Same(open, backstage.SelectedItem);
		Assert.True(IsShown(recent));
		Assert.Equal("report.txt", recent.GetVisualDescendants().OfType<RecentDocumentItem>().Single().DocumentName);
		// A header button is its own container, unlike a tab item, whose container is a separate
		// element.
		Assert.Same(save, backstage.ContainerFromItem(save));
		Assert.True(IsShown(separator));
		Click(save);
		Assert.Equal(1, saved);
		// Clicking a header button runs its command once and leaves the selected tab unchanged.
		Assert.Same(open, backstage.SelectedItem);

		// Escape closes the backstage and detaches it from the window again. The close button
		// below does the same.
		PressKey(window, Key.Escape);
		Assert.False(backstage.IsOpen);
		Assert.Null(backstage.GetVisualRoot());

		Click(ApplicationButtonOf(ribbon));
		Assert.True(backstage.IsOpen);
		Click(backstage.GetVisualDescendants().OfType<RibbonBackstageCloseButton>().Single());
		Assert.False(backstage.IsOpen);
		Assert.Null(backstage.GetVisualRoot());
	}

	[AvaloniaFact]
	public void Backstage_DrawsItsFocusRectanglesAboveTheWindow_AndKeepsTheFocusWhenADocumentIsPinned()
	{
		var report = new RecentDocumentItem { Location = new Uri("file:///docs/report.txt") };
		var recent = new RecentDocumentControl { Items = { new RecentDocumentItem { Location = new Uri("file:///docs/notes.txt"), IsPinned = true }, report } };
		var backstage = new RibbonBackstage { Items = { new RibbonBackstageTabItem { Header = "Open", Content = recent } } };
		var ribbon = RibbonWith(backstage);
		var window = ShowRibbon(ribbon);
		Click(ApplicationButtonOf(ribbon));

		// Adorners (focus rectangles, key tips) go to the backstage's own layer: the window's lies under the overlay
		var layer = global::Avalonia.Controls.Primitives.AdornerLayer.GetAdornerLayer(report);
		// The adorner layer found for a document inside the backstage lies under the
		// RibbonBackstageOverlayHost, not under the window's own layer.
		Assert.True(backstage.FindAncestorOfType<RibbonBackstageOverlayHost>()!.IsVisualAncestorOf(layer!));

		// Pinning moves the document to another group; it keeps the focus, so Esc still closes the backstage
		Click(report.GetVisualDescendants().OfType<Button>().Single(b => b.Name == "PART_PinButton"));
		Assert.True(report.IsPinned);
		// The focus stays within the moved document, so the Escape key press still reaches the
		// backstage.
		Assert.True(report.IsKeyboardFocusWithin);
		PressKey(window, Key.Escape);
		Assert.False(backstage.IsOpen);
	}

	[AvaloniaFact]
	public void Opening_SelectsTheFirstEnabledVisibleTab_UnlessTheBackstageKeepsItsSelection()
	{
		var hidden = new RibbonBackstageTabItem { Header = "New", IsVisible = false };
		var info = new RibbonBackstageTabItem { Header = "Info" };
		var options = new RibbonBackstageTabItem { Header = "Options" };
		// Save is a header button and New is hidden, so the first enabled visible tab is Info.
		var backstage = new RibbonBackstage { Items = { new RibbonBackstageHeaderButton { Content = "Save" }, hidden, info, options } };
		var ribbon = RibbonWith(backstage);
		ShowRibbon(ribbon);

		Click(ApplicationButtonOf(ribbon));
		Assert.Same(info, backstage.SelectedItem);
		Click(options);
		Assert.Same(options, backstage.SelectedItem);
		backstage.IsOpen = false;

		Click(ApplicationButtonOf(ribbon));
		// While CanSelectFirstTabOnOpen is left as it is, reopening goes back to Info, although
		// Options was selected when the backstage closed.
		Assert.Same(info, backstage.SelectedItem);
		Click(options);
		backstage.IsOpen = false;

		backstage.CanSelectFirstTabOnOpen = false;
		Click(ApplicationButtonOf(ribbon));
		// With it turned off, the selection from before closing, Options, survives reopening.
		Assert.Same(options, backstage.SelectedItem);
	}

	[AvaloniaFact]
	public void ABackstageThatCannotClose_IgnoresEscape_AndHasNoCloseButton()
	{
		var backstage = new RibbonBackstage { CanClose = false, Items = { new RibbonBackstageTabItem { Header = "Info" } } };
		var ribbon = RibbonWith(backstage);
		var window = ShowRibbon(ribbon);

		Click(ApplicationButtonOf(ribbon));
		PressKey(window, Key.Escape);

		// Escape had no effect because CanClose is false.
		Assert.True(backstage.IsOpen);
		// The close button still exists in the template but is not effectively visible.
		Assert.False(backstage.GetVisualDescendants().OfType<RibbonBackstageCloseButton>().Single().IsEffectivelyVisible);
		// CloseCommand closes the backstage even though CanClose is false.
		backstage.CloseCommand.Execute(null);
		Assert.False(backstage.IsOpen);
	}
}
