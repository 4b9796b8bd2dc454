using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.VisualTree;

using AnimatedPanelBase = QuaneniaSoftware.UI.Avalonia.Controls.Primitives.AnimatedPanelBase;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Lays out the tabs of an <see cref="AdvancedTabControl"/>: pinned tabs first, then normal tabs, then preview tabs, each
/// between the minimum and the maximum tab extent, shrunk or overflowing as the <see cref="TabOverflowBehavior"/> says.
/// </summary>
[ToolboxItem(false)]
public class AdvancedTabPanel : AnimatedPanelBase
{
	private readonly Dictionary<TabLayoutKind, (double Min, double Max)> dragRanges = new();
	private readonly Dictionary<Control, double> extents = new();
	private AdvancedTabControl? owner;

	/// <summary>
	/// Identifies the <see cref="Orientation"/> property.
	/// </summary>
	public static readonly StyledProperty<Orientation> OrientationProperty =
		AvaloniaProperty.Register<AdvancedTabPanel, Orientation>(nameof(Orientation), Orientation.Horizontal);

	static AdvancedTabPanel()
	{
		AffectsMeasure<AdvancedTabPanel>(OrientationProperty);
	}

	/// <summary>
	/// Gets or sets the direction the tabs are laid out in.
	/// </summary>
	public Orientation Orientation
	{
		get => this.GetValue(OrientationProperty);
		set => this.SetValue(OrientationProperty, value);
	}

	private bool IsDragging => this.owner?.DragHandler?.IsDragging() == true;

	/// <summary>
	/// Returns the tab items in the order they are shown: pinned, normal, then preview tabs.
	/// </summary>
	/// <param name="layoutKind">The <see cref="TabLayoutKind"/> of the tabs to return, or <c>null</c> for all tabs.</param>
	/// <returns>The tab items.</returns>
	internal IEnumerable<AdvancedTabItem> GetTabItemElements(TabLayoutKind? layoutKind)
		=> this.Children.OfType<AdvancedTabItem>()
			.Where(x => !layoutKind.HasValue || (x.LayoutKind == layoutKind.Value))
			.OrderBy(x => GetGroupOrder(x.LayoutKind))
			.ThenBy(x => x.DragSortOrder)
			.ToArray();

	/// <summary>
	/// Returns the range along the tab strip taken by the tabs of a layout kind, within which a tab of that kind can be dragged.
	/// </summary>
	/// <param name="layoutKind">The <see cref="TabLayoutKind"/>.</param>
	/// <returns>The start and the end of the range.</returns>
	internal (double Min, double Max) GetDragRange(TabLayoutKind layoutKind)
		=> this.dragRanges.TryGetValue(layoutKind, out var range) ? range : (0d, 0d);

	/// <inheritdoc/>
	protected override Size ArrangeOverride(Size finalSize)
	{
		this.UpdateSortOrders();

		var isHorizontal = this.Orientation == Orientation.Horizontal;
		var spacing = this.owner?.TabSpacing ?? 0d;
		var crossExtent = isHorizontal ? finalSize.Height : finalSize.Width;
		var dragHandler = this.owner?.DragHandler;
		var draggedTab = dragHandler?.DraggedTab;

		// Give each tab its slot; the dragged tab follows the pointer, the others glide into their slots
		this.dragRanges.Clear();
		var offset = 0d;
		var isFirst = true;
		foreach (var tabItem in this.GetTabItemElements(null))
		{
			if (!tabItem.IsVisible)
				continue;

			if (!isFirst)
				offset += spacing;
			isFirst = false;

			var extent = this.extents.TryGetValue(tabItem, out var value) ? value : (isHorizontal ? tabItem.DesiredSize.Width : tabItem.DesiredSize.Height);
			var layoutKind = tabItem.LayoutKind;
			this.dragRanges[layoutKind] = this.dragRanges.TryGetValue(layoutKind, out var range) ? (range.Min, offset + extent) : (offset, offset + extent);

			if ((tabItem == draggedTab) && (dragHandler is not null))
				this.ArrangeChildWithAnimation(tabItem, CreateRect(isHorizontal, dragHandler.GetDragOffset(), extent, crossExtent), false);
			else
				this.ArrangeChildWithAnimation(tabItem, CreateRect(isHorizontal, offset, extent, crossExtent));

			offset += extent;
		}

		if (this.FindAncestorOfType<ScrollableOverflowPresenter>() is { } scrollableOverflowPresenter)
			scrollableOverflowPresenter.ChildExtent = offset;

		return finalSize;
	}

