/*
 * Tests the arc and the text of CircularProgressBar, and the spinning arc of RingSpinner. Show
 * hosts a control in a window and runs the dispatcher. Each test finds the single Arc and reads
 * its SweepAngle, the shown text and the state classes as the values change.
 */
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls;
using Xunit;

namespace QuaneniaSoftware.Tests.Fundamentals;

public class ProgressRingTests
{
	private static Window Show(Control content)
	{
		var window = new Window { Width = 300, Height = 300, Content = new StackPanel { Children = { content } } };
		window.Show();
		Dispatcher.UIThread.RunJobs();
		return window;
	}

	[AvaloniaFact]
	public void CircularProgressBar_DrawsTheValueAsAnArcWithPercentText_AndSpinsWhenIndeterminate()
	{
		var bar = new CircularProgressBar { Minimum = 0, Maximum = 200, Value = 50, Width = 48, Height = 48, ProgressTextFormat = "{1:0}%" };
		Show(bar);
		var arc = bar.GetVisualDescendants().OfType<Arc>().Single();
		var text = bar.GetVisualDescendants().OfType<TextBlock>().Single();

		// 50 on a 0 to 200 range is 25%, and 25% of 360° is 90°.
		Assert.Equal(90, arc.SweepAngle);
		Assert.True(text.IsEffectivelyVisible);
		// Argument 1 of the format is the percentage, rounded by "0" to a whole number.
		Assert.Equal("25%", text.Text);

		bar.Value = 200;
		Assert.Equal(360, arc.SweepAngle);
		Assert.Equal("100%", text.Text);

		bar.IsIndeterminate = true;
		// When indeterminate, the arc stays at 90° and the text is hidden.
		Assert.Equal(90, arc.SweepAngle);
		Assert.Contains(":indeterminate", bar.Classes);
		Assert.False(text.IsEffectivelyVisible);
	}

	[AvaloniaFact]
	public void RingSpinner_ShowsTheTurningArcOnlyWhileSpinning()
	{
		var spinner = new RingSpinner { Width = 32, Height = 32 };
		Show(spinner);
		var arc = spinner.GetVisualDescendants().OfType<Arc>().Single();

		Assert.False(arc.IsEffectivelyVisible);

		spinner.IsSpinning = true;
		Dispatcher.UIThread.RunJobs();
		Assert.True(arc.IsEffectivelyVisible);
		Assert.Contains(":clockwise", spinner.Classes);
		// Radius is half of the 32 px size.
		Assert.Equal(16, spinner.Radius);
	}
}
