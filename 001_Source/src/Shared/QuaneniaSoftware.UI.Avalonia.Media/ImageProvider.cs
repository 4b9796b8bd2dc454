using Avalonia;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Media;

/// <summary>
/// Provides the shared status images (error, information, question, warning, success) by key, drawn as vector images.
/// </summary>
public class ImageProvider
{
	/// <summary>
	/// Gets the default <see cref="ImageProvider"/>.
	/// </summary>
	public static ImageProvider Default { get; } = new();

	/// <summary>
	/// Returns the image with the specified key.
	/// </summary>
	/// <param name="key">The image key, such as <c>QuaneniaSharedImageSourceError</c>.</param>
	/// <returns>The image, or <c>null</c> if the key is unknown.</returns>
	public IImage? GetImageSource(string key)
		=> key switch
		{
			"QuaneniaSharedImageSourceError" or "QuaneniaSharedImageSourceInfoBarError"
				=> CreateStatusImage(Color.FromRgb(0xC4, 0x2B, 0x1C), Colors.White, "M5.5,5.5 L10.5,10.5 M10.5,5.5 L5.5,10.5", null),
			"QuaneniaSharedImageSourceInformation" or "QuaneniaSharedImageSourceInfoBarInformation"
				=> CreateStatusImage(Color.FromRgb(0x0F, 0x6C, 0xBD), Colors.White, "M8,7.5 L8,12", new Point(8, 4.6)),
			"QuaneniaSharedImageSourceQuestion"
				=> CreateStatusImage(Color.FromRgb(0x0F, 0x6C, 0xBD), Colors.White, "M5.9,6.1 C5.9,3.4 10.1,3.4 10.1,6.1 C10.1,7.9 8,7.8 8,9.7", new Point(8, 12.2)),
			"QuaneniaSharedImageSourceWarning" or "QuaneniaSharedImageSourceInfoBarWarning"
				=> CreateStatusImage(Color.FromRgb(0xF7, 0xB5, 0x00), Colors.Black, "M8,3.8 L8,9.2", new Point(8, 11.9)),
			"QuaneniaSharedImageSourceInfoBarSuccess"
				=> CreateStatusImage(Color.FromRgb(0x0F, 0x7B, 0x0F), Colors.White, "M4.6,8.3 L7,10.7 L11.4,5.6", null),
			_ => null,
		};

	/// <summary>
	/// Creates a 16x16 image of a filled circle with a stroked glyph and an optional dot.
	/// </summary>
	/// <param name="circleColor">The circle color.</param>
	/// <param name="glyphColor">The glyph color.</param>
	/// <param name="glyphData">The path data of the stroked glyph.</param>
	/// <param name="dotCenter">The center of a dot drawn with the glyph, if any.</param>
	/// <returns>The image.</returns>
	private static IImage CreateStatusImage(Color circleColor, Color glyphColor, string glyphData, Point? dotCenter)
	{
		var glyphBrush = new SolidColorBrush(glyphColor);
		var drawing = new DrawingGroup();
		drawing.Children.Add(new GeometryDrawing { Brush = new SolidColorBrush(circleColor), Geometry = new EllipseGeometry(new Rect(0, 0, 16, 16)) });
		drawing.Children.Add(new GeometryDrawing { Pen = new Pen(glyphBrush, 1.8, lineCap: PenLineCap.Round, lineJoin: PenLineJoin.Round), Geometry = Geometry.Parse(glyphData) });
		if (dotCenter is { } center)
			drawing.Children.Add(new GeometryDrawing { Brush = glyphBrush, Geometry = new EllipseGeometry { Center = center, RadiusX = 1.1, RadiusY = 1.1 } });
		return new DrawingImage(drawing);
	}
}
