namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

using System;
using System.Collections.Generic;
using System.Linq;
using QuaneniaSoftware.Extensions;
using global::Avalonia;
using global::Avalonia.Controls;

/// <summary>
/// Represents a panel used within an <see cref="InfoBar"/> control.
/// </summary>
public class InfoBarPanel : Panel
{
  /// <summary>
  /// These values are computed in MeasureOverride and read by the arrange methods, so arrange
  /// depends on a preceding measure pass.
  /// </summary>
  private Thickness contentPadding;
  private double closeHorizontalMargin;
  private double closeButtonTopMargin;
  private double iconTopMargin;
  private double preferredItemHeight;
  private double minItemHeight;
  private double textTopMargin;
  private Control? actionPresenter;
  private Control? closeButton;
  private Control? contentPresenter;
  private Control? iconPresenter;
  private Control? messageElement;
  private Control? titleElement;

  /// <summary>
  /// Identifies the <see cref="HorizontalSpacing"/> property.
  /// </summary>
  public static readonly StyledProperty<double> HorizontalSpacingProperty = AvaloniaProperty.Register<InfoBarPanel, double>(
    nameof(HorizontalSpacing),
    10,
    false,
    global::Avalonia.Data.BindingMode.OneWay);

  /// <summary>
  /// Identifies the <see cref="VerticalSpacing"/> property.
  /// </summary>
  public static readonly StyledProperty<double> VerticalSpacingProperty = AvaloniaProperty.Register<InfoBarPanel, double>(
    nameof(VerticalSpacing),
    10,
    false,
    global::Avalonia.Data.BindingMode.OneWay);

  /// <summary>
  /// Initializes the <see cref="InfoBarPanel"/> class.
  /// </summary>
  static InfoBarPanel()
  {
    // Affects the layout
    AffectsMeasure<InfoBarPanel>(
      HorizontalSpacingProperty,
      VerticalSpacingProperty);
  }

  /// <summary>
  /// Gets or sets the horizontal spacing between items in a row.
  /// </summary>
  public double HorizontalSpacing
  {
    get => this.GetValue(HorizontalSpacingProperty);
    set => this.SetValue(HorizontalSpacingProperty, value);
  }

  /// <summary>
  /// Gets or sets the vertical spacing between rows.
  /// </summary>
  public double VerticalSpacing
  {
    get => this.GetValue(VerticalSpacingProperty);
    set => this.SetValue(VerticalSpacingProperty, value);
  }

