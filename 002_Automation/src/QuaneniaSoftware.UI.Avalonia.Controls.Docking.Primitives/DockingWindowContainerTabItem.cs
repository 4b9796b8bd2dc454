namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

using System;
using global::Avalonia;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Data;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

/// <summary>
/// Represents the tab of a <see cref="DockingWindow"/> in a docking window container; its header shows the window's title.
/// </summary>
public class DockingWindowContainerTabItem : AdvancedTabItem
{
	private IDisposable? headerBinding;

	/// <inheritdoc/>
	protected override Type StyleKeyOverride => typeof(AdvancedTabItem);

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer()
		=> new DockingWindowContainerTabItemAutomationPeer(this);

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);

		if (change.Property == ContentProperty)
		{
			this.headerBinding?.Dispose();
			this.headerBinding = (change.NewValue is DockingWindow window)
				? this.BindToProperty(HeaderProperty, window, DockingWindow.TitleProperty, BindingMode.OneWay)
				: null;
		}
	}
}
