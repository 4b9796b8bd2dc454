/*
 * Tests InfoBar: its severity styling, the close sequence and the wrapped layout. Show hosts the
 * bar in a window of a given width, Part finds a template part by name, and Click presses at a
 * control's centre. The close button raises Closing, with a reason and a way to cancel, and then
 * Closed. A CloseButtonCommand changes this: the button then runs the command and the bar stays
 * open. A narrow width makes the message wrap below the title.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls;
using Xunit;

namespace QuaneniaSoftware.Tests.Fundamentals;

public class InfoBarTests
{
	private static Window Show(Control content, double width = 600)
	{
		var window = new Window { Width = width, Height = 300, Content = content };
		window.Show();
		Dispatcher.UIThread.RunJobs();
		return window;
	}

	private static T Part<T>(Control control, string name) where T : Control
		=> control.GetVisualDescendants().OfType<T>().First(c => c.Name == name);

	private static void Click(Window window, Control control)
	{
		var point = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;
		window.MouseDown(point, MouseButton.Left);
		window.MouseUp(point, MouseButton.Left);
		Dispatcher.UIThread.RunJobs();
	}

	[AvaloniaFact]
	public void CloseButton_RaisesClosingThenClosed_AndHidesTheBar()
	{
		var infoBar = new InfoBar { Title = "Saved", Message = "The document was saved.", Severity = InfoBarSeverity.Success };
		var events = new List<string>();
		infoBar.Closing += (_, e) => events.Add("Closing:" + e.Reason);
		infoBar.Closed += (_, _) => events.Add("Closed");
		var window = Show(infoBar);

		// Severity Success shows as the :success class, and the icon presenter shows an Image.
		Assert.Contains(":success", infoBar.Classes);
		Assert.IsType<Image>(Part<ContentPresenter>(infoBar, "PART_IconPresenter").Child);
		Assert.Equal("Saved", Part<TextBlock>(infoBar, "PART_TitleElement").Text);

		Click(window, Part<Button>(infoBar, "PART_CloseButton"));

		// Closing comes first, with reason CloseButton, and Closed follows only after it.
		Assert.Equal(new[] { "Closing:CloseButton", "Closed" }, events);
		Assert.False(infoBar.IsOpen);
		Assert.False(infoBar.IsVisible);
	}

	[AvaloniaFact]
	public void Closing_CanBeCancelled_ThenACloseByCodeSucceeds()
	{
		var cancel = true;
		var reasons = new List<InfoBarCloseReason>();
		var closed = 0;
		var infoBar = new InfoBar { Title = "Unsaved changes", Severity = InfoBarSeverity.Warning };
		infoBar.Closing += (_, e) => { reasons.Add(e.Reason); e.Cancel = cancel; };
		infoBar.Closed += (_, _) => closed++;
		var window = Show(infoBar);

		// The handler cancels, so the bar stays open and Closed is not raised.
		Click(window, Part<Button>(infoBar, "PART_CloseButton"));
		Assert.True(infoBar.IsOpen);
		Assert.True(infoBar.IsVisible);
		Assert.Equal(0, closed);

		cancel = false;
		// Setting IsOpen to false also goes through Closing, with reason Programmatic. This time
		// it is not cancelled.
		infoBar.IsOpen = false;
		Dispatcher.UIThread.RunJobs();

		Assert.Equal(new[] { InfoBarCloseReason.CloseButton, InfoBarCloseReason.Programmatic }, reasons);
		Assert.Equal(1, closed);
		Assert.False(infoBar.IsVisible);
	}

	[AvaloniaFact]
	public void CloseButtonWithCommand_RunsTheCommandAndLeavesTheBarOpen()
	{
		object? parameter = null;
		var infoBar = new InfoBar
		{
			Title = "Update available",
			CloseButtonCommand = new QuaneniaSoftware.UI.Avalonia.Input.DelegateCommand<object?>(p => parameter = p),
			CloseButtonCommandParameter = "later",
		};
		var window = Show(infoBar);

		// The command gets CloseButtonCommandParameter. The bar does not close, because the
		// command takes the place of closing.
		Click(window, Part<Button>(infoBar, "PART_CloseButton"));

		Assert.Equal("later", parameter);
		Assert.True(infoBar.IsOpen);
	}

	[AvaloniaFact]
	public void NarrowBar_WrapsTheMessageBelowTheTitle()
	{
		var infoBar = new InfoBar { Title = "Update available", Message = "A new version of the application can be installed now.", Action = new Button { Content = "Install" } };
		var window = Show(infoBar, 800);
		var title = Part<TextBlock>(infoBar, "PART_TitleElement");
		var message = Part<TextBlock>(infoBar, "PART_MessageElement");

		Assert.False(infoBar.IsWrapped);
		// At 800 px the title and the message share one line, so their vertical centres match to
		// one decimal place.
		Assert.Equal(title.Bounds.Center.Y, message.Bounds.Center.Y, 1);

		// At 250 px there is no longer room for both, so the bar sets IsWrapped and the :wrapped
		// class.
		window.Width = 250;
		Dispatcher.UIThread.RunJobs();

		Assert.True(infoBar.IsWrapped);
		Assert.Contains(":wrapped", infoBar.Classes);
		Assert.True(message.Bounds.Top >= title.Bounds.Bottom);
	}
}