  /// <summary>
  /// Arranges the content of this panel for a narrow layout.
  /// </summary>
  /// <param name="arrangeSize">The final area within the parent that this panel should use to arrange itself and its its children.</param>
  /// <returns>The actual size that is used after the panel is arranged in layout.</returns>
  private Size ArrangeContentNarrow(Size arrangeSize)
  {
    // Determine the controls to be arranged
    var controls = new Control?[]
    {
      this.titleElement,
      this.messageElement,
      this.actionPresenter,
      this.contentPresenter,
    };
    // The first present element in the order title, message, action, content shares the top row
    // with the icon and close button.
    var firstControl = controls.FirstOrDefault(x => x is not null);

    var firstRowHeight = this.preferredItemHeight;
    var iconMaxWidth = 0d;

    // Arrange the icon presenter, if it exists
    var iconSize = this.iconPresenter?.DesiredSize ?? default;
    if (iconSize.Width > 0)
    {
      var iconX = 0d;
      var iconY = this.iconTopMargin;
      this.iconPresenter!.Arrange(new Rect(iconX, iconY, iconSize.Width, iconSize.Height));
      // The top row grows to fit the icon together with its centering offset.
      firstRowHeight = Math.Max(firstRowHeight, iconSize.Height + this.iconTopMargin);
      iconMaxWidth += iconSize.Width + this.contentPadding.Left;
    }

    // Arrange the close button, if it exists
    var closeButtonSize = this.closeButton?.DesiredSize ?? default;
    var closeWidth = arrangeSize.Width;
    if (closeButtonSize.Width > 0)
    {
      var closeX = arrangeSize.Width - closeButtonSize.Width - this.closeHorizontalMargin;
      var closeY = this.closeButtonTopMargin;
      this.closeButton!.Arrange(new Rect(closeX, closeY, closeButtonSize.Width, closeButtonSize.Height));
      firstRowHeight = Math.Max(firstRowHeight, closeButtonSize.Height + this.closeButtonTopMargin);

      // Reserves the close button width, the right padding and the close margin, the same amounts
      // MeasureContentNarrow subtracts.
      closeWidth -= closeButtonSize.Width + this.contentPadding.Right + this.closeHorizontalMargin;
    }

    // Clamped so a very narrow panel never arranges children with a negative width.
    var itemWidth = Math.Max(0, closeWidth - iconMaxWidth);

    // Arrange the first control in the row that also contains the icon and close button
    if (firstControl is not null)
    {
      var firstDesiredSize = firstControl.DesiredSize;
      var firstControlX = iconMaxWidth;
      // Only text elements get the offset that centers one line of text against the icon and close
      // button.
      var firstControlY = (firstControl == this.titleElement || firstControl == this.messageElement ? this.textTopMargin : 0);

      firstControl.Arrange(new Rect(
        firstControlX, firstControlY,
        itemWidth, firstDesiredSize.Height));

      firstRowHeight = Math.Max(firstRowHeight, firstDesiredSize.Height + firstControlY);
    }

    // Taking off textTopMargin makes the gap below a text first row VerticalSpacing minus that
    // offset.
    var itemVerticalPosition = firstRowHeight + this.VerticalSpacing;
    // Remove the text offset below the first row, if a text element is in it
    if (firstControl == this.titleElement
      || firstControl == this.messageElement)
      itemVerticalPosition -= this.textTopMargin;

    // Arrange the rest of the controls
    foreach (var control in controls)
    {
      if (control is not null && control != firstControl)
      {
        var desiredSize = control.DesiredSize;
        var controlX = iconMaxWidth;
        var controlY = itemVerticalPosition;
        control.Arrange(new Rect(controlX, controlY, itemWidth, desiredSize.Height));
        // Each remaining element stacks below the previous one at the shared item width.
        itemVerticalPosition += desiredSize.Height + this.VerticalSpacing;
      }
    }

    return (arrangeSize);
  }

