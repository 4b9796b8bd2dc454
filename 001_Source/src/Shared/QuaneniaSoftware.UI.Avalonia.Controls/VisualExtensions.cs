using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides extension methods for visuals: focus, screen coordinates and layout invalidation.
/// </summary>
public static class VisualExtensions
{
	/// <summary>
	/// Returns the first visual descendant of a visual that can receive focus.
	/// </summary>
	/// <param name="visual">The visual to search.</param>
	/// <returns>The first focusable descendant, or <c>null</c> if there is none.</returns>
	public static InputElement? GetFirstFocusableVisualDescendant(this Visual? visual)
		=> visual?.GetVisualDescendants().OfType<InputElement>().FirstOrDefault(IsFocusable);

	/// <summary>
	/// Returns the first visual descendant of a visual that can receive focus and is a tab stop.
	/// </summary>
	/// <param name="visual">The visual to search.</param>
	/// <returns>The first focusable tab stop descendant, or <c>null</c> if there is none.</returns>
	public static InputElement? GetFirstTabStopVisualDescendant(this Visual visual)
		=> visual.GetVisualDescendants().OfType<InputElement>().FirstOrDefault(e => e.IsTabStop && IsFocusable(e));

	/// <summary>
	/// Returns the element that has keyboard focus in a top level.
	/// </summary>
	/// <param name="topLevel">The top level.</param>
	/// <returns>The focused element, or <c>null</c> if there is none.</returns>
	public static IInputElement? GetFocusedElement(this TopLevel topLevel)
		=> topLevel.FocusManager?.GetFocusedElement();

	/// <summary>
	/// Returns, on the UI thread, the element that has keyboard focus in a top level.
	/// </summary>
	/// <param name="topLevel">The top level.</param>
	/// <returns>A task whose result is the focused element, or <c>null</c> if there is none.</returns>
	public static Task<IInputElement?> GetFocusedElementAsync(this TopLevel topLevel)
		=> QuaneniaSoftware.Internal.FocusHelper.GetFocusedElementAsync(topLevel);

	/// <summary>
	/// Invalidates the measure of every visual that is part of the same template: the visual and the visuals of its template.
	/// </summary>
	/// <param name="visual">The visual.</param>
	public static void InvalidateMeasureForAllVisualsInSameTemplate(this Visual visual)
	{
		(visual as Layoutable)?.InvalidateMeasure();
		foreach (var descendant in visual.GetVisualDescendants().OfType<Layoutable>())
		{
			if (descendant.TemplatedParent == visual)
				descendant.InvalidateMeasure();
		}
	}

	/// <summary>
	/// Invalidates the measure of the visual ancestors of a visual up to and including the nearest one of type <typeparamref name="T"/>.
	/// </summary>
	/// <typeparam name="T">The type (class or interface) of the ancestor that ends the path.</typeparam>
	/// <param name="visual">The visual.</param>
	/// <param name="inclusive">Whether to invalidate the measure of <paramref name="visual"/> too.</param>
	public static void InvalidateMeasureForVisualAncestorPath<T>(this Visual visual, bool inclusive)
		where T : class
	{
		var current = inclusive ? visual : visual.GetVisualParent();
		while (current is not null)
		{
			(current as Layoutable)?.InvalidateMeasure();
			if (current is T)
				break;
			current = current.GetVisualParent();
		}
	}

	/// <summary>
	/// Returns whether a visual or one of its visual descendants has keyboard focus.
	/// </summary>
	/// <param name="visual">The visual.</param>
	/// <returns><c>true</c> if focus is within the visual; otherwise, <c>false</c>.</returns>
	public static bool IsFocusWithin(this Visual? visual)
		=> visual is InputElement { IsKeyboardFocusWithin: true };

	/// <summary>
	/// Converts a size in device-independent units to screen pixels, using the render scaling of the visual's top level.
	/// </summary>
	/// <param name="visual">The visual.</param>
	/// <param name="size">The size in device-independent units.</param>
	/// <returns>The size in screen pixels.</returns>
	public static PixelSize SizeToScreen(this Visual visual, Size size)
		=> PixelSize.FromSize(size, GetRenderScaling(visual));

	/// <summary>
	/// Converts a vector in device-independent units to screen pixels, using the render scaling of the visual's top level.
	/// </summary>
	/// <param name="visual">The visual.</param>
	/// <param name="vector">The vector in device-independent units.</param>
	/// <returns>The vector in screen pixels.</returns>
	public static PixelVector VectorToScreen(this Visual visual, Vector vector)
	{
		var scaling = GetRenderScaling(visual);
		return new PixelVector((int)Math.Round(vector.X * scaling), (int)Math.Round(vector.Y * scaling));
	}

	/// <summary>
	/// Returns the render scaling of the top level of a visual, or 1.
	/// </summary>
	private static double GetRenderScaling(Visual visual)
		=> TopLevel.GetTopLevel(visual)?.RenderScaling ?? 1d;

	/// <summary>
	/// Returns whether an element can receive focus now.
	/// </summary>
	private static bool IsFocusable(InputElement element)
		=> element.Focusable && element.IsEffectivelyEnabled && element.IsEffectivelyVisible;
}
