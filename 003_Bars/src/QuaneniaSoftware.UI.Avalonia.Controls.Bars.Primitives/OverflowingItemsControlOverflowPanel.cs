using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Panel that lays out the overflowed child controls.
/// </summary>
public class OverflowingItemsControlOverflowPanel : Panel, IOrientedElement
{
	/// <summary>Identifies the <c>ItemSpacing</c> property.</summary>
	public static readonly StyledProperty<double> ItemSpacingProperty =
		AvaloniaProperty.Register<OverflowingItemsControlOverflowPanel, double>(nameof(ItemSpacing), 0);

	/// <summary>Gets the layout orientation, which is always horizontal.</summary>
	Orientation IOrientedElement.Orientation => Orientation.Horizontal;

	/// <summary>
	/// Arranges the content of the <see cref="OverflowingItemsControlOverflowPanel"/>.
	/// </summary>
	/// <param name="finalSize">The size that this <see cref="OverflowingItemsControlOverflowPanel"/> should use to arrange its child elements.</param>
	/// <returns>
	/// The actual size that is used after the element is arranged in layout.
	/// </returns>
	protected override Size ArrangeOverride(Size finalSize)
	{
		var currentOffset = 0.0;
		var index = 0;

		foreach (var child in this.Children)
		{
			if (child.IsVisible)
			{
				if (index++ > 0)
				{
					currentOffset += this.ItemSpacing;
				}

				// Width comes from the measured size, and height takes the panel's full cross
				// size.
				child.Arrange(this.CreateRect(currentOffset, 0, this.GetSizeExtent(child.DesiredSize), this.GetSizeAscent(finalSize)));

				currentOffset += this.GetSizeExtent(child.DesiredSize);
			}
		}

		return finalSize;
	}

	/// <summary>
	/// Gets or sets the spacing between elements.
	/// </summary>
	public double ItemSpacing
	{
		get { return this.GetValue(ItemSpacingProperty); }
		set { this.SetValue(ItemSpacingProperty, value); }
	}

	/// <summary>
	/// Measures the children.
	/// </summary>
	/// <param name="availableSize">The available size that this element can give to child elements.</param>
	/// <returns>The desired size of this element in layout.</returns>
	protected override Size MeasureOverride(Size availableSize)
	{
		// For example, visible widths 40, 50 and 30 with spacing 4 give 40+4+50+4+30 = 128.
		var totalExtent = 0.0;
		var maxAscent = 0.0;
		var index = 0;
		Control? lastChild = null;

		foreach (var child in this.Children)
		{
			if (!child.IsVisible)
			{
				continue;
			}

			if (index++ > 0)
			{
				totalExtent += this.ItemSpacing;
			}
			else if (child is Separator)
			{
				// Hide a leading separator
				child.Measure(this.CreateSize(0, this.GetSizeAscent(availableSize)));
				continue;
			}

			// Infinite extent lets each child report its natural width, while the cross size stays
			// limited to the available space.
			child.Measure(this.CreateSize(double.PositiveInfinity, this.GetSizeAscent(availableSize)));
			totalExtent += this.GetSizeExtent(child.DesiredSize);
			maxAscent = Math.Max(maxAscent, this.GetSizeAscent(child.DesiredSize));
			lastChild = child;
		}

		// Hide a trailing separator
		if (lastChild is Separator)
		{
			// A trailing separator's measured extent is taken back out of the total, clamped so it
			// never goes below zero.
			totalExtent = Math.Max(0, totalExtent - this.GetSizeExtent(lastChild.DesiredSize));
			// Remeasuring at zero extent makes its desired extent zero, so arrange gives it no
			// width.
			lastChild.Measure(this.CreateSize(0, this.GetSizeAscent(availableSize)));
		}

		var overflowPresenter = this.FindAncestorOfType<ScrollableOverflowPresenter>();
		if (overflowPresenter != null)
		{
			// The scroll presenter needs the full content extent to know how far it can scroll.
			overflowPresenter.ChildExtent = totalExtent;
		}

		return this.CreateSize(totalExtent, maxAscent);
	}
}
