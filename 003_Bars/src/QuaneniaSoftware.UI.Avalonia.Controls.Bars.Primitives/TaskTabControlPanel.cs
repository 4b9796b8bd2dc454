using Avalonia;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Lays out items from top to bottom.
/// </summary>
public class TaskTabControlPanel : Panel {
	/// <summary>
	/// This is recomputed from the scale settings on every access, so a scale change affects the
	/// next layout pass.
	/// </summary>
	private double yDistance => LayoutSettings.Instance.ScaleDouble(0.75);

	/// <summary>
	/// Arranges content.
	/// </summary>
	/// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
	/// <returns>The actual area that was used after arranging the panel.</returns>
	protected override Size ArrangeOverride(Size finalSize) {
		double height = 0;

		var children = this.Children;
		foreach (var childControl in children) {
			if (childControl.IsVisible) {
				// Gaps go only between visible children, and this must match MeasureOverride. For
				// example, heights 40 and 40 with a gap of g put the second child at y=40+g.
				if (height > 0)
					height += this.yDistance; // Space between children

				var idealRect = new Rect(0, height, finalSize.Width, childControl.DesiredSize.Height);
				childControl.Arrange(idealRect);

				height += childControl.DesiredSize.Height;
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
		double height = 0;
		double width = 0;

		foreach (var childControl in base.Children) {
			if (childControl.IsVisible) {
				// The height is unbounded so each child reports its natural height within the
				// panel width.
				childControl.Measure(new Size(availableSize.Width, double.PositiveInfinity));

				if (height > 0)
					height += this.yDistance; // Space between children

				height += childControl.DesiredSize.Height;
				width = Math.Max(width, childControl.DesiredSize.Width);
			}
		}
		return new Size(width, height);
	}
}
