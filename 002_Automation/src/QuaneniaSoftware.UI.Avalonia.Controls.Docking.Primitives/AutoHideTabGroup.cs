namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

using System.Collections.Specialized;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Metadata;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Data;
using global::Avalonia.Input;
using global::Avalonia.Interactivity;
using QuaneniaSoftware.UI.Avalonia;

/// <summary>
/// Represents the tabs, in an <see cref="AutoHideTabStrip"/>, of the tool windows of one auto-hidden tool window
/// container: pointing at a tab opens the window in the auto-hide popup after a delay, clicking it opens it at once.
/// </summary>
[TemplatePart("PART_ItemsHost", typeof(Panel))]
public class AutoHideTabGroup : TemplatedControl
{
	private readonly AutoHideTabStrip tabStrip;
	private Panel? itemsHost;

	/// <summary>
	/// Initializes a new instance of the <see cref="AutoHideTabGroup"/> class.
	/// </summary>
	/// <param name="tabStrip">The tab strip that shows the group.</param>
	/// <param name="container">The auto-hidden tool window container.</param>
	internal AutoHideTabGroup(AutoHideTabStrip tabStrip, ToolWindowContainer container)
	{
		this.tabStrip = tabStrip;
		this.Container = container;
		this.IsVisible = container.Windows.Count != 0;
		this.PseudoClasses.Set(":left", tabStrip.Side == Dock.Left);
		this.PseudoClasses.Set(":top", tabStrip.Side == Dock.Top);
		this.PseudoClasses.Set(":right", tabStrip.Side == Dock.Right);
		this.PseudoClasses.Set(":bottom", tabStrip.Side == Dock.Bottom);

		if (container.Windows is INotifyCollectionChanged windows)
			windows.CollectionChanged += this.OnWindowsChanged;
	}

	/// <summary>
	/// Gets the auto-hidden tool window container.
	/// </summary>
	internal ToolWindowContainer Container { get; }

	/// <summary>
	/// Stops following the windows of the container, once the group is removed.
	/// </summary>
	internal void Detach()
	{
		if (this.Container.Windows is INotifyCollectionChanged windows)
			windows.CollectionChanged -= this.OnWindowsChanged;
	}

	/// <summary>
	/// Rebuilds the tabs.
	/// </summary>
	internal void Refresh()
	{
		this.IsVisible = this.Container.Windows.Count != 0;
		if (this.itemsHost == null)
			return;

		this.itemsHost.Children.Clear();
		var template = this.tabStrip.DockHost?.DockSite?.AutoHideTabItemTemplate;
		foreach (var window in this.Container.Windows)
		{
			if (window is not ToolWindow toolWindow)
				continue;

			var tab = new Button { Focusable = false, Tag = toolWindow };
			if (template != null)
			{
				var content = template.Build(toolWindow);
				if (content != null)
					content.DataContext = toolWindow;
				tab.Content = content;
			}
			else
				tab.BindToProperty(ContentControl.ContentProperty, toolWindow, DockingWindow.TitleProperty, BindingMode.OneWay);

			tab.Click += this.OnTabClick;
			tab.PointerEntered += this.OnTabPointerEntered;
			tab.PointerExited += this.OnTabPointerExited;
			this.itemsHost.Children.Add(tab);
		}
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		this.itemsHost?.Children.Clear();
		this.itemsHost = e.NameScope.Find<Panel>("PART_ItemsHost");
		this.Refresh();
	}

	private static ToolWindow? GetWindow(object? sender) => (sender as Control)?.Tag as ToolWindow;

	private void OnTabClick(object? sender, RoutedEventArgs e) => GetWindow(sender)?.Activate(true);

	private void OnTabPointerEntered(object? sender, PointerEventArgs e)
	{
		if (GetWindow(sender) is { } window)
			this.tabStrip.DockHost?.GetAutoHidePopupController().ActivatePopup(window, false);
	}

	private void OnTabPointerExited(object? sender, PointerEventArgs e)
	{
		if (GetWindow(sender) is { } window)
			this.tabStrip.DockHost?.GetAutoHidePopupController().DeactivatePopup(window, false);
	}

	private void OnWindowsChanged(object? sender, NotifyCollectionChangedEventArgs e)
	{
		this.Refresh();
		this.tabStrip.UpdateVisibility();
	}
}
