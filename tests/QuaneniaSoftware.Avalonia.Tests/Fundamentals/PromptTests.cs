/*
 * Drives the message box, the fluent prompt builder, the exception prompt, the stand-alone prompt
 * control and the prompt dialog window through real mouse and key input in a headless window. Each
 * test then checks the visible texts, button labels, classes and the result its task yields. Most
 * tests start a prompt without awaiting it, find the overlay it places over the window, act on it
 * through the statically imported helpers, and only then await the task, which completes when a
 * response is accepted. Several tests also check what must not close a prompt: refused responses,
 * command buttons, Help and a refused Escape.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Styling;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Converters;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using Xunit;
using static QuaneniaSoftware.Tests.Fundamentals.PromptTestHelper;

namespace QuaneniaSoftware.Tests.Fundamentals {

	/// <summary>
	/// The message box, the built prompts, the exception prompt and the prompt control, used as a program uses them.
	/// </summary>
	public class PromptTests {

		/// <summary>
		/// The three flags are combined into a constant so they can serve both in ordinary calls
		/// and as InlineData arguments of the Escape theory below.
		/// </summary>
		private const MessageBoxButtons YesNoCancel = MessageBoxButtons.Yes | MessageBoxButtons.No | MessageBoxButtons.Cancel;

		[AvaloniaFact]
		public async Task MessageBox_ShowsTextIconAndLabelledButtonsOverTheWindow_AndReturnsTheClickedButton() {
			var window = ShowWindow(new TextBlock { Text = "Document" });
			// Show returns its task at once, and the overlay is already in the window, so the
			// assertions below can inspect it before any response is given.
			var task = MessageBox.Show(window, "Save the changes?", "Editor", YesNoCancel, MessageBoxImage.Question);
			var host = FindOverlay(window)!;

			Assert.NotNull(host);
			Assert.Contains("Save the changes?", Texts(host));
			Assert.Contains("Editor", Texts(host));
			Assert.Contains(host.GetVisualDescendants().OfType<Image>(), image => image.Source is not null && image.IsEffectivelyVisible);
			// Labels keep their access-key underscores, and Cancel has none, as the converter test
			// below also expects.
			Assert.Equal(new[] { "_Yes", "_No", "Cancel" }, ButtonLabels(host));
			var prompt = host.GetVisualDescendants().OfType<WindowControl>().Single();
			// The point 450, 350 is the middle of the 900 by 700 window that the overlay-host
			// tests also assume, so the prompt is centred over its owner.
			Assert.Equal(new Point(450, 350), Center(prompt, window));

			Click(window, Button(host, "_No"));

			// The clicked button's result completes the task, and the overlay is removed from the
			// window.
			Assert.Equal(MessageBoxResult.No, await task);
			Assert.Null(FindOverlay(window));
		}

		[AvaloniaFact]
		public async Task MessageBox_TakesTheGlobalCallbackAndTheCallersConfiguration() {
			var window = ShowWindow();
			var isActive = true;
			// Nothing here unregisters the global callback, so clearing isActive in finally is
			// what keeps it from adding its footer to prompts shown later.
			MessageBox.RegisterGlobalBuilderConfigureCallback(b => { if (isActive) b.WithFooterContent("Sent by the app"); });
			try {
				var task = MessageBox.Show(window, "Text", null, MessageBoxButtons.OK, configure: b => b.WithCheckBoxContent("Remember"));
				var host = FindOverlay(window)!;

				// Both the global footer and the caller's check box appear, so neither
				// configuration replaces the other.
				Assert.Contains("Sent by the app", Texts(host));
				Assert.Contains("Remember", Texts(host));
				// With only an OK button, Escape gives OK, as the first case of the Escape theory
				// also expects.
				Press(window, Key.Escape);
				Assert.Equal(MessageBoxResult.OK, await task);
			}
			finally {
				isActive = false;
			}
		}

		[AvaloniaFact]
		public async Task Builder_ShowsItsPartsAsAnOverlay_AndHandsBackTheCheckBoxAndResult() {
			var window = ShowWindow();
			var isChecked = false;
			var builder = UserPromptBuilder.Configure()
				.WithOwner(window)
				.WithTitle("Title")
				.WithHeaderContent("The header")
				.WithHeaderFontSize(30)
				.WithContent("The content")
				.WithFooterContent("The footer")
				.WithCheckBoxContent("Do not ask again")
				.WithIsChecked(() => isChecked, value => isChecked = value)
				.WithExpandedInformation("More", "Less", "The details")
				.WithStandardButtons(MessageBoxButtons.OK | MessageBoxButtons.Cancel)
				.WithStatusIcon(MessageBoxImage.Warning);
			// Show records the mode it chose in ActualDisplayMode; with an owner window and no
			// mode asked for, that mode is Overlay.
			var task = builder.Show();
			var host = FindOverlay(window)!;
			var texts = Texts(host);

			Assert.Equal(UserPromptDisplayMode.Overlay, builder.ActualDisplayMode);
			Assert.Contains("The header", texts);
			Assert.Contains("The content", texts);
			Assert.Contains("The footer", texts);
			Assert.DoesNotContain("Title", texts);     // the header stands in for the title
			// The expanded information stays hidden until the More toggle is clicked.
			Assert.DoesNotContain("The details", texts);
			var header = host.GetVisualDescendants().OfType<TextBlock>().First(t => t.Text == "The header");
			var content = host.GetVisualDescendants().OfType<TextBlock>().First(t => t.Text == "The content");
			// The header font size applies to the header only, and the content keeps its own size.
			Assert.Equal(30, header.FontSize);
			Assert.NotEqual(30, content.FontSize);

			// Without a title bar, the prompt is moved by its header
			var prompt = host.GetVisualDescendants().OfType<WindowControl>().Single();
			// Dragging the header's centre by (30, 40) must shift the prompt's top-left corner by
			// exactly the same offset.
			var position = prompt.Bounds.Position;
			Drag(window, Center(header, window), Center(header, window) + new Point(30, 40));
			Assert.Equal(position + new Point(30, 40), prompt.Bounds.Position);

			// The toggle is picked out by its joined text, which switches from More to Less once
			// it is expanded.
			Click(window, host.GetVisualDescendants().OfType<ToggleButton>().Single(t => string.Join("", Texts(t)) == "More"));
			Assert.Contains("The details", Texts(host));
			Assert.Contains("Less", Texts(host));

			// Clicking the check box writes through the setter given to WithIsChecked, so
			// isChecked is true once OK completes the task.
			Click(window, host.GetVisualDescendants().OfType<CheckBox>().Single());
			Click(window, Button(host, "OK"));

			Assert.Equal(MessageBoxResult.OK, await task);
			Assert.True(isChecked);
		}

		[AvaloniaFact]
		public async Task ForException_ShowsTheExceptionWithDetails_AndItsCopyButtonPutsThemOnTheClipboard() {
			var window = ShowWindow();
			var exception = new InvalidOperationException("The operation failed.");
			// ForException fills in the exception's type name and message, adds its full text as
			// expandable details and gives a single OK button.
			var task = UserPromptBuilder.Configure().WithOwner(window).ForException(exception).Show();
			var host = FindOverlay(window)!;

			Assert.Contains(nameof(InvalidOperationException), Texts(host));
			Assert.Contains("The operation failed.", Texts(host));
			Assert.Equal(new[] { "OK" }, ButtonLabels(host));

			// Here the details toggle is labelled Show details, a text this test does not pass in.
			Click(window, host.GetVisualDescendants().OfType<ToggleButton>().Single(t => string.Join("", Texts(t)) == "Show details"));
			var details = host.GetVisualDescendants().OfType<TextBox>().Single();
			Assert.True(details.IsEffectivelyVisible);
			// The details box holds exception.ToString(), the same text the copy button must put
			// on the clipboard.
			Assert.Equal(exception.ToString(), details.Text);

			var copy = host.GetVisualDescendants().OfType<CopyButton>().Single();
			Click(window, copy);
			Assert.Equal(exception.ToString(), await window.Clipboard!.GetTextAsync());
			// After copying, the button carries the :copied pseudo-class, which styles can use to
			// show that the copy happened.
			Assert.Contains(":copied", copy.Classes);

			Click(window, Button(host, "OK"));
			Assert.Equal(MessageBoxResult.OK, await task);
		}

		[AvaloniaFact]
		public async Task CustomButtons_ShowTheirContentAndClasses_RunTheirCommand_AndGiveTheirResult() {
			var window = ShowWindow();
			object? commandParameter = null;
			// Looking up the Button type as a resource key gives the Fluent theme's ControlTheme.
			// Basing both new themes on it keeps the buttons styled, and because they are separate
			// instances, the theme check below can tell them apart.
			var fluentButtonTheme = (ControlTheme)window.FindResource(typeof(Button))!;
			var promptButtonTheme = new ControlTheme(typeof(Button)) { BasedOn = fluentButtonTheme };
			var ownButtonTheme = new ControlTheme(typeof(Button)) { BasedOn = fluentButtonTheme };
			var task = UserPromptBuilder.Configure()
				.WithOwner(window)
				.WithContent("Keep the draft?")
				.WithButtonTheme(promptButtonTheme)
				.WithButton(b => b.WithResult(MessageBoxResult.Yes).WithContent("_Save").WithClasses("danger").UseAsDefaultResult())
				.WithButton(MessageBoxResult.CustomButton, new DelegateCommand<object>(p => commandParameter = p), "later", "Ask _later")
				.WithButton(UserPromptButtonBuilder.Configure().WithResult(MessageBoxResult.No).WithTheme(ownButtonTheme))
				.Show();
			var host = FindOverlay(window)!;

			// The third button has no content, so its label comes from its No result.
			Assert.Equal(new[] { "_Save", "Ask _later", "_No" }, ButtonLabels(host));
			var save = Button(host, "_Save");
			// Each button gets a class named after its result, here buttonresult-yes, as well as
			// the classes it was given.
			Assert.Contains("buttonresult-yes", save.Classes);
			Assert.Contains("danger", save.Classes);
			Assert.True(save.IsDefault);
			// WithButtonTheme applies to the buttons that have no theme of their own, while the
			// last button keeps ownButtonTheme.
			Assert.Equal(new[] { promptButtonTheme, promptButtonTheme, ownButtonTheme }, Buttons(host).Select(b => b.Theme));

			// A button with its own command runs it and leaves the prompt open
			Click(window, Button(host, "Ask _later"));
			// The command receives the parameter given to WithButton, here the string later.
			Assert.Equal("later", commandParameter);
			Assert.NotNull(FindOverlay(window));

			Click(window, save);
			Assert.Equal(MessageBoxResult.Yes, await task);
		}

		[AvaloniaFact]
		public void UserPromptControl_InAPage_SetsItsResultAndRaisesResponding_WhenAButtonIsClicked() {
			// No overlay or extra window is used here, since the control sits in the window's
			// content. A click both raises Responding with the clicked result and stores that
			// result in Result.
			var control = new UserPromptControl { Content = "Apply the settings?", StandardButtons = MessageBoxButtons.OK | MessageBoxButtons.Cancel };
			object? response = null;
			control.Responding += (_, e) => response = e.Response;
			var window = ShowWindow(control);

			Assert.Equal(new[] { "OK", "Cancel" }, ButtonLabels(control));
			Click(window, Button(control, "Cancel"));

			Assert.Equal(MessageBoxResult.Cancel, response);
			Assert.Equal(MessageBoxResult.Cancel, control.Result);
		}

		[AvaloniaFact]
		public async Task UserPromptWindow_ShowsADialog_CopiesThePromptOnCtrlC_AndReturnsTheClickedButton() {
			var owner = ShowWindow();
			var control = new UserPromptControl { Header = "Header", Content = "Content", StandardButtons = MessageBoxButtons.Yes | MessageBoxButtons.No };
			// ShowDialog opens a separate UserPromptWindow, owned by owner, that hosts the
			// control; Settle runs before the dialog is looked up through the control's visual
			// root.
			var task = UserPromptWindow.ShowDialog(control, "Dialog title", owner);
			Settle();
			var dialog = Assert.IsType<UserPromptWindow>(control.GetVisualRoot());

			Assert.Equal("Dialog title", dialog.Title);
			// Ctrl+C copies the whole prompt, title included, as plain text.
			Press(dialog, Key.C, RawInputModifiers.Control);
			var text = await dialog.Clipboard!.GetTextAsync();
			Assert.Contains("Dialog title", text);
			Assert.Contains("Header", text);
			Assert.Contains("Content", text);
			// In the copied text, button labels lose their access-key underscores and are joined
			// by three spaces.
			Assert.Contains("Yes   No", text);

			// Without a Cancel or Close button, Esc leaves the dialog open
			Press(dialog, Key.Escape);
			Assert.True(dialog.IsVisible);
			Click(dialog, Button(control, "_Yes"));
			Assert.Equal(MessageBoxResult.Yes, await task);
			// Once a button is clicked, the dialog closes and is no longer visible.
			Assert.False(dialog.IsVisible);
		}

		[AvaloniaFact]
		public void ButtonText_ComesFromTheResult_TheButtonOrTheResultName() {
			// The converter accepts a result, a button that carries an attached result, or a
			// string.
			var converter = new UserPromptUIButtonTextConverter();
			var button = new Button();
			UserPromptControl.SetButtonResult(button, MessageBoxResult.Retry);

			// Cancel has no access key, and CustomButton has no standard text, so it gives null.
			Assert.Equal("Cancel", MessageBoxResult.Cancel.ToUIButtonText());
			Assert.Null(MessageBoxResult.CustomButton.ToUIButtonText());
			Assert.Equal("OK", converter.Convert(MessageBoxResult.OK, typeof(object), null, System.Globalization.CultureInfo.InvariantCulture));
			Assert.Equal("_Retry", converter.Convert(button, typeof(object), null, System.Globalization.CultureInfo.InvariantCulture));
			// A string that names a result is converted like that result, so Ignore becomes
			// _Ignore, while any other string, such as Later, passes through unchanged.
			Assert.Equal("_Ignore", converter.Convert("Ignore", typeof(object), null, System.Globalization.CultureInfo.InvariantCulture));
			Assert.Equal("Later", converter.Convert("Later", typeof(object), null, System.Globalization.CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Each case gives the buttons, the result that Escape or the close button should produce
		/// (or null where closing must be refused), and which of the two is used. With Yes and No
		/// only, neither closes the prompt. Cancel gives Cancel, Abort/Retry/Ignore gives Ignore,
		/// and OK alone gives OK.
		/// </summary>
		[AvaloniaTheory]
		[InlineData(MessageBoxButtons.OK, MessageBoxResult.OK, false)]
		[InlineData(YesNoCancel, MessageBoxResult.Cancel, false)]
		[InlineData(YesNoCancel, MessageBoxResult.Cancel, true)]
		[InlineData(MessageBoxButtons.Abort | MessageBoxButtons.Retry | MessageBoxButtons.Ignore, MessageBoxResult.Ignore, false)]
		[InlineData(MessageBoxButtons.Yes | MessageBoxButtons.No, null, false)]
		[InlineData(MessageBoxButtons.Yes | MessageBoxButtons.No, null, true)]
		public async Task EscapeOrTheTitleBarCloseButton_GiveTheCloseResult_OnlyWhereClosingIsAllowed(MessageBoxButtons buttons, MessageBoxResult? closeResult, bool viaTitleBar) {
			var window = ShowWindow();
			var task = MessageBox.Show(window, "Text", "Caption", buttons);
			var host = FindOverlay(window)!;
			var windowControl = host.GetVisualDescendants().OfType<WindowControl>().Single();

			// The close button is found by its template part name inside the prompt's window
			// control.
			if (viaTitleBar)
				Click(window, windowControl.GetVisualDescendants().OfType<Button>().Single(b => b.Name == "PART_CloseButton"));
			else
				Press(window, Key.Escape);

			// A non-null expected result means closing was allowed: the task completes with that
			// result and the overlay is gone.
			if (closeResult is { } expected) {
				Assert.Equal(expected, await task);
				Assert.Null(FindOverlay(window));
				return;
			}

			// Otherwise the prompt must stay open, and a normal click still completes it.
			Assert.NotNull(FindOverlay(window));
			Assert.True(windowControl.IsVisible);
			Click(window, Button(host, "_No"));
			Assert.Equal(MessageBoxResult.No, await task);
		}

		[AvaloniaFact]
		public async Task DefaultResult_MarksAndFocusesItsButton_SoEnterChoosesIt() {
			var window = ShowWindow();
			var task = MessageBox.Show(window, "Text", null, YesNoCancel, defaultResult: MessageBoxResult.No);
			var host = FindOverlay(window)!;

			// The buttons stand in Yes, No, Cancel order, so only the second one, the default No,
			// carries accent.
			Assert.Equal(new[] { false, true, false }, Buttons(host).Select(b => b.Classes.Contains("accent")));
			Assert.True(Button(host, "_No").IsFocused);

			// Enter acts on the focused default button.
			Press(window, Key.Enter);
			Assert.Equal(MessageBoxResult.No, await task);
		}

		[AvaloniaFact]
		public async Task Overlay_KeepsTheKeyboardAndItsFocusVisualsWithinItself() {
			// A focusable button fills the window under the overlay, so any focus that escaped the
			// prompt would land on it.
			var beneath = new Button { Content = "Beneath" };
			var window = ShowWindow(beneath);
			var task = MessageBox.Show(window, "Text", null, YesNoCancel);
			var host = FindOverlay(window)!;

			// A click at (5, 5) lands outside the centred prompt but inside the overlay, and Tab
			// then moves the focus.
			window.MouseDown(new Point(5, 5), MouseButton.Left);
			window.MouseUp(new Point(5, 5), MouseButton.Left);
			Press(window, Key.Tab);

			Assert.False(beneath.IsFocused);
			// Focus sits on an element inside the overlay, not on the overlay host itself.
			Assert.True(host.IsKeyboardFocusWithin && !host.IsFocused);
			// The focus visual is drawn in an adorner layer within the overlay, not under it
			var focused = (Visual)window.FocusManager!.GetFocusedElement()!;
			Assert.True(host.IsVisualAncestorOf(AdornerLayer.GetAdornerLayer(focused)!));
			// YesNoCancel allows closing, so Escape gives Cancel.
			Press(window, Key.Escape);
			Assert.Equal(MessageBoxResult.Cancel, await task);
		}

		[AvaloniaFact]
		public async Task Responding_CanRefuseAResponse_OrReplaceIt() {
			var window = ShowWindow();
			var responses = new List<object?>();
			var task = UserPromptBuilder.Configure()
				.WithOwner(window)
				.WithContent("Text")
				.WithStandardButtons(MessageBoxButtons.Abort | MessageBoxButtons.Retry | MessageBoxButtons.Ignore)
				.OnResponding((_, e) => {
					// The first response, Abort, is refused, so the prompt stays open. The second,
					// Ignore, is replaced by Retry, which becomes the task's result, while the
					// list keeps both original responses.
					responses.Add(e.Response);
					if (responses.Count == 1)
						e.Cancel = true;
					else
						e.Response = MessageBoxResult.Retry;
				})
				.Show();
			var host = FindOverlay(window)!;

			Click(window, Button(host, "_Abort"));
			Assert.NotNull(FindOverlay(window));

			Click(window, Button(host, "_Ignore"));
			Assert.Equal(new object?[] { MessageBoxResult.Abort, MessageBoxResult.Ignore }, responses);
			Assert.Equal(MessageBoxResult.Retry, await task);
		}

		[AvaloniaFact]
		public async Task StandardButtons_StandInAFixedOrder_TheFirstIsTheDefault_AndHelpRunsTheHelpCommandWithoutClosing() {
			var window = ShowWindow();
			var helpCount = 0;
			// All eight standard flags are listed here in an order different from the display
			// order checked below.
			var all = MessageBoxButtons.Cancel | MessageBoxButtons.Close | MessageBoxButtons.Ignore | MessageBoxButtons.Retry | MessageBoxButtons.Abort
				| MessageBoxButtons.No | MessageBoxButtons.Yes | MessageBoxButtons.OK;
			var task = UserPromptBuilder.Configure()
				.WithOwner(window)
				.WithContent("Text")
				.WithStandardButtons(all)
				.WithHelpCommand(() => helpCount++)
				.Show();
			var host = FindOverlay(window)!;

			// Buttons appear in a fixed order whatever order the flags were combined in, and
			// WithHelpCommand adds a Help button at the end.
			Assert.Equal(new[] { "OK", "_Yes", "_No", "_Abort", "_Retry", "_Ignore", "_Close", "Cancel", "_Help" }, ButtonLabels(host));
			// Only the first button, OK, is marked accent as the default.
			Assert.Equal(new[] { "OK" }, Buttons(host).Where(b => b.Classes.Contains("accent")).Select(b => string.Join("", Texts(b))));

			// The Help button and F1 each run the help command once, and neither closes the
			// prompt.
			Click(window, Button(host, "_Help"));
			Press(window, Key.F1);
			Assert.Equal(2, helpCount);
			Assert.NotNull(FindOverlay(window));

			Click(window, Button(host, "_Retry"));
			Assert.Equal(MessageBoxResult.Retry, await task);
		}

		[AvaloniaFact]
		public async Task DialogDisplayMode_IsRefused_WhereTheAppHasNoDesktopWindows() {
			var window = ShowWindow();
			var builder = UserPromptBuilder.Configure().WithOwner(window).WithContent("Text").WithDisplayMode(UserPromptDisplayMode.Dialog);

			// In the headless test application, asking for Dialog mode makes Show throw
			// PlatformNotSupportedException rather than show an overlay.
			await Assert.ThrowsAsync<PlatformNotSupportedException>(builder.Show);
		}

	}

}
