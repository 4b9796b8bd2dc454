/*
 * Static helpers that the bar tests import with using static. Show and ShowRibbon put content into
 * a window, show it and run the dispatcher's queued jobs, so layout and templates are in place
 * before a test reads bounds or parts. Click, PressKey and Resize send headless input or a size
 * change and run the jobs again, so the effects have happened when they return. The other members
 * find template parts and tab headers, build labelled buttons with square icons, and read state
 * such as visibility or a gallery's column count.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.Tests.Bars;

/// <summary>
/// Shows bar controls and ribbons in a window and drives them with the pointer and the keyboard.
/// </summary>
internal static class BarsTestHelper
{
	public static Window Show(Control content, double width = 600, double height = 300)
	{
		var window = new Window { Width = width, Height = height, Content = content };
		window.Show();
		// Runs queued layout and template work before the caller looks at bounds or parts.
		Dispatcher.UIThread.RunJobs();
		return window;
	}

	/// <summary>Shows a ribbon at the top of a window (a new one unless given), above a document area named "Document".</summary>
	public static Window ShowRibbon(Ribbon ribbon, double width = 800, Window? window = null)
	{
		DockPanel.SetDock(ribbon, Dock.Top);
		window ??= new Window();
		(window.Width, window.Height) = (width, 400);
		window.Content = new DockPanel { Children = { ribbon, new Border { Name = "Document", Background = Brushes.White } } };
		// Animations are turned off through the theme property, so state checks do not depend on
		// animation timing.
		ThemeProperties.SetIsAnimationEnabled(window, false);
		window.Show();
		Dispatcher.UIThread.RunJobs();
		return window;
	}

	/// <summary>
	/// Looks at all visual descendants, not only direct children, and First throws when no control
	/// has that name.
	/// </summary>
	public static T Part<T>(Visual control, string name) where T : Control
		=> control.GetVisualDescendants().OfType<T>().First(c => c.Name == name);

	public static void Click(Control control, MouseButton button = MouseButton.Left, int clickCount = 1)
	{
		var root = (TopLevel)control.GetVisualRoot()!;
		// The click lands on the control's centre, converted to root coordinates. For example, a
		// 40×20 control at (100, 10) in the window is hit at (120, 20). The move first puts the
		// pointer over the control.
		var point = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), root)!.Value;
		root.MouseMove(point);
		// Each pass sends one press and one release at the same point, so a clickCount of 2 gives
		// a double click.
		for (var click = 0; click < clickCount; click++)
		{
			root.MouseDown(point, button);
			root.MouseUp(point, button);
		}
		Dispatcher.UIThread.RunJobs();
	}

	public static void PressKey(Window window, Key key, RawInputModifiers modifiers = RawInputModifiers.None)
	{
		window.KeyPress(key, modifiers, PhysicalKey.None, null);
		window.KeyRelease(key, modifiers, PhysicalKey.None, null);
		Dispatcher.UIThread.RunJobs();
	}

	public static void Resize(Window window, double width)
	{
		window.Width = width;
		Dispatcher.UIThread.RunJobs();
	}

	/// <summary>
	/// A control counts as shown only if it is in a visual tree, is effectively visible and has
	/// been laid out wider than zero.
	/// </summary>
	public static bool IsShown(Control control)
		=> (control.GetVisualRoot() is not null) && control.IsEffectivelyVisible && (control.Bounds.Width > 0);

	public static RibbonTabHeader HeaderOf(Ribbon ribbon, RibbonTabItem tab)
		=> ribbon.GetVisualDescendants().OfType<RibbonTabHeader>().Single(h => h.DataContext == tab);

	public static BarButton Button(string label) => new() { Label = label, SmallIcon = Icon(16), LargeIcon = Icon(32) };

	public static IImage Icon(double size) => new DrawingImage(new GeometryDrawing { Geometry = new RectangleGeometry(new Rect(0, 0, size, size)), Brush = Brushes.SteelBlue });

	/// <summary>Returns the number of items in the first shown row of a gallery.</summary>
	public static int ColumnCount(RibbonGallery gallery)
	{
		var items = gallery.ItemsPanelRoot!.Children;
		// An item is counted when its top equals the first child's top. For example, tops of 0, 0,
		// 0 and 40 give 3. With no children the predicate never runs and the result is 0.
		return items.Count(item => item.Bounds.Y == items[0].Bounds.Y);
	}

	/// <summary>
	/// Headings and menu items both carry a Label. Anything else, null included, gives null.
	/// </summary>
	public static string? MenuLabel(object? item) => (item as BarMenuHeading)?.Label ?? (item as BarMenuItem)?.Label;
}
