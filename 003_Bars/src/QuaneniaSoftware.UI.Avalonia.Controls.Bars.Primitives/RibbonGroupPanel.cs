namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Presenters;
using global::Avalonia.Layout;
using global::Avalonia.Media;
using global::Avalonia.VisualTree;

/// <summary>
/// An element that is used inside an <see cref="RibbonGroup"/>'s <see cref="TemplatedControl.Template"/> and is
/// responsible for positioning instances of <see cref="RibbonControlGroup"/>.
/// </summary>
[ToolboxItem(false)]
public class RibbonGroupPanel : AnimatedPanelBase, IRenderingControl {
	
	private enum SeparatorMode {
		None,
		Partial,
		Full,
	}
	
	private List<Rect> separatorRects;
	
	/// <summary>
	/// Handle's the control's rendering.
	/// </summary>
	/// <param name="context">
	/// A <see cref="DrawingContext"/> that is used for rendering.
	/// </param>
	void IRenderingControl.Render(DrawingContext context) {
		if (separatorRects == null) return;
		var ribbonGroup = this.Owner;
		IBrush brush = (ribbonGroup != null ? ribbonGroup.SeparatorBrush : null);
		if (brush == null) return;
		foreach (var rect in separatorRects)
			context.DrawRectangle(brush, null, rect);
	}
	
	/// <summary>
	/// Without an owning RibbonGroup the layout falls back to vertical, which is the only
	/// orientation that evaluates separators.
	/// </summary>
	private Orientation GetOrientation() {
		return Owner?.LayoutOrientation ?? Orientation.Vertical;
	}
	
	/// <summary>
	/// Must add the same spacing as MeasureOverride so the arranged width matches the measured
	/// width. Separator rectangles are rebuilt on every arrange and read by Render.
	/// </summary>
	private Size ArrangeOverride(Size finalSize, Orientation orientation) {
		// Handle collapsed items
		separatorRects = null;
		double offset = 0;
		int visiblePanels = 0;
		double previousWidth = 0;
		var isSimplfiedMode = Owner?.LayoutMode == RibbonLayoutMode.Simplified;
		var isVertical = (orientation == Orientation.Vertical);
		var children = this.Children.Where(e => e.IsVisible).ToList();
		for (int childIndex = 0; childIndex < children.Count; childIndex++) {
			Control child = children[childIndex];
			BarsHelper.GetSpacerExtentAroundChild(child, out double leadingSpacer, out double trailingSpacer);

			// Add spacing
			if (visiblePanels++ > 0) {
				// Zero-width children get no spacing before them, but they still count as visible
				// and still pass their trailing spacer on.
				if (child.DesiredSize.Width > 0) {
					// Get the separator mode
					var separatorMode = RibbonGroupPanel.SeparatorMode.None;
					if (isVertical) {
						separatorMode = GetSeparatorMode(children, childIndex);
					}
						
					if (separatorMode == RibbonGroupPanel.SeparatorMode.Full) {
						// The separator sits centered in a gap of at least 6 on each side. For
						// example, a previous trailing spacer of 4 and a leading spacer of 8 give
						// a padding of 8, a line at offset + 8, and an offset increase of 17.
						var padding = Math.Max(6, Math.Max(previousWidth, leadingSpacer));
						(separatorRects ??= new()).Add(new Rect(offset + padding, 7, 1, Math.Max(0, finalSize.Height - 14)));
						offset += 1 + (2 * padding);
					}
					else {
						// The gap is at least 2, for example max(2, 0, 0) = 2.
						offset += Math.Max(2, Math.Max(previousWidth, leadingSpacer));
					}
				}
			}

			// Position the child
			var bounds = (isSimplfiedMode
				? new Rect(offset, ((finalSize.Height - child.DesiredSize.Height) / 2).Round(), child.DesiredSize.Width, child.DesiredSize.Height)
				: new Rect(offset, 0, child.DesiredSize.Width, finalSize.Height)); 
			this.ArrangeChildWithAnimation(child, bounds);

			// Update values
			offset += child.DesiredSize.Width;
			previousWidth = trailingSpacer;
		}
		
		// The width is rounded up so the reported extent covers a fractional final child.
		offset = Math.Ceiling(offset);
		
		return new Size(offset, finalSize.Height);
	}
	
	/// <summary>
	/// Arranges the control.
	/// </summary>
	/// <param name="finalSize">The final area within the parent that this element should use to arrange itself and its children.</param>
	/// <returns>The actual size used.</returns>
	protected override Size ArrangeOverride(Size finalSize) {
		var orientation = GetOrientation();
		var arrangedSize = ArrangeOverride(finalSize, orientation);
		
		// Set the ScrollableOverflowPresenter's extent
		var ribbonItemsScrollableOverflowPresenter = this.FindAncestorOfType<ScrollableOverflowPresenter>();
		if (ribbonItemsScrollableOverflowPresenter != null)
			ribbonItemsScrollableOverflowPresenter.ChildExtent = arrangedSize.Width;
		
		// The parent still receives finalSize. The actual content width only reaches the overflow
		// presenter, which can use it for scrolling.
		return finalSize;
	}
	
