/*
 * Headless UI tests for screen tips on bar controls. Each test builds a bar in a window, hovers a
 * control with a show delay of zero and reads the tip back through ToolTip. The tests check the
 * default show delays, the order of the visible texts, where the tip opens, and that a key press
 * hides it. They also check that a tip exists only when it adds to a visible label, how its header
 * is chosen, and that ScreenTipOpening can cancel it. Hover and Texts need a window from Show,
 * since Hover takes the window from the control's visual root.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Xunit;

namespace QuaneniaSoftware.Tests.Bars;

/// <summary>
/// Screen tips: the tool tip of a bar control becomes a <see cref="ScreenTip"/> with a header, the content and a footer.
/// </summary>
public class ScreenTipTests
{
	#region Helpers

	/// <summary>
	/// Docks the bar at the top with a text box filling the rest and turns theme animations off for
	/// the window. It then shows the window and runs the dispatcher's pending jobs before
	/// returning.
	/// </summary>
	private static Window Show(Control bar)
	{
		DockPanel.SetDock(bar, Dock.Top);
		var document = new TextBox();
		var window = new Window { Width = 800, Height = 400, Content = new DockPanel { Children = { bar, document } } };
		ThemeProperties.SetIsAnimationEnabled(window, false);
		window.Show();
		Dispatcher.UIThread.RunJobs();

		// Keys go to the focused element, which may otherwise still be in the window of an earlier test
		document.Focus();
		return window;
	}

	private static ScreenTip Hover(Control control)
	{
		// The delay is shortened so that the tip opens as the pointer arrives
		ToolTip.SetShowDelay(control, 0);
		var window = (Window)control.GetVisualRoot()!;
		// MouseMove on the window takes a point in window space, so the control's centre is
		// translated into window coordinates first.
		window.MouseMove(control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value);
		Dispatcher.UIThread.RunJobs();
		// The test fails here if the tip did not open. A tip assigned as a plain string is read
		// back as a ScreenTip, so the cast check also covers that replacement.
		Assert.True(ToolTip.GetIsOpen(control));
		return Assert.IsType<ScreenTip>(ToolTip.GetTip(control));
	}

	/// <summary>
	/// Keeps only TextBlocks that are effectively visible, in visual tree order, so the array
	/// follows the template's layout. In the menu item test only the title and content remain.
	/// </summary>
	private static string?[] Texts(ScreenTip screenTip)
		=> screenTip.GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible).Select(t => t.Text).ToArray();

	#endregion

	#region Jobs

	[AvaloniaFact]
	public void RibbonButton_ShowsTitleGestureContentAndFooter_BelowTheRibbon_AndAKeyPressHidesIt()
	{
		var paste = new BarButton
		{
			Label = "Paste",
			InputGesture = new KeyGesture(Key.V, KeyModifiers.Control),
			[ToolTip.TipProperty] = "Adds the clipboard's content.",
			[ScreenTipService.ScreenTipFooterProperty] = "Press F1 for more help.",
		};
		var ribbon = new Ribbon { Items = { new RibbonTabItem { Label = "Home", Items = { new RibbonGroup { Label = "Clipboard", Items = { paste } } } } } };
		var window = Show(ribbon);
		// No show delay is set on the button, so 900 is the delay it gets from being inside a
		// ribbon.
		Assert.Equal(900, ToolTip.GetShowDelay(paste));

		var screenTip = Hover(paste);
		// The gesture text comes first in visual order, wrapped in parentheses, ahead of the label
		// used as the title, then the content and the footer.
		Assert.Equal(["(Ctrl+V)", "Paste", "Adds the clipboard's content.", "Press F1 for more help."], Texts(screenTip));
		// The tip's top-left point must be at or below the ribbon's bottom edge, so the tip opens
		// under the ribbon rather than over it.
		Assert.True(screenTip.TranslatePoint(default, window)!.Value.Y >= ribbon.Bounds.Bottom);
		// The shared Current service tracks the open tip. The test checks it again after the tip
		// closes, where it must be null.
		Assert.Same(screenTip, ScreenTipService.Current.CurrentScreenTip);

		// Any key closes the tip: afterwards it has no visual root, although ToolTip.IsOpen is
		// only checked after the pointer leaves.
		window.KeyPress(Key.A, RawInputModifiers.None, PhysicalKey.A, "a");
		Dispatcher.UIThread.RunJobs();
		Assert.Null(screenTip.GetVisualRoot());

		// Point (400, 350) lies in the text box that fills the window below the docked ribbon, so
		// the pointer leaves the button and the tip state clears.
		window.MouseMove(new Point(400, 350));
		Dispatcher.UIThread.RunJobs();
		Assert.False(ToolTip.GetIsOpen(paste));
		Assert.Null(ScreenTipService.Current.CurrentScreenTip);
	}

	[AvaloniaFact]
	public void MenuItem_ShowsItsScreenTipBesideTheItem()
	{
		var open = new BarMenuItem { Label = "Open", [ToolTip.TipProperty] = "Opens a document." };
		var file = new BarMenuItem { Label = "File", Items = { open } };
		Show(new BarMainMenu { Items = { file } });
		// The submenu must be open so that the Open item is in the visual tree and has bounds to
		// hover.
		file.Open();
		Dispatcher.UIThread.RunJobs();
		// A menu item gets 2000, a longer default delay than the 900 of a ribbon button.
		Assert.Equal(2000, ToolTip.GetShowDelay(open));

		var screenTip = Hover(open);
		Assert.Equal(["Open", "Opens a document."], Texts(screenTip));
		var window = (Window)open.GetVisualRoot()!;
		// The tip's left edge is at or past the item's right edge, so the tip opens beside the
		// item.
		Assert.True(screenTip.TranslatePoint(default, window)!.Value.X >= open.TranslatePoint(new Point(open.Bounds.Width, 0), window)!.Value.X);
	}

	#endregion

	#region Rules

	[AvaloniaFact]
	public void ScreenTip_IsShownOnlyWhenItAddsToTheVisibleLabel()
	{
		var button = new BarButton { Label = "Bold" };
		Show(new StackPanel { Children = { button } });
		// With a visible label and no content, gesture or title, a bar button gets no tool tip at
		// all.
		Assert.Null(ToolTip.GetTip(button));

		// Hiding the label (a small button with an icon) makes the title worth showing
		button.SmallIcon = BarsTestHelper.Icon(16);
		button.VariantSize = VariantSize.Small;
		// RunJobs lets the label visibility update before GetIsLabelVisible reads it.
		Dispatcher.UIThread.RunJobs();
		Assert.False(BarControlService.GetIsLabelVisible(button));
		Assert.Equal("Bold", Assert.IsType<ScreenTip>(ToolTip.GetTip(button)).Header);

		// Large shows the label again and the tip goes away. A gesture alone then brings a tip
		// back, and hiding the gesture text removes it once more.
		button.VariantSize = VariantSize.Large;
		Dispatcher.UIThread.RunJobs();
		Assert.Null(ToolTip.GetTip(button));
		button.InputGesture = new KeyGesture(Key.B, KeyModifiers.Control);
		// These checks run without RunJobs, so the tip follows InputGesture and
		// IsInputGestureTextVisible at once.
		Assert.Equal("Ctrl+B", Assert.IsType<ScreenTip>(ToolTip.GetTip(button)).InputGestureText);
		button.IsInputGestureTextVisible = false;
		Assert.Null(ToolTip.GetTip(button));

		// A tab header and a group show their labels, so they have no tip (which the items in the group would show too)
		var group = new RibbonGroup { Label = "Clipboard" };
		var ribbon = new Ribbon { Items = { new RibbonTabItem { Label = "Home", Items = { group } } } };
		Show(ribbon);
		// Single also asserts that the ribbon has exactly one tab header.
		Assert.Null(ToolTip.GetTip(ribbon.GetVisualDescendants().OfType<RibbonTabHeader>().Single()));
		Assert.Null(ToolTip.GetTip(group));
		ToolTip.SetTip(group, "Copy and paste.");
		// Once the group has content for a tip, the tip takes the group's label as its header.
		Assert.Equal("Clipboard", Assert.IsType<ScreenTip>(ToolTip.GetTip(group)).Header);
	}

	[AvaloniaFact]
	public void ScreenTipHeader_ComesFromTheHeaderPropertyThenTheTitleThenTheLabel()
	{
		ScreenTip TipOf(BarButton button) => Assert.IsType<ScreenTip>(ToolTip.GetTip(button));
		var button = new BarButton { Label = "Save As...", [ToolTip.TipProperty] = "Saves a copy." };
		// The trailing ellipsis of the label is dropped: "Save As..." gives the header "Save As".
		Assert.Equal("Save As", TipOf(button).Header);
		// An explicit TitleProperty wins over the label.
		Assert.Equal("Save a Copy", TipOf(new BarButton { Label = "Save As...", [BarControlService.TitleProperty] = "Save a Copy", [ToolTip.TipProperty] = "Saves a copy." }).Header);
		// ScreenTipHeader wins over both the title and the label, and its text is used exactly as
		// given.
		ScreenTipService.SetScreenTipHeader(button, "Save As (Ctrl+Shift+S)");
		Assert.Equal("Save As (Ctrl+Shift+S)", TipOf(button).Header);

		// A screen tip set by the app is kept as it is
		var own = new ScreenTip { Header = "Own" };
		ToolTip.SetTip(button, own);
		Assert.Same(own, ToolTip.GetTip(button));
	}

	[AvaloniaFact]
	public void ScreenTipOpening_CanCancelTheScreenTip()
	{
		var button = new BarButton { Label = "Paste", [ToolTip.TipProperty] = "Adds the clipboard's content." };
		Show(new StackPanel { Children = { button } });
		var opening = new List<object?>();
		// Records each sender and cancels every opening. The handler is removed in finally so that
		// a failed test does not leave it on the shared Current service.
		void OnOpening(object? sender, Avalonia.Interactivity.CancelRoutedEventArgs e)
		{
			opening.Add(sender);
			e.Cancel = true;
		}
		ScreenTipService.Current.ScreenTipOpening += OnOpening;
		try
		{
			ToolTip.SetShowDelay(button, 0);
			var window = (Window)button.GetVisualRoot()!;
			// Point (5, 5) inside the button is enough to open the tip, since the show delay is
			// zero.
			window.MouseMove(button.TranslatePoint(new Point(5, 5), window)!.Value);
			Dispatcher.UIThread.RunJobs();
		}
		finally
		{
			ScreenTipService.Current.ScreenTipOpening -= OnOpening;
		}
		Assert.Equal([button], opening);
		// The ScreenTip exists but never entered a visual tree, because the cancel stopped it from
		// showing.
		Assert.Null(((ScreenTip)ToolTip.GetTip(button)!).GetVisualRoot());
	}

	#endregion
}
