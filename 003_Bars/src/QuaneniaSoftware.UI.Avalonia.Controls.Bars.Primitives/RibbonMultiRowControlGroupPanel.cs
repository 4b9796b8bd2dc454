/*
 * Lays out the children of a ribbon control group in one of three ways: three rows, two rows, or a
 * single stacked row, chosen by the templated parent's layout mode. In the row modes, measure
 * assigns each child a row through a private attached row index, balances the row widths and
 * re-measures star-sized children. Arrange then places children using those same row indices, so a
 * measure pass must come before each arrange. Arrange also records separator rectangles that
 * Render later fills with the owner's separator brush, and reports the arranged width to an
 * enclosing ScrollableOverflowPresenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaneniaSoftware.Extensions;
using Avalonia;
using Avalonia.Media;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	[System.ComponentModel.ToolboxItem(false)]
	public class RibbonMultiRowControlGroupPanel : QuaneniaSoftware.UI.Avalonia.Controls.Primitives.AnimatedPanelBase, QuaneniaSoftware.UI.Avalonia.Controls.Primitives.IRenderingControl
	{
		/// <summary>
		/// Filled during arrange and read by Render. The row modes always replace it with a new
		/// list. Stacking resets it to null and creates it only when a separator line is actually
		/// placed, so Render draws nothing without separators.
		/// </summary>
		private System.Collections.Generic.List<global::Avalonia.Rect> horizontalSeparatorRectangles;
		/// <summary>
		/// Attached row number, defaulting to 0. It is written on children during row-mode measure
		/// and read again in arrange and separator checks. It is never read in stacking mode.
		/// </summary>
		private static readonly global::Avalonia.AttachedProperty<int> RowIndexProperty;

		/// <summary>
		/// Kind of gap before a child. None adds no width. Spacer uses the neighbours' spacer
		/// extents with a minimum of 2. SeparatorLine adds a fixed 5 in the row modes and also
		/// produces a drawn line.
		/// </summary>
		private enum Separator
		{
			None,
			Spacer,
			SeparatorLine
		}

		static RibbonMultiRowControlGroupPanel()
		{
			RowIndexProperty = global::Avalonia.AvaloniaProperty.RegisterAttached<global::Avalonia.Visual, int>("RowIndex", typeof(RibbonMultiRowControlGroupPanel), 0);
		}

		/// <summary>
		/// Null when the panel is not templated by a RibbonMultiRowControlGroup. Layout then falls
		/// back to stacking, and Render draws nothing.
		/// </summary>
		internal RibbonMultiRowControlGroup Owner
		{
			get
			{
				return this.TemplatedParent as RibbonMultiRowControlGroup;
			}
		}

		/// <summary>
		/// Fills each recorded rectangle with the brush and no pen. If no rectangles were recorded
		/// or the owner has no brush, it draws nothing.
		/// </summary>
		void QuaneniaSoftware.UI.Avalonia.Controls.Primitives.IRenderingControl.Render(global::Avalonia.Media.DrawingContext context)
		{
			if (this.horizontalSeparatorRectangles == null)
				return;

			var brush = this.Owner?.SeparatorBrush;
			if (brush == null)
				return;

			foreach (var rect in this.horizontalSeparatorRectangles)
				context.DrawRectangle(brush, null, rect);
		}

		/// <summary>
		/// Works in two passes over the same children. The first pass sums each row's separator
		/// gaps and desired widths, and picks the first child per row that allows star sizing. The
		/// second pass places children left to right within their rows, each vertically centred in
		/// its band. That row's star child absorbs the row's shortfall against the widest row, so
		/// every row ends flush.
		/// </summary>
		private global::Avalonia.Size ArrangeTwoOrThreeRow(global::Avalonia.Size finalSize, System.Collections.Generic.IList<global::Avalonia.Controls.Control> orderedVisibleChildren, double[] rowTops)
		{
			this.horizontalSeparatorRectangles = new System.Collections.Generic.List<global::Avalonia.Rect>();
			var rowExtents = new double[rowTops.Length];
			var preferredStarSizedColumnChild = new ISupportsStarSizing[rowTops.Length];
			// Unlike the callers, this is not rounded up. Children are centred within the exact
			// third, for example (66-4)/3 ≈ 20.67.
			var rowHeight = (finalSize.Height - 4d) / 3d;
			var isThreeRow = rowTops.Length == 3;
			for (var i = 0; i < orderedVisibleChildren.Count; i++)
			{
				var child = orderedVisibleChildren[i];
				var r = GetRowIndex(child);
				var separatorWidth = GetSeparatorWidth(orderedVisibleChildren, i, isThreeRow, out _);
				rowExtents[r] += separatorWidth + child.DesiredSize.Width;
				if (child is ISupportsStarSizing starChild && preferredStarSizedColumnChild[r] == null && starChild.IsStarSizingAllowed)
					preferredStarSizedColumnChild[r] = starChild;
			}

			// The widest row, rounded up, becomes the panel's content width and the target that
			// star-sized children stretch to.
			var maxWidth = Math.Ceiling(rowExtents.Max());
			var rowLefts = new double[rowTops.Length];
			for (var i = 0; i < orderedVisibleChildren.Count; i++)
			{
				var child = orderedVisibleChildren[i];
				var r = GetRowIndex(child);
				var separatorWidth = GetSeparatorWidth(orderedVisibleChildren, i, isThreeRow, out var separator);
				// A 5-wide separator gap holds a 1-wide line at an offset of 2. The line is inset
				// 2 from the row top and is 4 shorter than the row.
				if (separator == Separator.SeparatorLine)
					this.horizontalSeparatorRectangles.Add(new global::Avalonia.Rect(rowLefts[r] + 2d, rowTops[r] + 2d, 1d, Math.Max(0, rowHeight - 4d)));
				rowLefts[r] += separatorWidth;

				var rowTop = Math.Ceiling(rowTops[r] + ((rowHeight - child.DesiredSize.Height) / 2));
				var arrangeRect = new global::Avalonia.Rect(rowLefts[r], rowTop, child.DesiredSize.Width, child.DesiredSize.Height);
				rowLefts[r] += child.DesiredSize.Width;

				// Example: rows of 100 and 80 give the star child of the second row 20 extra
				// width. The row's running left also moves by 20, so later children in that row
				// shift right.
				if (ReferenceEquals(preferredStarSizedColumnChild[r], child))
				{
					var fillBonusColumnWidth = Math.Max(0, maxWidth - rowExtents[r]);
					if (fillBonusColumnWidth > 0)
					{
						arrangeRect = arrangeRect.WithWidth(arrangeRect.Width + fillBonusColumnWidth);
						rowLefts[r] += fillBonusColumnWidth;
					}
				}

				this.ArrangeChildWithAnimation(child, arrangeRect, false);
			}

			return new global::Avalonia.Size(maxWidth, finalSize.Height);
		}

		private global::Avalonia.Size ArrangeThreeRow(global::Avalonia.Size finalSize)
		{
			var orderedVisibleChildren = this.GetOrderedVisibleChildren(true);
			// Example for a height of 66: the row height is ceil(62/3) = 21, and the row tops are
			// 0, Math.Round(22.5) = 22 and 45.
			var rowHeight = Math.Ceiling((finalSize.Height - 4d) / 3d);
			var rowTops = new double[] { 0, Math.Round((finalSize.Height - rowHeight) / 2), Math.Round(finalSize.Height - rowHeight) };
			return this.ArrangeTwoOrThreeRow(finalSize, orderedVisibleChildren, rowTops);
		}

		private global::Avalonia.Size ArrangeTwoRow(global::Avalonia.Size finalSize)
		{
			var orderedVisibleChildren = this.GetOrderedVisibleChildren(false);
			var rowHeight = Math.Ceiling((finalSize.Height - 4d) / 3d);
			// With a height of 66, the row height is 21 and the gap is ceil(8.4) = 9, so the two
			// rows start at 9 and at 66-9-21 = 36.
			var gap = Math.Max(0, Math.Ceiling(rowHeight / 2.5));
			var rowTops = new double[] { Math.Round(gap), Math.Round(finalSize.Height - gap - rowHeight) };
			return this.ArrangeTwoOrThreeRow(finalSize, orderedVisibleChildren, rowTops);
		}

		/// <summary>
		/// Arranges the content of a <see cref="global::Avalonia.Controls.Control"/>.
		/// </summary>
		/// <param name="finalSize">The size that this object should use to arrange its child elements.</param>
		/// <returns>The actual size that is used after the element is arranged in layout.</returns>
		protected override global::Avalonia.Size ArrangeOverride(global::Avalonia.Size finalSize)
		{
			// The modes other than ThreeRow and TwoRow use the stacking arrangement. This matches
			// the dispatch in MeasureOverride.
			var mode = this.GetPanelLayoutMode();
			global::Avalonia.Size arrangedSize;
			switch (mode)
			{
				case RibbonGroupPanelLayoutMode.ThreeRow:
					arrangedSize = this.ArrangeThreeRow(finalSize);
					break;

				case RibbonGroupPanelLayoutMode.TwoRow:
					arrangedSize = this.ArrangeTwoRow(finalSize);
					break;

				default:
					arrangedSize = this.ArrangeStacking(finalSize, mode);
					break;
			}

			// The real content width goes to the overflow presenter. The panel itself reports
			// finalSize, so its width comes from the presenter's handling of ChildExtent.
			var scrollableOverflowPresenter = this.FindAncestorOfType<ScrollableOverflowPresenter>();
			if (scrollableOverflowPresenter != null)
				scrollableOverflowPresenter.ChildExtent = arrangedSize.Width;

			return finalSize;
		}

		private RibbonGroupPanelLayoutMode GetPanelLayoutMode()
		{
			var templatedParent = this.Owner;
			return templatedParent?.PanelLayoutMode ?? RibbonGroupPanelLayoutMode.Stacking;
		}

		private static global::Avalonia.Size[] GetColumnExtents(System.Collections.Generic.IList<global::Avalonia.Controls.Control> orderedVisibleChildren, bool threeRow)
		{
			// The array is indexed directly by row index. Every child must hold 0 or 1 in two-row
			// mode, or 0 to 2 in three-row mode, as DistributeChildrenToRows and the balancing
			// step assign.
			var extents = new global::Avalonia.Size[threeRow ? 3 : 2];

			for (var i = 0; i < orderedVisibleChildren.Count; i++)
			{
				var child = orderedVisibleChildren[i];
				var r = GetRowIndex(child);
				var current = extents[r];
				var separatorWidth = GetSeparatorWidth(orderedVisibleChildren, i, threeRow, out _);
				extents[r] = new global::Avalonia.Size(
					current.Width + separatorWidth + child.DesiredSize.Width,
					Math.Max(current.Height, child.DesiredSize.Height));
			}

			return extents;
		}

		/// <summary>
		/// Example of a Spacer gap: a previous trailing extent of 3 and a leading extent of 4 give
		/// max(2, 4) = 4. A separator line costs a fixed 5.
		/// </summary>
		private static double GetSeparatorWidth(System.Collections.Generic.IList<global::Avalonia.Controls.Control> orderedVisibleChildren, int index, bool isThreeRow, out Separator separatorMode)
		{
			separatorMode = GetSeparator(orderedVisibleChildren, index, isThreeRow);
			switch (separatorMode)
			{
				case Separator.Spacer:
					if (index > 0)
					{
						BarsHelper.GetSpacerExtentAroundChild(orderedVisibleChildren[index - 1], out _, out var previousTrailingSpacerExtent);
						BarsHelper.GetSpacerExtentAroundChild(orderedVisibleChildren[index], out var leadingSpacerExtent, out _);
						return Math.Max(2d, Math.Max(previousTrailingSpacerExtent, leadingSpacerExtent));
					}
					return 0d;

				case Separator.SeparatorLine:
					return 5d;

				default:
					return 0d;
			}
		}

		private static Separator GetSeparator(System.Collections.Generic.IList<global::Avalonia.Controls.Control> orderedVisibleChildren, int index, bool isThreeRow)
		{
			// The first child and any out-of-range index get no separator. This lets callers pass
			// index + 1 past the last child and receive 0.
			if ((0 < index) && (index < orderedVisibleChildren.Count))
			{
				global::Avalonia.Controls.Control? earlierChild = null;
				for (var i = index - 1; (earlierChild == null) && (i >= 0); i--)
				{
					var child = orderedVisibleChildren[i];
					if (child.IsVisible)
						earlierChild = child;
				}

				if (earlierChild != null)
				{
					var laterChild = orderedVisibleChildren[index];
					// A gap exists only when the directly preceding child sits in the same row.
					// The first child of each row therefore gets none.
					if (GetRowIndex(earlierChild) == GetRowIndex(laterChild))
					{
						var previousSupportsSpacer = true;
						var latterSupportsSpacer = true;
						// Children that are not RibbonControlGroup always accept a line. Groups
						// can refuse one entirely or only in the other row mode.
						if (earlierChild is RibbonControlGroup earlierGroupChild)
						{
							previousSupportsSpacer = earlierGroupChild.SeparatorMode switch
							{
								RibbonControlGroupSeparatorMode.Never => false,
								RibbonControlGroupSeparatorMode.MultiRowThreeRowOnly => isThreeRow,
								RibbonControlGroupSeparatorMode.MultiRowTwoRowOnly => !isThreeRow,
								_ => true,
							};
						}

						if (previousSupportsSpacer)
						{
							if (laterChild is RibbonControlGroup laterGroupChild)
							{
								latterSupportsSpacer = laterGroupChild.SeparatorMode switch
								{
									RibbonControlGroupSeparatorMode.Never => false,
									RibbonControlGroupSeparatorMode.MultiRowThreeRowOnly => isThreeRow,
									RibbonControlGroupSeparatorMode.MultiRowTwoRowOnly => !isThreeRow,
									_ => true,
								};
							}
						}

						// A line needs both neighbours to accept it. Otherwise the children are
						// still separated by a Spacer gap.
						if (previousSupportsSpacer && latterSupportsSpacer)
							return Separator.SeparatorLine;
						
						return Separator.Spacer;
					}
				}
			}

			return Separator.None;
		}

		/// <summary>
		/// The resulting order decides which children DistributeChildrenToRows puts at the front
		/// and back. It also decides which neighbours are compared for separators.
		/// </summary>
		private System.Collections.Generic.IList<global::Avalonia.Controls.Control> GetOrderedVisibleChildren(bool threeRow)
		{
			var childCount = this.Children.Count;
			System.Collections.Generic.IList<int>? order = null;
			if (threeRow)
			{
				// Valid, unique indices from the owner's sort order come first, followed by the
				// remaining indices in natural order. With 4 children, [2, 2, 7, 0] yields [2, 0,
				// 1, 3]. The list is therefore a permutation and order[i] is safe for every i.
				order = new System.Collections.Generic.List<int>();
				var preferredOrder = this.Owner?.ThreeRowItemSortOrder;
				if (preferredOrder != null)
				{
					foreach (var i in preferredOrder)
					{
						if ((0 <= i) && (i < childCount) && (!order.Contains(i)))
							order.Add(i);
					}
				}

				for (var i = 0; i < childCount; i++)
				{
					if (!order.Contains(i))
						order.Add(i);
				}
			}

			var orderedVisibleChildren = new System.Collections.Generic.List<global::Avalonia.Controls.Control>(childCount);
			for (var i = 0; i < childCount; i++)
			{
				var childIndex = order != null ? order[i] : i;
				var child = this.Children[childIndex];
				if (child.IsVisible)
					orderedVisibleChildren.Add(child);
			}

			return orderedVisibleChildren;
		}

		/// <summary>
		/// Each RibbonControlGroup neighbour votes true or false, while other controls give no
		/// vote. A false from either side prevents a line. Otherwise at least one true is needed,
		/// so two plain controls get no line. Variant-size modes compare the two neighbours'
		/// variant sizes.
		/// </summary>
		private static Separator GetStackingSeparator(System.Collections.Generic.IList<global::Avalonia.Controls.Control> orderedVisibleChildren, int index)
		{
			if ((0 < index) && (index < orderedVisibleChildren.Count))
			{
				global::Avalonia.Controls.Control? earlierChild = null;
				for (var i = index - 1; (earlierChild == null) && (i >= 0); i--)
				{
					var child = orderedVisibleChildren[i];
					if (child.IsVisible)
						earlierChild = child;
				}

				if (earlierChild != null)
				{
					bool? previousHasSpacer = null;
					bool? latterHasSpacer = null;
					var laterChild = orderedVisibleChildren[index];
					if (earlierChild is RibbonControlGroup earlierGroupChild)
					{
						previousHasSpacer = earlierGroupChild.SeparatorMode switch
						{
							RibbonControlGroupSeparatorMode.Always => true,
							RibbonControlGroupSeparatorMode.StackingNeighborDifferentVariantSize => BarControlService.GetVariantSize(earlierChild) != BarControlService.GetVariantSize(laterChild),
							RibbonControlGroupSeparatorMode.StackingNeighborSameVariantSize => BarControlService.GetVariantSize(earlierChild) == BarControlService.GetVariantSize(laterChild),
							_ => false,
						};
					}

					if (previousHasSpacer != false)
					{
						if (orderedVisibleChildren[index] is RibbonControlGroup laterGroupChild)
						{
							latterHasSpacer = laterGroupChild.SeparatorMode switch
							{
								RibbonControlGroupSeparatorMode.Always => true,
								RibbonControlGroupSeparatorMode.StackingNeighborDifferentVariantSize => BarControlService.GetVariantSize(earlierChild) != BarControlService.GetVariantSize(laterChild),
								RibbonControlGroupSeparatorMode.StackingNeighborSameVariantSize => BarControlService.GetVariantSize(earlierChild) == BarControlService.GetVariantSize(laterChild),
								_ => false,
							};
						}

						if (latterHasSpacer != false)
						{
							if ((previousHasSpacer.GetValueOrDefault() || latterHasSpacer.GetValueOrDefault()))
								return Separator.SeparatorLine;
						}
					}
				}
			}

			return Separator.None;
		}

		private static int GetRowIndex(global::Avalonia.AvaloniaObject obj)
		{
			return obj.GetValue(RowIndexProperty);
		}

		private static void SetRowIndex(global::Avalonia.AvaloniaObject obj, int value)
		{
			obj.SetValue(RowIndexProperty, value);
		}

		/// <summary>
		/// Measures the control.
		/// </summary>
		/// <param name="availableSize">The available size that parent Layoutable can give to the child. Infinity can be specified as a value to indicate that the parent will size to whatever content is available.</param>
		/// <returns>The size that the Layoutable determined it needs during layout, based on its calculations of child object allotted sizes.</returns>
		protected override global::Avalonia.Size MeasureOverride(global::Avalonia.Size availableSize)
		{
			// Each branch must correspond to the one in ArrangeOverride, because arrange relies on
			// row indices and desired sizes set here.
			var mode = this.GetPanelLayoutMode();
			switch (mode)
			{
				case RibbonGroupPanelLayoutMode.ThreeRow:
					return this.MeasureThreeRow(availableSize);
				case RibbonGroupPanelLayoutMode.TwoRow:
					return this.MeasureTwoRow(availableSize);
				default:
					return this.MeasureStacking(availableSize, mode);
			}
		}

		/// <summary>
		/// Measures the stacking content.
		/// </summary>
		/// <param name="availableSize">The available size that parent Layoutable can give to the child. Infinity can be specified as a value to indicate that the parent will size to whatever content is available.</param>
		/// <param name="mode">The current layout mode.</param>
		/// <returns>The size that the Layoutable determined it needs during layout, based on its calculations of child object allotted sizes.</returns>
		private global::Avalonia.Size MeasureStacking(global::Avalonia.Size availableSize, RibbonGroupPanelLayoutMode mode)
		{
			// Only the mode Stacking itself draws separator lines. Other modes that reach this
			// method use plain spacing.
			var width = 0d;
			var height = 0d;
			var measuredChildCount = 0;
			var previousTrailingSpacerExtent = 0d;
			var isStacking = mode == RibbonGroupPanelLayoutMode.Stacking;
			var orderedVisibleChildren = this.Children.Where(e => e.IsVisible).ToList();
			for (var i = 0; i < orderedVisibleChildren.Count; i++)
			{
				var child = orderedVisibleChildren[i];
				// Width is unconstrained so each child reports its natural width at the full
				// available height.
				child.Measure(new global::Avalonia.Size(double.PositiveInfinity, availableSize.Height));
				// Children with zero desired width add no spacing, and they do not replace the
				// previous trailing spacer extent.
				if (child.DesiredSize.Width > 0d)
				{
					BarsHelper.GetSpacerExtentAroundChild(child, out var leadingSpacerExtent, out var trailingSpacerExtent);

					// Spacing between neighbors, wider where a separator line is drawn
					if (measuredChildCount++ > 0)
					{
						// Example: a trailing extent of 3 and a leading extent of 4 give 1 +
						// 2·max(6, 4) = 13 for a line gap, versus 4 for a plain gap.
						if (isStacking && (GetStackingSeparator(orderedVisibleChildren, i) == Separator.SeparatorLine))
							width += 1d + (2 * Math.Max(6d, Math.Max(previousTrailingSpacerExtent, leadingSpacerExtent)));
						else
							width += Math.Max(2d, Math.Max(previousTrailingSpacerExtent, leadingSpacerExtent));
					}

					width += child.DesiredSize.Width;
					height = Math.Max(height, child.DesiredSize.Height);
					previousTrailingSpacerExtent = trailingSpacerExtent;
				}
			}

			width = Math.Ceiling(width);
			return new global::Avalonia.Size(width, height);
		}

		/// <summary>
		/// Arranges the content as <see cref="RibbonGroupPanelLayoutMode.Stacking"/>.
		/// </summary>
		/// <param name="finalSize">The size that this object should use to arrange its child elements.</param>
		/// <param name="mode">The current layout mode.</param>
		/// <returns>The actual size that is used after the element is arranged in layout.</returns>
		private global::Avalonia.Size ArrangeStacking(global::Avalonia.Size finalSize, RibbonGroupPanelLayoutMode mode)
		{
			// The stacking order is the plain child order, ignoring the owner's three-row sort
			// order.
			this.horizontalSeparatorRectangles = null;
			var origin = 0d;
			var arrangedChildCount = 0;
			var previousTrailingSpacerExtent = 0d;
			var isStacking = mode == RibbonGroupPanelLayoutMode.Stacking;
			var orderedVisibleChildren = this.Children.Where(e => e.IsVisible).ToList();
			for (var i = 0; i < orderedVisibleChildren.Count; i++)
			{
				var child = orderedVisibleChildren[i];
				BarsHelper.GetSpacerExtentAroundChild(child, out var leadingSpacerExtent, out var trailingSpacerExtent);

				// Here a zero-width child still counts toward arrangedChildCount and still updates
				// the previous trailing extent. It is only the gap before it that is skipped.
				if ((arrangedChildCount++ > 0) && (child.DesiredSize.Width > 0d))
				{
					if (isStacking && (GetStackingSeparator(orderedVisibleChildren, i) == Separator.SeparatorLine))
					{
						var separatorSpacing = Math.Max(6d, Math.Max(previousTrailingSpacerExtent, leadingSpacerExtent));
						this.horizontalSeparatorRectangles ??= new List<global::Avalonia.Rect>();
						// The line sits in the middle of its 1 + 2·spacing gap. It is inset 7 from
						// the top and bottom, and clamped to a height of 0 for short panels.
						this.horizontalSeparatorRectangles.Add(new global::Avalonia.Rect(origin + separatorSpacing, 7d, 1d, Math.Max(0, finalSize.Height - 14d)));
						origin += 1d + (2 * separatorSpacing);
					}
					else
						origin += Math.Max(2d, Math.Max(previousTrailingSpacerExtent, leadingSpacerExtent));
				}

				// Center vertically
				var top = ((finalSize.Height - child.DesiredSize.Height) / 2d).Round(default(RoundMode));
				var arrangeRect = new global::Avalonia.Rect(origin, top, child.DesiredSize.Width, child.DesiredSize.Height);
				this.ArrangeChildWithAnimation(child, arrangeRect, false);

				origin += child.DesiredSize.Width;
				previousTrailingSpacerExtent = trailingSpacerExtent;
			}

			origin = Math.Ceiling(origin);
			return new global::Avalonia.Size(origin, finalSize.Height);
		}

		/// <summary>
		/// Measures the content.
		/// </summary>
		/// <param name="availableSize">The available size that parent Layoutable can give to the child. Infinity can be specified as a value to indicate that the parent will size to whatever content is available.</param>
		/// <returns>The size that the Layoutable determined it needs during layout, based on its calculations of child object allotted sizes.</returns>
		private global::Avalonia.Size MeasureThreeRow(global::Avalonia.Size availableSize)
		{
			// The children start split between rows 0 and 2, leaving the middle row empty. The
			// children are then moved into row 1 from either side of the boundary.
			var orderedVisibleChildren = this.GetOrderedVisibleChildren(true);
			DistributeChildrenToRows(availableSize, orderedVisibleChildren, 2);
			var columnExtents = GetColumnExtents(orderedVisibleChildren, true);

			// Locate the first child placed in the last row
			var firstLastRowIndex = -1;
			for (var i = 0; i < orderedVisibleChildren.Count; i++)
			{
				if (GetRowIndex(orderedVisibleChildren[i]) > 0)
				{
					firstLastRowIndex = i;
					break;
				}
			}

			// Move children next to the boundary into the middle row while that row stays narrower
			if (firstLastRowIndex != -1)
			{
				// Before moving anything, row 0 holds indices below firstLastRowIndex and row 2
				// holds the rest. The two cursors walk outward from that boundary.
				var before = firstLastRowIndex - 1;
				var after = firstLastRowIndex;
				while ((before >= 0) && (after < orderedVisibleChildren.Count))
				{
					int index;
					// The cursors take from row 0's end while it is the wider outer row, otherwise
					// from row 2's start. Index 0 and the last index are never moved, so both
					// outer rows keep at least one child when they can.
					if ((before > 0) && (columnExtents[0].Width > columnExtents[2].Width))
						index = before--;
					else if (after < orderedVisibleChildren.Count - 1)
						index = after++;
					else
						break;

					var child = orderedVisibleChildren[index];
					var rowIndex = GetRowIndex(child);
					// A move happens only if the source row, minus the child's width, stays wider
					// than the middle row. The first failing child stops the whole loop.
					if ((rowIndex == 0) && (columnExtents[0].Width - child.DesiredSize.Width > columnExtents[1].Width))
					{
						// The child's own leading gap is measured while it is still in row 0. The
						// gap to its right neighbour is measured after the row change, because
						// that neighbour may already have moved to row 1.
						var separatorWidth = GetSeparatorWidth(orderedVisibleChildren, index, true, out _);
						columnExtents[0] = columnExtents[0].WithWidth(columnExtents[0].Width - (child.DesiredSize.Width + separatorWidth));
						SetRowIndex(child, 1);
						var nextSeparatorWidth = GetSeparatorWidth(orderedVisibleChildren, index + 1, true, out _);
						columnExtents[1] = columnExtents[1].WithWidth(columnExtents[1].Width + (child.DesiredSize.Width + nextSeparatorWidth));
					}
					else if ((rowIndex == 2) && (columnExtents[2].Width - child.DesiredSize.Width > columnExtents[1].Width))
					{
						// This mirrors the row-0 case. The gap to the right neighbour leaves row 2
						// with the child, and the child's leading gap is counted once it belongs
						// to row 1.
						var nextSeparatorWidth = GetSeparatorWidth(orderedVisibleChildren, index + 1, true, out _);
						columnExtents[2] = columnExtents[2].WithWidth(columnExtents[2].Width - (child.DesiredSize.Width + nextSeparatorWidth));
						SetRowIndex(child, 1);
						var separatorWidth = GetSeparatorWidth(orderedVisibleChildren, index, true, out _);
						columnExtents[1] = columnExtents[1].WithWidth(columnExtents[1].Width + (child.DesiredSize.Width + separatorWidth));
					}
					else
						break;
				}
			}

			this.StretchStarSizedChildren(availableSize, orderedVisibleChildren, columnExtents);
			// The height is three times the tallest child plus 4. This matches the arrange
			// methods, which derive each row band as (height - 4) / 3.
			return new global::Avalonia.Size(Math.Ceiling(Math.Max(columnExtents[0].Width, Math.Max(columnExtents[1].Width, columnExtents[2].Width))), (Math.Max(Math.Max(columnExtents[0].Height, columnExtents[1].Height), columnExtents[2].Height) * 3) + 4);
		}

		private global::Avalonia.Size MeasureTwoRow(global::Avalonia.Size availableSize)
		{
			var orderedChildren = this.GetOrderedVisibleChildren(false);
			DistributeChildrenToRows(availableSize, orderedChildren, 1);
			var columnExtents = GetColumnExtents(orderedChildren, false);
			this.StretchStarSizedChildren(availableSize, orderedChildren, columnExtents);
			// The two-row mode reserves the same three bands plus 4 as three-row mode. The extra
			// third becomes the gaps above, between and below the rows.
			return new global::Avalonia.Size(Math.Ceiling(Math.Max(columnExtents[0].Width, columnExtents[1].Width)), Math.Max(columnExtents[0].Height, columnExtents[1].Height) * 3 + 4);
		}

		/// <summary>
		/// Every child is reset to either row 0 or the last row here, which clears row-1
		/// assignments from an earlier pass. Separator widths are not considered.
		/// </summary>
		private static global::Avalonia.Size[] DistributeChildrenToRows(global::Avalonia.Size availableSize, System.Collections.Generic.IList<global::Avalonia.Controls.Control> orderedVisibleChildren, int lastRowIndex)
		{
			foreach (var child in orderedVisibleChildren)
				child.Measure(availableSize);

			var rowExtents = new global::Avalonia.Size[lastRowIndex + 1];
			var index = 0;
			var num = orderedVisibleChildren.Count - 1;
			while (index <= num)
			{
				// Ties go to row 0. Example with widths [30, 20, 10, 40]: child 0 goes to row 0,
				// child 3 to the last row, child 1 to row 0 (50 against 40), and child 2 to the
				// last row. Each row stays a contiguous run.
				var flag = rowExtents[0].Width <= rowExtents[lastRowIndex].Width;
				var child = orderedVisibleChildren[flag ? index++ : num--];
				var column = flag ? 0 : lastRowIndex;
				SetRowIndex(child, column);
				rowExtents[column] = new global::Avalonia.Size(rowExtents[column].Width + child.DesiredSize.Width, Math.Max(rowExtents[column].Height, child.DesiredSize.Height));
			}

			return rowExtents;
		}

		private void StretchStarSizedChildren(global::Avalonia.Size finalSize, System.Collections.Generic.IList<global::Avalonia.Controls.Control> orderedVisibleChildren, global::Avalonia.Size[] columnExtents)
		{
			var preferredStarSizedColumnChild = new ISupportsStarSizing[columnExtents.Length];
			for (var i = 0; i < orderedVisibleChildren.Count; i++)
			{
				var child = orderedVisibleChildren[i];
				var r = GetRowIndex(child);
				if (child is ISupportsStarSizing starChild && preferredStarSizedColumnChild[r] == null && starChild.IsStarSizingAllowed)
					preferredStarSizedColumnChild[r] = starChild;
			}

			// The target is the widest row, rounded up, as in ArrangeTwoOrThreeRow. The re-measure
			// below changes DesiredSize but leaves columnExtents unchanged.
			var width = Math.Ceiling(columnExtents.Select(s => s.Width).Max());
			for (var i = 0; i < columnExtents.Length; i++)
			{
				var child = preferredStarSizedColumnChild[i];
				if (child is global::Avalonia.Controls.Control controlChild)
				{
					var fillBonusColumnWidth = Math.Max(0, width - columnExtents[i].Width);
					if (fillBonusColumnWidth > 0)
					{
						// This asks the star child to grow by its row's shortfall at the available
						// height. Arrange then uses the new desired width and adds any remaining
						// gap.
						controlChild.Measure(new global::Avalonia.Size(controlChild.DesiredSize.Width + fillBonusColumnWidth, finalSize.Height));
					}
				}
			}
		}
	}
}
