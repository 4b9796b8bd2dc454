using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Media;
using System.Collections.Generic;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
    /// <summary>Represents a size selection menu gallery that can be displayed within a menu.</summary>
    [global::Avalonia.Controls.Metadata.TemplatePart("PART_CellHost", typeof(global::Avalonia.Controls.Control))]
    [System.ComponentModel.ToolboxItem(false)]
    public class BarSizeSelectionMenuGallery : BarMenuGallery
    {
        /// <summary>Identifies the <see cref="ColumnCount"/> property.</summary>
        public static readonly StyledProperty<int> ColumnCountProperty =
            AvaloniaProperty.Register<BarSizeSelectionMenuGallery, int>(
            nameof(ColumnCount),
            defaultValue: 10,
            validate: value => value.IsPositive());

        /// <summary>Identifies the <see cref="DefaultHeadingText"/> property.</summary>
        public static readonly StyledProperty<string?> DefaultHeadingTextProperty =
            AvaloniaProperty.Register<BarSizeSelectionMenuGallery, string?>(nameof(DefaultHeadingText));

        /// <summary>Identifies the <see cref="HeadingText"/> property.</summary>
        public static readonly StyledProperty<string?> HeadingTextProperty =
            AvaloniaProperty.Register<BarSizeSelectionMenuGallery, string?>(nameof(HeadingText));

        /// <summary>Identifies the <see cref="SizeHeadingTextFormat"/> property.</summary>
        public static readonly StyledProperty<string?> SizeHeadingTextFormatProperty =
            AvaloniaProperty.Register<BarSizeSelectionMenuGallery, string?>(nameof(SizeHeadingTextFormat));

        /// <summary>Identifies the <see cref="RowCount"/> property.</summary>
        public static readonly StyledProperty<int> RowCountProperty =
            AvaloniaProperty.Register<BarSizeSelectionMenuGallery, int>(
            nameof(RowCount),
            defaultValue: 8,
            validate: value => value.IsPositive());

        private Control? cellHost;
        
        static BarSizeSelectionMenuGallery()
        {
            // Override default property values
            BarGalleryBase.IsSelectionSupportedProperty.OverrideDefaultValue<BarSizeSelectionMenuGallery>(false);
            BarGalleryBase.ItemSpacingProperty.OverrideDefaultValue<BarSizeSelectionMenuGallery>(1d);
            BarGalleryBase.MinItemHeightProperty.OverrideDefaultValue<BarSizeSelectionMenuGallery>(20d);
            BarGalleryBase.MinItemWidthProperty.OverrideDefaultValue<BarSizeSelectionMenuGallery>(20d);
            BarGalleryBase.UseAccentedItemBorderProperty.OverrideDefaultValue<BarSizeSelectionMenuGallery>(true);
            // Both column limits get a coerce callback that ignores the proposed value and returns
            // ColumnCount, so the gallery always lays out exactly ColumnCount cells per row. The
            // metadata default of 10 matches ColumnCount's default.
            BarMenuGallery.MaxColumnCountProperty.OverrideMetadata<BarSizeSelectionMenuGallery>(new StyledPropertyMetadata<int>(10, coerce: CoerceColumnCount));
            BarMenuGallery.MinColumnCountProperty.OverrideMetadata<BarSizeSelectionMenuGallery>(new StyledPropertyMetadata<int>(10, coerce: CoerceColumnCount));

            // Property events
            ColumnCountProperty.Changed.AddClassHandler<BarSizeSelectionMenuGallery>((x, e) => x.OnColumnCountChanged());
            DefaultHeadingTextProperty.Changed.AddClassHandler<BarSizeSelectionMenuGallery>((x, e) => x.OnDefaultHeadingTextChanged());
            RowCountProperty.Changed.AddClassHandler<BarSizeSelectionMenuGallery>((x, e) => x.OnRowCountChanged());
            SizeHeadingTextFormatProperty.Changed.AddClassHandler<BarSizeSelectionMenuGallery>((x, e) => x.OnSizeHeadingTextFormatChanged());
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BarSizeSelectionMenuGallery"/> class.
        /// </summary>
        public BarSizeSelectionMenuGallery()
        {
            // Coercion is forced here so that both limits follow ColumnCount from the start,
            // before any property change has triggered it.
            this.CoerceValue(BarMenuGallery.MinColumnCountProperty);
            this.CoerceValue(BarMenuGallery.MaxColumnCountProperty);
            this.UpdateSelectedSizeHeadingText();
            // Items are generated up front so the gallery is populated even if RowCount and
            // ColumnCount are never set.
            this.GenerateGalleryItems();
        }

        /// <summary>
        /// Gets or sets the cell host.
        /// </summary>
        private Control? CellHost
        {
            get => this.cellHost;
            set
            {
                // The equality check prevents subscribing twice to the same host.
                if (this.cellHost == value)
                    return;

                // The handler is detached from the previous template part so that a discarded host
                // no longer drives the heading.
                if (this.cellHost != null)
                    this.cellHost.PointerExited -= this.OnCellHostPointerExited;
                this.cellHost = value;
                if (this.cellHost != null)
                    this.cellHost.PointerExited += this.OnCellHostPointerExited;
            }
        }

        /// <summary>
        /// Coerces the column count.
        /// </summary>
        /// <param name="b">The instance of the source of the event.</param>
        /// <param name="c">The value that needs coercion.</param>
        /// <returns>The coerced value.</returns>
        private static int CoerceColumnCount(AvaloniaObject b, int c)
        {
            // The proposed value c is ignored. The cast holds because this callback is only
            // attached through metadata overridden for this type.
            return ((BarSizeSelectionMenuGallery)b).ColumnCount;
        }

        /// <summary>
        /// Called when <see cref="ColumnCount"/> has changed.
        /// </summary>
        private void OnColumnCountChanged()
        {
            // The limits derive from ColumnCount, so they are re-coerced before regenerating.
            // Otherwise the old limits would wrap the new items at the wrong width.
            this.CoerceValue(BarMenuGallery.MinColumnCountProperty);
            this.CoerceValue(BarMenuGallery.MaxColumnCountProperty);
            this.GenerateGalleryItems();
        }

        /// <summary>
        /// Called when <see cref="DefaultHeadingText"/> has changed.
        /// </summary>
        private void OnDefaultHeadingTextChanged()
        {
            this.UpdateSelectedSizeHeadingText();
        }

        /// <summary>
        /// Called when the <see cref="CellHost"/> <see cref="Control"/>'s pointer exited.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void OnCellHostPointerExited(object? sender, global::Avalonia.Input.PointerEventArgs e)
        {
            // The heading and highlights are re-derived from the current HighlightedItem. If it is
            // not a Size, the heading falls back to the default and no cell stays lit.
            this.UpdateSelectedSizeHeadingText();
            this.UpdateHighlightedItem();
        }

        /// <summary>
        /// Called when the highlighted item has changed.
        /// </summary>
        protected override void OnHighlightedItemChanged()
        {
            base.OnHighlightedItemChanged();
            // A null highlight leaves the heading and highlighted cells untouched. They are reset
            // only when the pointer leaves the cell host.
            if (this.HighlightedItem == null)
                return;

            this.UpdateSelectedSizeHeadingText();
            this.UpdateHighlightedItem();
        }

        /// <summary>
        /// Called when <see cref="RowCount"/> has changed.
        /// </summary>
        private void OnRowCountChanged()
        {
            this.GenerateGalleryItems();
        }

        /// <summary>
        /// Called when <see cref="SizeHeadingTextFormat"/> has changed.
        /// </summary>
        private void OnSizeHeadingTextFormatChanged()
        {
            this.UpdateSelectedSizeHeadingText();
        }

        /// <summary>
        /// Creates the specified item.
        /// </summary>
        /// <param name="rowIndex">The zero-based index of the row.</param>
        /// <param name="columnIndex">The zero-based index of the column.</param>
        /// <returns>The new item.</returns>
        protected virtual object CreateItem(int rowIndex, int columnIndex)
        {
            // Sizes are 1-based, with Width as the column and Height as the row. For example, row
            // 0, column 2 gives Size(3, 1).
            return new Size(columnIndex + 1, rowIndex + 1);
        }

        /// <summary>
        /// Generates the gallery items.
        /// </summary>
        private void GenerateGalleryItems()
        {
            var rowCount = this.RowCount;
            var columnCount = this.ColumnCount;
            var items = new List<object?>();
            // Items are added row by row, so with the column limits pinned each wrapped row
            // matches one grid row. The defaults give 8 × 10 = 80 items.
            for (int j = 0; j < rowCount; j++)
            {
                for (int i = 0; i < columnCount; i++)
                {
                    items.Add(this.CreateItem(j, i));
                }
            }
            // A new list replaces ItemsSource on every regeneration rather than mutating the
            // existing one.
            this.ItemsSource = items;
        }

        /// <summary>
        /// Updates the highlighted item.
        /// </summary>
        private void UpdateHighlightedItem()
        {
            // The default Size is 0 × 0, and every generated cell is at least 1 × 1, so nothing is
            // lit when no Size is highlighted.
            var selectedSize = default(Size);
            if (this.HighlightedItem is Size highlightedSize)
                selectedSize = highlightedSize;

            BarsHelper.ExecuteOnItemsControlChildren<BarGalleryItem>(this, galleryItem =>
            {
                var dataContext = galleryItem.DataContext;
                if (dataContext is not Size gallerySize)
                    return;
                // This lights the rectangle from the top-left cell to the highlighted one.
                // Highlighting 3 × 2 lights 6 cells. Items whose data is not a Size are skipped,
                // which covers CreateItem overrides returning other types.
                galleryItem.IsHighlighted = (gallerySize.Width <= selectedSize.Width) && (gallerySize.Height <= selectedSize.Height);
            });
        }

        /// <summary>
        /// Updates the heading text for the selected size.
        /// </summary>
        private void UpdateSelectedSizeHeadingText()
        {
            // The heading falls back to DefaultHeadingText, which may be null, when no Size is
            // highlighted or the format is blank.
            if ((this.HighlightedItem is not Size size) ||
                string.IsNullOrWhiteSpace(this.SizeHeadingTextFormat))
            {
                this.HeadingText = this.DefaultHeadingText;
                return;
            }

            // {0} receives the column count and {1} the row count. For example, "{0} x {1}" with
            // Size(3, 2) yields "3 x 2".
            this.HeadingText = string.Format(
                this.SizeHeadingTextFormat,
                size.Width,
                size.Height);
        }

        /// <summary>
        /// Called by the layout system to allow an implementation to apply specific visual states and perform other interactions
        /// irrespective of whether a <see cref="TemplateBinding"/> is used.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);
            this.CellHost = e.NameScope.Get<Control>("PART_CellHost");
        }

        /// <summary>
        /// Gets or sets the column count.
        /// </summary>
        public int ColumnCount
        {
            get => this.GetValue(ColumnCountProperty);
            set => this.SetValue(ColumnCountProperty, value);
        }

        /// <summary>
        /// Gets or sets the default heading text to be displayed at the top of the menu.
        /// </summary>
        /// <value>The heading text to be displayed.</value>
        public string? DefaultHeadingText
        {
            get => this.GetValue(DefaultHeadingTextProperty);
            set => this.SetValue(DefaultHeadingTextProperty, value);
        }

        /// <summary>
        /// Gets the heading text to be displayed at the top of the menu.
        /// </summary>
        /// <value>The heading text to be displayed.</value>
        public string? HeadingText
        {
            get => this.GetValue(HeadingTextProperty);
            // The heading is only ever derived here, so the setter stays private.
            private set => this.SetValue(HeadingTextProperty, value);
        }

        /// <summary>
        /// Gets or sets the row count.
        /// </summary>
        public int RowCount
        {
            get => this.GetValue(RowCountProperty);
            set => this.SetValue(RowCountProperty, value);
        }

        /// <summary>
        /// Gets or sets the format to use for the size-based heading text.
        /// </summary>
        public string? SizeHeadingTextFormat
        {
            get => this.GetValue(SizeHeadingTextFormatProperty);
            set => this.SetValue(SizeHeadingTextFormatProperty, value);
        }
    }
}
