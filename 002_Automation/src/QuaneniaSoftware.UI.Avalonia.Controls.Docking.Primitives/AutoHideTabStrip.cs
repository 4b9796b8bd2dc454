namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Metadata;
using global::Avalonia.Controls.Primitives;

/// <summary>
/// Represents the strip on one side of a dock host that shows a tab for each auto-hidden tool window of that side,
/// grouped by tool window container.
/// </summary>
[TemplatePart("PART_ItemsHost", typeof(Panel))]
public class AutoHideTabStrip : TemplatedControl
{
	/// <summary>
	/// Identifies the <see cref="Side"/> styled property.
	/// </summary>
	public static readonly StyledProperty<Dock> SideProperty = AvaloniaProperty.Register<AutoHideTabStrip, Dock>(nameof(Side));

	private readonly Dictionary<ToolWindowContainer, AutoHideTabGroup> groups = new();
	private ToolWindowContainerCollection? containers;
	private Panel? itemsHost;

	/// <summary>
	/// Initializes a new instance of the <see cref="AutoHideTabStrip"/> class.
	/// </summary>
	public AutoHideTabStrip()
	{
		this.IsVisible = false;
		this.UpdatePseudoClasses();
	}

	/// <summary>
	/// Gets the dock host whose auto-hidden tool windows the strip shows.
	/// </summary>
	internal DockHost? DockHost => this.TemplatedParent as DockHost;

	/// <summary>
	/// Gets the tool window containers auto-hidden to the side of the strip.
	/// </summary>
	public IEnumerable Items => (IEnumerable?)this.containers ?? Enumerable.Empty<ToolWindowContainer>();

	/// <summary>
	/// Gets or sets the side of the dock host the strip is on.
	/// </summary>
	public Dock Side
	{
		get => this.GetValue(SideProperty);
		set => this.SetValue(SideProperty, value);
	}

	/// <summary>
	/// Returns the group that shows the tabs of a tool window container.
	/// </summary>
	/// <param name="item">The <see cref="ToolWindowContainer"/>.</param>
	/// <returns>The <see cref="AutoHideTabGroup"/>, or <c>null</c> if the strip does not show the container.</returns>
	public Control? ContainerFromItem(object item)
		=> (item is ToolWindowContainer container) && this.groups.TryGetValue(container, out var group) ? group : null;

	/// <summary>
	/// Rebuilds the tabs, after the windows or settings they show changed.
	/// </summary>
	public void Refresh()
	{
		foreach (var group in this.groups.Values)
			group.Refresh();
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		this.itemsHost?.Children.Clear();
		this.itemsHost = e.NameScope.Find<Panel>("PART_ItemsHost");
		this.RebuildGroups();
	}

	/// <inheritdoc/>
	protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
	{
		base.OnAttachedToVisualTree(e);

		// The strip follows the containers while it is shown, measured or not
		this.SetContainers(this.DockHost?.GetToolWindows(this.Side));
		this.RebuildGroups();
	}

	/// <inheritdoc/>
	protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
	{
		base.OnDetachedFromVisualTree(e);
		this.SetContainers(null);
	}

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);

		if (change.Property == SideProperty)
		{
			this.UpdatePseudoClasses();
			if (this.containers != null)
			{
				this.SetContainers(this.DockHost?.GetToolWindows(this.Side));
				this.RebuildGroups();
			}
		}
	}

	private void OnContainersChanged(object? sender, NotifyCollectionChangedEventArgs e) => this.RebuildGroups();

	private void RebuildGroups()
	{
		var containers = this.containers?.ToArray() ?? [];
		foreach (var container in this.groups.Keys.Except(containers).ToArray())
		{
			this.groups[container].Detach();
			this.groups.Remove(container);
		}

		this.itemsHost?.Children.Clear();
		foreach (var container in containers)
		{
			if (!this.groups.TryGetValue(container, out var group))
			{
				group = new AutoHideTabGroup(this, container);
				this.groups.Add(container, group);
			}

			this.itemsHost?.Children.Add(group);
		}

		this.UpdateVisibility();
	}

	private void SetContainers(ToolWindowContainerCollection? value)
	{
		if (this.containers == value)
			return;

		if (this.containers != null)
			this.containers.CollectionChanged -= this.OnContainersChanged;

		this.containers = value;
		if (this.containers != null)
			this.containers.CollectionChanged += this.OnContainersChanged;
	}

	/// <summary>
	/// Shows the strip only while a container in it holds windows (the others keep breadcrumbs).
	/// </summary>
	internal void UpdateVisibility()
		=> this.IsVisible = this.groups.Keys.Any(c => c.Windows.Count != 0);

	private void UpdatePseudoClasses()
	{
		var side = this.Side;
		this.PseudoClasses.Set(":left", side == Dock.Left);
		this.PseudoClasses.Set(":top", side == Dock.Top);
		this.PseudoClasses.Set(":right", side == Dock.Right);
		this.PseudoClasses.Set(":bottom", side == Dock.Bottom);
	}
}
