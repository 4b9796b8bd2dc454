/*
 * Stacks child controls exactly like a StackPanel and differs only in the automation peer it gives
 * to accessibility and UI automation clients.
 */
namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

using System.ComponentModel;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Data;
using global::Avalonia.Input;
using global::Avalonia.Layout;
using global::Avalonia.Media;
using global::Avalonia.Platform;
using global::Avalonia.Reactive;
using global::Avalonia.Metadata;
using global::Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

/// <summary>
/// Represents the button panel in an <see cref="AdvancedTabControl"/>.
/// </summary>
[ToolboxItem(false)]
public class AdvancedTabControlButtonPanel : StackPanel {
	/// <summary>
	/// Avalonia calls this to build the control's automation peer, so automation sees the panel
	/// through this dedicated peer type instead of the default one.
	/// </summary>
	protected override AutomationPeer OnCreateAutomationPeer() {
		return new AdvancedTabControlButtonPanelAutomationPeer(this);
	}
}
