/*
 * Headless tests that drive key tip mode with simulated keys and read back which key tips are
 * shown. The private Show docks a bar above a text box, focuses that box and clicks an empty
 * corner, so each test starts outside key tip mode. Type sends each key as a press, text input and
 * release, then runs the dispatcher. KeyTips collects the text of every KeyTip in the window,
 * sorted ordinally, so assertions do not depend on layout order. The Jobs region checks what each
 * kind of bar shows and invokes. The Rules region checks text generation, numbering, filtering,
 * placement and how the mode is entered and left.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Xunit;

namespace QuaneniaSoftware.Tests.Bars;

/// <summary>
/// Key tips: Alt or F10 shows them over the root bar controls of a window, typing their letters invokes the items.
/// </summary>
public class KeyTipTests
{
	#region Helpers

	private static Window Show(Control bar, double width = 800)
	{
		// The bar is docked on top, and the text box fills the rest as the document.
		DockPanel.SetDock(bar, Dock.Top);
		var document = new TextBox();
		var window = new Window { Width = width, Height = 400, Content = new DockPanel { Children = { bar, document } } };
		ThemeProperties.SetIsAnimationEnabled(window, false);
		window.Show();
		Dispatcher.UIThread.RunJobs();

		// Keys go to the focused element, and invoked bar items give the focus back to the last one outside the bars
		document.Focus();

		// A pointer press leaves key tip mode, so a test that failed midway does not leave it on for the next one
		window.MouseDown(new Point(width - 2, 398), MouseButton.Left);
		window.MouseUp(new Point(width - 2, 398), MouseButton.Left);
		Dispatcher.UIThread.RunJobs();
		return window;
	}

	private static void Type(Window window, params Key[] keys)
	{
		foreach (var key in keys)
		{
			// A letter key sends its own name as text, and D0 to D9 send the digit, so D3 gives
			// "3". Other keys, such as Escape, F10 or LeftAlt, send no text.
			var text = key switch
			{
				>= Key.A and <= Key.Z => key.ToString(),
				>= Key.D0 and <= Key.D9 => ((char)('0' + (key - Key.D0))).ToString(),
				_ => null,
			};
			// LeftAlt is pressed with the Alt modifier, and every release is sent with no
			// modifiers.
			window.KeyPress(key, (key == Key.LeftAlt) ? RawInputModifiers.Alt : RawInputModifiers.None, PhysicalKey.None, text);
			// A text input event follows the press only for keys that produce text.
			if (text is not null)
				window.KeyTextInput(text);
			window.KeyRelease(key, RawInputModifiers.None, PhysicalKey.None, text);
			Dispatcher.UIThread.RunJobs();
		}
	}

	private static IEnumerable<KeyTip> KeyTipControls(Window window) => window.GetVisualDescendants().OfType<KeyTip>();

	/// <summary>
	/// The ordinal sort puts digits before letters, so "00" and "1" come before "F".
	/// </summary>
	private static string[] KeyTips(Window window) => KeyTipControls(window).Select(t => t.Text).Order(StringComparer.Ordinal).ToArray();

	/// <summary>
	/// Each KeyTip sits in an adorner layer, and the adorned element of its parent is the control
	/// it labels. Single throws unless exactly one tip has that text.
	/// </summary>
	private static Visual? TargetOf(Window window, string keyTipText)
		=> AdornerLayer.GetAdornedElement((Visual)KeyTipControls(window).Single(t => t.Text == keyTipText).Parent!);

	/// <summary>
	/// Each command appends its name to the shared log, so tests can check both the order and the
	/// number of runs.
	/// </summary>
	private static DelegateCommand<object?> Command(List<string> log, string name) => new(_ => log.Add(name));

	#endregion

	#region Jobs

	[AvaloniaFact]
	public void Ribbon_AltShowsKeyTipsOnTabsApplicationButtonQatAndOptions_TabLettersOpenTheTab_ItemLettersRunTheItem()
	{
		var log = new List<string>();
		var home = new RibbonTabItem { Label = "Home", Items = { new RibbonGroup { Label = "Clipboard", Items = {
			new BarButton { Label = "Paste", Command = Command(log, "paste") },
			new BarButton { Label = "Copy", Command = Command(log, "copy") },
			new BarButton { Label = "Cut", Command = Command(log, "cut") } } } } };
		var insert = new RibbonTabItem { Label = "Insert", KeyTipText = "N", Items = { new RibbonGroup { Label = "Tables", Items = { new BarButton { Label = "Table" } } } } };
		var qat = new RibbonQuickAccessToolBar { Items = { new BarButton { Label = "Save", Command = Command(log, "save") }, new BarButton { Label = "Undo" } } };
		var ribbon = new Ribbon { Items = { home, insert }, QuickAccessToolBarContent = qat };
		var window = Show(ribbon);

		Type(window, Key.LeftAlt);
		// Alt shows the tab letters H and N, F on the application button, ZR on the options
		// button, 00 on the quick access customize button, and 1 and 2 on the two quick access
		// items.
		Assert.Equal(["00", "1", "2", "F", "H", "N", "ZR"], KeyTips(window));
		Assert.IsType<RibbonApplicationButton>(TargetOf(window, "F"));
		Assert.IsType<RibbonOptionsButton>(TargetOf(window, "ZR"));
		Assert.IsType<RibbonQuickAccessToolBarCustomizeButton>(TargetOf(window, "00"));

		// Typing 1 runs the first quick access item, Save, and leaves key tip mode.
		Type(window, Key.D1);
		Assert.Equal(["save"], log);
		Assert.Empty(KeyTips(window));

		// N, the Insert tab's own KeyTipText, selects that tab and opens its scope, where Table
		// shows T.
		Type(window, Key.LeftAlt, Key.N);
		Assert.Same(insert, ribbon.SelectedItem);
		Assert.Equal(["T"], KeyTips(window));

		// Escape returns to the root scope, where H selects Home.
		Type(window, Key.Escape, Key.H);
		Assert.Same(home, ribbon.SelectedItem);
		// Copy and Cut both start with C, so they are numbered C1 and C2. Typing C and then 2 runs
		// cut.
		Assert.Equal(["C1", "C2", "P"], KeyTips(window));
		Type(window, Key.C, Key.D2);
		Assert.Equal(["save", "cut"], log);
		Assert.Empty(KeyTips(window));
	}

	[AvaloniaFact]
	public void RibbonPopupButton_OpensItsMenuWithItsOwnKeyTips_AndEscapeGoesBackOneScopeAtATime()
	{
		var log = new List<string>();
		var paste = new BarPopupButton { Label = "Paste", Items = {
			new BarMenuItem { Label = "Keep Text", Command = Command(log, "keep") },
			new BarMenuItem { Label = "Merge", Command = Command(log, "merge") } } };
		var ribbon = new Ribbon { Items = { new RibbonTabItem { Label = "Home", Items = { new RibbonGroup { Label = "Clipboard", Items = { paste, new BarButton { Label = "Copy" } } } } } } };
		var window = Show(ribbon);

		// H opens the Home scope, and P there opens the popup button's menu, whose items get K and
		// M from their labels.
		Type(window, Key.LeftAlt, Key.H, Key.P);
		Assert.True(paste.IsOpen);
		Assert.Equal(["K", "M"], KeyTips(window));

		// Each Escape leaves one scope: first the menu closes back to the tab scope, then the tab
		// scope gives way to the root, then the mode ends.
		Type(window, Key.Escape);
		Assert.False(paste.IsOpen);
		Assert.Equal(["C", "P"], KeyTips(window));
		Type(window, Key.Escape);
		Assert.Contains("H", KeyTips(window));
		Type(window, Key.Escape);
		Assert.Empty(KeyTips(window));

		// Invoking an item inside the menu runs it, closes the menu and ends key tip mode in one
		// step.
		Type(window, Key.LeftAlt, Key.H, Key.P, Key.M);
		Assert.Equal(["merge"], log);
		Assert.False(paste.IsOpen);
		Assert.Empty(KeyTips(window));
	}

	/// <summary>Shows a ribbon whose Home tab has a Clipboard group and a Font group too narrow to show its seven buttons.</summary>
	private static Window ShowCollapsedFontGroup(List<string> log)
	{
		var font = new RibbonGroup { Label = "Font" };
		foreach (var label in new[] { "Bold", "Italic", "Underline", "Grow", "Shrink", "Erase", "Highlight" })
			font.Items.Add(new BarButton { Label = label, Command = Command(log, label) });
		var ribbon = new Ribbon { Items = { new RibbonTabItem { Label = "Home", Items = {
			new RibbonGroup { Label = "Clipboard", Items = { new BarButton { Label = "Paste" }, new BarButton { Label = "Copy" } } }, font } } } };
		// At width 400 the Font group does not fit and collapses, which is asserted before the
		// window is returned.
		var window = Show(ribbon, width: 400);
		Assert.Equal(VariantSize.Collapsed, font.VariantSize);
		return window;
	}

	[AvaloniaFact]
	public void CollapsedGroup_OpensWithTheKeyTipsOfItsItems()
	{
		var log = new List<string>();
		var window = ShowCollapsedFontGroup(log);

		Type(window, Key.LeftAlt, Key.H);
		Assert.Equal(["C", "F", "P"], KeyTips(window));
		// The collapsed group is reached through its collapsed button, which takes F from the
		// group's label.
		Assert.IsType<RibbonGroupCollapsedButton>(TargetOf(window, "F"));

		Type(window, Key.F);
		// Opening the group shows one tip for each of the seven buttons, taken from their first
		// letters.
		Assert.Equal(["B", "E", "G", "H", "I", "S", "U"], KeyTips(window));
		Type(window, Key.I);
		Assert.Equal(["Italic"], log);
		Assert.Empty(KeyTips(window));
	}

	[AvaloniaFact]
	public void ApplicationButton_OpensTheBackstageWithKeyTipsGeneratedFromItsTabsAndButtons_AndEscapeClosesIt()
	{
		// A plain Button gets a key tip only through the attached KeyTipText property.
		var protect = new Button { Content = "Protect", [KeyTipService.KeyTipTextProperty] = "P" };
		var saved = 0;
		var backstage = new RibbonBackstage { Items = {
			new RibbonBackstageTabItem { Header = "Info", Content = new StackPanel { Children = { protect } } },
			new RibbonBackstageHeaderButton { Content = "Save", Command = new DelegateCommand<object?>(_ => saved++) },
			new RibbonBackstageTabItem { Header = "Options", Content = new TextBlock { Text = "Options" } } } };
		var ribbon = new Ribbon { Items = { new RibbonTabItem { Label = "Home" } }, BackstageContent = backstage };
		var window = Show(ribbon);

		Type(window, Key.LeftAlt, Key.F);
		Assert.True(backstage.IsOpen);
		Assert.Equal(["I", "O", "S"], KeyTips(window));
		Type(window, Key.I);
		// Choosing the Info tab opens a scope over its content, where only Protect has a key tip.
		Assert.Equal(["P"], KeyTips(window));

		// Escape goes back to the backstage scope without closing the backstage.
		Type(window, Key.Escape);
		Assert.True(backstage.IsOpen);
		Assert.Equal(["I", "O", "S"], KeyTips(window));
		// S runs the header button once and ends the mode, but the backstage stays open until one
		// more Escape.
		Type(window, Key.S);
		Assert.Equal(1, saved);
		Assert.Empty(KeyTips(window));
		Type(window, Key.Escape);
		Assert.False(backstage.IsOpen);
	}

	[AvaloniaFact]
	public void KeyTipOpeningAndKeyTipInvoked_LetTheAppPlaceOrHideAKeyTip_AndReactToAnyElement()
	{
		var search = new TextBox { Width = 100, [KeyTipService.KeyTipTextProperty] = "S" };
		var hidden = new BarButton { Label = "Hidden" };
		var group = new RibbonGroup { Label = "Find", Items = { hidden, new BarButton { Label = "Replace" } } };
		var ribbon = new Ribbon { Items = { new RibbonTabItem { Label = "Home", Items = { group } } }, TabRowToolBarContent = new RibbonTabRowToolBar { Items = { search } } };
		var invoked = new List<object?>();
		// The opening handler sits on the ribbon yet sees each tip's source, so it hides the tip
		// of hidden and moves the tip of search.
		KeyTipService.AddKeyTipOpeningHandler(ribbon, (_, e) =>
		{
			if (e.Source == hidden)
				e.IsVisible = false;
			else if (e.Source == search)
				e.HorizontalAlignment = KeyTipHorizontalAlignment.KeyTipRightAtTargetLeft;
		});
		// The invoked handler is added on the search box itself and records the source it reports.
		KeyTipService.AddKeyTipInvokedHandler(search, (_, e) => invoked.Add(e.Source));
		var window = Show(ribbon);

		Type(window, Key.LeftAlt);
		var searchTip = KeyTipControls(window).Single(t => t.Text == "S");
		// KeyTipRightAtTargetLeft puts the tip's right edge at the target's left, so its X
		// translation equals minus its width. Rounding takes out fractional layout values.
		Assert.Equal(-searchTip.Bounds.Width, Math.Round(((Avalonia.Media.TranslateTransform)searchTip.RenderTransform!).X));
		Type(window, Key.S);
		Assert.Equal([search], invoked);
		// Invoking the text box's key tip gives it focus.
		Assert.True(search.IsFocused);

		Type(window, Key.LeftAlt, Key.H);
		// The handler hid the Hidden button's tip, so only R for Replace shows in the group.
		Assert.Equal(["R"], KeyTips(window));
		// Two Escapes leave the tab scope and then key tip mode.
		Type(window, Key.Escape, Key.Escape);
	}

	[AvaloniaFact]
	public void BarMainMenu_AltShowsKeyTipsOnItsMenus_AndTheirItemsRunByLetter()
	{
		var log = new List<string>();
		var file = new BarMenuItem { Label = "File", Items = {
			new BarMenuItem { Label = "Open", Command = Command(log, "open") },
			new BarMenuItem { Label = "Save" },
			new BarMenuItem { Label = "Save As", KeyTipText = "A", Command = Command(log, "save as") } } };
		var menu = new BarMainMenu { Items = { file, new BarMenuItem { Label = "Edit", Items = { new BarMenuItem { Label = "Undo" } } } } };
		var window = Show(menu);

		Type(window, Key.LeftAlt);
		// Alt shows the first letters of the two top-level menus.
		Assert.Equal(["E", "F"], KeyTips(window));
		Type(window, Key.F);
		Assert.True(file.IsSubMenuOpen);
		// File's submenu shows O and S from the labels, and A as set on Save As.
		Assert.Equal(["A", "O", "S"], KeyTips(window));
		Type(window, Key.A);
		Assert.Equal(["save as"], log);
		Assert.False(file.IsSubMenuOpen);
		Assert.Empty(KeyTips(window));
	}

	[AvaloniaFact]
	public void StandaloneToolBar_ShowsKeyTipsOnlyAsARootScope_IncludingItsOverflowMenu()
	{
		var log = new List<string>();
		var toolBar = new StandaloneToolBar { HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left, Items = {
			new BarButton { Label = "Cut", Command = Command(log, "cut") },
			new BarButton { Label = "Copy", Command = Command(log, "copy") },
			new BarButton { Label = "Paste", Command = Command(log, "paste") } } };
		var window = Show(toolBar);

		Type(window, Key.LeftAlt);
		// A standalone tool bar is not a root scope by default, so Alt shows nothing.
		Assert.Empty(KeyTips(window));

		KeyTipService.SetIsRootKeyTipScope(toolBar, true);
		Type(window, Key.LeftAlt);
		Assert.Equal(["C1", "C2", "P"], KeyTips(window));
		Type(window, Key.P);
		Assert.Equal(["paste"], log);

		// The window is narrowed to 40 past the first item's right edge, leaving only Cut on the
		// bar. The overflow button shows 00, and typing 0 twice opens it with C and P for the
		// other two.
		window.Width = ((Control)toolBar.ContainerFromIndex(0)!).Bounds.Right + 40;
		Dispatcher.UIThread.RunJobs();
		Type(window, Key.LeftAlt);
		Assert.Equal(["00", "C"], KeyTips(window));
		Type(window, Key.D0, Key.D0);
		Assert.Equal(["C", "P"], KeyTips(window));
		Type(window, Key.C);
		Assert.Equal(["paste", "copy"], log);
	}

	#endregion

	#region Rules

	[AvaloniaFact]
	public void AllowedKeyTipModeShortcuts_DecideWhetherAltOrF10EntersKeyTipMode()
	{
		var window = Show(new BarMainMenu { Items = { new BarMenuItem { Label = "File" } } });
		try
		{
			// The setting is static, so the finally block restores All for the other tests.
			KeyTipService.AllowedKeyTipModeShortcuts = KeyTipModeShortcuts.F10;
			Type(window, Key.LeftAlt);
			Assert.Empty(KeyTips(window));
			Type(window, Key.F10);
			Assert.Equal(["F"], KeyTips(window));
			// A second F10 leaves key tip mode again.
			Type(window, Key.F10);
			Assert.Empty(KeyTips(window));
		}
		finally
		{
			KeyTipService.AllowedKeyTipModeShortcuts = KeyTipModeShortcuts.All;
		}
	}

	[AvaloniaFact]
	public void KeyTipText_IsGeneratedFromTheLabel_UnlessSet_AndOnlyForBarItems()
	{
		// Leading spaces are skipped and a digit can serve as the tip, so "  3D Models" gives 3.
		var button = new BarButton { Label = "  3D Models" };
		Assert.Equal("3", button.KeyTipText);
		button.Label = "Paste";
		Assert.Equal("P", button.KeyTipText);
		// Once KeyTipText is set, it no longer follows the label.
		button.KeyTipText = "PS";
		button.Label = "Copy";
		Assert.Equal("PS", button.KeyTipText);
		// A label with no letter or digit gives no key tip, either null or empty.
		Assert.Equal("", new BarButton { Label = "..." }.KeyTipText ?? "");

		var plain = new Button();
		// A label set on a plain Button through BarControlService produces no key tip, because
		// only bar items generate one.
		BarControlService.SetLabel(plain, "Paste");
		Assert.True(string.IsNullOrEmpty(KeyTipService.GetKeyTipText(plain)));
	}

	[AvaloniaFact]
	public void KeyTipText_HasOneToThreeLettersOrDigits()
	{
		var button = new Button();
		// Up to three letters or digits are kept as given, and null clears the value.
		KeyTipService.SetKeyTipText(button, "AB1");
		Assert.Equal("AB1", KeyTipService.GetKeyTipText(button));
		KeyTipService.SetKeyTipText(button, null);
		// Four characters, punctuation or a space throw ArgumentException, including through a bar
		// item's KeyTipText.
		Assert.Throws<ArgumentException>(() => KeyTipService.SetKeyTipText(button, "ABCD"));
		Assert.Throws<ArgumentException>(() => KeyTipService.SetKeyTipText(button, "A-"));
		Assert.Throws<ArgumentException>(() => new BarButton { KeyTipText = "A B" });
	}

	[AvaloniaFact]
	public void DuplicateKeyTips_AreNumberedUpToNine_AndTypingFiltersThem()
	{
		var toolBar = new StandaloneToolBar { [KeyTipService.IsRootKeyTipScopeProperty] = true };
		var log = new List<string>();
		for (var index = 1; index <= 10; index++)
			toolBar.Items.Add(new BarButton { Label = "Cmd", Command = Command(log, "cmd" + index) });
		toolBar.Items.Add(new BarButton { Label = "Other" });
		var window = Show(toolBar, width: 1200);

		Type(window, Key.LeftAlt);
		Assert.Equal(["C1", "C2", "C3", "C4", "C5", "C6", "C7", "C8", "C9", "O"], KeyTips(window));
		// Typing C hides O and keeps the nine C tips. Typing 3 then runs the third button.
		Type(window, Key.C);
		Assert.Equal(["C1", "C2", "C3", "C4", "C5", "C6", "C7", "C8", "C9"], KeyTips(window));
		Type(window, Key.D3);
		Assert.Equal(["cmd3"], log);
	}

	[AvaloniaFact]
	public void KeyTip_StaysAtTheBottomOfItsTarget_WhenTheTargetResizes()
	{
		var button = new BarButton { Label = "Paste" };
		var window = Show(new StandaloneToolBar { [KeyTipService.IsRootKeyTipScopeProperty] = true, Items = { button } });

		Type(window, Key.LeftAlt);
		var tip = KeyTipControls(window).Single();
		// The distance from the button's bottom edge to the tip's top, measured in the button's
		// coordinates.
		double AboveBottom() => button.Bounds.Height - tip.TranslatePoint(default, button)!.Value.Y;
		var aboveBottom = AboveBottom();
		// Raising the button's height by 40 must leave that distance unchanged, so the tip follows
		// the bottom edge.
		button.MinHeight = button.Bounds.Height + 40;
		Dispatcher.UIThread.RunJobs();
		Assert.Equal(aboveBottom, AboveBottom());
		Type(window, Key.Escape);
	}

	[AvaloniaFact]
	public void QuickAccessToolBarItems_AreNumbered_OneToNineThen01To09_WithThePrefix()
	{
		var qat = new RibbonQuickAccessToolBar { KeyTipTextPrefix = "Q" };
		for (var index = 1; index <= 11; index++)
			qat.Items.Add(new BarButton { Label = "Item", KeyTipText = "X" });
		var window = Show(new Ribbon { Items = { new RibbonTabItem { Label = "Home" } }, QuickAccessToolBarContent = qat }, width: 1200);

		Type(window, Key.LeftAlt);
		// Only tips whose target is one of the quick access items are kept, in the order
		// KeyTipControls yields them.
		var qatTips = KeyTipControls(window).Where(t => qat.Items.Contains(TargetOf(window, t.Text))).Select(t => t.Text).ToArray();
		// With eleven items and the prefix Q, the tips run from Q1 to Q9 and then continue with
		// Q01 and Q02.
		Assert.Equal(["Q1", "Q2", "Q3", "Q4", "Q5", "Q6", "Q7", "Q8", "Q9", "Q01", "Q02"], qatTips);
		Type(window, Key.Escape);
	}

	[AvaloniaFact]
	public void WrongLettersAndDisabledItems_GiveAlertFeedback_AndStayInTheScope()
	{
		var log = new List<string>();
		var toolBar = new StandaloneToolBar { [KeyTipService.IsRootKeyTipScopeProperty] = true, Items = {
			new BarButton { Label = "Cut", IsEnabled = false, Command = Command(log, "cut") },
			new BarButton { Label = "Paste", Command = Command(log, "paste") } } };
		var window = Show(toolBar);

		Type(window, Key.LeftAlt);
		// The disabled Cut still shows its tip, but that tip is disabled.
		Assert.False(KeyTipControls(window).Single(t => t.Text == "C").IsEnabled);
		Type(window, Key.X);
		// X matches no tip, so every tip gets the :alert class.
		Assert.All(KeyTipControls(window), t => Assert.Contains(":alert", t.Classes));
		// C points at the disabled item: nothing runs, and the scope keeps both tips.
		Type(window, Key.C);
		Assert.Empty(log);
		Assert.Equal(["C", "P"], KeyTips(window));

		// Alt again or a pointer press leaves key tip mode
		Type(window, Key.LeftAlt);
		Assert.Empty(KeyTips(window));
		Type(window, Key.LeftAlt);
		// Alt enters the mode again, and a pointer press anywhere in the window leaves it.
		window.MouseDown(new Point(700, 300), MouseButton.Left);
		Dispatcher.UIThread.RunJobs();
		Assert.Empty(KeyTips(window));
	}

	[AvaloniaFact]
	public void HoldingAltAndTypingALetter_InvokesDirectly()
	{
		var ribbon = new Ribbon { Items = { new RibbonTabItem { Label = "Home", Items = { new RibbonGroup { Label = "Clipboard", Items = { new BarButton { Label = "Paste" } } } } } } };
		var window = Show(ribbon);

		// Alt stays down while H is pressed and released, the H events carry the Alt modifier, and
		// no text input event is sent.
		window.KeyPress(Key.LeftAlt, RawInputModifiers.Alt, PhysicalKey.AltLeft, null);
		window.KeyPress(Key.H, RawInputModifiers.Alt, PhysicalKey.H, "h");
		window.KeyRelease(Key.H, RawInputModifiers.Alt, PhysicalKey.H, "h");
		window.KeyRelease(Key.LeftAlt, RawInputModifiers.None, PhysicalKey.AltLeft, null);
		Dispatcher.UIThread.RunJobs();

		// The result is Home's scope with P, the same as typing Alt and then H.
		Assert.Equal(["P"], KeyTips(window));
		Type(window, Key.Escape, Key.Escape);
	}

	[AvaloniaFact]
	public void MinimizedRibbon_ShowsTheTabInItsPopup_WhichEscapeClosesAgain()
	{
		var log = new List<string>();
		var ribbon = new Ribbon { IsMinimized = true, Items = { new RibbonTabItem { Label = "Home", Items = {
			new RibbonGroup { Label = "Clipboard", Items = { new BarButton { Label = "Paste", Command = Command(log, "paste") } } } } } } };
		var window = Show(ribbon);

		Type(window, Key.LeftAlt, Key.H);
		// With the ribbon minimized, selecting a tab shows it in the minimized popup.
		Assert.True(ribbon.IsMinimizedPopupOpen);
		Assert.Equal(["P"], KeyTips(window));
		// Escape closes the popup and goes back to the root scope.
		Type(window, Key.Escape);
		Assert.False(ribbon.IsMinimizedPopupOpen);
		Assert.Contains("H", KeyTips(window));

		// Running an item from the popup closes the popup too.
		Type(window, Key.H, Key.P);
		Assert.Equal(["paste"], log);
		Assert.False(ribbon.IsMinimizedPopupOpen);
	}

	[AvaloniaFact]
	public void ItemsOfACollapsedGroup_CanBeTypedDirectlyFromTheTab()
	{
		var log = new List<string>();
		var window = ShowCollapsedFontGroup(log);

		// U belongs to one of the collapsed group's items, yet typing it in the tab scope runs
		// Underline without opening the group first.
		Type(window, Key.LeftAlt, Key.H, Key.U);
		Assert.Equal(["Underline"], log);
	}

	[AvaloniaFact]
	public void CollapsedGroup_ShowsTheKeyTipsOfItsItemsAgain_AfterOneWasInvoked()
	{
		var log = new List<string>();
		var window = ShowCollapsedFontGroup(log);

		// After each run, whether through the group or straight from the tab, opening the group
		// again shows all seven tips.
		Type(window, Key.LeftAlt, Key.H, Key.F, Key.I);
		Assert.Equal(["Italic"], log);
		Type(window, Key.LeftAlt, Key.H, Key.F);
		Assert.Equal(["B", "E", "G", "H", "I", "S", "U"], KeyTips(window));
		Type(window, Key.B);
		Type(window, Key.LeftAlt, Key.H, Key.U);
		Type(window, Key.LeftAlt, Key.H, Key.F);
		Assert.Equal(["B", "E", "G", "H", "I", "S", "U"], KeyTips(window));
		Type(window, Key.G);
		// The log holds each run once, in the order the items were typed.
		Assert.Equal(["Italic", "Bold", "Underline", "Grow"], log);
	}

	#endregion
}
