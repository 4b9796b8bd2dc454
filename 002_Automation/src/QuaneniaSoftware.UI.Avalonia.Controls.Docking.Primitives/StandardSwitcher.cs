namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

using global::Avalonia.Automation.Peers;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Metadata;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

/// <summary>
/// Represents the default window switcher: a list of the open windows, with the selected one highlighted.
/// </summary>
[TemplatePart("PART_ItemsHost", typeof(Panel))]
public class StandardSwitcher : SwitcherBase
{
	private Panel? itemsHost;

	/// <summary>
	/// Returns the panel that holds the <see cref="StandardSwitcherItem"/> of each listed window.
	/// </summary>
	/// <returns>The panel, or <c>null</c> before the template is applied.</returns>
	internal Panel? _GetSwitcherItemsHost() => this.itemsHost;

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		this.itemsHost?.Children.Clear();
		this.itemsHost = e.NameScope.Find<Panel>("PART_ItemsHost");
		this.OnWindowsChanged();
		this.OnSelectedWindowChanged();
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new StandardSwitcherAutomationPeer(this);

	/// <inheritdoc/>
	protected override void OnSelectedWindowChanged()
	{
		if (this.itemsHost == null)
			return;

		foreach (var child in this.itemsHost.Children)
		{
			if (child is StandardSwitcherItem item)
				item.IsSelected = item.Window == this.SelectedWindow;
		}

		(ControlAutomationPeer.FromElement(this) as StandardSwitcherAutomationPeer)?.RaiseSelectionChanged();
	}

	/// <inheritdoc/>
	protected override void OnWindowsChanged()
	{
		if (this.itemsHost == null)
			return;

		this.itemsHost.Children.Clear();
		foreach (var window in this.Windows)
		{
			var item = new StandardSwitcherItem(window);
			item.PointerPressed += this.OnItemPointerPressed;
			this.itemsHost.Children.Add(item);
		}
	}

	private void OnItemPointerPressed(object? sender, PointerPressedEventArgs e)
	{
		if ((sender is not StandardSwitcherItem item) || (item.Window == null))
			return;

		e.Handled = true;
		this.SelectWindow(item.Window);
		this.ActivateSelectedWindow();
	}
}
