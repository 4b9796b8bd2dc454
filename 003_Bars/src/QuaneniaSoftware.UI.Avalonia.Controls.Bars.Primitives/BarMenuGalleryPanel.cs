/*
 * Lays out the visible children of a BarMenuGallery either as one stacked column or as a grid of
 * equal-sized cells, where full-width menu-style items split the grid into bands. Measure works
 * out a shared cell size into __itemSize and a column count, and multi-column arrange reuses that
 * cell size, so measure must run before arrange. Arrange records where group dividers go in
 * __rowDividerTops, and Render draws them as one-pixel lines in the gallery's border brush.
 * Spacing, padding and column limits come from the nearest BarMenuGallery ancestor, with defaults
 * when there is none.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents a panel that arranges the items of a <see cref="BarMenuGallery"/> in columns.
/// </summary>
[global::System.ComponentModel.ToolboxItem(false)]
public class BarMenuGalleryPanel : Panel, IRenderingControl
{
	/// <summary>
	/// Shared cell size for regular items, written by whichever measure pass ran last; only
	/// ArrangeAsMultiColumn reads it.
	/// </summary>
	private Size __itemSize;
	/// <summary>
	/// Null when there are no dividers; each arrange pass clears it before rebuilding it.
	/// </summary>
	private List<double>? __rowDividerTops;

	/// <summary>
	/// Draws a 1-pixel-high bar across the full width at each recorded top; nothing is drawn
	/// without dividers or without a gallery border brush.
	/// </summary>
	void IRenderingControl.Render(DrawingContext context)
	{
		if (__rowDividerTops != null &&
			this.OwnerGallery?.BorderBrush is { } borderBrush)
		{
			foreach (var y in __rowDividerTops)
				context.DrawRectangle(borderBrush, null, new Rect(0, y, Bounds.Width, 1));
		}
	}

	// Methods

	private Size ArrangeAsMultiColumn(Size finalSize)
	{
		var itemSpacing = this.ItemSpacing;
		var padding = this.Padding(itemSpacing);
		var items = Children.Where(c => c.IsVisible).ToArray();
		// A leading menu-style item sits flush at the top, matching MeasureAsMultiColumn, which
		// leaves out the top padding in that case.
		var isFirstItemMenuItem = IsMenuItemLayoutNeeded(GetLayoutBehavior(items.FirstOrDefault()));

		double x = padding.Left;
		double y = isFirstItemMenuItem ? 0 : padding.Top;
		// Fits the first cell, then counts how many more spacing-plus-cell steps fit. For example,
		// width 200, padding 4 per side, cell 40 and spacing 4 give (200-4-40-4)/44 = 3.45,
		// truncated to 3, so 4 columns. A zero cell width gives one column.
		var columnCount = 1 + (__itemSize.Width > 0
			? (int)(Math.Max(0, Math.Ceiling(finalSize.Width) - padding.Left - __itemSize.Width - padding.Right) / (itemSpacing + __itemSize.Width))
			: 0);
		// The column count comes from the final width here, not from the count chosen during
		// measure.
		columnCount = Math.Min(columnCount, this.MaxColumnCount);

		__rowDividerTops = null;
		var groupItemCount = 0;
		var rowItemCount = 0;
		var previousItemBehavior = default(BarGalleryItemLayoutBehavior?);
		foreach (var item in items)
		{
			var itemBehavior = GetLayoutBehavior(item);

			// Add extra spacing where the layout switches between menu items and regular items
			if (LayoutChanged(previousItemBehavior, itemBehavior))
				y += itemSpacing;
			previousItemBehavior = itemBehavior;

			// Menu-style items span the whole width from x 0, ignoring horizontal padding.
			// Resetting the row count makes the next regular item start a fresh row.
			if (IsMenuItemLayoutNeeded(itemBehavior))
			{
				// Complete any row of regular items
				if (rowItemCount > 0)
					y += __itemSize.Height;

				// Render divider above each group after the first
				if (item is GroupItem && groupItemCount++ > 0)
				{
					(__rowDividerTops ??= []).Add(y + 1);
					// The 3-pixel gap holds the divider drawn at y + 1, with one pixel free on
					// each side; MeasureAsMultiColumn reserves the same 3.
					y += 3;
				}

				item.Arrange(new Rect(0, y, finalSize.Width, item.DesiredSize.Height));
				rowItemCount = 0;
				x = padding.Left;
				y += item.DesiredSize.Height;
				continue;
			}

			// Wrap to the next row if needed
			if (rowItemCount++ > 0 && (columnCount == 1 || rowItemCount % columnCount == 1))
			{
				// rowItemCount was already incremented in the test, so with 3 columns the 4th and
				// 7th items wrap (4 % 3 == 1). One column needs its own check because n % 1 is
				// always 0.
				x = padding.Left;
				// The gap before a new row depends on the item that starts it.
				y += __itemSize.Height + PreviousItemGroupStartOffset(item, itemSpacing);
			}

			// Spacing goes only between cells in a row, not before the first one.
			if (x > padding.Left)
				x += itemSpacing;

			item.Arrange(new Rect(x, y, __itemSize.Width, __itemSize.Height));

			x += __itemSize.Width;
		}

		return finalSize;
	}

	/// <summary>
	/// Stacks every visible child at the full inner width with its desired height, following the
	/// same steps as MeasureAsSingleColumn.
	/// </summary>
	private Size ArrangeAsSingleColumn(Size finalSize)
	{
		var itemSpacing = this.ItemSpacing;
		var padding = this.Padding(itemSpacing);
		double y = padding.Top;

		__rowDividerTops = null;
		var groupItemCount = 0;
		var itemCount = 0;
		foreach (var item in Children.Where(c => c.IsVisible))
		{
			var itemBehavior = GetLayoutBehavior(item);
			// IsMenuItemAppearanceNeeded is the negation of IsMenuItemLayoutNeeded, so spacing is
			// added only before later items that do not need menu-item layout.
			if (itemCount++ > 0 && IsMenuItemAppearanceNeeded(itemBehavior))
				y += itemSpacing;

			if (item is GroupItem && groupItemCount++ > 0)
			{
				(__rowDividerTops ??= []).Add(y + 1);
				y += 3;
			}

			var height = item.DesiredSize.Height;
			// The width is clamped at 0 when the padding is wider than the final size.
			item.Arrange(new Rect(padding.Left, y, Math.Max(0, finalSize.Width - padding.Left - padding.Right), height));
			y += height;
		}

		return finalSize;
	}

	private Size MeasureAsMultiColumn(Size constraint)
	{
		var barMenuGallery = this.OwnerGallery;
		var itemWidth = Math.Max(0, barMenuGallery?.MinItemWidth ?? 0);
		var itemHeight = Math.Max(0, barMenuGallery?.MinItemHeight ?? 0);
		var menuItemWidth = 0d;
		var itemSpacing = this.ItemSpacing;
		var padding = this.Padding(itemSpacing);
		var rowItemCount = 0;
		var maxRowItemCount = 0;
		var items = Children.Where(c => c.IsVisible).ToArray();

		// Measure items
		foreach (var item in items)
		{
			// Menu-style items get the available width. Regular items are measured unconstrained,
			// so their natural size sets the shared cell. Sizes are rounded away from zero.
			if (IsMenuItemLayoutNeeded(GetLayoutBehavior(item)))
			{
				item.Measure(new Size(constraint.Width, double.PositiveInfinity));
				menuItemWidth = Math.Max(menuItemWidth, Math.Round(item.DesiredSize.Width, MidpointRounding.AwayFromZero));
				// Tracks the longest run of regular items between menu items; runs of 2 and 5 give
				// 5, which later caps the column count.
				maxRowItemCount = Math.Max(maxRowItemCount, rowItemCount);
				rowItemCount = 0;
			}
			else
			{
				item.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
				itemWidth = Math.Max(itemWidth, Math.Round(item.DesiredSize.Width, MidpointRounding.AwayFromZero));
				itemHeight = Math.Max(itemHeight, Math.Round(item.DesiredSize.Height, MidpointRounding.AwayFromZero));
				rowItemCount++;
			}
		}

		// Cells are never narrower than 16.
		itemWidth = Math.Max(16, itemWidth);
		__itemSize = new Size(itemWidth, itemHeight);
		maxRowItemCount = Math.Max(maxRowItemCount, rowItemCount);

		var columnCount = this.CalculateColumnCount(constraint, maxRowItemCount, itemWidth, itemSpacing);
		// For example, padding 4 per side, 3 columns of 40 and spacing 4 give 4+120+8+4 = 136. A
		// wider menu item widens the panel instead.
		var width = Math.Round(Math.Max(padding.Left + columnCount * itemWidth + Math.Max(0, columnCount - 1) * itemSpacing + padding.Right, menuItemWidth), MidpointRounding.AwayFromZero);

		// Let a resizable host know the minimum width
		if (double.IsPositiveInfinity(constraint.Width) && this.FindAncestorOfType<BarMenuGalleryResizablePanel>() is { } resizablePanel)
			resizablePanel.MinimumMeasureWidth = Math.Max(resizablePanel.MinimumMeasureWidth, width);

		// Calculate height
		var height = 0d;
		// This pass repeats the y steps of ArrangeAsMultiColumn, so the two must change together
		// or the measured height will not match the arranged positions.
		var groupItemCount = 0;
		rowItemCount = 0;
		var previousItemBehavior = default(BarGalleryItemLayoutBehavior?);
		foreach (var item in items)
		{
			var itemBehavior = GetLayoutBehavior(item);
			if (LayoutChanged(previousItemBehavior, itemBehavior))
				height += itemSpacing;
			previousItemBehavior = itemBehavior;

			if (IsMenuItemLayoutNeeded(itemBehavior))
			{
				if (rowItemCount > 0)
					height += itemHeight;
				if (item is GroupItem && groupItemCount++ > 0)
					height += 3;
				rowItemCount = 0;
				height += Math.Round(item.DesiredSize.Height, MidpointRounding.AwayFromZero);
			}
			else if (rowItemCount++ > 0 && (columnCount == 1 || rowItemCount % columnCount == 1))
			{
				// Starting a row adds the height of the row just completed plus the gap set by the
				// item that starts the new row.
				height += PreviousItemGroupStartOffset(item, itemSpacing) + itemHeight;
			}
		}
		// Counts the last row, which may be partly filled.
		if (rowItemCount > 0)
			height += itemHeight;
		height = Math.Round(height, MidpointRounding.AwayFromZero);

		// Omit padding next to leading and trailing menu items
		var isFirstItemMenuItem = IsMenuItemLayoutNeeded(GetLayoutBehavior(items.FirstOrDefault()));
		var isLastItemMenuItem = IsMenuItemLayoutNeeded(GetLayoutBehavior(items.LastOrDefault()));
		height += (isFirstItemMenuItem ? 0 : padding.Top) + (isLastItemMenuItem ? 0 : padding.Bottom);

		// Constrain to available space if needed
		if (!double.IsPositiveInfinity(constraint.Width))
			width = Math.Min(constraint.Width, width);
		if (!double.IsPositiveInfinity(constraint.Height))
			height = Math.Min(constraint.Height, height);

		return new(width, height);
	}

	/// <summary>
	/// Measures each child with the whole constraint, using the same spacing and divider steps as
	/// ArrangeAsSingleColumn. The width is the widest child plus horizontal padding.
	/// </summary>
	private Size MeasureAsSingleColumn(Size constraint)
	{
		var barMenuGallery = this.OwnerGallery;
		var itemWidth = Math.Max(0, barMenuGallery?.MinItemWidth ?? 0);
		var itemHeight = Math.Max(0, barMenuGallery?.MinItemHeight ?? 0);
		var itemSpacing = this.ItemSpacing;
		var padding = this.Padding(itemSpacing);

		var x = default(double);
		var y = default(double);
		var groupItemCount = 0;
		var itemCount = 0;
		foreach (var item in Children.Where(c => c.IsVisible))
		{
			var itemBehavior = GetLayoutBehavior(item);
			if (itemCount++ > 0 && IsMenuItemAppearanceNeeded(itemBehavior))
				y += itemSpacing;

			if (item is GroupItem && groupItemCount++ > 0)
				y += 3;

			item.Measure(constraint);

			var itemSize = item.DesiredSize;
			itemWidth = Math.Max(itemWidth, Math.Round(itemSize.Width, MidpointRounding.AwayFromZero));
			itemHeight = Math.Max(itemHeight, Math.Round(itemSize.Height, MidpointRounding.AwayFromZero));
			x = Math.Max(x, itemSize.Width);
			y += itemSize.Height;
		}
		__itemSize = new Size(itemWidth, itemHeight);

		x = Math.Round(padding.Left + x + padding.Right, MidpointRounding.AwayFromZero);
		y = Math.Round(padding.Top + y + padding.Bottom, MidpointRounding.AwayFromZero);

		// Constrain to available space if needed
		if (!double.IsPositiveInfinity(constraint.Width))
			x = Math.Min(constraint.Width, x);
		if (!double.IsPositiveInfinity(constraint.Height))
			y = Math.Min(constraint.Height, y);

		return new(x, y);
	}

	/// <summary>
	/// maxColumnCount here is the longest run of regular items. With a finite width, the count is
	/// how many cells fit: width 136, spacing 4 and cell 40 give 140/44, truncated to 3.
	/// </summary>
	private int CalculateColumnCount(Size size, int maxColumnCount, double itemWidth, double spacing)
	{
		var result = double.IsPositiveInfinity(size.Width) ? this.MinColumnCount : maxColumnCount;

		// Determine if wrapping is possible
		if (!double.IsPositiveInfinity(size.Width))
		{
			result = Math.Min(result, (int)((size.Width + spacing) / (itemWidth + spacing)));
		}
		else
		{
			// With an unbounded width, the count starts at MinColumnCount and is raised to fill
			// the gallery's minimum width, but never past the longest run. A null minimum fails
			// the > 0 test.
			var galleryMinWidth = this.OwnerGallery?.GetResolvedGalleryMinWidth();
			if (galleryMinWidth > 0)
				result = Math.Max(result, (int)((galleryMinWidth.Value + spacing) / (itemWidth + spacing)));
			result = Math.Min(result, maxColumnCount);
		}

		// The final clamp lets MinColumnCount win over a short row run.
		result = Math.Max(this.MinColumnCount, Math.Min(result, this.MaxColumnCount));

		return result;
	}

	/// <summary>
	/// GroupItem children without their own behavior use menu-item layout. All other non-gallery
	/// controls use the default behavior.
	/// </summary>
	private static BarGalleryItemLayoutBehavior GetLayoutBehavior(Control? control)
	{
		if (control is BarGalleryItem barGalleryItem)
			return barGalleryItem.LayoutBehavior;

		return control is GroupItem
			? BarGalleryItemLayoutBehavior.MenuItem
			: BarGalleryItemLayoutBehavior.Default;
	}

	/// <summary>
	/// Each side is at least itemSpacing. With UseMenuItemIndent, left and right are zero so items
	/// reach the edges.
	/// </summary>
	private Thickness Padding(double itemSpacing)
	{
		var barMenuGallery = this.OwnerGallery;
		var padding = barMenuGallery?.Padding ?? default;
		var useMenuItemIndent = barMenuGallery?.UseMenuItemIndent ?? false;

		return new(
			Math.Max(0, useMenuItemIndent ? 0 : Math.Max(itemSpacing, padding.Left)),
			Math.Max(0, Math.Max(itemSpacing, padding.Top)),
			Math.Max(0, useMenuItemIndent ? 0 : Math.Max(itemSpacing, padding.Right)),
			Math.Max(0, Math.Max(itemSpacing, padding.Bottom)));
	}

	/// <summary>
	/// Gets the extra vertical offset placed before the specified control when it starts a new row.
	/// </summary>
	private static double PreviousItemGroupStartOffset(Control control, double itemSpacing)
	{
		// With spacing 4, Default gives 4, GroupStart gives 12 and any other behavior gives 0.
		// Non-gallery controls count as Default.
		var behavior = control is BarGalleryItem barGalleryItem
			? barGalleryItem.LayoutBehavior
			: BarGalleryItemLayoutBehavior.Default;

		return behavior == BarGalleryItemLayoutBehavior.Default
			? itemSpacing
			: behavior == BarGalleryItemLayoutBehavior.GroupStart
				? itemSpacing * 3
				: 0;
	}

	private bool IsMenuItemAppearanceNeeded(BarGalleryItemLayoutBehavior behavior)
		=> !IsMenuItemLayoutNeeded(behavior);

	/// <summary>
	/// True for MenuItem behavior, or for every behavior when the gallery sets
	/// UseMenuItemAppearance. That flag turns all items into full-width rows.
	/// </summary>
	private bool IsMenuItemLayoutNeeded(BarGalleryItemLayoutBehavior behavior)
	{
		if (behavior == BarGalleryItemLayoutBehavior.MenuItem)
			return true;

		var barMenuGallery = this.OwnerGallery;
		if (barMenuGallery == null || !barMenuGallery.UseMenuItemAppearance)
			return false;

		return true;
	}

	/// <summary>
	/// Always false for the first item, which has no previous behavior, so no spacing is added
	/// before it.
	/// </summary>
	private bool LayoutChanged(BarGalleryItemLayoutBehavior? previousBehavior, BarGalleryItemLayoutBehavior currentBehavior)
	{
		if (previousBehavior != null)
		{
			var wasLastMenuItem = IsMenuItemLayoutNeeded(previousBehavior.Value);
			var isCurrentMenuItem = IsMenuItemLayoutNeeded(currentBehavior);
			return wasLastMenuItem != isCurrentMenuItem;
		}

		return false;
	}

	// Properties

	private double ItemSpacing => Math.Max(0, this.OwnerGallery?.ItemSpacing ?? 0);

	/// <summary>
	/// Never below MinColumnCount, and unbounded when there is no gallery.
	/// </summary>
	private int MaxColumnCount => Math.Max(this.MinColumnCount, this.OwnerGallery?.MaxColumnCount ?? int.MaxValue);

	private int MinColumnCount => Math.Max(1, this.OwnerGallery?.MinColumnCount ?? 1);

	/// <summary>
	/// Looked up on every access, and null when the panel has no BarMenuGallery ancestor.
	/// </summary>
	private BarMenuGallery? OwnerGallery => this.FindAncestorOfType<BarMenuGallery>();

	/// <summary>
	/// Selects the single-column path for both measure and arrange.
	/// </summary>
	private bool IsSingleColumn => this.MaxColumnCount == 1;

	/// <summary>
	/// Arranges the child controls.
	/// </summary>
	/// <param name="finalSize">The final size available to the control.</param>
	/// <returns>The size used.</returns>
	protected override Size ArrangeOverride(Size finalSize)
		=> this.IsSingleColumn
			? this.ArrangeAsSingleColumn(finalSize)
			: this.ArrangeAsMultiColumn(finalSize);

	/// <summary>
	/// Gets the layout space needed for the control.
	/// </summary>
	/// <param name="constraint">The available size.</param>
	/// <returns>The layout space needed.</returns>
	protected override Size MeasureOverride(Size constraint)
	{
		var barMenuGallery = this.OwnerGallery;
		// Unless the gallery has a requested size, the width is treated as unbounded. Column
		// choice then follows MinColumnCount and the gallery minimum width, and the width is
		// reported to any resizable host.
		if (barMenuGallery == null || !barMenuGallery.HasRequestedSize)
			constraint = constraint.WithWidth(double.PositiveInfinity);

		var result = this.IsSingleColumn
			? this.MeasureAsSingleColumn(constraint)
			: this.MeasureAsMultiColumn(constraint);

		return result;
	}
}
