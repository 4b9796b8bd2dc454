/*
 * Static helpers that show a window and drive prompts in it with real mouse and keyboard input.
 * After each input they run the dispatcher twice with Settle, so the effects are visible before a
 * test asserts. Texts, Buttons, ButtonLabels and Button read a prompt's visible text and its
 * button tray. Click, Drag and Press send headless input to the window.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.Tests.Fundamentals {

	/// <summary>
	/// Shows windows and drives the prompts and window controls in them as a user does.
	/// </summary>
	internal static class PromptTestHelper {

		/// <summary>
		/// A window of 900 × 700, run once through the dispatcher so that it is laid out.
		/// </summary>
		public static Window ShowWindow(object? content = null) {
			var window = new Window { Width = 900, Height = 700, Content = content };
			window.Show();
			Dispatcher.UIThread.RunJobs();
			return window;
		}

		/// <summary>Lets layout, bindings and posted work run.</summary>
		public static void Settle() {
			// A second pass runs the jobs that the first pass posted.
			Dispatcher.UIThread.RunJobs();
			Dispatcher.UIThread.RunJobs();
		}

		/// <summary>
		/// Settles first, so that an overlay added by posted work is already in the visual tree.
		/// Returns null when no overlay is shown.
		/// </summary>
		public static UserPromptOverlayHost? FindOverlay(Window window) {
			Settle();
			return window.GetVisualDescendants().OfType<UserPromptOverlayHost>().FirstOrDefault();
		}

		/// <summary>Gets the texts shown under a visual.</summary>
		public static List<string> Texts(Visual root) =>
			root.GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible && !string.IsNullOrEmpty(t.Text)).Select(t => t.Text!).ToList();

		/// <summary>Gets the buttons of a prompt's button tray, in their order on screen.</summary>
		public static List<Button> Buttons(Visual root) =>
			root.GetVisualDescendants().OfType<UserPromptButtonItemsControl>().First()
				.GetVisualDescendants().OfType<Button>().Where(b => b.IsEffectivelyVisible).ToList();

		/// <summary>
		/// Each label joins all visible texts in the button, so a label split over several
		/// TextBlocks still matches.
		/// </summary>
		public static List<string> ButtonLabels(Visual root) =>
			Buttons(root).Select(b => string.Join("", Texts(b))).ToList();

		/// <summary>
		/// Single throws if no button or more than one button has the label.
		/// </summary>
		public static Button Button(Visual root, string label) =>
			Buttons(root).Single(b => string.Join("", Texts(b)) == label);

		public static Point Center(Visual visual, Window window) =>
			visual.TranslatePoint(new Point(visual.Bounds.Width / 2, visual.Bounds.Height / 2), window)!.Value;

		public static void Click(Window window, Visual visual) {
			var point = Center(visual, window);
			window.MouseDown(point, MouseButton.Left);
			window.MouseUp(point, MouseButton.Left);
			Settle();
		}

		/// <summary>
		/// A single move between press and release, with the left button held.
		/// </summary>
		public static void Drag(Window window, Point from, Point to) {
			window.MouseDown(from, MouseButton.Left);
			window.MouseMove(to, RawInputModifiers.LeftMouseButton);
			window.MouseUp(to, MouseButton.Left);
			Settle();
		}

		/// <summary>
		/// Presses and releases the key with no physical key, which is enough for the logical Key
		/// to be handled.
		/// </summary>
		public static void Press(Window window, Key key, RawInputModifiers modifiers = RawInputModifiers.None) {
			window.KeyPress(key, modifiers, PhysicalKey.None, null);
			window.KeyRelease(key, modifiers, PhysicalKey.None, null);
			Settle();
		}

	}

}
