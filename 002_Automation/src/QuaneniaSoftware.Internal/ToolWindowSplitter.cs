/*
 * Handles splitter drags that resize a docked tool window container. The travel limits and the
 * container's starting extent are measured once, on first need, and cached for this handler's
 * lifetime. Each drag delta is applied to that starting extent rather than to the current size.
 * Limits and deltas are mirrored for right and bottom docks.
 */
using System;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.Internal;

internal class ToolWindowSplitter : SplitterDragHandlerBase
{
	private readonly ToolWindowContainer container;

	private readonly DockHost dockHost;

	private readonly Dock dock;

	private double? negativeLimit;

	private double? originalExtent;

	private double? positiveLimit;

	private double GetOriginalExtent()
	{
		EnsureLimits();
		return originalExtent ?? 0.0;
	}

	public ToolWindowSplitter(DockHost dockHost, Splitter splitter, Dock dock, bool isLive, bool useHostedPopups)
		: base(splitter, isLive, useHostedPopups)
	{
		if (dockHost == null)
		{
			throw new ArgumentNullException("dockHost");
		}
		this.dock = dock;
		this.dockHost = dockHost;
		// The container may sit on either side of the splitter; a splitter with neither is
		// rejected.
		container = (splitter.ElementBefore as ToolWindowContainer) ?? (splitter.ElementAfter as ToolWindowContainer) ?? throw new ArgumentException("Splitter is not properly configured with a ToolWindowContainer.", "splitter");
	}

	private void EnsureLimits()
	{
		// negativeLimit serves as the "measured" flag; all three cached fields are set together
		// below.
		if (negativeLimit.HasValue)
		{
			return;
		}
		Splitter splitter = GetSplitter();
		originalExtent = splitter.GetSizeExtent(container.Bounds.Size);
		Size hostSize = GetHostElement().Bounds.Size;
		Rect splitterBounds = splitter.GetBounds();
		DockingWindow selectedWindow = container.SelectedWindow;
		// Size bounds come from the selected window when there is one, otherwise from the
		// container.
		Size minSize = selectedWindow?.ContainerMinSizeResolved ?? container.GetMinSize();
		Size maxSize;
		if (selectedWindow == null)
		{
			maxSize = container.GetMaxSize();
		}
		else
		{
			maxSize = selectedWindow.ContainerMaxSizeResolved;
		}
		// Both bounds are capped by the host extent minus 15 and the splitter's own extent. For
		// example, a host of 800 and a splitter of 5 give 780. With min 100, max 1000 and a
		// starting extent of 300, a left or top dock may shrink by 200 and grow by 480; a right or
		// bottom dock gets those limits swapped.
		double availableExtent = splitter.GetSizeExtent(hostSize) - 15.0 - splitter.GetSizeExtent(splitterBounds);
		double minExtent = Math.Max(0.0, Math.Min(availableExtent, splitter.GetSizeExtent(minSize)));
		double maxExtent = Math.Max(0.0, Math.Min(availableExtent, splitter.GetSizeExtent(maxSize)));
		if (dock == Dock.Left || dock == Dock.Top)
		{
			negativeLimit = Math.Max(0.0, originalExtent.Value - minExtent);
			positiveLimit = Math.Max(0.0, maxExtent - originalExtent.Value);
		}
		else
		{
			negativeLimit = Math.Max(0.0, maxExtent - originalExtent.Value);
			positiveLimit = Math.Max(0.0, originalExtent.Value - minExtent);
		}
	}

	private void UpdatePopupPlacement()
	{
		Visual visual = container.Parent as Visual;
		if (visual == null)
		{
			return;
		}
		DockedPopupWindow popupWindow = visual.FindAncestorOfType<DockedPopupWindow>(false);
		if (popupWindow != null)
		{
			popupWindow.UpdatePlacement();
		}
	}

	protected override void ApplyTranslation(double delta)
	{
		// Negated so that a delta of −40 on a right or bottom dock grows the container by 40.
		if (dock == Dock.Bottom || dock == Dock.Right)
		{
			delta *= -1.0;
		}
		Splitter splitter = GetSplitter();
		double splitterExtent = splitter.GetSizeExtent(splitter.GetBounds());
		// The extent is clamped at zero, and the cross-axis size keeps the container's current
		// docked value.
		double extent = Math.Max(0.0, GetOriginalExtent() + delta);
		container.SetDockedSize(splitter.CreateSize(extent, splitter.GetSizeAscent(container.GetDockedSize())));
		Layoutable layoutable = container.Parent as Layoutable;
		if (layoutable == null)
		{
			return;
		}
		// The parent's size along the splitter's axis is set to the splitter extent plus the new
		// container extent.
		if (splitter.Orientation == Orientation.Horizontal)
		{
			layoutable.Width = splitterExtent + extent;
		}
		else
		{
			layoutable.Height = splitterExtent + extent;
		}
		// Popup placement is refreshed only when popups are not hosted.
		if (UseHostedPopups)
		{
			return;
		}
		UpdatePopupPlacement();
	}

	protected override double GetNegativeLimit()
	{
		EnsureLimits();
		return negativeLimit ?? 0.0;
	}

	protected override double GetPositiveLimit()
	{
		EnsureLimits();
		return positiveLimit ?? 0.0;
	}

	public override Control GetHostElement()
	{
		// Falls back to the DockHost itself when it has no layout root.
		Control hostElement = dockHost.GetLayoutRoot();
		return hostElement ?? dockHost;
	}
}
