using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents a panel for laying out the content of a <see cref="RibbonControlGroup"/>.
/// </summary>
[ToolboxItem(false)]
public class RibbonControlGroupPanel : AnimatedPanelBase, IOrientedElement {
	/// <summary>
	/// Header bounds per visible child from the last vertical arrange, indexed in visible order.
	/// </summary>
	private Rect[]? itemPositions;

	/// <summary>
	/// Identifies the <see cref="Orientation"/> property.
	/// </summary>
	public static readonly StyledProperty<Orientation> OrientationProperty;

	/// <summary>
	/// Performs a custom arrange of children.
	/// </summary>
	/// <param name="finalSize">The final size of the panel.</param>
	/// <returns>The final size of the panel.</returns>
	private Size ArrangeHorizontal(Size finalSize) {
		// Determine the total width of visible children and locate the first star-sizing child
		var totalWidth = 0.0;
		var index = 0;
		var previousSpacingAfterExtent = 0.0;
		ISupportsStarSizing? starSizingChild = null;
		// The gap between neighbours is the larger of the previous after-spacer and the next
		// before-spacer, but at least 2. For example, 6 and 3 give 6, and 0 and 0 give 2. This
		// total must match the measure pass so the star-sizing child receives the correct leftover
		// width.
		foreach (var child in base.Children) {
			// Ignore invisible
			if (!child.IsVisible)
				continue;

			BarsHelper.GetSpacerExtentAroundChild(child, out var spacingBeforeExtent, out var spacingAfterExtent);
			if (index++ > 0)
				totalWidth += Math.Max(2, Math.Max(previousSpacingAfterExtent, spacingBeforeExtent));
			totalWidth += child.DesiredSize.Width;
			previousSpacingAfterExtent = spacingAfterExtent;

			// Only the first visible child that allows star sizing gets the leftover width.
			if ((child is ISupportsStarSizing ss) && ss.IsStarSizingAllowed && (starSizingChild is null))
				starSizingChild = ss;
		}

		// Arrange children
		var x = 0.0;
		index = 0;
		previousSpacingAfterExtent = 0.0;
		foreach (var child in base.Children) {
			if (child.IsVisible) {
				BarsHelper.GetSpacerExtentAroundChild(child, out var spacingBeforeExtent, out var spacingAfterExtent);
				if (index++ > 0)
					x += Math.Max(2, Math.Max(previousSpacingAfterExtent, spacingBeforeExtent));

				// The child is centred vertically and its offset rounded. For example, height 66
				// and child 22 give y 22.
				var childBounds = new Rect(x, ((finalSize.Height - child.DesiredSize.Height) / 2d).Round(), child.DesiredSize.Width, child.DesiredSize.Height);
				if (child == starSizingChild) {
					// When the children already exceed the final width, the star-sizing child
					// keeps its desired width.
					var remainingWidth = Math.Max(0, finalSize.Width - totalWidth);
					if (remainingWidth > 0)
						childBounds = childBounds.WithWidth(childBounds.Width + remainingWidth);
				}
				ArrangeChildWithAnimation(child, childBounds, false);

				x += childBounds.Width;
				previousSpacingAfterExtent = spacingAfterExtent;
			}

			// This runs for invisible children too, so headers placed by a vertical arrange
			// collapse to zero bounds.
			SetExternalHeaderPresenterFiltered(child, default);
		}

		return finalSize;
	}