	/// <inheritdoc/>
	protected override Size MeasureOverride(Size availableSize)
	{
		this.UpdateSortOrders();
		this.extents.Clear();

		var owner = this.owner;
		var isHorizontal = this.Orientation == Orientation.Horizontal;
		var minExtent = owner?.MinTabExtent ?? 0d;
		var maxExtent = Math.Max(minExtent, owner?.MaxTabExtent ?? double.PositiveInfinity);
		var spacing = owner?.TabSpacing ?? 0d;
		var available = isHorizontal ? availableSize.Width : availableSize.Height;
		var crossAvailable = isHorizontal ? availableSize.Height : availableSize.Width;

		// Measure each tab, up to the maximum extent
		var tabs = this.Children.Where(x => x.IsVisible).ToArray();
		var tabExtents = new double[tabs.Length];
		var crossExtent = 0d;
		for (var i = 0; i < tabs.Length; i++)
		{
			tabs[i].Measure(CreateSize(isHorizontal, maxExtent, crossAvailable));
			var desiredSize = tabs[i].DesiredSize;
			tabExtents[i] = Math.Max(minExtent, Math.Min(maxExtent, isHorizontal ? desiredSize.Width : desiredSize.Height));
			crossExtent = Math.Max(crossExtent, isHorizontal ? desiredSize.Height : desiredSize.Width);
		}

		// When the tabs do not fit and may shrink, cap the widest ones, but not below the minimum extent
		var totalSpacing = Math.Max(0, tabs.Length - 1) * spacing;
		var total = tabExtents.Sum() + totalSpacing;
		if ((total > available) && !double.IsInfinity(available)
			&& (owner?.TabOverflowBehavior is null or TabOverflowBehavior.Shrink or TabOverflowBehavior.ShrinkWithMenu))
		{
			var cap = FindShrinkCap(tabExtents, available - totalSpacing, minExtent);
			for (var i = 0; i < tabs.Length; i++)
			{
				if (tabExtents[i] <= cap)
					continue;

				tabExtents[i] = cap;
				tabs[i].Measure(CreateSize(isHorizontal, cap, crossAvailable));
			}
			total = tabExtents.Sum() + totalSpacing;
		}

		for (var i = 0; i < tabs.Length; i++)
			this.extents[tabs[i]] = tabExtents[i];

		return CreateSize(isHorizontal, total, crossExtent);
	}

	/// <inheritdoc/>
	protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
	{
		base.OnAttachedToVisualTree(e);

		// Register as the tab panel of the tab control whose items this panel hosts
		this.owner = (this.TemplatedParent as AdvancedTabControl) ?? this.FindAncestorOfType<AdvancedTabControl>();
		if (this.owner is not null)
			this.owner.TabPanel = this;
	}

	/// <inheritdoc/>
	protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
	{
		if (this.owner?.TabPanel == this)
			this.owner.TabPanel = null;
		this.owner = null;

		base.OnDetachedFromVisualTree(e);
	}

	private static Rect CreateRect(bool isHorizontal, double offset, double extent, double crossExtent)
		=> isHorizontal ? new Rect(offset, 0, extent, crossExtent) : new Rect(0, offset, crossExtent, extent);

	private static Size CreateSize(bool isHorizontal, double extent, double crossExtent)
		=> isHorizontal ? new Size(extent, crossExtent) : new Size(crossExtent, extent);

	/// <summary>
	/// Returns the largest extent the tabs can be capped at so that they fit, but not less than the minimum extent.
	/// </summary>
	private static double FindShrinkCap(double[] tabExtents, double available, double minExtent)
	{
		var low = minExtent;
		if (tabExtents.Sum(x => Math.Min(x, low)) >= available)
			return low;

		var high = tabExtents.Max();
		for (var i = 0; i < 40; i++)
		{
			var middle = (low + high) / 2;
			if (tabExtents.Sum(x => Math.Min(x, middle)) > available)
				high = middle;
			else
				low = middle;
		}
		return Math.Floor(low);
	}

	private static int GetGroupOrder(TabLayoutKind layoutKind) => layoutKind switch
	{
		TabLayoutKind.Pinned => 0,
		TabLayoutKind.Preview => 2,
		_ => 1,
	};

	/// <summary>
	/// Numbers the tabs of each layout kind in the order of their items, unless a tab is being dragged.
	/// </summary>
	private void UpdateSortOrders()
	{
		if (this.IsDragging)
			return;

		var counts = new int[3];
		foreach (var tabItem in this.Children.OfType<AdvancedTabItem>())
			tabItem.DragSortOrder = counts[GetGroupOrder(tabItem.LayoutKind)]++;
	}
}
