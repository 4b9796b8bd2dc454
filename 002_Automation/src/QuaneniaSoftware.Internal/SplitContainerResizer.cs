/*
 * Resizes the two elements on either side of a splitter inside a SplitContainerPanel while that
 * splitter is dragged. The first time a limit or slot length is needed, it snapshots both slot
 * lengths and works out how far the splitter may move each way without breaking either element's
 * min or max size. The base class clamps each offset to these limits and passes it to
 * ApplyTranslation, which moves that length from one slot to the other and asks the panel to lay
 * out again. Nothing resets the snapshot, so every offset counts from the drag's starting sizes
 * and each drag needs a new resizer.
 */
namespace QuaneniaSoftware.Internal;

using System;
using Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

internal class SplitContainerResizer : SplitterDragHandlerBase
{
    // Fields
    private readonly Avalonia.Controls.Control elementAfter;
    private readonly Avalonia.Controls.Control elementBefore;
    private readonly SplitContainerPanel panel;
    private double? negativeLimit;
    private double? afterSlotLength;
    private double? beforeSlotLength;
    private double? positiveLimit;

    // Methods
    public SplitContainerResizer(SplitContainerPanel panel, Splitter splitter, bool isSplitterMovable, bool useHostedPopups) : base(splitter, isSplitterMovable, useHostedPopups)
    {
        this.elementBefore = splitter.ElementBefore;
        this.elementAfter = splitter.ElementAfter;
        this.panel = panel ?? throw new ArgumentNullException("panel");
    }

    /// <summary>
    /// Lazy and runs once: a set negativeLimit marks that everything is cached. Example: before is
    /// 200 long with min 50, after is 100 long with min 30 and max 150; negative = min(150, 50) =
    /// 50 and positive = min(70, infinity) = 70.
    /// </summary>
    private void EnsureLimits()
    {
        if (this.negativeLimit.HasValue)
        {
            return;
        }

        // A missing element counts as length 0 through GetValueOrDefault.
        this.beforeSlotLength = this.elementBefore == null ? null : SplitContainerPanel.GetSlotLength(this.elementBefore);
        var beforeLength = this.beforeSlotLength.GetValueOrDefault();
        var beforeMinExtent = 0.0;
        var beforeMaxExtent = double.PositiveInfinity;
        // Only DockedElement contributes min and max sizes, converted through the splitter's
        // GetSizeExtent; any other element may range from 0 to infinity.
        if (this.elementBefore is DockedElement before)
        {
            beforeMinExtent = this.GetSplitter().GetSizeExtent(before.MinSize);
            beforeMaxExtent = this.GetSplitter().GetSizeExtent(before.MaxSize);
        }
        // Math.Max keeps the room at 0 when the current length is already outside the min or max.
        var beforeCanShrink = Math.Max(0.0, beforeLength - beforeMinExtent);
        var beforeCanGrow = Math.Max(0.0, beforeMaxExtent - beforeLength);

        this.afterSlotLength = this.elementAfter == null ? null : SplitContainerPanel.GetSlotLength(this.elementAfter);
        var afterLength = this.afterSlotLength.GetValueOrDefault();
        var afterMinExtent = 0.0;
        var afterMaxExtent = double.PositiveInfinity;
        if (this.elementAfter is DockedElement after)
        {
            afterMinExtent = this.GetSplitter().GetSizeExtent(after.MinSize);
            afterMaxExtent = this.GetSplitter().GetSizeExtent(after.MaxSize);
        }
        var afterCanShrink = Math.Max(0.0, afterLength - afterMinExtent);
        var afterCanGrow = Math.Max(0.0, afterMaxExtent - afterLength);

        // A negative move shrinks the element before and grows the one after, so the smaller of
        // the two allowances bounds it; the positive limit mirrors this.
        this.negativeLimit = Math.Min(beforeCanShrink, afterCanGrow);
        this.positiveLimit = Math.Min(afterCanShrink, beforeCanGrow);
    }

    // Properties
    private double GetAfterSlotLength()
    {
        this.EnsureLimits();
        return this.afterSlotLength.GetValueOrDefault();
    }

    private double GetBeforeSlotLength()
    {
        this.EnsureLimits();
        return this.beforeSlotLength.GetValueOrDefault();
    }

    // Overridden methods

    protected override void ApplyTranslation(double adjustedCanvasOffset)
    {
        // Sizes change only when both neighbours are DockedElement; otherwise the call does
        // nothing.
        if (this.elementBefore is DockedElement && this.elementAfter is DockedElement)
        {
            // The offset is added to the cached starting lengths rather than the current ones, so
            // repeated calls with a growing offset do not compound, and the sum of the two slots
            // stays the same.
            SplitContainerPanel.SetSlotLength(this.elementBefore, this.GetBeforeSlotLength() + adjustedCanvasOffset);
            SplitContainerPanel.SetSlotLength(this.elementAfter, this.GetAfterSlotLength() - adjustedCanvasOffset);
            // The docked sizes are updated before measure and arrange are invalidated, so the next
            // layout pass uses the new slot lengths.
            this.panel.UpdateDockedSizes();
            this.panel.InvalidateMeasure();
            this.panel.InvalidateArrange();
        }
    }
    protected override double GetNegativeLimit()
    {
        this.EnsureLimits();
        return this.negativeLimit.GetValueOrDefault();
    }
    protected override double GetPositiveLimit()
    {
        this.EnsureLimits();
        return this.positiveLimit.GetValueOrDefault();
    }

    public override Avalonia.Controls.Control GetHostElement() => this.panel;
}