	/// <summary>
	/// Performs a custom arrange of children.
	/// </summary>
	/// <param name="finalSize">The final size of the panel.</param>
	/// <returns>The final size of the panel.</returns>
	private Size ArrangeVertical(Size finalSize) {
		var largestTopHeaderHeight = GetHeightOfLargestHeader();

		// Items fill columns of three rows, top to bottom. There is always at least one column,
		// even with no items. For example, 7 items give (7 - 1) / 3 + 1 = 3 columns.
		const Int32 rows = 3;
		var itemCount = base.Children.Where(e => e.IsVisible).Count();
		itemPositions = new Rect[itemCount];

		// Determine the column sizes and the header width of each item
		var currentRow = 0;
		var headerWidths = new Double[itemCount];
		var columnSizes = new Size[Math.Max(0, itemCount - 1) / rows + 1];
		foreach (var child in base.Children) {
			// Ignore invisible
			if (!child.IsVisible)
				continue;

			var columnIndex = currentRow / rows;
			var columnSize = columnSizes[columnIndex];
			// Every child that has a header uses the largest header width, so all headers line up
			// in one column.
			var headerWidth = GetExternalHeaderPresenterVirtualWidth(child) > 0 ? largestTopHeaderHeight : 0;
			headerWidths[currentRow] = headerWidth;
			columnSize = columnSize.WithWidth(Math.Max(columnSize.Width, headerWidth + child.DesiredSize.Width));
			// A gap of 2 is added only between rows, not above the first.
			if (columnSize.Height > 0)
				columnSize = columnSize.WithHeight(columnSize.Height + 2);
			columnSize = columnSize.WithHeight(columnSize.Height + child.DesiredSize.Height);
			columnSizes[columnIndex] = columnSize;
			++currentRow;
		}
		var totalWidth = columnSizes.Sum(s => s.Width) + (columnSizes.Length - 1) * 2;

		// Arrange children
		var subHeight = (finalSize.Height - 4) / rows;
		var rowYPositions = new[] { 0.0, Math.Round((finalSize.Height - subHeight) / 2d), Math.Round(finalSize.Height - subHeight) };
		var horizontalAlignment = Owner?.HorizontalContentAlignment ?? HorizontalAlignment.Left;
		var columnX = 0.0;
		var previousColumnIndex = 0;
		currentRow = 0;
		foreach (var child in base.Children) {
			// Hide headers of invisible
			if (!child.IsVisible) {
				SetExternalHeaderPresenterFiltered(child, default);
				continue;
			}

			var columnIndex = currentRow / rows;
			// Entering a new column advances past the previous column's width plus a gap of 2.
			if (columnIndex != previousColumnIndex) {
				columnX += columnSizes[previousColumnIndex].Width + 2;
				previousColumnIndex = columnIndex;
			}

			var headerWidth = headerWidths[currentRow];
			// currentRow - columnIndex * rows is the row within the column, 0 to 2. The child is
			// centred in its slot and rounded up.
			var y = Math.Ceiling(rowYPositions[currentRow - columnIndex * rows] + (subHeight - child.DesiredSize.Height) / 2d);
			var childBounds = new Rect(columnX + headerWidth, y, child.DesiredSize.Width, child.DesiredSize.Height);
			var availableWidth = columnSizes[columnIndex].Width - headerWidth;
			// Alignment applies within the column width minus the header. Left needs no
			// adjustment.
			switch (horizontalAlignment) {
				case HorizontalAlignment.Stretch:
					childBounds = childBounds.WithWidth(availableWidth);
					break;
				case HorizontalAlignment.Center:
					childBounds = childBounds.WithX(childBounds.X + Math.Floor((availableWidth - childBounds.Width) / 2d));
					break;
				case HorizontalAlignment.Right:
					childBounds = childBounds.WithX(childBounds.X + (availableWidth - childBounds.Width));
					break;
			}
			ArrangeChildWithAnimation(child, childBounds, false);

			// The header occupies the left part of the row, with the header width and the child's
			// height.
			itemPositions[currentRow] = new Rect(columnX, y, headerWidth, child.DesiredSize.Height);
			SetExternalHeaderPresenterFiltered(child, itemPositions[currentRow]);
			++currentRow;
		}

		return new Size(totalWidth, finalSize.Height);
	}

	/// <summary>
	/// Returns the height of the largest header in the children.
	/// </summary>
	/// <returns>The height of the largest header in the children.</returns>
	private Double GetHeightOfLargestHeader() {
		var result = 0.0;
		foreach (var child in base.Children) {
			result = Math.Max(result, GetExternalHeaderPresenterVirtualWidth(child));
		}

		return result;
	}

	/// <summary>
	/// Returns the header's extent.
	/// </summary>
	/// <param name="element">The element.</param>
	/// <returns>The header's extent.</returns>
	private static double GetExternalHeaderPresenterVirtualWidth(Control element) {
		// Invisible children report no header width, even when they have a presenter.
		if (element.IsVisible) {
			var externalHeaderPresenter = ExternalHeaderPresenter.GetExternalHeaderPresenter(element);
			return externalHeaderPresenter?.DesiredSize.Width ?? 0;
		}

		return 0;
	}

