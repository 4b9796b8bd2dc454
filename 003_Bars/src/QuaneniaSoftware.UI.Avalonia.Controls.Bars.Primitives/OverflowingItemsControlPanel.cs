using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Metadata;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Lays out child controls of an <see cref="OverflowingItemsControl"/> and is able to detect when children are
/// unable to fit into available space and are overflowed.
/// </summary>
/// <remarks>This is a primitive which is not intended to be used standalone.</remarks>
public class OverflowingItemsControlPanel : OverflowingItemsControlPanelBase, IOrientedElement
{
	/// <summary>Identifies the <c>ItemSpacing</c> property.</summary>
	public static readonly StyledProperty<double> ItemSpacingProperty =
		AvaloniaProperty.Register<OverflowingItemsControlPanel, double>(nameof(ItemSpacing), 0);

	/// <summary>Identifies the <c>Orientation</c> property.</summary>
	public static readonly StyledProperty<Orientation> OrientationProperty =
		AvaloniaProperty.Register<OverflowingItemsControlPanel, Orientation>(nameof(Orientation), Orientation.Horizontal);

	/// <summary>
	/// Invalidates the measure of the owning panel when the supplied element is located in an overflow panel.
	/// </summary>
	/// <param name="element">The visual element.</param>
	internal static void InvalidateMeasureForChildControlWhenOverflowed(Visual element)
	{
		// Only an element whose direct visual parent is an OverflowingItemsControlOverflowPanel
		// triggers anything. The host panel of the same control is then invalidated so it decides
		// overflow again.
		if (element != null)
		{
			if (element.GetVisualParent() is OverflowingItemsControlOverflowPanel overflowPanel)
			{ 
				if (overflowPanel.TemplatedParent is IOverflowingBarItemsControl overflowingBarItemsControl)
				{
					if (overflowingBarItemsControl.ItemsHostPanel is OverflowingItemsControlPanel overflowingItemsControlPanel)
					{
						overflowingItemsControlPanel.InvalidateMeasureForVisualAncestorPath<IOverflowingBarItemsControl>(true);
					}
				}
			}
		}
	}
	
	#region Private Properties

	/// <summary>
	/// Gets the <see cref="IOverflowingBarItemsControl"/>.
	/// </summary>
	private IOverflowingBarItemsControl? ParentIOverflowingBarItemsControl => this.ItemsControl as IOverflowingBarItemsControl;

	#endregion

	#region Private Methods

	/// <summary>
	/// Updates the <see cref="Orientation"/>.
	/// </summary>
	private void UpdateOrientation()
	{
		// Orientation and spacing are copied from the parent on every measure. The spacing is also
		// pushed to the overflow panel so both panels use the same gap. With no parent, the panel
		// uses horizontal and 0.
		var parent = this.ParentIOverflowingBarItemsControl;

		this.Orientation = parent?.Orientation ?? Orientation.Horizontal;
		this.ItemSpacing = parent?.ItemSpacing ?? 0;

		if (parent?.OverflowPanel is OverflowingItemsControlOverflowPanel panel)
		{
			panel.ItemSpacing = this.ItemSpacing;
		}
	}

	#endregion

	#region Public Methods

	/// <summary>
	/// Applies the variant size to the supplied control.
	/// </summary>
	protected virtual void ApplyVariantSize(Control childElement) { }
	
	/// <summary>
	/// Arranges the content based on the actual layout size.
	/// </summary>
	protected override Size ArrangeOverride(Size finalSize)
	{
		var currentOffset = 0.0;
		var index = 0;

		foreach (var child in this.Children)
		{
			if (child.IsVisible)
			{
				// Spacing precedes every visible child except the first.
				if (index++ > 0)
				{
					currentOffset += this.ItemSpacing;
				}

				child.Arrange(this.CreateRect(currentOffset, 0, this.GetSizeExtent(child.DesiredSize), this.GetSizeAscent(finalSize)));

				currentOffset += this.GetSizeExtent(child.DesiredSize);
			}
		}

		return finalSize;
	}

