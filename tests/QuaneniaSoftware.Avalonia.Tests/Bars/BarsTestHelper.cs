using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.Tests.Bars;

/// <summary>
/// Shows bar controls in a window and drives them with the pointer and the keyboard.
/// </summary>
internal static class BarsTestHelper
{
	public static Window Show(Control content, double width = 600, double height = 300)
	{
		var window = new Window { Width = width, Height = height, Content = content };
		window.Show();
		Dispatcher.UIThread.RunJobs();
		return window;
	}

	public static T Part<T>(Visual control, string name) where T : Control
		=> control.GetVisualDescendants().OfType<T>().First(c => c.Name == name);

	public static void Click(Control control, MouseButton button = MouseButton.Left)
	{
		var root = (TopLevel)control.GetVisualRoot()!;
		var point = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), root)!.Value;
		root.MouseMove(point);
		root.MouseDown(point, button);
		root.MouseUp(point, button);
		Dispatcher.UIThread.RunJobs();
	}

	public static void PressKey(Window window, Key key, RawInputModifiers modifiers = RawInputModifiers.None)
	{
		window.KeyPress(key, modifiers, PhysicalKey.None, null);
		window.KeyRelease(key, modifiers, PhysicalKey.None, null);
		Dispatcher.UIThread.RunJobs();
	}
}
