using Avalonia;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Images;

/// <summary>
/// Represents the 16x16 placeholder image shown for an item that has no icon: a dashed square.
/// </summary>
public class MissingIcon16 : IImage
{
	private readonly IPen pen;

	/// <summary>
	/// Initializes a new instance of the <see cref="MissingIcon16"/> class.
	/// </summary>
	/// <param name="brush">The brush of the outline, or <c>null</c> for gray.</param>
	public MissingIcon16(IBrush? brush)
		=> this.pen = CreatePen(brush);

	/// <inheritdoc/>
	public Size Size => new(16, 16);

	/// <inheritdoc/>
	public void Draw(DrawingContext context, Rect sourceRect, Rect destRect)
		=> DrawPlaceholder(context, this.pen, this.Size, sourceRect, destRect);

	/// <summary>
	/// Creates the dashed pen of a placeholder image.
	/// </summary>
	/// <param name="brush">The brush, or <c>null</c> for gray.</param>
	/// <returns>The pen.</returns>
	internal static IPen CreatePen(IBrush? brush)
		=> new Pen(brush ?? Brushes.Gray, 1, new DashStyle(new double[] { 2, 2 }, 0));

	/// <summary>
	/// Draws the dashed square of a placeholder image of the specified size.
	/// </summary>
	/// <param name="context">The drawing context.</param>
	/// <param name="pen">The outline pen.</param>
	/// <param name="size">The size of the image.</param>
	/// <param name="sourceRect">The part of the image to draw.</param>
	/// <param name="destRect">The target rectangle.</param>
	internal static void DrawPlaceholder(DrawingContext context, IPen pen, Size size, Rect sourceRect, Rect destRect)
	{
		var scale = Matrix.CreateTranslation(-sourceRect.X, -sourceRect.Y)
			* Matrix.CreateScale(destRect.Width / sourceRect.Width, destRect.Height / sourceRect.Height)
			* Matrix.CreateTranslation(destRect.X, destRect.Y);
		using (context.PushClip(destRect))
		using (context.PushTransform(scale))
			context.DrawRectangle(null, pen, new Rect(size).Deflate(1.5));
	}
}
