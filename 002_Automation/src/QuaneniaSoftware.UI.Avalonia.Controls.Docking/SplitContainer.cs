namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using global::Avalonia;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Layout;
using global::Avalonia.Metadata;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Represents a container that lays out its docked children side by side or one above the other, with splitters between them.
/// </summary>
public class SplitContainer : TemplatedControl, DockedElement
{
	/// <summary>
	/// Marks each child with the split container that holds it, so GetSplitContainerAndHostControl
	/// can find it.
	/// </summary>
	private static readonly AttachedProperty<SplitContainer?> ParentSplitContainerProperty =
		AvaloniaProperty.RegisterAttached<SplitContainer, Control, SplitContainer?>("ParentSplitContainer");

	private readonly DeferrableObservableCollection<Control> children = new();
	private readonly List<Control> knownChildren = new();
	private DockHost? dockHost;
	private Size? dockedSize;
	private SplitContainerPanel? innerPanel;
	private bool suppressDockHostReset;

	/// <summary>Identifies the <see cref="Orientation"/> property.</summary>
	public static readonly StyledProperty<Orientation> OrientationProperty = AvaloniaProperty.Register<SplitContainer, Orientation>(nameof(Orientation));

	/// <summary>
	/// Initializes a new instance of the <see cref="SplitContainer"/> class.
	/// </summary>
	public SplitContainer()
	{
		this.children.CollectionChanged += this.OnChildrenChanged;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="SplitContainer"/> class in the specified dock host.
	/// </summary>
	/// <param name="dockHost">The dock host that contains the split container.</param>
	public SplitContainer(DockHost dockHost)
		: this()
	{
		this.dockHost = dockHost;
	}

	/// <summary>
	/// Gets the docked children, in layout order.
	/// </summary>
	[Content]
	public IList<Control> Children => this.children;

	/// <summary>
	/// Gets the <see cref="Docking.DockSite"/> that contains the split container.
	/// </summary>
	public DockSite? DockSite => this.dockHost?.DockSite;

	/// <summary>
	/// Gets or sets the orientation: <c>Horizontal</c> lays the children side by side.
	/// </summary>
	public Orientation Orientation
	{
		get => this.GetValue(OrientationProperty);
		set => this.SetValue(OrientationProperty, value);
	}

	/// <summary>
	/// Gets the panel of the template that lays out the children.
	/// </summary>
	internal SplitContainerPanel? InnerPanel => this.innerPanel;

	/// <summary>
	/// Returns the split container that directly contains the specified control, with that control.
	/// </summary>
	/// <param name="control">The control.</param>
	/// <returns>The split container and the control, or <c>null</c> when the control is not a child of a split container.</returns>
	internal static Tuple<SplitContainer, Control>? GetSplitContainerAndHostControl(Control? control)
		=> (control?.GetValue(ParentSplitContainerProperty) is { } splitContainer) ? Tuple.Create(splitContainer, control) : null;

	/// <summary>
	/// Returns where the specified child is among the children that take part in the layout.
	/// </summary>
	/// <param name="control">The child.</param>
	/// <returns>Its index (or <c>-1</c>), the number of such children, and the children before and after it.</returns>
	internal Tuple<int, int, DockedElement?, DockedElement?> GetSlotInfo(Control control)
	{
		// Only children that hold windows or a workspace take a slot, so an empty child gets index
		// -1.
		var elements = this.children.OfType<DockedElement>().Where(e => e.ContainsDockingWindows || e.ContainsWorkspace).ToList();
		var index = (control is DockedElement element) ? elements.IndexOf(element) : -1;
		var before = (index > 0) ? elements[index - 1] : null;
		var after = ((index >= 0) && (index < elements.Count - 1)) ? elements[index + 1] : null;
		return Tuple.Create(index, elements.Count, before, after);
	}

	/// <summary>
	/// Inserts a child at the specified index, kept within the children.
	/// </summary>
	/// <param name="index">The index.</param>
	/// <param name="control">The child.</param>
	internal void InsertChild(int index, Control control)
		=> this.children.Insert(Math.Max(0, Math.Min(this.children.Count, index)), control);

	/// <summary>
	/// Replaces the child at the specified index.
	/// </summary>
	/// <param name="index">The index.</param>
	/// <param name="control">The new child.</param>
	internal void ReplaceChild(int index, Control control)
		=> this.children[index] = control;

	/// <summary>
	/// Sets whether removed children keep their dock host, as when they move to another place of the same dock host.
	/// </summary>
	/// <param name="value">The new value.</param>
	internal void SetSuppressDockHostReset(bool value) => this.suppressDockHostReset = value;

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		// The old panel's slots are cleared before the new template's panel takes the children.
		this.innerPanel?.SlotElements.Clear();
		this.innerPanel = e.NameScope.Find<SplitContainerPanel>("PART_Panel");
		this.innerPanel?.SlotElements.AddRange(this.children);
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer()
		=> new SplitContainerAutomationPeer(this);

	private void OnChildrenChanged(object? sender, NotifyCollectionChangedEventArgs e)
	{
		var isReset = e.Action == NotifyCollectionChangedAction.Reset;
		// A Reset carries no items, so the removed and added children come from comparing the
		// children with the last snapshot.
		var oldItems = isReset ? this.knownChildren.Except(this.children).ToList() : e.OldItems?.OfType<Control>().ToList();
		var newItems = isReset ? this.children.Except(this.knownChildren).ToList() : e.NewItems?.OfType<Control>().ToList();
		this.knownChildren.Clear();
		this.knownChildren.AddRange(this.children);

		if (oldItems != null)
		{
			foreach (var child in oldItems)
			{
				// The value is cleared only if it still points here, since a child already added
				// elsewhere holds its new parent.
				if (child.GetValue(ParentSplitContainerProperty) == this)
					child.ClearValue(ParentSplitContainerProperty);
				// The dock host is kept while suppressed (a move within the same dock host), or
				// when the child already has another dock host.
				if (!this.suppressDockHostReset && (child is DockedElement element) && (element.DockHost == this.dockHost))
					element.DockHost = null;
			}
		}

		if (newItems != null)
		{
			foreach (var child in newItems)
			{
				child.SetValue(ParentSplitContainerProperty, this);
				if (child is DockedElement element)
					element.DockHost = this.dockHost;
			}
		}

		// Mirror the change in the panel of the template
		var slotElements = this.innerPanel?.SlotElements;
		if (slotElements != null)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					for (var index = 0; index < e.NewItems!.Count; index++)
						slotElements.Insert(e.NewStartingIndex + index, (Control)e.NewItems[index]!);
					break;
				case NotifyCollectionChangedAction.Remove:
					// Each RemoveAt at the same start index removes the next old item, since the
					// items after it shift down. For example, removing 2 items at index 1 removes
					// index 1 twice.
					for (var index = 0; index < e.OldItems!.Count; index++)
						slotElements.RemoveAt(e.OldStartingIndex);
					break;
				case NotifyCollectionChangedAction.Replace:
					// A Replace is mirrored as a single item at NewStartingIndex.
					slotElements[e.NewStartingIndex] = (Control)e.NewItems![0]!;
					break;
				case NotifyCollectionChangedAction.Move:
					slotElements.Move(e.OldStartingIndex, e.NewStartingIndex);
					break;
				default:
					// A Reset, or any other action, rebuilds the slots from the children.
					slotElements.Clear();
					slotElements.AddRange(this.children);
					break;
			}
		}

