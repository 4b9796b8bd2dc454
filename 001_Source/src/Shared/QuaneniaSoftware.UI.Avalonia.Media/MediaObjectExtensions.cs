using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Media;

/// <summary>
/// Provides extension methods for colors and brushes.
/// </summary>
public static class MediaObjectExtensions
{
	/// <summary>
	/// Converts a <see cref="Color"/> to a <see cref="UIColor"/>.
	/// </summary>
	/// <param name="color">The color.</param>
	/// <returns>The <see cref="UIColor"/>.</returns>
	public static UIColor ToUIColor(this Color color)
		=> (UIColor)color;

	/// <summary>
	/// Creates a mutable copy of a solid color or gradient brush; any other brush is returned as it is.
	/// </summary>
	/// <param name="brush">The brush to copy.</param>
	/// <param name="deep">Whether the gradient stops are copied too, rather than shared with <paramref name="brush"/>.</param>
	/// <returns>The copy.</returns>
	public static IBrush Clone(this IBrush brush, bool deep)
	{
		GradientBrush clone;
		switch (brush)
		{
			case ISolidColorBrush solidColorBrush:
				return new SolidColorBrush(solidColorBrush.Color, solidColorBrush.Opacity) { Transform = brush.Transform, TransformOrigin = brush.TransformOrigin };
			case ILinearGradientBrush linearGradientBrush:
				clone = new LinearGradientBrush { StartPoint = linearGradientBrush.StartPoint, EndPoint = linearGradientBrush.EndPoint };
				break;
			case IRadialGradientBrush radialGradientBrush:
				clone = new RadialGradientBrush { Center = radialGradientBrush.Center, GradientOrigin = radialGradientBrush.GradientOrigin, RadiusX = radialGradientBrush.RadiusX, RadiusY = radialGradientBrush.RadiusY };
				break;
			case IConicGradientBrush conicGradientBrush:
				clone = new ConicGradientBrush { Center = conicGradientBrush.Center, Angle = conicGradientBrush.Angle };
				break;
			default:
				return brush;
		}

		var gradientBrush = (IGradientBrush)brush;
		clone.Opacity = brush.Opacity;
		clone.Transform = brush.Transform;
		clone.TransformOrigin = brush.TransformOrigin;
		clone.SpreadMethod = gradientBrush.SpreadMethod;
		foreach (var stop in gradientBrush.GradientStops)
			clone.GradientStops.Add(!deep && stop is GradientStop mutableStop ? mutableStop : new GradientStop(stop.Color, stop.Offset));
		return clone;
	}
}