  /// <summary>
  /// Arranges the content of this panel for a normal layout.
  /// </summary>
  /// <param name="arrangeSize">The final area within the parent that this panel should use to arrange itself and its it children.</param>
  /// <returns>The actual size that is used after the panel is arranged in layout.</returns>
  private Size ArrangeContentNormal(Size arrangeSize)
  {
    var controls = new Control?[]
    {
      this.titleElement,
      this.messageElement,
      this.actionPresenter,
    };

    // Determine the height of the row from all controls within it
    var rowHeight = Math.Max(this.preferredItemHeight, controls
      .Concat(new[] { this.iconPresenter, this.closeButton })
      .Select(x => x?.DesiredSize.Height ?? 0)
      .Max());
    // The last present element stretches to fill the width left before the close button.
    Control? lastVisibleControl = controls.LastOrDefault(x => x is not null);

    // Arrange the icon presenter, if it exists
    var iconPresenterSize = this.iconPresenter?.DesiredSize ?? default;
    var startX = 0d;
    if (iconPresenterSize.Width > 0)
    {
      var iconX = 0d;
      var iconY = (rowHeight - iconPresenterSize.Height) / 2;
      this.iconPresenter!.Arrange(new Rect(iconX, iconY, iconPresenterSize.Width, iconPresenterSize.Height));

      startX += iconPresenterSize.Width + this.contentPadding.Left;
    }

    // Arrange the close button, if it exists
    var closeButtonSize = this.closeButton?.DesiredSize ?? default;
    var availableWidth = arrangeSize.Width;

    if (closeButtonSize.Width > 0)
    {
      var closeX = arrangeSize.Width - closeButtonSize.Width - this.closeHorizontalMargin;
      var closeY = (rowHeight - closeButtonSize.Height) / 2;
      this.closeButton!.Arrange(new Rect(closeX, closeY, closeButtonSize.Width, closeButtonSize.Height));

      // The text area ends at the right padding before the close button; with no close button it
      // runs to the full width.
      availableWidth = closeX - this.contentPadding.Right;
    }

    // Arrange the text and action controls within the row, the last one taking the remaining width
    var itemX = startX;
    foreach (var control in controls)
    {
      if (control is not null)
      {
        var size = control.DesiredSize;
        var itemY = (rowHeight - size.Height) / 2;
        var itemWidth = control == lastVisibleControl
          ? availableWidth - itemX
          : size.Width;
        control.Arrange(new Rect(itemX, itemY, itemWidth, size.Height));
        // No spacing follows the last element, because it already fills the rest of the row.
        itemX += itemWidth + (control == lastVisibleControl ? 0 : this.HorizontalSpacing);
      }
    }

    // Arrange the content presenter below the row, if it exists
    if (this.contentPresenter is not null)
    {
      // The content lines up with the text start and stops at the same right edge as the row.
      var contentWidth = Math.Max(0, availableWidth - startX);
      var contentY = rowHeight + this.VerticalSpacing;
      this.contentPresenter.Arrange(new Rect(startX, contentY, contentWidth, this.contentPresenter.DesiredSize.Height));
    }

    return (arrangeSize);
  }

  /// <summary>
  /// Creates the list of children in the desired display order.
  /// </summary>
  /// <returns>The list of children in the desired display order.</returns>
  private List<Control> CreateChildList()
  {
    // Null each control first, then resolve them to the actual controls
    this.iconPresenter = null;
    this.closeButton = null;
    this.titleElement = null;
    this.messageElement = null;
    this.actionPresenter = null;
    this.contentPresenter = null;
    // Only visible children with a known part name take part in layout; any other child is never
    // measured or arranged. If two children share a name, the later one wins.
    foreach (var visual in this.Children.Where(x => x.IsVisible))
    {
      var controlName = visual.Name;
      if (controlName == "PART_IconPresenter")
        this.iconPresenter = visual;
      else if (controlName == "PART_CloseButton")
        this.closeButton = visual;
      else if (controlName == "PART_TitleElement")
        this.titleElement = visual;
      else if (controlName == "PART_MessageElement")
        this.messageElement = visual;
      else if (controlName == "PART_ActionPresenter")
        this.actionPresenter = visual;
      else if (controlName == "PART_ContentPresenter")
        this.contentPresenter = visual;
    }

    // Display order: icon, close button, title, message, action, content; missing parts are left
    // out.
    return (new Control?[]
      {
        this.iconPresenter,
        this.closeButton,
        this.titleElement,
        this.messageElement,
        this.actionPresenter,
        this.contentPresenter
      }
      .Where(x => x is not null)
      .ToList()!);
  }

  /// <summary>
  /// Gets the associated <see cref="InfoBar"/>.
  /// </summary>
  private InfoBar? InfoBar => this.TemplatedParent as InfoBar;

  /// <summary>
  /// Gets or sets whether the bar is wrapped.
  /// </summary>
  private bool IsWrapped
  {
    // The wrap state lives on the owning InfoBar; without one the getter is false and the setter
    // does nothing, so the normal layout is used.
    get => this.InfoBar?.IsWrapped ?? false;
    set
    {
      if (this.InfoBar is InfoBar owner)
        owner.IsWrapped = value;
    }
  }

