using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.Properties.Fundamentals;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Automation;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Metadata;
using System;
using System.Linq;

namespace QuaneniaSoftware.UI.Avalonia.Controls
{
    /// <summary>
    /// Represents a panel for multi-column content.
    /// </summary>
    public class MultiColumnPanel : Panel
    {
        /// <summary>
        /// Identifies the <see cref="CanRemoveEmptyColumns"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> CanRemoveEmptyColumnsProperty
                = AvaloniaProperty.Register<MultiColumnPanel, bool>(nameof(CanRemoveEmptyColumns));

        /// <summary>
        /// Identifies the <see cref="HorizontalSpacing"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<double> HorizontalSpacingProperty
                = AvaloniaProperty.Register<MultiColumnPanel, double>(nameof(HorizontalSpacing));

        /// <summary>
        /// Identifies the <see cref="MinColumnWidth"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<double> MinColumnWidthProperty
            = AvaloniaProperty.Register<MultiColumnPanel, double>(nameof(MinColumnWidth));

        /// <summary>
        /// Identifies the <see cref="MaxColumnCount"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<int> MaxColumnCountProperty
            = AvaloniaProperty.Register<MultiColumnPanel, int>(nameof(MaxColumnCount), 2);

        /// <summary>
        /// Identifies the <see cref="VerticalSpacing"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<double> VerticalSpacingProperty
                = AvaloniaProperty.Register<MultiColumnPanel, double>(nameof(VerticalSpacing));

