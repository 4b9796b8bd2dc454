using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides extension methods that express sizes and positions relative to an <see cref="IOrientedElement"/>:
/// the extent lies along its orientation, the ascent across it.
/// </summary>
public static class OrientedElementExtensions
{
	/// <summary>
	/// Creates a <see cref="Rect"/> from offsets and lengths along and across the orientation.
	/// </summary>
	/// <param name="element">The oriented element.</param>
	/// <param name="extentOffset">The offset along the orientation.</param>
	/// <param name="ascentOffset">The offset across the orientation.</param>
	/// <param name="extent">The length along the orientation.</param>
	/// <param name="ascent">The length across the orientation.</param>
	/// <returns>The rectangle.</returns>
	public static Rect CreateRect(this IOrientedElement element, double extentOffset, double ascentOffset, double extent, double ascent)
		=> element.Orientation == Orientation.Horizontal
			? new Rect(extentOffset, ascentOffset, extent, ascent)
			: new Rect(ascentOffset, extentOffset, ascent, extent);

	/// <summary>
	/// Creates a <see cref="Size"/> from its lengths along and across the orientation.
	/// </summary>
	/// <param name="element">The oriented element.</param>
	/// <param name="extent">The length along the orientation.</param>
	/// <param name="ascent">The length across the orientation.</param>
	/// <returns>The size.</returns>
	public static Size CreateSize(this IOrientedElement element, double extent, double ascent)
		=> element.Orientation == Orientation.Horizontal ? new Size(extent, ascent) : new Size(ascent, extent);

	/// <summary>
	/// Gets the coordinate of a point along the orientation.
	/// </summary>
	/// <param name="element">The oriented element.</param>
	/// <param name="point">The point.</param>
	/// <returns>The coordinate along the orientation.</returns>
	public static double GetLocationExtent(this IOrientedElement element, Point point)
		=> element.Orientation == Orientation.Horizontal ? point.X : point.Y;

	/// <summary>
	/// Gets the length of a size across the orientation.
	/// </summary>
	/// <param name="element">The oriented element.</param>
	/// <param name="size">The size.</param>
	/// <returns>The length across the orientation.</returns>
	public static double GetSizeAscent(this IOrientedElement element, Size size)
		=> element.Orientation == Orientation.Horizontal ? size.Height : size.Width;

	/// <summary>
	/// Gets the length of a size along the orientation.
	/// </summary>
	/// <param name="element">The oriented element.</param>
	/// <param name="size">The size.</param>
	/// <returns>The length along the orientation.</returns>
	public static double GetSizeExtent(this IOrientedElement element, Size size)
		=> element.Orientation == Orientation.Horizontal ? size.Width : size.Height;

	/// <summary>
	/// Gets the length of a rectangle along the orientation.
	/// </summary>
	/// <param name="element">The oriented element.</param>
	/// <param name="rect">The rectangle.</param>
	/// <returns>The length along the orientation.</returns>
	public static double GetSizeExtent(this IOrientedElement element, Rect rect)
		=> element.GetSizeExtent(rect.Size);

	/// <summary>
	/// Gets the child of a panel to move keyboard focus to, from a child in a direction, for a panel that stacks its
	/// children along its orientation (see <see cref="IOrientedElement"/>, horizontal when the panel is not one).
	/// </summary>
	/// <param name="panel">The panel.</param>
	/// <param name="direction">The direction to move in.</param>
	/// <param name="from">The element focus moves from (a child or an element within one), or <c>null</c>.</param>
	/// <param name="wrap">Whether to wrap around at the first and last child.</param>
	/// <returns>The child to focus, or <c>null</c> if there is none in that direction.</returns>
	public static IInputElement? GetControlInDirectionForOrientedPanel(this Panel panel, NavigationDirection direction, IInputElement? from, bool wrap)
	{
		var children = panel.Children.Where(c => c.IsVisible && c.Focusable && c.IsEffectivelyEnabled).ToList();
		if (children.Count == 0)
			return null;

		var horizontal = (panel as IOrientedElement)?.Orientation != Orientation.Vertical;
		var fromIndex = (from is Visual fromVisual) ? children.FindIndex(c => (c == fromVisual) || c.IsVisualAncestorOf(fromVisual)) : -1;

		int step;
		switch (direction)
		{
			case NavigationDirection.First:
				return children[0];
			case NavigationDirection.Last:
				return children[children.Count - 1];
			case NavigationDirection.Next:
				step = 1;
				break;
			case NavigationDirection.Previous:
				step = -1;
				break;
			case NavigationDirection.Left when horizontal:
			case NavigationDirection.Up when !horizontal:
				step = -1;
				break;
			case NavigationDirection.Right when horizontal:
			case NavigationDirection.Down when !horizontal:
				step = 1;
				break;
			default:
				return null;
		}

		if (fromIndex < 0)
			return (step > 0) ? children[0] : children[children.Count - 1];

		var index = fromIndex + step;
		if ((index < 0) || (index >= children.Count))
		{
			if (!wrap)
				return null;
			index = (index < 0) ? children.Count - 1 : 0;
		}

		return children[index];
	}
}
