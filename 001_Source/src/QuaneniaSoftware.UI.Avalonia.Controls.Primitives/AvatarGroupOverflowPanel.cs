using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents a <see cref="Panel"/> that arranges overflow <see cref="Control"/>s.
/// </summary>
public class AvatarGroupOverflowPanel : Panel, IOrientedElement {

	/// <summary>Identifies the <see cref="Orientation"/> avalonia property.</summary>
	public static readonly StyledProperty<Orientation> OrientationProperty =
		AvaloniaProperty.Register<AvatarGroupOverflowPanel, Orientation>(nameof(Orientation));

	/// <summary>
	/// Falls back to the registered AvatarGroup default when the templated parent is not an
	/// AvatarGroup.
	/// </summary>
	private double ItemLength => this.AvatarGroup?.ItemLength ?? AvatarGroup.ItemLengthProperty.GetDefaultValue(typeof(AvatarGroup));
	private double OverlapPercentage => this.AvatarGroup?.OverlapPercentage ?? AvatarGroup.OverlapPercentageProperty.GetDefaultValue(typeof(AvatarGroup));
	private AvatarGroup? AvatarGroup => this.TemplatedParent as AvatarGroup;

	/// <inheritdoc />
	protected override Size ArrangeOverride(Size finalSize) {
		double x = 0, y = this.GetSizeAscent(finalSize);
		var index = 0;
		foreach (var child in Children.Where(c => c.IsVisible)) {
			// Every child after the first moves back by its own extent times OverlapPercentage.
			// With extents of 32 and 0.25, the second child starts at 24 and the panel ends at 56.
			if (index > 0)
				x -= this.GetSizeExtent(child.DesiredSize) * OverlapPercentage;
			var height = this.GetSizeAscent(child.DesiredSize);
			var width = this.GetSizeExtent(child.DesiredSize);
			child.Arrange(this.CreateRect(x, (y - height) / 2.0, width, height));
			x += width;
			index++;
		}
		return this.CreateSize(x, y);
	}

	/// <inheritdoc />
	protected override Size MeasureOverride(Size availableSize) {
		double
			totalWidth = 0.0,
			maxHeight = 0.0;
		var itemLength = this.ItemLength;
		var size = new Size(itemLength, itemLength);
		var index = 0;
		foreach (var childOverlap in Children.Where(c => c.IsVisible).ToArray()) {
			// Each child is measured to an ItemLength square, whatever size is available.
			childOverlap.Measure(size);
			var childWidth = this.GetSizeExtent(childOverlap.DesiredSize);
			var childHeight = this.GetSizeAscent(childOverlap.DesiredSize);
			// This must subtract the same overlap as ArrangeOverride so the measured and arranged
			// lengths agree.
			if (index > 0)
				totalWidth -= childWidth * this.OverlapPercentage;
			maxHeight = Math.Max(maxHeight, childHeight);
			totalWidth += childWidth;
			index++;
		}
		return this.CreateSize(totalWidth, maxHeight);
	}

	/// <summary>
	/// Gets or sets a value that indicates whether the <see cref="Panel"/>'s
	/// children are arranged and measured horizontally or vertically.
	/// </summary>
	/// <value>
	/// A <see cref="Orientation"/> value that indicates whether the <see cref="Panel"/>'s
	/// children are arranged and measured horizontally or vertically.
	/// The default is <see cref="Orientation.Horizontal"/>.
	/// </value>
	public Orientation Orientation {
		get => this.GetValue(OrientationProperty);
		set => this.SetValue(OrientationProperty, value);
	}
}
