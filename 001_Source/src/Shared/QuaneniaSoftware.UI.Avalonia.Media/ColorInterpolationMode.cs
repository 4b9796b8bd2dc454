namespace QuaneniaSoftware.UI.Avalonia.Media;

/// <summary>
/// Specifies the color space in which two colors are mixed.
/// </summary>
public enum ColorInterpolationMode
{
	/// <summary>
	/// The hue, saturation, lightness and alpha components are interpolated, the hue along the shorter arc.
	/// </summary>
	Hsl,
}
