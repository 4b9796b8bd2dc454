using System;
using System.ComponentModel;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Arranges gallery items within a <see cref="RibbonGallery"/> within a <see cref="Ribbon"/> instance.
/// </summary>
[ToolboxItem(false)]
public class RibbonGalleryPanel : AnimatedPanelBase
{
	/// <summary>
	/// Identifies the <see cref="FirstRowIndex"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<int> FirstRowIndexProperty;

	/// <summary>
	/// Identifies the <see cref="MaxFirstRowIndex"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<int> MaxFirstRowIndexProperty;

	// Arrange variables
	private bool _hasMeasured;
	/// <summary>
	/// Compared with the next final size so a repeat arrange at the same size after a measure is
	/// told it is a position-only pass.
	/// </summary>
	private Size _lastArrangedAvailableSize;

	/// <summary>
	/// Gets or sets the column count that was used when executing the most recent Arrange() call.
	/// </summary>
	internal int ArrangedColumnCount { get; private set; } = 1;

	/// <summary>
	/// Gets or sets the row count that was used when executing the most recent Arrange() call.
	/// </summary>
	internal int ArrangedRowCount { get; private set; } = 1;

	/// <summary>
	/// Returns the number of columns to use when laying out items in the panel.
	/// </summary>
	/// <param name="availableWidth">The available width.</param>
	/// <param name="defaultItemWidth">The width to use when measuring the items.</param>
	/// <param name="itemCount">The number of items in the gallery.</param>
	private int GetDefaultColumnCount(double availableWidth, double defaultItemWidth, int itemCount)
	{
		var itemSpacing = ItemSpacing;

		// Compute total length occupied by items with all items spaced apart...
		var galleryLength = Math.Min((itemCount * defaultItemWidth) + (Math.Max(0, itemCount - 1) * itemSpacing), availableWidth);

		// Compute length available for items...
		var availableItemsLength =
			Math.Max(
				0,
				galleryLength
					// Subtract length of first item (that is always visible)
					- defaultItemWidth);

		// The first item always takes a column. Each further column needs item width plus spacing.
		// Example: width 200, item 40, spacing 4, 10 items: 200 - 40 = 160, fits 3 more (160 → 116
		// → 72 → 28), so 4 columns.
		var result = 1;
		var maxColumnCount = CurrentColumnCount;

		// The result stays between 1 and the item count, even with zero items, and below
		// CurrentColumnCount, so arrange never divides by zero columns.
		for (var index = 1; index < itemCount; index++)
		{
			if (index >= maxColumnCount)
			{
				break;
			}

			availableItemsLength -= (defaultItemWidth + itemSpacing);
			if (availableItemsLength < 0)
			{
				break;
			}

			result++;
		}

		return result;
	}

	/// <summary>
	/// Returns the default number of rows to use when laying out items in the panel.
	/// </summary>
	/// <param name="availableHeight">The available height.</param>
	/// <param name="defaultItemHeight">The height to use when measuring the items.</param>
	private int GetDefaultRowCount(double availableHeight, double defaultItemHeight)
	{
		const int MaxClassicRowCount = 3;

		var result = 1;

		// Only the classic layout shows more than one row
		if (TemplatedParentGallery?.LayoutMode != RibbonLayoutMode.Classic)
		{
			return result;
		}

		var itemSpacing = ItemSpacing;
		// Usable height is capped at 70 and rows at 3. Example: item 20, spacing 2, height 100: 70
		// - 20 = 50, then 28, then 6, so 3 rows.
		var availableItemsLength = Math.Max(0, Math.Min(70, availableHeight) - defaultItemHeight);

		for (var index = 1; index < MaxClassicRowCount; index++)
		{
			availableItemsLength -= (defaultItemHeight + itemSpacing);
			if (availableItemsLength < 0)
			{
				break;
			}

			result++;
		}

		return result;
	}