	/// <summary>
	/// Initializes the orientation.
	/// </summary>
	private void InitializeOrientation() {
		Orientation = Owner?.Orientation ?? Orientation.Horizontal;
	}

	/// <summary>
	/// Measures the layout for horizontal orientation.
	/// </summary>
	/// <param name="availableSize">The available size that was given by the layout system.</param>
	/// <returns>The desired size of the panel's children.</returns>
	private Size MeasureHorizontal(Size availableSize) {
		double x, y;
		var index = 0;
		var previousSpacingAfterExtent = 0.0;
		bool? hasSpacingBeforeFirst = null;
		var hasSpacingAfterLast = false;
		Control? starSizingChild = null;

		// Measure children, deferring the first star-sizing child
		x = 0;
		y = 0;
		foreach (var child in base.Children) {
			// Ignore invisible
			if (!child.IsVisible)
				continue;

			// The first star-sizing child is measured last with the remaining width. Until then it
			// contributes spacing but no width.
			if ((starSizingChild is null) && (child is ISupportsStarSizing ss) && ss.IsStarSizingAllowed)
				starSizingChild = child;
			else
				child.Measure(new Size(Double.PositiveInfinity, availableSize.Height));

			BarsHelper.GetSpacerExtentAroundChild(child, out var spacerBeforeExtent, out var spacerAfterExtent);
			// ??= keeps only the first visible child's before-spacer. hasSpacingAfterLast is
			// overwritten each time, so it ends with the last child's value.
			hasSpacingBeforeFirst ??= (spacerBeforeExtent > 0);
			hasSpacingAfterLast = (spacerAfterExtent > 0);

			if (index++ > 0)
				x += Math.Max(2, Math.Max(previousSpacingAfterExtent, spacerBeforeExtent));
			if (starSizingChild != child)
				x += child.DesiredSize.Width;
			if (starSizingChild != child)
				y = Math.Max(y, child.DesiredSize.Height);

			previousSpacingAfterExtent = spacerAfterExtent;
		}

		// Give the star-sizing child the remaining width
		if (starSizingChild is not null) {
			// For example, available 300 and x 220 give the star-sizing child 80.
			starSizingChild.Measure(new Size(Math.Max(0, availableSize.Width - x), availableSize.Height));
			x += starSizingChild.DesiredSize.Width;
			y = Math.Max(y, starSizingChild.DesiredSize.Height);
		}

		if (Owner is not null) {
			var suggestion = default(PanelSpacingSuggestion);
			if (hasSpacingBeforeFirst == true)
				suggestion |= PanelSpacingSuggestion.BeforeFirst;
			if (hasSpacingAfterLast)
				suggestion |= PanelSpacingSuggestion.AfterLast;
			// The suggestion is written even when no flag is set, which replaces an earlier
			// suggestion.
			BarControlService.SetPanelSpacingSuggestion(Owner, suggestion);
		}

		return new Size(x, y);
	}

	/// <summary>
	/// Measures the layout for vertical orientation.
	/// </summary>
	/// <param name="availableSize">The available size that was given by the layout system.</param>
	/// <returns>The desired size of the panel's children.</returns>
	private Size MeasureVertical(Size availableSize) {
		// Measure the external header presenters of visible children
		FixupVisibleChildrenWithNoHeaderPresenter();

		// Header presenters must be measured before this, because it reads their DesiredSize.
		var largestTopHeaderHeight = GetHeightOfLargestHeader();

		const Int32 rows = 3;
		var itemCount = base.Children.Where(e => e.IsVisible).Count();
		var currentRow = 0;
		var columnSizes = new Size[Math.Max(0, itemCount - 1) / rows + 1];
		var maxChildHeight = 0.0;
		foreach (var child in base.Children) {
			// Ignore invisible
			if (!child.IsVisible)
				continue;

			child.Measure(new Size(Double.PositiveInfinity, availableSize.Height));
			var columnIndex = currentRow / rows;
			var columnSize = columnSizes[columnIndex];
			var headerWidth = GetExternalHeaderPresenterVirtualWidth(child) > 0 ? largestTopHeaderHeight : 0;
			columnSize = columnSize.WithWidth(Math.Max(columnSize.Width, headerWidth + child.DesiredSize.Width));
			if (columnSize.Height > 0)
				columnSize = columnSize.WithHeight(columnSize.Height + 2);
			columnSize = columnSize.WithHeight(columnSize.Height + child.DesiredSize.Height);
			columnSizes[columnIndex] = columnSize;
			maxChildHeight = Math.Max(maxChildHeight, child.DesiredSize.Height);
			++currentRow;
		}

		var totalWidth = columnSizes.Sum(s => s.Width) + (columnSizes.Length - 1) * 2;
		var totalHeight = columnSizes.Max(s => s.Height);
		// A single column reserves room for its empty rows. For example, one item of height 22
		// gives 22 + 2 * (2 + 22) = 70.
		if (columnSizes.Length == 1) {
			// Reserve space for any unused rows
			var remainingRows = rows - currentRow;
			if (remainingRows > 0) {
				totalHeight += remainingRows * (2 + maxChildHeight);
			}
		}
		// The vertical layout clears the suggestion that the horizontal path sets.
		ClearValue(BarControlService.PanelSpacingSuggestionProperty);

		return new Size(totalWidth, totalHeight);
	}
	/// <summary>
	/// Gets the owner. 
	/// </summary>
	internal RibbonControlGroup? Owner => TemplatedParent as RibbonControlGroup;
	private Ribbon? Ribbon => BarsHelper.GetRootBarControlVisualAncestor(Owner) as Ribbon;

