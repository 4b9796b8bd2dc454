using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.VisualTree;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives {

	/// <summary>Represents the items presenter panel for a <see cref="RibbonTabHeaderItemsControl" />.</summary>
	[ToolboxItem(false)]
	public class RibbonTabHeaderItemsControlPanel : Panel, IOrientedElement {

		#region IOrientedElement Members

		/// <summary>
		/// Tab headers are always laid out left to right, whatever the parent's orientation.
		/// </summary>
		Orientation IOrientedElement.Orientation => Orientation.Horizontal;

		#endregion

		#region Properties

		private RibbonTabHeaderItemsControl Owner => this.TemplatedParent as RibbonTabHeaderItemsControl;

		#endregion

		#region Methods

		/// <summary>
		/// Every header gets the same separator opacity, taken from how far the tabs are squeezed.
		/// A header counts as truncated when its desired width is below the preferred width
		/// captured before shrinking.
		/// </summary>
		private static void AdjustOpacity(TabHeaderItemSizeInfos tabHeaderItems, double scrollExtent) {
			var opacity = tabHeaderItems.CalculateOpacity(scrollExtent);
			
			foreach (var tabHeaderItem in tabHeaderItems) {
				tabHeaderItem.TabHeader.SeparatorOpacity = opacity;
				tabHeaderItem.TabHeader.IsContentTruncated = tabHeaderItem.TabHeader.DesiredSize.Width < tabHeaderItem.PreferredWidth;
			}
		}

		/// <summary>
		/// Arranges the content of a <see cref="RibbonTabHeaderItemsControlPanel"/> element.
		/// </summary>
		/// <param name="finalSize">The size that this <see cref="RibbonTabHeaderItemsControlPanel"/> object should use to arrange its child elements.</param>
		/// <returns>
		/// The actual size that is used after the element is arranged in layout.
		/// </returns>
		protected override Size ArrangeOverride(Size finalSize) {
			double offset = 0;

			foreach (var child in this.Children) {
				if (!child.IsVisible)
					continue;

				var measuredBounds = child.DesiredSize;
				// Children are stretched to the full arranged height but never clipped below their
				// measured height.
				child.Arrange(new Rect(offset, 0, measuredBounds.Width, Math.Max(finalSize.Height, measuredBounds.Height)));
				offset += measuredBounds.Width;
			}

			// The presenter receives the total width of the visible children, which can be wider
			// than finalSize when the tabs overflow.
			var scrollableOverflowPresenter = this.FindAncestorOfType<ScrollableOverflowPresenter>();

			if (scrollableOverflowPresenter != null)
				scrollableOverflowPresenter.ChildExtent = offset;

			var owner = this.Owner;
			if (owner != null)
				owner.ArrangeSelectionElement(false);

			return finalSize;
		}

		/// <summary>
		/// Measures the child elements of a <see cref="RibbonTabHeaderItemsControlPanel"/> object using the specified size.
		/// </summary>
		/// <param name="availableSize">The available size to use to measure the child elements.</param>
		/// <returns>The size requested by the <see cref="RibbonTabHeaderItemsControlPanel"/>.</returns>
		protected override Size MeasureOverride(Size availableSize) {
			double totalWidth = 0;
			double totalHeight = 0;
			double otherWidth = 0;

			// Children are measured with unlimited width to get their natural width; the tabs are
			// shrunk later only if the total does not fit.
			var childAvailableSize = new Size(double.PositiveInfinity, availableSize.Height);
			TabHeaderItemSizeInfos tabHeaderItems = new TabHeaderItemSizeInfos();
			
			foreach (var child in this.Children) {
				if (!child.IsVisible)
					continue;

				var tabHeader = child as RibbonTabHeader;
				if (tabHeader != null)
					tabHeaderItems.Add(new TabHeaderItemSizeInfo(tabHeader, childAvailableSize));
				else {
					child.Measure(childAvailableSize);
					otherWidth += child.DesiredSize.Width;
				}

				totalWidth += child.DesiredSize.Width;
				totalHeight = Math.Max(totalHeight, child.DesiredSize.Height);
			}

			// Shrinking happens only for a finite width that the natural total exceeds. If
			// PerformMeasure reports no change, the natural total is kept.
			if (!double.IsPositiveInfinity(availableSize.Width) && totalWidth > availableSize.Width) {
				// Tab headers share the space left over by the other children
				var tabAvailableSize = new Size(Math.Max(0, availableSize.Width - otherWidth), availableSize.Height);
				if (tabHeaderItems.PerformMeasure(tabAvailableSize, out var tabWidth))
					totalWidth = otherWidth + tabWidth;
			}

			// The extent passed on is the width taken by tab headers alone, so non-tab children do
			// not affect the opacity.
			AdjustOpacity(tabHeaderItems, totalWidth - otherWidth);

			return new Size(totalWidth, totalHeight);
		}

		#endregion

		#region Nested Type: TabHeaderItemSizeInfo

		/// <summary>
		/// Holds the widths of one tab header captured when it was first measured at maximum
		/// padding. SelectionWidth is the only value PerformMeasure changes.
		/// </summary>
		private class TabHeaderItemSizeInfo {
			private double currentWidth;
			private double minWidth;
			private double preferredWidth;
			private double selectionWidth;
			private RibbonTabHeader tabHeader;

			/// <summary>
			/// Initializes a new instance of the <see cref="TabHeaderItemSizeInfo"/> class.
			/// </summary>
			public TabHeaderItemSizeInfo(RibbonTabHeader tabHeader, Size availableSize) {
				this.tabHeader = tabHeader ?? throw new ArgumentNullException(nameof(tabHeader));

				// Measuring here sets DesiredSize. That width becomes CurrentWidth, the upper
				// bound for every later reduction.
				tabHeader.MeasureWithHorizontalPadding(availableSize, this.MaxPaddingExtent);
				this.CurrentWidth = tabHeader.DesiredSize.Width;

				var maxMeasurableExtent = Math.Max(0, this.MaxPaddingExtent - this.MinPaddingExtent);
				// Preferred width removes the extra padding from both sides but never goes below
				// MinWidth. Example: min padding 4 and max padding 10 give an extent of 6, so a
				// current width of 100 yields 100 - 12 = 88.
				this.PreferredWidth = Math.Max(tabHeader.MinWidth, this.CurrentWidth - 2 * maxMeasurableExtent);
				this.SelectionWidth = this.PreferredWidth;
				this.MinWidth = tabHeader.MinWidth;
			}

			/// <summary>Gets the maximum measurable padding extent.</summary>
			/// <value>The maximum measurable padding extent.</value>
			public double MaxPaddingExtent => Math.Max(this.MinPaddingExtent + 3, this.TabHeader.MaxPaddingExtent);

			/// <summary>Gets the minimum padding extent.</summary>
			/// <value>The minimum padding extent.</value>
			public double MinPaddingExtent => Math.Max(4, this.TabHeader.MinPaddingExtent);

			/// <summary>Gets the current width.</summary>
			/// <value>The current width.</value>
			public double CurrentWidth {
				get => this.currentWidth;
				private set => this.currentWidth = value;
			}

			/// <summary>Gets the minimum width.</summary>
			/// <value>The minimum width.</value>
			public double MinWidth {
				get => this.minWidth;
				private set => this.minWidth = value;
			}

			/// <summary>Gets the preferred width.</summary>
			/// <value>The preferred width.</value>
			public double PreferredWidth {
				get => this.preferredWidth;
				private set => this.preferredWidth = value;
			}

			/// <summary>Gets or sets the selection width.</summary>
			/// <value>The selection width.</value>
			public double SelectionWidth {
				get => this.selectionWidth;
				set => this.selectionWidth = value;
			}

			/// <summary>Gets the tab header.</summary>
			/// <value>The tab header.</value>
			public RibbonTabHeader TabHeader {
				get => this.tabHeader;
				private set => this.tabHeader = value;
			}
		}

		#endregion

		#region Nested Type: TabHeaderItemSizeInfos

		private class TabHeaderItemSizeInfos : List<TabHeaderItemSizeInfo> {
			#region Methods

			/// <summary>
			/// Gives 1 when the extent is at or below the total minimum width and 0 at or above the
			/// total current width, with a linear value in between. Example: current 300, min 200,
			/// extent 250 gives 0.5. Equal totals or an empty list give 0, which also avoids
			/// dividing by zero.
			/// </summary>
			public double CalculateOpacity(double scrollExtent) {
				double value = 0;
				scrollExtent = Math.Max(0, scrollExtent);
				var totalCurrentWidth = this.TotalCurrentWidth;

				if (scrollExtent < totalCurrentWidth) {
					var totalMinWidth = this.TotalMinWidth;
					if (totalCurrentWidth > totalMinWidth)
						value = Math.Max(0, Math.Min(1, (totalCurrentWidth - scrollExtent) / (totalCurrentWidth - totalMinWidth)));
				}

				return value;
			}

			/// <summary>
			/// Returns false when there are no tabs or nothing needs to shrink; the caller then
			/// keeps the natural width. Stage one narrows content when even the preferred widths do
			/// not fit. Stage two only trims padding.
			/// </summary>
			public bool PerformMeasure(Size availableSize, out double measuredWidth) {
				measuredWidth = 0;

				if (this.Count <= 0)
					return false;

				var excessWidth = this.TotalPreferredWidth - availableSize.Width;
				if (excessWidth > 0) {
					if (this.Count <= 1) {
						// Squeeze in the single tab as large as possible
						var singleWidth = Math.Max(availableSize.Width, this[0].TabHeader.MinWidth);
						measuredWidth += this[0].TabHeader.MeasureWithHorizontalPadding(new Size(singleWidth, availableSize.Height), this[0].MinPaddingExtent).Width;
						return true;
					}

					var comparer = new ReverseSizeInfoComparer();
					while (excessWidth > 0) {
						// Sorting happens again on every pass because the widest tab changes as
						// widths shrink.
						this.Sort(comparer);

						// Stop once the widest tab has reached its minimum width
						if (this[0].SelectionWidth == this[0].MinWidth)
							break;

						// Cuts the widest tab down to the next widest, by at least 1 and never
						// more than the remaining excess. Example: 120 and 100 with excess 30
						// first cut 20; equal widths then lose 1 each in turn.
						var reduction = Math.Min(excessWidth, Math.Max(1, this[0].SelectionWidth - this[1].SelectionWidth));
						// Clamps the cut so SelectionWidth never goes below MinWidth, and counts
						// only the amount actually removed.
						if (reduction >= this[0].SelectionWidth - this[0].MinWidth) {
							reduction = this[0].SelectionWidth - this[0].MinWidth;
							this[0].SelectionWidth = this[0].MinWidth;
						} else
							this[0].SelectionWidth -= reduction;
						excessWidth -= reduction;
					}

					foreach (var tabHeaderItem in this)
						measuredWidth += tabHeaderItem.TabHeader.MeasureWithHorizontalPadding(new Size(tabHeaderItem.SelectionWidth, availableSize.Height), tabHeaderItem.MinPaddingExtent).Width;
					return true;
				}

				// Preferred widths fit here, so only the padding added on top of them has to go.
				excessWidth = this.TotalCurrentWidth - availableSize.Width;
				if (!(excessWidth > 0))
					return false;

				// Shrink the padding of all tabs evenly
				var reductionPerItem = Math.Ceiling(excessWidth / this.Count);
				foreach (var tabHeaderItem in this) {
					var reduction = Math.Min(excessWidth, reductionPerItem);
					excessWidth = Math.Max(0, excessWidth - reduction);

					var width = Math.Max(0, tabHeaderItem.CurrentWidth - reduction);
					// Half of the cut is taken from each side's padding.
					var paddingExtent = Math.Max(0, tabHeaderItem.MaxPaddingExtent - reduction / 2);
					measuredWidth += tabHeaderItem.TabHeader.MeasureWithHorizontalPadding(new Size(width, availableSize.Height), paddingExtent).Width;
				}

				return true;
			}

			public double TotalCurrentWidth => this.Sum(t => t.CurrentWidth);

			public double TotalMinWidth => this.Sum(t => t.MinWidth);

			public double TotalPreferredWidth => this.Sum(t => t.PreferredWidth);

			#endregion
		}

		#endregion

		#region Nested Type: ReverseSizeInfoComparer

		/// <summary>
		/// Orders items by SelectionWidth from widest to narrowest, so index 0 is the tab to shrink
		/// next.
		/// </summary>
		private class ReverseSizeInfoComparer : IComparer<TabHeaderItemSizeInfo> {
			#region Methods

			public int Compare(TabHeaderItemSizeInfo x, TabHeaderItemSizeInfo y) {
				if (x == null) {
					if (y == null)
						return -1;
					else
						return 1;
				} else if (y == null)
					return 0;
				else
					return -1 * x.SelectionWidth.CompareTo(y.SelectionWidth);
			}

			#endregion
		}

		#endregion
	}
}