        /// <summary>
        /// Initializes static members of the <see cref="MultiColumnPanel"/> class.
        /// </summary>
        static MultiColumnPanel()
        {
            // A change to any of these invalidates measure and so re-runs the column count, column
            // widths and spacing on the next layout pass.
            AffectsMeasure<MultiColumnPanel>(
                CanRemoveEmptyColumnsProperty,
                HorizontalSpacingProperty,
                MinColumnWidthProperty,
                MaxColumnCountProperty,
                VerticalSpacingProperty);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiColumnPanel"/> class.
        /// </summary>
        public MultiColumnPanel()
        {
            AssemblyInfo.Instance.ValidateLicense(this);
            // Snaps bounds to device pixels, matching the rounded column offsets computed in
            // ArrangeChildren.
            this.UseLayoutRounding = true;
        }

        /// <summary>
        /// Gets the column count to use for the specified available width and children count.
        /// </summary>
        /// <param name="width">The width available to the panel.</param>
        /// <param name="childrenCount">The number of children in the panel.</param>
        /// <returns>The column count.</returns>
        private int GetColumnCount(double width, int childrenCount)
        {
            var minColumnWidth = this.MinColumnWidth;
            // A MaxColumnCount of zero or less is treated as 1, so GetColumnWidth never divides by
            // zero.
            var maxColumnCount = Math.Max(1, this.MaxColumnCount);
            // Caps the columns at the child count, with no children still giving 1 column.
            // Example: max 4 with 2 children gives 2.
            if (this.CanRemoveEmptyColumns)
                maxColumnCount = Math.Min(maxColumnCount, Math.Max(1, childrenCount));

            // When a column count violates the min column width, use fewer columns
            if (minColumnWidth > 0)
                for (var count = 2; count <= maxColumnCount; count++)
                    if (GetColumnWidth(width, count) < minColumnWidth)
                        return count - 1;

            // Reached when no minimum width is set or every count up to the maximum keeps the
            // minimum. A count of 1 is never tested, so one column is used even when narrower than
            // MinColumnWidth. Example: width 300, spacing 10, minimum 100: 2 columns give 145, 3
            // give 93.3, so 2 is returned.
            return maxColumnCount;
        }

        /// <summary>
        /// Gets the column width to use for the specified available width and column count.
        /// </summary>
        /// <param name="width">The width available to the panel.</param>
        /// <param name="columnCount">The number of columns being arranged.</param>
        /// <returns>The column width.</returns>
        private double GetColumnWidth(double width, int columnCount) => Math.Max(0, (width - ((columnCount - 1) * this.HorizontalSpacing)) / columnCount);

        /// <summary>
        /// Gets the size needed to layout the specified children in the specified configuration.
        /// </summary>
        /// <param name="availableWidth">The width available to the panel.</param>
        /// <param name="children">The children to be measured.</param>
        /// <param name="columnCount">The number of columns to be measured.</param>
        /// <param name="horizontalSpacing">The cell horizontal spacing.</param>
        /// <param name="verticalSpacing">The cell vertical spacing.</param>
        /// <returns>The size.</returns>
        private Size GetMeasuredSizeForColumns(double availableWidth, global::Avalonia.Controls.Controls children, int columnCount, double horizontalSpacing, double verticalSpacing)
        {
            // Children are measured at the column width with unbounded height, so each reports its
            // full wrapped height.
            var columnWidth = this.GetColumnWidth(availableWidth, columnCount);

            // Seeded with MinColumnWidth, so the desired width allows at least that much per
            // column.
            var maxWidth = this.MinColumnWidth;
            var totalHeight = 0d;
            foreach (var control in children)
            {
                control.Measure(new Size(columnWidth, double.PositiveInfinity));

                maxWidth = Math.Max(maxWidth, control.DesiredSize.Width);
                totalHeight += control.DesiredSize.Height;
            }

            // Uses the widest child rather than the column width, so the result can differ from
            // availableWidth. Example: widest child 120, 3 columns, spacing 10 gives 380.
            var width = (maxWidth * columnCount) + (horizontalSpacing * Math.Max(0, columnCount - 1));
            // Single-column height stacks every child with one gap between each pair. Example:
            // heights 40, 60, 50 and spacing 10 give 170.
            var height = totalHeight + (verticalSpacing * (children.Count - 1));

            // Distribute the children across the columns and use the tallest column
            if (columnCount > 1)
            {
                height = 0d;
                // The total including one gap per child is split evenly, with a floor of 1.
                // Example: heights 40, 60, 50, spacing 10 and 2 columns give (150 + 30) / 2 = 90.
                var targetColumnHeight = Math.Max(1d, (totalHeight + (verticalSpacing * children.Count)) / columnCount);
                var columnIndex = 0;
                var columnHeight = 0d;
                for (var index = 0; index < children.Count; index++)
                {
                    var control = children[index];

                    // Start a new column
                    var isNewColumn = (columnHeight >= targetColumnHeight)
                        || ((index > 0) && (columnIndex < columnCount - 1) && (index == children.Count - 1));
                    // A column breaks once it reaches the target. It also breaks before the last
                    // child whenever a later column is still free, so two or more children always
                    // span at least two columns. In the example above, the third child starts
                    // column 2, and the height is max(110, 50) = 110.
                    if (isNewColumn)
                    {
                        // Each child adds a trailing gap, which is removed before the column
                        // height is compared.
                        height = Math.Max(height, Math.Max(0d, columnHeight - verticalSpacing));
                        // On the last column the break only records the height; the remaining
                        // children keep accumulating there.
                        if (columnIndex < columnCount - 1)
                        {
                            columnIndex++;
                            columnHeight = 0d;
                        }
                    }

                    columnHeight += control.DesiredSize.Height + verticalSpacing;
                }
                // The final column never hits a break, so its height is taken here.
                height = Math.Max(height, Math.Max(0d, columnHeight - verticalSpacing));
            }

            return new Size(width, height);
        }

        /// <summary>
        /// Arranges the layout of the items in various columns in the specified available size.
        /// </summary>
        /// <param name="availableSize">The available size that the items in the panel should arrange themselves actively.</param>
        /// <param name="children">The items in the panel to be arranged.</param>
        /// <param name="columnCount">The number of columns in which to arrange the items.</param>
        /// <param name="horizontalSpacing">The cell horizontal spacing.</param>
        /// <param name="verticalSpacing">The cell vertical spacing.</param>
        /// <param name="childBounds">A <see cref="Rect"/> array that receives the arranged bounds for each child.  It must have the same number of elements as the children Controls collection.</param>
        /// <returns>The column count used.</returns>
        private int ArrangeChildren(Size availableSize, global::Avalonia.Controls.Controls children, int columnCount, double horizontalSpacing, double verticalSpacing, Rect[]? childBounds)
        {
            var columnWidth = this.GetColumnWidth(availableSize.Width, columnCount);

            var currentColumn = 0;
            double columnHeight = 0;
            int columnCountUsed = 1;
            // Greedy fill: a child moves to the next column only when the current column already
            // holds something and adding the child would exceed availableSize.Height. An oversized
            // child therefore sits alone in its column, and the last column takes all remaining
            // children even if they overflow.
            for (var index = 0; index < children.Count; index++)
            {
                var control = children[index];

                // Start a new column
                if ((currentColumn < columnCount - 1) && columnHeight.IsGreaterThan(0))
                    if ((columnHeight + control.DesiredSize.Height).IsGreaterThan(availableSize.Height))
                    {
                        columnCountUsed++;
                        currentColumn++;
                        columnHeight = 0;
                    }

                // The last column is aligned to the right edge, while the others start at rounded
                // multiples of column width plus spacing. Example: width 100, spacing 5 and 3
                // columns give width 30 and lefts 0, 35 and 70.
                var left = ((currentColumn == columnCount - 1) ?
                    availableSize.Width - columnWidth :
                    Math.Round((double)currentColumn * (columnWidth + horizontalSpacing), MidpointRounding.AwayFromZero));

                // With a null array this pass only counts columns, as MeasureOverride uses it. The
                // top includes the gaps already added to columnHeight.
                childBounds?.SetValue(new Rect(left, columnHeight, columnWidth, control.DesiredSize.Height), index);

                columnHeight += control.DesiredSize.Height + verticalSpacing;
            }

            // Counts only columns that received children, and is at least 1 even with no children.
            return columnCountUsed;
        }

        /// <summary>
        /// Provides the behavior for the Arrange pass of Avalonia layout. Classes can override this method to define their own Arrange pass behavior.
        /// </summary>
        /// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
        /// <returns>The actual size that is used after the element is arranged in layout.</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var children = this.Children;
            var columnCount = this.GetColumnCount(finalSize.Width, children.Count);

            var horizontalSpacing = this.HorizontalSpacing;
            var verticalSpacing = this.VerticalSpacing;

            // One slot per child, filled by index, so bounds[i] belongs to children[i].
            var bounds = new Rect[children.Count];

            // Need to do a first pass for arrangement just to get the count of the number of columns being utilized so that the actual final calculation below is done right
            var columnCountUsed = this.ArrangeChildren(finalSize, children, columnCount, horizontalSpacing, verticalSpacing, bounds);
            // The second pass overwrites every slot using fewer, wider columns, so the unused
            // columns do not leave blank space.
            if (this.CanRemoveEmptyColumns && (columnCountUsed < columnCount))
                this.ArrangeChildren(finalSize, children, columnCountUsed, horizontalSpacing, verticalSpacing, bounds);

            // Arranging only after the final pass means no child is given a bound from the
            // discarded first pass.
            for (var index = 0; index < children.Count; index++)
                children[index].Arrange(bounds[index]);

            // The panel always takes the full final size, whatever the content needs.
            return finalSize;
        }

