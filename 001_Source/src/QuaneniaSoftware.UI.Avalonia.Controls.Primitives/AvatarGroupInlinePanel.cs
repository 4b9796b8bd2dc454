using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents a <see cref="Panel"/> that arranges inline <see cref="Control"/>s.
/// </summary>
public class AvatarGroupInlinePanel : Panel, IOrientedElement {

	/// <summary>Identifies the <see cref="Orientation"/> avalonia property.</summary>
	public static readonly StyledProperty<Orientation> OrientationProperty =
		AvaloniaProperty.Register<AvatarGroupInlinePanel, Orientation>(nameof(Orientation));

	/// <inheritdoc />
	protected override Size ArrangeOverride(Size finalSize) {
		var x = 0.0;
		var sizeAscent = this.GetSizeAscent(finalSize);
		foreach (var child in Children.Where(c => c.IsVisible)) {
			var desiredSize = child.DesiredSize;
			var height = this.GetSizeAscent(desiredSize);
			var width = this.GetSizeExtent(desiredSize);
			// Each child is centred across the ascent. For example, with an ascent of 40 and a
			// child of 32, the child starts at 4.
			child.Arrange(this.CreateRect(x, (sizeAscent - height) / 2.0, width, height));
			x += width;
		}
		// Extents are summed with no overlap, so this panel is as long as all visible children
		// laid end to end.
		return this.CreateSize(x, sizeAscent);
	}

	/// <inheritdoc />
	protected override Size MeasureOverride(Size availableSize) {
		double
			totalWidth = 0.0,
			maxHeight = 0.0;
		// Hidden children are skipped and take no space. With no visible children the size is
		// zero.
		foreach (var child in Children.Where(c => c.IsVisible)) {
			// Each child is measured against the full available size, not a fixed item square.
			child.Measure(availableSize);
			var childWidth = this.GetSizeExtent(child.DesiredSize);
			var childHeight = this.GetSizeAscent(child.DesiredSize);
			maxHeight = Math.Max(maxHeight, childHeight);
			totalWidth += childWidth;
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
