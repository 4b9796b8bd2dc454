namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

using global::Avalonia.Automation.Peers;
using global::Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

/// <summary>
/// Represents the title bar of a <see cref="ToolWindowContainer"/>: its gripper, icon, title and buttons.
/// </summary>
public class TitleBarPanel : DockPanel
{
	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer()
		=> new TitleBarPanelAutomationPeer(this);
}