	/// <summary>
	/// Gets the <see cref="RibbonGroup"/> owner of this <see cref="RibbonGroupPanel"/> element.
	/// </summary>
	/// <value>
	/// The <see cref="RibbonGroup"/> owner of this <see cref="RibbonGroupPanel"/> element; otherwise,
	/// <see langword="null"/>.
	/// </value>
	internal RibbonGroup Owner => base.TemplatedParent as RibbonGroup;
	
	private static SeparatorMode GetSeparatorMode(IList<Control> children, int childIndex) {
		// Check that the requested child is not first and there is a previous item
		if (0 < childIndex && childIndex < children.Count) {
			// Try to find the previous visible item
			Control previousChild = null;
			// Callers pass lists that already hold only visible children, so this usually stops at
			// childIndex - 1.
			for (int index = childIndex - 1; previousChild == null && index >= 0; index--) {
				var currentChild = children[index];
				if (currentChild.IsVisible) 
					previousChild = currentChild;
			}

			// Evaluate the separator modes
			if (previousChild != null) {
				bool? previousSeparator = null;
				bool? nextSeparator = null;
				var child = children[childIndex];

				// Previous child's separator mode
				if (previousChild is RibbonControlGroup previousGroup) {
					previousSeparator = previousGroup.SeparatorMode switch {
						RibbonControlGroupSeparatorMode.Always => true,
						RibbonControlGroupSeparatorMode.StackingNeighborDifferentVariantSize => (BarControlService.GetVariantSize(previousChild) != BarControlService.GetVariantSize(child)),
						RibbonControlGroupSeparatorMode.StackingNeighborSameVariantSize => (BarControlService.GetVariantSize(previousChild) == BarControlService.GetVariantSize(child)),
						_ => false,
					};
				}

				// Child's separator mode
				if (previousSeparator != false) {
					if (child is RibbonControlGroup childGroup) {
						nextSeparator = childGroup.SeparatorMode switch {
							RibbonControlGroupSeparatorMode.Always => true,
							RibbonControlGroupSeparatorMode.StackingNeighborDifferentVariantSize => (BarControlService.GetVariantSize(previousChild) != BarControlService.GetVariantSize(child)),
							RibbonControlGroupSeparatorMode.StackingNeighborSameVariantSize => (BarControlService.GetVariantSize(previousChild) == BarControlService.GetVariantSize(child)),
							_ => false,
						};
					}
					if (nextSeparator != false) {
						// Evaluate the combined scenarios
						if (previousSeparator == true || nextSeparator == true) 
							return SeparatorMode.Full;
					}
				}
			}
		}
		return SeparatorMode.None;
	}
	
	/// <summary>
	/// Measures the control.
	/// </summary>
	/// <param name="availableSize">The available size that was given by the layout system.</param>
	/// <returns>The desired size of the control.</returns>
	protected override Size MeasureOverride(Size availableSize) {
		var orientation = GetOrientation();

		// Measure and arrange children
		var width = 0.0;
		var height = 0.0;
		var visiblePanels = 0;
		var previousWidth = 0.0;
		var isVertical = (orientation == Orientation.Vertical);
		var children = this.Children.Where(e => e.IsVisible).ToList();
		for (int childIndex = 0; childIndex < children.Count; childIndex++) {
			Control child = children[childIndex];
			// The width is unconstrained so each child reports its natural width, while the height
			// stays limited to the available height.
			child.Measure(new Size(Double.PositiveInfinity, availableSize.Height));
			// Zero-width children add neither width nor spacing. The !(> 0) test also skips NaN.
			if (!(child.DesiredSize.Width > 0))
				continue;

			BarsHelper.GetSpacerExtentAroundChild(child, out double leadingSpacer, out double trailingSpacer);

			// Add spacing
			if (visiblePanels++ > 0) {
				if (isVertical && GetSeparatorMode(children, childIndex) == SeparatorMode.Full)
					width += 1 + (2 * Math.Max(6, Math.Max(previousWidth, leadingSpacer)));
				else
					width += Math.Max(2, Math.Max(previousWidth, leadingSpacer));
			}

			// Update values
			width += child.DesiredSize.Width;
			height = Math.Max(height, child.DesiredSize.Height);
			previousWidth = trailingSpacer;
		}
		
		width = Math.Ceiling(width);
		
		return new Size(width, height);
	}
}
