using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Lays out child controls of an <see cref="OverflowingItemsControl"/> and is able to detect when children are
/// unable to fit into available space and are overflowed.
/// </summary>
/// <remarks>This is a primitive which is not intended to be used standalone.</remarks>
public class OverflowingItemsControlInlinePanel : Panel, IOrientedElement
{
	/// <summary>Identifies the <c>ItemSpacing</c> property.</summary>
	public static readonly StyledProperty<double> ItemSpacingProperty =
		AvaloniaProperty.Register<OverflowingItemsControlInlinePanel, double>(nameof(ItemSpacing), 0);

	/// <summary>Identifies the <c>Orientation</c> property.</summary>
	public static readonly StyledProperty<Orientation> OrientationProperty =
		AvaloniaProperty.Register<OverflowingItemsControlInlinePanel, Orientation>(nameof(Orientation), Orientation.Horizontal);

	/// <summary>Identifies the <c>OverflowVisibilityMode</c> attached property.</summary>
	public static readonly StyledProperty<OverflowVisibilityMode> OverflowVisibilityModeProperty =
		AvaloniaProperty.RegisterAttached<Visual, OverflowVisibilityMode>("OverflowVisibilityMode", typeof(OverflowingItemsControlInlinePanel), OverflowVisibilityMode.Default);