	/// <summary>
	/// Returns a <see cref="Thickness"/> that is clamped to be equal to or greater than the specified value.
	/// </summary>
	private Thickness GetScaledPadding(
		double minimum)
	{
		// Zero or negative spacing means the panel adds no padding of its own.
		if (minimum <= 0)
		{
			return default;
		}

		// The gallery's own padding counts toward the minimum, so only the shortfall is added.
		// Example: minimum 4, left padding 1 gives 3.
		var margin = TemplatedParent is RibbonGallery ribbonGallery
			? ribbonGallery.Padding
			: default;

		return new Thickness(
			Math.Max(0, minimum - margin.Left),
			Math.Max(0, minimum - margin.Top),
			Math.Max(0, minimum - margin.Right),
			Math.Max(0, minimum - margin.Bottom));
	}

	/// <summary>
	/// Coerces the <see cref="FirstRowIndex"/> property value.
	/// </summary>
	private static int OnCoerceFirstRowIndex(AvaloniaObject d, int value)
	{
		var panel = (RibbonGalleryPanel)d;
		// Only the upper bound is enforced here; Scroll keeps the value from going below zero.
		return Math.Min(value, panel.MaxFirstRowIndex);
	}

	/// <summary>
	/// Gets the current number of columns.
	/// </summary>
	private int CurrentColumnCount => TemplatedParent is RibbonGallery ribbonGallery
		? ribbonGallery.GetCurrentColumnCount()
		: 1;

	/// <summary>
	/// Gets the item spacing.
	/// </summary>
	private double ItemSpacing => Math.Max(0, (TemplatedParent as RibbonGallery)?.ItemSpacing ?? 0);

	/// <summary>
	/// Gets or sets the size used for default item cell size when this panel measures.
	/// </summary>
	private Size LastMeasuredItemSize { get; set; }

	/// <summary>
	/// Gets the templated parent that contains this panel.
	/// </summary>
	private RibbonGallery? TemplatedParentGallery => TemplatedParent as RibbonGallery;

	/// <summary>
	/// Gets or sets the index of the first visible row of the gallery.
	/// </summary>
	public int FirstRowIndex
	{
		get => GetValue(FirstRowIndexProperty);
		internal set => SetValue(FirstRowIndexProperty, value);
	}

	/// <summary>
	/// Gets or sets the maximum index of the first visible row of the gallery.
	/// </summary>
	public int MaxFirstRowIndex
	{
		get => GetValue(MaxFirstRowIndexProperty);
		internal set => SetValue(MaxFirstRowIndexProperty, value);
	}

