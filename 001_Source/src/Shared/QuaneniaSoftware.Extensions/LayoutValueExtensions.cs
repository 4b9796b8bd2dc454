using Avalonia;

namespace QuaneniaSoftware.Extensions;

/// <summary>
/// Provides extension methods for layout values.
/// </summary>
public static class LayoutValueExtensions
{
	/// <summary>
	/// Returns whether all sides of a thickness are zero.
	/// </summary>
	/// <param name="thickness">The thickness.</param>
	/// <returns><c>true</c> if the thickness is empty.</returns>
	public static bool IsZero(this Thickness thickness)
		=> thickness.Left == 0d && thickness.Top == 0d && thickness.Right == 0d && thickness.Bottom == 0d;

	/// <summary>
	/// Returns whether all corners of a corner radius are zero.
	/// </summary>
	/// <param name="cornerRadius">The corner radius.</param>
	/// <returns><c>true</c> if the corners are square.</returns>
	public static bool IsZero(this CornerRadius cornerRadius)
		=> cornerRadius.TopLeft == 0d && cornerRadius.TopRight == 0d && cornerRadius.BottomRight == 0d && cornerRadius.BottomLeft == 0d;
}
