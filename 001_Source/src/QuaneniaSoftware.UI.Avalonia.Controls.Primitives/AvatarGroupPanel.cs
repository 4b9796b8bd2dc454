using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents a <see cref="Panel"/> that arranges internal <see cref="Control"/>s.
/// </summary>
public class AvatarGroupPanel : OverflowingItemsControlPanelBase, IOrientedElement {

	private double ItemLength => this.AvatarGroup?.ItemLength ?? AvatarGroup.ItemLengthProperty.GetDefaultValue(typeof(AvatarGroup));
	private int MaxInlineCount => this.AvatarGroup?.MaxInlineCount ?? AvatarGroup.MaxInlineCountProperty.GetDefaultValue(typeof(AvatarGroup));
	/// <summary>
	/// Capped at 1.0 so an item never starts before the previous one; at 1.0 all items stack at the
	/// same spot.
	/// </summary>
	private double OverlapPercentage => Math.Min(1.0, this.AvatarGroup?.OverlapPercentage ?? AvatarGroup.OverlapPercentageProperty.GetDefaultValue(typeof(AvatarGroup)));
	/// <summary>
	/// Only visible realized containers count; this is empty when none are realized.
	/// </summary>
	private Control[] Containers => this.GetRealizedContainers()?.Where(c => c.IsVisible).ToArray() ?? Array.Empty<Control>();
	private AvatarGroup? AvatarGroup => this.ItemsControl as AvatarGroup;

	/// <inheritdoc />
	protected override Size ArrangeOverride(Size finalSize) {
		double x = 0, y = this.GetSizeAscent(finalSize);
		var itemLength = this.ItemLength;
		var index = 0;
		foreach (var child in Children.Where(c => c.IsVisible)) {
			if (index > 0)
				x -= itemLength * OverlapPercentage;
			// Items are arranged as fixed ItemLength squares, ignoring their desired sizes.
			child.Arrange(this.CreateRect(x, (y - itemLength) / 2.0, itemLength, itemLength));
			x += itemLength;
			index++;
		}
		return this.CreateSize(x, y);
	}

	/// <inheritdoc />
	protected override IInputElement? GetControl(NavigationDirection direction, IInputElement? from, bool wrap) {
		var itemCount = Children.Count;
		var fromControl = from as Control;
		if (itemCount == 0)
			return null;
		if (fromControl == null && direction != NavigationDirection.First)
			return null;
		var horizontal = Orientation == Orientation.Horizontal;
		// This is -1 only when from is null, which reaches here only for First.
		var fromIndex = Math.Min(itemCount - 1, fromControl != null ? IndexFromContainer(fromControl) : -1);
		var index = fromIndex;
		switch (direction) {
			case NavigationDirection.First:
				index = 0;
				break;
			case NavigationDirection.Last:
				index = itemCount - 1;
				break;
			case NavigationDirection.Next:
				index++;
				break;
			case NavigationDirection.Previous:
				index--;
				break;
			case NavigationDirection.Left:
				if (horizontal)
					index--;
				break;
			case NavigationDirection.Right:
				if (horizontal)
					index++;
				break;
			case NavigationDirection.Up:
				if (!horizontal)
					index--;
				break;
			case NavigationDirection.Down:
				if (!horizontal)
					index++;
				break;
			default:
				return null;
		}
		// Directions that do not apply to the orientation leave the index unchanged and return
		// from itself.
		if (index == fromIndex)
			return from;
		// Without wrap, an index outside 0 to itemCount - 1 is passed on unchanged.
		if (wrap) {
			if (index < 0)
				index = itemCount - 1;
			else if (index >= itemCount)
				index = 0;
		}
		return this.ScrollIntoView(index);
	}

	/// <inheritdoc />
	protected override Size MeasureOverride(Size availableSize) {
		double
			totalWidth = 0.0,
			maxHeight = 0.0,
			itemLength = this.ItemLength;
		var size = new Size(itemLength, itemLength);
		var childOffset = itemLength * this.OverlapPercentage;
		var availableWidth = this.GetSizeExtent(availableSize);
		// Every container is realized so each item can be placed either inline or in overflow.
		RealizeAllContainers();
		var overflowSupported = IsOverflowSupported;
		// If even one item is longer than the available extent, every item goes to overflow.
		var isOverflow = overflowSupported && itemLength > availableWidth;
		var maxInlineCount = MaxInlineCount;
		var inlineIndex = 0;
		var overflowIndex = 0;
		var containers = Containers;
		for (var index = 0; index < containers.Length; index++) {
			var control = containers[index];

			control.Measure(size);

			// Only look for whether to switch to an overflow state if we're not overflowing already
			if (!isOverflow) {
				// The index is zero based, so at most maxInlineCount items stay inline, even when
				// overflow is not supported.
				var exceedsMaxInlineCount = index >= maxInlineCount;
				// This is the length if this item is added. With ItemLength 32 and overlap 0.25,
				// childOffset is 8; two items take 56 and a third would need 80.
				var exceedsAvailableSpace = totalWidth - (index > 0 ? childOffset : 0) + itemLength > availableWidth;
				isOverflow = exceedsMaxInlineCount || (overflowSupported && exceedsAvailableSpace);

				// We may need to determine if we won't fit by including this item in case we're not the last item
				if (overflowSupported && !isOverflow && totalWidth - (index > 0 ? childOffset : 0) + itemLength - childOffset + itemLength > availableWidth) {
					if (index < containers.Length - 1)
						isOverflow = true;
				}

				// Once isOverflow is set it stays set, so the inline items always come before the
				// overflow items in order.
				if (!isOverflow) {
					MoveChildToThisPanel(inlineIndex++, control);
					// The first item adds its full length and each later one adds ItemLength minus
					// childOffset.
					totalWidth += index > 0 ? -childOffset + itemLength : itemLength;
				}
				else
					MoveChildToOverflowPanel(overflowIndex++, control);
			}
			else
				MoveChildToOverflowPanel(overflowIndex++, control);
		}
		if (overflowSupported && isOverflow && totalWidth > 0.0)
			// In an overflow state, the last item should overlap, and won't actually change the size of this panel
			totalWidth = Math.Max(0.0, totalWidth - childOffset);
		if (this.ItemsControl != null)
			SetOverflowedItemCount(this.ItemsControl, overflowIndex);
		// The ascent is always ItemLength, whatever the children measured.
		return this.CreateSize(totalWidth, itemLength);
	}

	/// <summary>
	/// Gets a value that indicates whether the <see cref="Panel"/>'s
	/// children are arranged and measured horizontally or vertically.
	/// </summary>
	/// <value>
	/// A <see cref="Orientation"/> value that indicates whether the <see cref="Panel"/>'s
	/// children are arranged and measured horizontally or vertically.
	/// The default is <see cref="Orientation.Horizontal"/>.
	/// </value>
	public Orientation Orientation => this.AvatarGroup?.Orientation ?? default;
}