		this.InvalidateMeasure();
	}

	#region Interface Implementations

	/// <inheritdoc/>
	IEnumerable<IDockSiteCore> IDockSiteCore.ChildNodes => this.children.OfType<IDockSiteCore>();

	/// <inheritdoc/>
	bool DockedElement.ContainsDockingWindows => this.children.OfType<DockedElement>().Any(e => e.ContainsDockingWindows);

	/// <inheritdoc/>
	bool DockedElement.ContainsWorkspace => this.children.OfType<DockedElement>().Any(e => e.ContainsWorkspace);

	/// <inheritdoc/>
	DockHost? DockedElement.DockHost
	{
		get => this.dockHost;
		set
		{
			// The dock host is always passed down to the docked children, even when it is
			// unchanged.
			this.dockHost = value;
			foreach (var element in this.children.OfType<DockedElement>())
				element.DockHost = value;
		}
	}

	/// <inheritdoc/>
	Size DockedElement.DockedSize
	{
		// The docked size is the explicit size, then the panel's total, then 200 by 200 before a
		// template is applied.
		get => this.dockedSize ?? this.innerPanel?.GetTotalDockedSize() ?? new Size(200, 200);
		set => this.dockedSize = value;
	}

	/// <inheritdoc/>
	Size DockedElement.MaxSize => this.innerPanel?.GetMaxSize() ?? new Size(double.PositiveInfinity, double.PositiveInfinity);

	/// <inheritdoc/>
	Size DockedElement.MinSize => this.innerPanel?.GetMinSize() ?? default;

	/// <inheritdoc/>
	int DockedElement.GetVisibleToolWindowContainerCount() => this.children.OfType<DockedElement>().Sum(e => e.GetVisibleToolWindowContainerCount());

	#endregion
}
