using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents the items panel of an <see cref="IOverflowingItemsControl"/>: it realizes a container for every item and
/// moves the containers that do not fit into the owner's overflow panel.
/// </summary>
/// <remarks>
/// Derived panels call <see cref="RealizeAllContainers"/> when measuring, then <see cref="MoveChildToThisPanel"/> or
/// <see cref="MoveChildToOverflowPanel"/> for each container, and set <see cref="OverflowedItemCountProperty"/> on the owner.
/// </remarks>
public abstract class OverflowingItemsControlPanelBase : VirtualizingPanel
{
	private readonly List<Control?> containers = new();

	/// <summary>
	/// Identifies the <c>OverflowedItemCount</c> attached property: the number of items an items control has overflowed.
	/// </summary>
	public static readonly AttachedProperty<int> OverflowedItemCountProperty =
		AvaloniaProperty.RegisterAttached<OverflowingItemsControlPanelBase, AvaloniaObject, int>("OverflowedItemCount");

	/// <summary>
	/// Gets whether the owner lets items overflow and has an overflow panel.
	/// </summary>
	protected bool IsOverflowSupported => (this.ItemsControl is IOverflowingItemsControl { CanOverflow: true } owner) && (owner.OverflowPanel is not null);

	private Panel? OverflowPanel => (this.ItemsControl as IOverflowingItemsControl)?.OverflowPanel;

	/// <summary>
	/// Sets the number of items an items control has overflowed.
	/// </summary>
	/// <param name="element">The items control.</param>
	/// <param name="value">The number of overflowed items.</param>
	public static void SetOverflowedItemCount(AvaloniaObject element, int value)
		=> element.SetValue(OverflowedItemCountProperty, value);

	/// <inheritdoc/>
	protected override Control? ContainerFromIndex(int index)
		=> ((index >= 0) && (index < this.containers.Count)) ? this.containers[index] : null;

	/// <inheritdoc/>
	protected override IEnumerable<Control>? GetRealizedContainers()
		=> this.containers.OfType<Control>();

	/// <inheritdoc/>
	protected override int IndexFromContainer(Control container)
		=> this.containers.IndexOf(container);

	/// <summary>
	/// Moves a container into the owner's overflow panel, at an index there; without an overflow panel the container is
	/// only removed from this panel.
	/// </summary>
	/// <param name="index">The index in the overflow panel.</param>
	/// <param name="child">The container.</param>
	protected void MoveChildToOverflowPanel(int index, Control child)
	{
		var overflowPanel = this.OverflowPanel;
		if (overflowPanel is null)
		{
			this.Children.Remove(child);
			return;
		}

		MoveChild(overflowPanel, index, child);
	}

	/// <summary>
	/// Moves a container into this panel, at an index here.
	/// </summary>
	/// <param name="index">The index in this panel.</param>
	/// <param name="child">The container.</param>
	protected void MoveChildToThisPanel(int index, Control child)
		=> MoveChild(this, index, child);

	/// <inheritdoc/>
	protected override void OnItemsChanged(IReadOnlyList<object?> items, NotifyCollectionChangedEventArgs e)
	{
		base.OnItemsChanged(items, e);

		switch (e.Action)
		{
			case NotifyCollectionChangedAction.Add when e.NewStartingIndex >= 0:
				this.containers.InsertRange(e.NewStartingIndex, Enumerable.Repeat<Control?>(null, e.NewItems!.Count));
				this.UpdateContainerIndexes(e.NewStartingIndex + e.NewItems.Count, e.NewItems.Count);
				break;
			case NotifyCollectionChangedAction.Remove when e.OldStartingIndex >= 0:
				this.RemoveContainers(e.OldStartingIndex, e.OldItems!.Count);
				this.UpdateContainerIndexes(e.OldStartingIndex, -e.OldItems.Count);
				break;
			case NotifyCollectionChangedAction.Replace when e.NewStartingIndex >= 0:
				this.RemoveContainers(e.NewStartingIndex, e.OldItems!.Count);
				this.containers.InsertRange(e.NewStartingIndex, Enumerable.Repeat<Control?>(null, e.NewItems!.Count));
				break;
			default:
				this.RemoveContainers(0, this.containers.Count);
				break;
		}

		this.InvalidateMeasure();
	}

	/// <inheritdoc/>
	protected override void OnItemsControlChanged(ItemsControl? oldValue)
	{
		base.OnItemsControlChanged(oldValue);
		this.containers.Clear();
		this.InvalidateMeasure();
	}

	/// <summary>
	/// Creates the containers of the items that have none yet and adds them to this panel.
	/// </summary>
	protected void RealizeAllContainers()
	{
		var generator = this.ItemContainerGenerator;
		if ((this.ItemsControl is null) || (generator is null))
			return;

		var items = this.Items;
		if (this.containers.Count != items.Count)
			this.RemoveContainers(0, this.containers.Count);

		while (this.containers.Count < items.Count)
			this.containers.Add(null);

		for (var index = 0; index < items.Count; index++)
		{
			if (this.containers[index] is not null)
				continue;

			var item = items[index];
			Control container;
			if (generator.NeedsContainer(item, index, out var recycleKey))
				container = generator.CreateContainer(item, index, recycleKey);
			else
				container = (Control)item!;

			this.containers[index] = container;
			generator.PrepareItemContainer(container, item, index);
			this.InsertInternalChild(Math.Min(index, this.Children.Count), container);
			generator.ItemContainerPrepared(container, item, index);
		}
	}

	/// <inheritdoc/>
	protected override Control? ScrollIntoView(int index)
	{
		this.RealizeAllContainers();
		var container = this.ContainerFromIndex(index);
		container?.BringIntoView();
		return container;
	}

	/// <summary>
	/// Moves a container into a panel at an index, removing it from the panel it was in.
	/// </summary>
	private static void MoveChild(Panel panel, int index, Control child)
	{
		if (child.GetVisualParent() is Panel currentPanel && (currentPanel != panel))
			currentPanel.Children.Remove(child);

		var currentIndex = panel.Children.IndexOf(child);
		if ((currentIndex == index) || ((currentIndex >= 0) && (index >= panel.Children.Count)))
			return;

		if (currentIndex >= 0)
			panel.Children.RemoveAt(currentIndex);
		panel.Children.Insert(Math.Min(index, panel.Children.Count), child);
	}

	/// <summary>
	/// Removes the containers of a range of items, from whichever panel they are in.
	/// </summary>
	private void RemoveContainers(int index, int count)
	{
		var generator = this.ItemContainerGenerator;
		for (var i = index; i < index + count; i++)
		{
			if (this.containers[i] is not { } container)
				continue;

			if (container.GetVisualParent() is Panel panel && (panel != this))
				panel.Children.Remove(container);
			generator?.ClearItemContainer(container);
			this.RemoveInternalChild(container);
		}

		this.containers.RemoveRange(index, count);
	}

	/// <summary>
	/// Tells the item container generator the new index of the containers from an index on, which moved by a distance.
	/// </summary>
	private void UpdateContainerIndexes(int startIndex, int distance)
	{
		var generator = this.ItemContainerGenerator;
		for (var index = startIndex; index < this.containers.Count; index++)
		{
			if (this.containers[index] is { } container)
				generator?.ItemContainerIndexChanged(container, index - distance, index);
		}
	}
}
