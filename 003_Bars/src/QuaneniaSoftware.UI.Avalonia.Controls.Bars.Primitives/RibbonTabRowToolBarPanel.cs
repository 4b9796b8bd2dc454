using Avalonia;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Lays out items from left to right.
/// </summary>
public class RibbonTabRowToolBarPanel : Panel {
	/// <summary>
	/// Arranges content.
	/// </summary>
	/// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
	/// <returns>The actual area that was used after arranging the panel.</returns>
	protected override Size ArrangeOverride(Size finalSize) {
		double width = 0;

		// Children
		foreach (var childControl in this.Children) {
			if (childControl.IsVisible) {
				// The 7-unit gap goes only before a child placed after a nonzero width, so a
				// zero-width first child gets no gap after it. For example, widths 20 and 30 place
				// the second child at x=27.
				if (width > 0)
					width += 7;  // Space between children

				var idealRect = new Rect(width, 0, childControl.DesiredSize.Width, finalSize.Height);
				childControl.Arrange(idealRect);

				// This must advance exactly as MeasureOverride does, or children land outside the
				// measured width.
				width += childControl.DesiredSize.Width;
			}
		}

		return finalSize;
	}

	/// <summary>
	/// Measures child content.
	/// </summary>
	/// <param name="availableSize">The available size.</param>
	/// <returns>The desired size.</returns>
	protected override Size MeasureOverride(Size availableSize) {
		double width = 0;
		double height = 0;

		// Children
		foreach (var childControl in this.Children) {
			if (childControl.IsVisible) {
				// The width is unbounded so each child reports its natural width. The height stays
				// bound to the row.
				childControl.Measure(new Size(double.PositiveInfinity, availableSize.Height));

				if (width > 0)
					width += 7;  // Space between children

				width += childControl.DesiredSize.Width;
				height = Math.Max(height, childControl.DesiredSize.Height);
			}
		}

		return new Size(width, height);
	}
}