	/// <inheritdoc />
	protected override Size ArrangeOverride(
		Size finalSize)
	{
		// The first arrange after a measure is never position-only, because MeasureOverride clears
		// _hasMeasured.
		var isArrangePositionOnly = _hasMeasured &&
									_lastArrangedAvailableSize == finalSize;

		_lastArrangedAvailableSize = finalSize;
		_hasMeasured = true;

		// Compute padding size
		var itemSpacing = ItemSpacing;
		var scaledPadding = GetScaledPadding(itemSpacing);
		var availableSize = new Rect(
			scaledPadding.Left,
			scaledPadding.Top,
			Math.Max(0, finalSize.Width - scaledPadding.Left - scaledPadding.Right),
			Math.Max(0, finalSize.Height - scaledPadding.Top - scaledPadding.Bottom));

		var visibleChildren = Children.Where(static c => c.IsVisible).ToArray();

		// Determine item size
		var itemSize = LastMeasuredItemSize;

		var rowCount = GetDefaultRowCount(availableSize.Height, itemSize.Height);
		var columnCount = GetDefaultColumnCount(availableSize.Width, itemSize.Width, visibleChildren.Length);

		// Update first row index
		var totalGalleryHeight = (rowCount * itemSize.Height) + (Math.Max(0, rowCount - 1) * itemSpacing);
		// Leftover height is split evenly above and below the visible rows; Ceiling runs before
		// halving, so this can end in .5.
		var topSpacing = Math.Max(0, Math.Ceiling(availableSize.Height - totalGalleryHeight) / 2);

		// Calculate scrolled item offset
		var scrollSpacing = Math.Max(2, topSpacing);

		var x = availableSize.Left;
		var y = availableSize.Top;
		var firstRowIndex = FirstRowIndex;

		// Update max first row index
		var totalRowCount = Math.Max(1, (int)Math.Ceiling((double)visibleChildren.Length / columnCount));
		// Last row index that still fills all visible rows. Example: 10 items, 4 columns gives 3
		// rows; with 2 visible rows the max is 1.
		var maxFirstRowIndex = Math.Max(0, totalRowCount - (rowCount - 1) - 1);
		// The max must be stored before coercing, then FirstRowIndex is re-read, or rows would be
		// placed with a stale index.
		if (MaxFirstRowIndex != maxFirstRowIndex)
		{
			MaxFirstRowIndex = maxFirstRowIndex;

			// This will coerce the value of FirstRowIndex
			CoerceValue(FirstRowIndexProperty);

			// We have to resync the first row index local variable in case it was coerced
			firstRowIndex = FirstRowIndex;
		}

		var lastVisibleRowIndex = firstRowIndex + (rowCount - 1);

		// Offset for first row index
		y -= firstRowIndex * (itemSize.Height + itemSpacing);

		// Offset to position to scroll up
		if (firstRowIndex == 0)
		{
			// An unscrolled gallery is centred vertically; a scrolled one is shifted up by
			// scrollSpacing instead.
			y += topSpacing;
		}
		else
		{
			y -= scrollSpacing;
		}

		var columnIndex = 1;
		var i = 0;

		foreach (var child in visibleChildren)
		{
			// A new row starts every columnCount items; columnIndex counts the rows started so
			// far.
			if ((i > 0) && (i % columnCount == 0))
			{
				// Offset for first or last rows
				if (firstRowIndex == columnIndex)
				{
					// Entering the first visible row adds a gap so the rows scrolled past stay
					// clear of the visible area.
					y += scrollSpacing + topSpacing;
				}
				else if (lastVisibleRowIndex == columnIndex - 1)
				{
					// Rows after the last visible one are pushed down by the same gap.
					y += topSpacing + scrollSpacing;
				}

				x = availableSize.Left;
				y += itemSpacing + itemSize.Height;
				columnIndex++;
			}

			i++;

			// Spacing goes only between items in a row, never before the first.
			if (x > availableSize.Left)
			{
				x += itemSpacing;
			}

			var bounds = new Rect(x, y, itemSize.Width, itemSize.Height);
			ArrangeChildWithAnimation(child, bounds, !isArrangePositionOnly);

			x += itemSize.Width;
		}

		// Both counts are at least 1 for code that reads them after arrange.
		ArrangedRowCount = Math.Max(1, rowCount);
		ArrangedColumnCount = Math.Max(1, columnCount);

		// Only fill available size with gallery panel
		return finalSize;
	}

	/// <summary>
	/// Scrolls the panel by the specified number of rows.
	/// </summary>
	internal void Scroll(int rows)
	{
		// Keeps the new index within 0 and MaxFirstRowIndex, whatever the sign or size of rows.
		FirstRowIndex = Math.Max(0, Math.Min(MaxFirstRowIndex, FirstRowIndex + (rows)));
	}