  /// <summary>
  /// Measures the content of this panel for a narrow layout.
  /// </summary>
  /// <param name="availableSize">The available size that was given by the layout system.</param>
  /// <returns>The size that was determined by the panel.</returns>
  private Size MeasureContentNarrow(Size availableSize)
  {
    var controls = new Control?[]
    {
      this.titleElement,
      this.messageElement,
      this.actionPresenter,
      this.contentPresenter,
    };
    var firstControl = controls.FirstOrDefault(x => x is not null);
    var firstRowControls = new Control?[]
    {
      this.iconPresenter,
      firstControl,
      this.closeButton,
    };

    // Determine the widths reserved for the icon and close button
    var leftWidth = this.iconPresenter is not null
      ? this.iconPresenter.DesiredSize.Width + this.contentPadding.Left
      : 0d;
    var rightWidth = this.closeButton is not null
      ? this.closeButton.DesiredSize.Width + this.contentPadding.Right + this.closeHorizontalMargin
      : 0d;
    // The stacked elements get the width left between the icon and close button, clamped at zero.
    var itemWidth = (availableSize.Width - leftWidth - rightWidth).ClampToNonnegative();

    // Measure the stacked controls within the remaining width
    foreach (var control in controls)
    {
      // Measured again with unbounded height so text can wrap onto several lines within itemWidth.
      if (control is not null)
        control.Measure(new Size(itemWidth, double.PositiveInfinity));
    }

    // Determine the height of the first row
    var firstRowHeight = this.preferredItemHeight;
    foreach (var control in firstRowControls)
    {
      if (control is not null)
      {
        var topMargin = 0d;
        if (control == this.iconPresenter)
          topMargin = this.iconTopMargin;
        else if (control == this.closeButton)
          topMargin = this.closeButtonTopMargin;
        else if (control == this.titleElement || control == this.messageElement)
          topMargin = this.textTopMargin;

        // Each top-row element counts with its centering offset, so the row fits its
        // lowest-reaching element.
        firstRowHeight = Math.Max(firstRowHeight, control.DesiredSize.Height + topMargin);
      }
    }

    // Add the heights of the controls stacked below the first row
    var otherRowsHeight = 0d;
    foreach (var control in controls)
    {
      // Every element below the top row adds one VerticalSpacing plus its own height.
      if (control is not null && control != firstControl)
        otherRowsHeight += this.VerticalSpacing + control.DesiredSize.Height;
    }

    var totalHeight = firstRowHeight + otherRowsHeight;
    return new Size(leftWidth + itemWidth + rightWidth, totalHeight);
  }

  /// <summary>
  /// Measures the content of this panel for a normal layout.
  /// </summary>
  /// <param name="availableSize">The available size that was given by the layout system.</param>
  /// <returns>The size that was determined by the panel.</returns>
  private Size MeasureContentNormal(Size availableSize)
  {
    var totalWidth = 0d;
    var totalHeight = this.preferredItemHeight;
    var controls = new Control?[]
    {
      this.iconPresenter,
      this.titleElement,
      this.messageElement,
      this.actionPresenter,
      this.closeButton,
    };

    // Sum the widths of the controls in the row
    foreach (var control in controls)
    {
      if (control is not null)
      {
        // Uses the sizes from the unconstrained-width measure in MeasureOverride, so this is the
        // width the row wants, not the width it gets.
        var size = control.DesiredSize;
        totalWidth += size.Width;
        totalHeight = Math.Max(totalHeight, size.Height);
      }
    }

    // Add the margins around the icon and close button
    var contentWidth = availableSize.Width;
    if (this.iconPresenter is not null)
    {
      totalWidth += this.contentPadding.Left;
      contentWidth -= this.iconPresenter.DesiredSize.Width + this.contentPadding.Left;
    }
    if (this.closeButton is not null)
    {
      totalWidth += this.contentPadding.Right + this.closeHorizontalMargin;
      contentWidth -= this.closeButton.DesiredSize.Width + this.contentPadding.Right + this.closeHorizontalMargin;
    }

    // Add the spacing between the text and action controls
    var spacingCount = controls
      .Where(x => x is not null && x != this.iconPresenter && x != this.closeButton)
      .Count() - 1;
    // One gap between each pair of title, message and action; e.g. all three with the default 10
    // adds 20. Clamped so no element gives no gap.
    totalWidth += Math.Max(0, spacingCount) * this.HorizontalSpacing;

    // Measure the content presenter below the row, if it exists
    if (this.contentPresenter is not null)
    {
      // The content presenter is measured against the width left between the icon and close
      // button.
      this.contentPresenter.Measure(new Size(contentWidth.ClampToNonnegative(), double.PositiveInfinity));
      totalHeight += this.VerticalSpacing + this.contentPresenter.DesiredSize.Height;
      totalHeight += this.textTopMargin;
    }

    return new Size(totalWidth, totalHeight);
  }