	/// <summary>
	/// Positions the header.
	/// </summary>
	/// <param name="element">The element.</param>
	/// <param name="bounds">The bounds.</param>
	private static void SetExternalHeaderPresenterFiltered(Control element, Rect bounds) {
		// A default Rect collapses the header to zero size at the origin.
		if (ExternalHeaderPresenter.GetExternalHeaderPresenter(element) is {} externalHeaderPresenter) {
			Canvas.SetLeft(externalHeaderPresenter, bounds.X);
			Canvas.SetTop(externalHeaderPresenter, bounds.Y);
			externalHeaderPresenter.SetRequestedSize(bounds.Size);
		}
	}

	/// <summary>
	/// Gets a value indicating whether this element is in a vertical orientation.
	/// </summary>
	private Boolean IsVerticalOrientation => (Orientation == Orientation.Vertical) && (itemPositions?.Length > 0);

	/// <summary>
	/// Measures the external header presenters of visible children.
	/// </summary>
	private void FixupVisibleChildrenWithNoHeaderPresenter() {
		foreach (var child in base.Children) {
			// Ignore invisible
			if (!child.IsVisible)
				continue;

			var headerPresenter = ExternalHeaderPresenter.GetExternalHeaderPresenter(child);
			if (headerPresenter is null)
				continue;

			headerPresenter.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
		}
	}

	/// <summary>
	/// Performs a custom arrange of children.
	/// </summary>
	/// <param name="finalSize">The final size of the panel.</param>
	/// <returns>The final size of the panel.</returns>
	protected override Size ArrangeOverride(Size finalSize) {
		// Arrange follows the orientation chosen during the last measure, which is the only place
		// it is refreshed.
		if (Orientation == Orientation.Horizontal)
			ArrangeHorizontal(finalSize);
		else
			ArrangeVertical(finalSize);
		return finalSize;
	}

	/// <summary>
	/// Measures the panel.
	/// </summary>
	/// <param name="availableSize">The size available to the panel.</param>
	/// <returns>The desired size of the panel.</returns>
	protected override Size MeasureOverride(Size availableSize) {
		// The orientation is re-read from the owner on every measure. Without an owner, it is
		// horizontal.
		InitializeOrientation();

		if (Orientation == Orientation.Horizontal)
			return MeasureHorizontal(availableSize);
		return MeasureVertical(availableSize);
	}

	/// <summary>
	/// Gets the orientation.  
	/// </summary>
	public Orientation Orientation {
		get => GetValue(OrientationProperty);
		private set => SetValue(OrientationProperty, value);
	}

	/// <summary>
	/// Initializes static members of the <see cref="RibbonControlGroupPanel"/> class.
	/// </summary>
	/// <remarks>For more information see the <a href="https://csharp.net-informations.com/statements/static-constructor.htm">Static Constructor (C#)</a> documentation.</remarks>
	static RibbonControlGroupPanel() {
		OrientationProperty = AvaloniaProperty.Register<RibbonControlGroupPanel, Orientation>("Orientation", Orientation.Horizontal);
	}
}