        /// <summary>
        /// Gets or sets a value indicating whether columns should be removed when not filled with content.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if columns should be removed when not filled with content; otherwise, <see langword="false"/>.
        /// The default is <see langword="false"/>.
        /// </value>
        public bool CanRemoveEmptyColumns
        {
            get => this.GetValue(CanRemoveEmptyColumnsProperty);
            set => this.SetValue(CanRemoveEmptyColumnsProperty, value);
        }

        /// <summary>
        /// Gets or sets the horizontal amount of white space between each cell.
        /// </summary>
        /// <value>
        /// A <see cref="double"/> value that is greater than or equal to 0.0.
        /// The default is 0.0.
        /// </value>
        public double HorizontalSpacing
        {
            get => this.GetValue(HorizontalSpacingProperty);
            set => this.SetValue(HorizontalSpacingProperty, value);
        }

        /// <summary>
        /// Gets or sets the minimum width of each column.
        /// </summary>
        /// <value>
        /// A <see cref="double"/> value that specifies the minimum width of a column.
        /// The default is 0.0.
        /// </value>
        public double MinColumnWidth
        {
            get => this.GetValue(MinColumnWidthProperty);
            set => this.SetValue(MinColumnWidthProperty, value);
        }

        /// <summary>
        /// Gets or sets the maximum number of columns the panel will use.
        /// </summary>
        /// <value>
        /// An <see cref="Int32"/> value that is greater than or equal to 1.
        /// The default is 2.
        /// </value>
        public int MaxColumnCount
        {
            get => this.GetValue(MaxColumnCountProperty);
            set => this.SetValue(MaxColumnCountProperty, value);
        }

        /// <summary>
        /// Returns the desired size to use for the panel using the specified available size.
        /// </summary>
        /// <param name="availableSize">The available size that the parent can give to the child. A child can request a larger space than what is available; the provided size might be accommodated if scrolling or other resize behavior is possible in that particular container.</param>
        /// <returns>The desired size to use for the panel.</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            var children = this.Children;
            // Uses the same column-count rule as ArrangeOverride, so the measure and arrange
            // passes start from the same count.
            var columnCount = this.GetColumnCount(availableSize.Width, children.Count);

            var horizontalSpacing = this.HorizontalSpacing;
            var verticalSpacing = this.VerticalSpacing;

            // Get the size based upon what the panel would use without removing columns that aren't in use
            var size = this.GetMeasuredSizeForColumns(availableSize.Width, children, columnCount, horizontalSpacing, verticalSpacing);
            if (this.CanRemoveEmptyColumns)
            {
                // Simulates arrange at the measured height, without a bounds array, to learn how
                // many columns the greedy fill really uses. The children were just measured, so
                // their DesiredSize is current.
                var columnCountUsed = this.ArrangeChildren(new Size(availableSize.Width, size.Height), children, columnCount, horizontalSpacing, verticalSpacing, null);
                // Remeasures at the smaller count, so the desired size reflects the wider columns
                // and the children are measured at the new width.
                if (columnCountUsed < columnCount)
                    size = this.GetMeasuredSizeForColumns(availableSize.Width, children, columnCountUsed, horizontalSpacing, verticalSpacing);
            }

            return size;
        }

        /// <summary>
        /// Gets or sets the vertical amount of white space between each cell.
        /// </summary>
        /// <value>
        /// A <see cref="double"/> value that is greater than or equal to 0.0.
        /// The default is 0.0.
        /// </value>
        public double VerticalSpacing
        {
            get => this.GetValue(VerticalSpacingProperty);
            set => this.SetValue(VerticalSpacingProperty, value);
        }
    }
}
