using Avalonia;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Images;

/// <summary>
/// Represents the 32x32 placeholder image shown for an item that has no large icon: a dashed square.
/// </summary>
public class MissingIcon32 : IImage
{
	private readonly IPen pen;

	/// <summary>
	/// Initializes a new instance of the <see cref="MissingIcon32"/> class.
	/// </summary>
	/// <param name="brush">The brush of the outline, or <c>null</c> for gray.</param>
	public MissingIcon32(IBrush? brush)
		=> this.pen = MissingIcon16.CreatePen(brush);

	/// <inheritdoc/>
	public Size Size => new(32, 32);

	/// <inheritdoc/>
	public void Draw(DrawingContext context, Rect sourceRect, Rect destRect)
		=> MissingIcon16.DrawPlaceholder(context, this.pen, this.Size, sourceRect, destRect);
}
