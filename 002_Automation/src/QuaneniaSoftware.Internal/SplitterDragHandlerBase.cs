/*
 * Runs a splitter drag: BeginDrag records the start position along the splitter's axis,
 * ApplyDragDelta handles each pointer move, and EndDrag commits the final position. Each offset is
 * rounded and clamped to limits supplied by the subclass. It is then either applied to real sizes
 * through ApplyTranslation, when the splitter is movable or the drag is ending, or shown only as
 * the splitter's TranslationOffset. When the splitter is not movable and hosted popups are off,
 * the visual offset goes to a highlighted preview copy of the splitter in a popup. startLocation
 * and lastOffset carry state between calls, so BeginDrag must come first.
 */
namespace QuaneniaSoftware.Internal;

using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

internal abstract class SplitterDragHandlerBase : ManipulationBase
{
    private double lastOffset;
    private double startLocation;
    private readonly bool isSplitterMovable;
    private DockedPopupWindow? popup;
    private SplitContainerSplitter? previewSplitter;
    private readonly Splitter splitter;
    private readonly bool useHostedPopups;

    protected SplitterDragHandlerBase(Splitter splitter, bool isSplitterMovable, bool useHostedPopups)
    {
        this.splitter = splitter ?? throw new ArgumentNullException("splitter");
        this.isSplitterMovable = isSplitterMovable;
        this.useHostedPopups = useHostedPopups;
    }

    /// <summary>
    /// Moves pass resizeSplitter as false, so a non-movable splitter only updates its visual offset
    /// until EndDrag.
    /// </summary>
    public void ApplyDragDelta(Point clientPosition) => this.UpdateOffset(clientPosition, false);
    protected abstract void ApplyTranslation(double adjustedCanvasOffset);

    protected Splitter GetSplitter() => this.splitter;

    public void BeginDrag(Point canvasPosition)
    {
        this.startLocation = this.GetSplitter().GetLocationExtent(canvasPosition);
        this.GetSplitter().CanVisuallyTranslate = this.isSplitterMovable || this.UseHostedPopups;
        // Highlighting is used only in the hosted, non-movable case; in the non-hosted,
        // non-movable case the preview copy, created already highlighted, shows the drag instead.
        this.GetSplitter().IsHighlighted = !this.isSplitterMovable && this.UseHostedPopups;
        if (this.isSplitterMovable || this.UseHostedPopups)
        {
            return;
        }
        this.ShowPreview();
    }

    public void EndDrag(Point canvasPosition)
    {
        if (!this.isSplitterMovable && !this.UseHostedPopups)
        {
            this.HidePreview();
        }
        // The visual flags are reset before the final offset is applied.
        this.GetSplitter().CanVisuallyTranslate = true;
        this.GetSplitter().IsHighlighted = false;
        // resizeSplitter true skips the unchanged-offset check and always calls ApplyTranslation,
        // so the final position is committed even if the pointer did not move since the last
        // update.
        this.UpdateOffset(canvasPosition, true);
        // Once sizes are committed, the visual offset is cleared so the splitter is not displaced
        // twice.
        this.GetSplitter().TranslationOffset = 0.0;
    }

    private void UpdateOffset(Point canvasPosition, bool resizeSplitter)
    {
        // Example: start at 100 and pointer at 137.6 give a rounded offset of 38.
        var roundedCanvasOffset = Math.Round(this.GetSplitter().GetLocationExtent(canvasPosition) - this.startLocation);
        if (!resizeSplitter && roundedCanvasOffset == this.lastOffset)
        {
            return; // we don't need to update the splitter adorner, it already represents the correct offset
        }
        this.ApplyOffset(roundedCanvasOffset, resizeSplitter);
        this.lastOffset = roundedCanvasOffset;
    }

    private void ApplyOffset(double adjustedCanvasOffset, bool resizeSplitter)
    {
        // Example: an offset of 38 with a positive limit of 20 becomes 20, and -80 with a negative
        // limit of 50 becomes -50; zero passes through unchanged.
        if (adjustedCanvasOffset > 0)
        {
            adjustedCanvasOffset = Math.Min(adjustedCanvasOffset, this.GetPositiveLimit() /* available to grow */);
        }
        else if (adjustedCanvasOffset < 0)
        {
            adjustedCanvasOffset = -Math.Min(Math.Abs(adjustedCanvasOffset), this.GetNegativeLimit() /* available to shrink */);
        }

        // Real resizing resets TranslationOffset to 0, because the layout itself then shows the
        // move.
        if (this.isSplitterMovable || resizeSplitter)
        {
            this.GetSplitter().TranslationOffset = 0.0;
            this.ApplyTranslation(adjustedCanvasOffset);
        }
        else
        {
            this.GetSplitter().TranslationOffset = adjustedCanvasOffset;
            this.UpdatePreviewTransform();
        }
    }
    protected abstract double GetNegativeLimit();
    protected abstract double GetPositiveLimit();

    public abstract Avalonia.Controls.Control GetHostElement();

    protected bool UseHostedPopups => this.useHostedPopups;

    private void UpdatePreviewTransform()
    {
        if (this.previewSplitter == null)
        {
            return;
        }
        // A horizontal preview moves along X and any other orientation moves along Y, matching the
        // single Canvas coordinate set in ShowPreview.
        if (this.previewSplitter.Orientation == Orientation.Horizontal)
        {
            this.previewSplitter.RenderTransform = new Avalonia.Media.TranslateTransform() { X = this.GetSplitter().TranslationOffset };
            return;
        }
        this.previewSplitter.RenderTransform = new Avalonia.Media.TranslateTransform() { Y = this.GetSplitter().TranslationOffset };
    }

    /// <summary>
    /// Places a highlighted copy of the splitter, with the same size, on a canvas at the splitter's
    /// bounds, setting only the coordinate along the drag axis. The canvas is shown in a
    /// DockedPopupWindow over the host element, on which Undock is called.
    /// </summary>
    private void ShowPreview()
    {
        var canvas = new Canvas();
        var bounds = this.GetSplitter().GetBounds();
        this.previewSplitter = new SplitContainerSplitter()
        {
            IsHighlighted = true,
            Orientation = this.GetSplitter().Orientation,
            Width = bounds.Width,
            Height = bounds.Height,
        };
        if (this.previewSplitter.Orientation == Orientation.Horizontal)
        {
            Canvas.SetLeft(this.previewSplitter, bounds.Left);
        }
        else
        {
            Canvas.SetTop(this.previewSplitter, bounds.Top);
        }
        canvas.Children.Add(this.previewSplitter);

        this.popup = new DockedPopupWindow(this.GetHostElement(), canvas, false, true, false);
        this.popup.Undock();
    }

    private void HidePreview()
    {
        // Copied to a local before closing; with no preview open, only the fields are cleared.
        var flyout = this.popup;
        if (flyout != null)
        {
            flyout.Close();
        }
        this.popup = null;
        this.previewSplitter = null;
    }
}
