/*
 * Tests Card: which of its parts are shown, and when a click counts. Click presses and releases
 * the left mouse button at a control's centre, then runs the dispatcher. Texts lists the non-empty
 * visible TextBlock texts in visual order. A card with a Command is clickable by default and runs
 * the command. Without a command, its Click event fires only once IsClickEnabled is set.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Input;
using Xunit;

namespace QuaneniaSoftware.Tests.Fundamentals;

public class CardTests
{
	private static void Click(Window window, Control control)
	{
		var point = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;
		window.MouseDown(point, MouseButton.Left);
		window.MouseUp(point, MouseButton.Left);
		Dispatcher.UIThread.RunJobs();
	}

	private static List<string> Texts(Visual root)
		=> root.GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible && !string.IsNullOrEmpty(t.Text)).Select(t => t.Text!).ToList();

	[AvaloniaFact]
	public void CardWithCommand_ShowsItsPartsAndRunsTheCommandWhenClicked()
	{
		var runs = 0;
		var card = new Card
		{
			Title = "Quarterly report",
			Description = "Updated today",
			Content = "Revenue grew by 4%.",
			Footer = "3 comments",
			Command = new DelegateCommand<object?>(_ => runs++),
			Width = 250,
			HorizontalAlignment = HorizontalAlignment.Left,
		};
		var window = new Window { Width = 400, Height = 300, Content = card };
		window.Show();
		Dispatcher.UIThread.RunJobs();

		Assert.True(card.IsClickEnabled);
		// The texts come in visual tree order, so the footer comes before the content.
		Assert.Equal(new[] { "Quarterly report", "Updated today", "3 comments", "Revenue grew by 4%." }, Texts(card));
		Assert.False(card.IsCoverVisible);

		Click(window, card);
		Assert.Equal(1, runs);
	}

	[AvaloniaFact]
	public void CardWithoutCommand_IgnoresClicksUnlessClickIsEnabled()
	{
		var clicks = 0;
		var card = new Card { Title = "Note", Content = "Body" };
		card.Click += (_, _) => clicks++;
		var window = new Window { Width = 400, Height = 300, Content = card };
		window.Show();
		Dispatcher.UIThread.RunJobs();

		Click(window, card);
		// No command and IsClickEnabled still false, so the click raises no Click event.
		Assert.Equal(0, clicks);

		card.IsClickEnabled = true;
		Click(window, card);
		Assert.Equal(1, clicks);
	}
}