	/// <summary>
	/// Measures its children and returns the total size that was used.
	/// </summary>
	/// <param name="availableSize">The available size for the owned panel.</param>
	protected override Size MeasureOverride(
		Size availableSize)
	{
		const double HeightIncrement = 6;

		// Cleared so the next arrange is treated as a full pass rather than a position-only one.
		_hasMeasured = false;

		var itemSpacing = ItemSpacing;
		var scaledPadding = GetScaledPadding(itemSpacing);

		var availableHeight = Math.Max(0d, availableSize.Height - scaledPadding.Top - scaledPadding.Bottom);

		var gallery = TemplatedParentGallery;
		var arrangedItemWidth = Math.Max(0d, gallery?.MinItemWidth ?? 0);
		var arrangedItemHeight = Math.Max(0d, gallery?.MinItemHeight ?? 0);

		var visibleChildren = Children.Where(static c => c.IsVisible).ToArray();

		// Measure children
		foreach (var child in visibleChildren)
		{
			// Unbounded width lets each child report its natural width. The largest width and
			// height, but never less than the gallery minimums, becomes the uniform cell used by
			// arrange.
			child.Measure(
				new Size(
					double.PositiveInfinity,
					availableHeight));

			arrangedItemWidth = Math.Max(arrangedItemWidth, child.DesiredSize.Width);
			arrangedItemHeight = Math.Max(arrangedItemHeight, child.DesiredSize.Height);
		}

		LastMeasuredItemSize = new Size(arrangedItemWidth, arrangedItemHeight);

		var rowCount = GetDefaultRowCount(availableHeight, arrangedItemHeight);
		var maxColumnCount = CurrentColumnCount;

		// Add further columns while they fit within the available width
		var desiredWidth = scaledPadding.Left + arrangedItemWidth + scaledPadding.Right;
		// Same column limits as GetDefaultColumnCount, so the desired width matches what arrange
		// lays out.
		for (var columnCount = 1; columnCount < visibleChildren.Length; columnCount++)
		{
			if ((columnCount >= maxColumnCount) ||
				(desiredWidth + itemSpacing + arrangedItemWidth > availableSize.Width))
			{
				break;
			}

			desiredWidth += itemSpacing + arrangedItemWidth;
		}

		var desiredHeight = scaledPadding.Top + (arrangedItemHeight * rowCount) + (itemSpacing * Math.Max(0, rowCount - 1)) + scaledPadding.Bottom;

		var result = new Size(
			Math.Round(desiredWidth, MidpointRounding.AwayFromZero),
			Math.Round(desiredHeight, MidpointRounding.AwayFromZero));

		// Classic galleries that are not small round their height up to the next height increment
		if ((gallery != null) &&
			(gallery.LayoutMode == RibbonLayoutMode.Classic) &&
			(gallery.VariantSize != VariantSize.Small))
		{
			// Example: a height of 50 has remainder 2 and is raised to 54.
			var remainder = result.Height % HeightIncrement;
			if (remainder > 0d)
			{
				result = result.WithHeight(result.Height + (HeightIncrement - remainder));
			}
		}

		return result;
	}

	/// <summary>
	/// Initializes static members on the <see cref="RibbonGalleryPanel"/> class.
	/// </summary>
	static RibbonGalleryPanel()
	{
		FirstRowIndexProperty = AvaloniaProperty.Register<RibbonGalleryPanel, int>(
			nameof(FirstRowIndex),
			defaultValue: 0,
			coerce: OnCoerceFirstRowIndex);
		MaxFirstRowIndexProperty = AvaloniaProperty.Register<RibbonGalleryPanel, int>(nameof(MaxFirstRowIndex));
		Layoutable.AffectsArrange<RibbonGalleryPanel>(FirstRowIndexProperty);
		// Changes to either scroll property refresh the gallery's scroll commands; without a
		// templated gallery they are ignored.
		MaxFirstRowIndexProperty.Changed.AddClassHandler<RibbonGalleryPanel>(
			static (x, e) =>
			{
				var gallery = x.TemplatedParentGallery;
				if (gallery == null)
				{
					return;
				}

				// Update the scroll commands
				gallery.UpdateScrollCommands();
			});
		FirstRowIndexProperty.Changed.AddClassHandler<RibbonGalleryPanel>(
			static (x, e) =>
			{
				var gallery = x.TemplatedParentGallery;
				if (gallery == null)
				{
					return;
				}

				// Update the scroll commands
				gallery.UpdateScrollCommands();
			});
	}
}