	/// <summary>
	/// Arranges the content of the <see cref="OverflowingItemsControlInlinePanel"/>.
	/// </summary>
	/// <param name="finalSize">The size that this <see cref="OverflowingItemsControlInlinePanel"/> should use to arrange its child elements.</param>
	/// <returns>
	/// The actual size that is used after the element is arranged in layout.
	/// </returns>
	protected override Size ArrangeOverride(Size finalSize)
	{
		var currentOffset = 0.0;
		// The overflow state comes from the templated parent. Without an
		// IOverflowingBarItemsControl parent, the panel lays out as not overflowed.
		var isOverflowed = (this.TemplatedParent as IOverflowingBarItemsControl)?.IsOverflowed ?? false;

		var index = 0;
		foreach (var child in this.Children)
		{
			if (child.IsVisible)
			{
				// A child that is hidden in the current overflow state is arranged with zero
				// extent. It takes no space but stays in the visual tree.
				var variableExtent = GetOverflowVisibilityMode(child) switch
				{
					OverflowVisibilityMode.VisibleWhenOverflowed => isOverflowed ? this.GetSizeExtent(child.DesiredSize) : 0,
					OverflowVisibilityMode.CollapsedWhenOverflowed => !isOverflowed ? this.GetSizeExtent(child.DesiredSize) : 0,
					OverflowVisibilityMode.NeverVisible => 0,
					_ => this.GetSizeExtent(child.DesiredSize),
				};

				// Short-circuit evaluation means index only counts children with a nonzero extent,
				// so spacing falls only between shown children and never before the first. With
				// spacing 4 and extents 0, 20, 30, the offsets are 0, 0, 24.
				var itemSpacing = (variableExtent > 0 && index++ > 0 ? this.ItemSpacing : 0);

				// Every child gets the full cross-axis size of the final size.
				child.Arrange(this.CreateRect(currentOffset + itemSpacing, 0, variableExtent, this.GetSizeAscent(finalSize)));

				currentOffset += itemSpacing + variableExtent;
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
		// Both sums are gathered because the presenter is measured against the normal extent
		// first, and again against the overflowed extent when the parent reports overflow.
		double normalExtent = 0, overflowedExtent = 0, maxRealizedSize = 0;

		// Determine max container size in the non-stacking direction
		Size containerSize = this.CreateSize(double.PositiveInfinity, this.GetSizeAscent(availableSize));

		ItemsPresenter? overflowingItemsPresenter = null;

		foreach (Control child in this.Children)
		{
			if (child.IsVisible)
			{
				// The first ItemsPresenter is measured after all other children
				if (overflowingItemsPresenter == null && child is ItemsPresenter presenter)
				{
					overflowingItemsPresenter = presenter;
					continue;
				}

				// Children are measured with an infinite stacking extent so they report their
				// natural size.
				child.Measure(containerSize);

				var mode = GetOverflowVisibilityMode(child);
				if (mode != OverflowVisibilityMode.NeverVisible)
				{
					if (mode != OverflowVisibilityMode.VisibleWhenOverflowed)
					{
						normalExtent += this.ItemSpacing + this.GetSizeExtent(child.DesiredSize);
					}

					if (mode != OverflowVisibilityMode.CollapsedWhenOverflowed)
					{
						overflowedExtent += this.ItemSpacing + this.GetSizeExtent(child.DesiredSize);
					}
				}

				maxRealizedSize = Math.Max(maxRealizedSize, this.GetSizeAscent(child.DesiredSize));
			}
		}

		var uncappedExtent = normalExtent;

		// Without an ItemsPresenter, the normal extent is returned and the visibility flags below
		// are left unchanged.
		if (overflowingItemsPresenter is null)
		{
			return this.CreateSize(uncappedExtent, maxRealizedSize);
		}

		// Give the ItemsPresenter the remaining size in order to make it overflowing
		overflowingItemsPresenter.Measure(this.CreateSize(Math.Max(0, this.GetSizeExtent(availableSize) - uncappedExtent), this.GetSizeAscent(availableSize)));

		// The overflow state is read after the first presenter measure. Example: available 300,
		// normal 100, overflowed 140; the presenter gets 200, then 160 if overflowed.
		var isOverflowed = (this.TemplatedParent as IOverflowingBarItemsControl)?.IsOverflowed ?? false;
		if (isOverflowed)
		{
			uncappedExtent = overflowedExtent;
			overflowingItemsPresenter.Measure(this.CreateSize(Math.Max(0, this.GetSizeExtent(availableSize) - uncappedExtent), this.GetSizeAscent(availableSize)));
		}

		uncappedExtent += this.GetSizeExtent(overflowingItemsPresenter.DesiredSize);
		maxRealizedSize = Math.Max(maxRealizedSize, this.GetSizeAscent(overflowingItemsPresenter.DesiredSize));

		// Children hidden by overflow mode are made transparent, unfocusable, disabled and not
		// hit-testable rather than toggling IsVisible. The measure and arrange loops rely on
		// IsVisible to skip children. This loop also covers invisible children and the presenter.
		foreach (Control child in this.Children)
		{
			var visible = GetOverflowVisibilityMode(child) switch
			{
				OverflowVisibilityMode.VisibleWhenOverflowed => isOverflowed,
				OverflowVisibilityMode.CollapsedWhenOverflowed => !isOverflowed,
				OverflowVisibilityMode.NeverVisible => false,
				_ => true,
			};

			child.Focusable = visible;
			child.IsEnabled = visible;
			child.IsHitTestVisible = visible;
			child.Opacity = visible ? 1 : 0;
		}

		return this.CreateSize(uncappedExtent, maxRealizedSize);
	}

	/// <summary>
	/// Gets or sets the value indicating whether the layout orientation is horizontal or vertical.
	/// </summary>
	public Orientation Orientation
	{
		get { return this.GetValue(OrientationProperty); }
		set { this.SetValue(OrientationProperty, value);}
	}

	/// <summary>
	/// Gets the value indicating whether the object with the supplied path should be hidden when there is sufficient space to show
	/// all children of the panel.
	/// </summary>
	public static OverflowVisibilityMode GetOverflowVisibilityMode(Visual obj) => obj.GetValue(OverflowVisibilityModeProperty);

	/// <summary>
	/// Sets the value indicating whether the object with the supplied path should be hidden when there is sufficient space to show
	/// all children of the panel.
	/// </summary>
	public static void SetOverflowVisibilityMode(Visual obj, OverflowVisibilityMode value) => obj.SetValue(OverflowVisibilityModeProperty, value);
}