	/// <summary>
	/// Gets the interactive control in a given navigation direction, relative to a starting control.
	/// </summary>
	protected override IInputElement? GetControl(NavigationDirection direction, IInputElement? from, bool wrap)
		=> this.GetControlInDirectionForOrientedPanel(direction, from, wrap);
	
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
	protected override Size MeasureOverride(Size availableSize)
	{
		// Orientation must be refreshed before it is read below.
		UpdateOrientation();

		var containerSize = this.GetSizeExtent(availableSize);
		var totalSize = 0.0;
		var maxAscent = 0.0;
		var hasOverflowedItems = false;

		bool overflowing = false;
		var orientation = this.Orientation;
		var isVertical = (orientation == global::Avalonia.Layout.Orientation.Vertical);

		var parent = this.ParentIOverflowingBarItemsControl;
		var panel = parent?.OverflowPanel;
		// All containers are realized so every item can be placed either here or in the overflow
		// panel. With no parent or no overflow panel, the result is a zero size, nothing is moved
		// and the overflowed count is not updated.
		this.RealizeAllContainers();

		if (parent == null || panel == null)
		{
			return this.CreateSize(totalSize, maxAscent);
		}

		var index = 0;
		var overflowingCount = 0;
		var previousOverflowed = false;
		Control? lastChild = null;

		IEnumerable<Control>? containers = this.GetRealizedContainers();

		if (containers != null)
		{
			foreach (var child in containers)
			{
				this.ApplyVariantSize(child);
				BarControlService.SetItemLayoutOrientation(child, orientation);

				bool childOverflowed;
				// Once one item overflows, every later item overflows too, which keeps the item
				// order. In vertical orientation, items that do not support vertical layout
				// overflow regardless of space.
				if (overflowing)
				{
					childOverflowed = true;
				}
				else if (isVertical)
				{
					childOverflowed = !BarControlService.GetIsVerticalLayoutOrientationSupported(child);
				}
				else
				{
					childOverflowed = false;
				}

				child.Measure(this.CreateSize(double.PositiveInfinity, this.GetSizeAscent(availableSize)));
				var childExtent = this.GetSizeExtent(child.DesiredSize);

				// A separator that follows an overflowed item is overflowed too
				if (previousOverflowed && child is Separator)
				{
					childOverflowed = true;
				}

				if (!childOverflowed)
				{
					// A separator that directly follows another placed separator collapses the
					// earlier one, just as an overflowing item does.
					var checkTrailingSeparator = child is Separator;

					if (totalSize + (index > 0 ? this.ItemSpacing : 0) + childExtent > containerSize)
					{
						overflowing = true;
						childOverflowed = true;
						checkTrailingSeparator = true;
					}

					// Hide a separator that would be the last item in this panel
					if (checkTrailingSeparator && lastChild is Separator)
					{
						// Remeasuring at zero extent keeps the separator in this panel but
						// collapsed. Math.Max keeps the total from going negative.
						totalSize = Math.Max(0, totalSize - this.GetSizeExtent(lastChild.DesiredSize));
						lastChild.Measure(this.CreateSize(0, this.GetSizeAscent(availableSize)));
					}
				}

				hasOverflowedItems |= childOverflowed;

				if (childOverflowed)
				{
					// Overflow indices count from 0 independently of this panel's indices, so
					// items keep their relative order in the overflow panel.
					this.MoveChildToOverflowPanel(overflowingCount++, child);

					// Overflowed items are always laid out horizontally. They are remeasured so
					// DesiredSize matches the new orientation.
					if (orientation != global::Avalonia.Layout.Orientation.Horizontal)
					{
						BarControlService.SetItemLayoutOrientation(child, global::Avalonia.Layout.Orientation.Horizontal);
						child.Measure(this.CreateSize(double.PositiveInfinity, this.GetSizeAscent(availableSize)));
					}
				}
				else
				{
					this.MoveChildToThisPanel(index++, child);

					totalSize += (this.ItemSpacing) + childExtent;
					maxAscent = Math.Max(maxAscent, this.GetSizeAscent(child.DesiredSize));
					lastChild = child;
				}

				previousOverflowed = childOverflowed;
			}
		}

		var itemsControl = this.ItemsControl;
		if (itemsControl != null)
		{
			// The count is published on every measure, including 0, so a stale count never
			// remains.
			SetOverflowedItemCount(itemsControl, overflowingCount);
		}

		if (hasOverflowedItems)
		{
			totalSize += this.ItemSpacing;
		}

		return this.CreateSize(totalSize, maxAscent);
	}

	#endregion

	#region IOrientedElement Implementation

	/// <summary>
	/// Gets or sets the value indicating whether the layout orientation is horizontal or vertical.
	/// </summary>
	public Orientation Orientation
	{
		get { return this.GetValue(OrientationProperty); }
		private set { this.SetValue(OrientationProperty, value); }
	}

	#endregion
}