  /// <summary>
  /// Arranges the content of this panel.
  /// </summary>
  /// <param name="finalSize">The final area within the parent that this panel should use to arrange itself and its children.</param>
  /// <returns>The actual size that is used after the panel is arranged in layout.</returns>
  protected override Size ArrangeOverride(Size finalSize)
  {
    // Re-resolves the parts so arrange sees the same visible children as measure.
    this.CreateChildList();

    return this.IsWrapped
      ? this.ArrangeContentNarrow(finalSize)
      : this.ArrangeContentNormal(finalSize);
  }

  /// <summary>
  /// Measures the control in layout.
  /// </summary>
  /// <param name="availableSize">The available size that was given by the layout system. If the control is inside a panel (for example, a StackPanel), availableSize is set to the remaining size of the panel. You will almost always need to modify the value of this parameter.</param>
  /// <returns>The size that was determined by the control.</returns>
  protected override Size MeasureOverride(Size availableSize)
  {
    // Create the child list
    var children = this.CreateChildList();

    // Get the content padding
    this.contentPadding = this.InfoBar?.Padding ?? default;

    // Calculate the height of a single line of text
    var firstTextControl = this.titleElement ?? this.messageElement;
    this.minItemHeight = 0;
    if (firstTextControl is not null)
    {
      // Unbounded width keeps the text from wrapping, so its height is that of a single line.
      firstTextControl.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
      this.minItemHeight = firstTextControl.DesiredSize.Height;
    }

    children.ForEach(x => x.Measure(availableSize));

    // Determine the preferred height of the first row and the offsets that center its items
    var iconHeight = this.iconPresenter?.DesiredSize.Height ?? 0d;
    var closeButtonHeight = this.closeButton?.DesiredSize.Height ?? 0d;
    this.preferredItemHeight = new double[] { iconHeight, closeButtonHeight, this.minItemHeight }.Max().Round(RoundMode.RoundToEven);
    this.textTopMargin = (this.preferredItemHeight - this.minItemHeight) / 2;
    this.iconTopMargin = (this.preferredItemHeight - iconHeight) / 2;
    this.closeButtonTopMargin = (this.preferredItemHeight - closeButtonHeight) / 2;
    // The close button keeps the same distance from the right edge as its vertical offset plus the
    // top padding.
    this.closeHorizontalMargin = this.closeButtonTopMargin + this.contentPadding.Top;

    // Wrap the content when it doesn't fit within a single row
    var desiredSize = this.MeasureContentNormal(availableSize);
    // Written as a negated "<=" so a NaN width also wraps; an infinite available width never does.
    if (!(desiredSize.Width <= availableSize.Width))
    {
      // Stored here so ArrangeOverride picks the same layout this measure used.
      this.IsWrapped = true;
      return this.MeasureContentNarrow(availableSize);
    }

    this.IsWrapped = false;
    return desiredSize;
  }
}
