using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using Avalonia;
using System.ComponentModel;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Metadata;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents a control that is used by the <see cref="BarComboBox"/> control.
/// </summary>
[ToolboxItem(false)]
public class BarComboBoxEmbeddedTextBox : EmbeddedTextBox
{
	/// <summary>
	/// When implemented in a derived class, returns class-specific <see cref="T:Avalonia.Automation.Peers.AutomationPeer"/> subclass to associate with the derived class.
	/// </summary>
	/// <returns>
	/// The <see cref="T:Avalonia.Automation.Peers.AutomationPeer"/> subclass to return.
	/// </returns>
	protected override AutomationPeer OnCreateAutomationPeer()
	{
		// The only change from EmbeddedTextBox: automation clients get the combo-box specific peer
		// for this text box.
		return new global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers.BarComboBoxEmbeddedTextBoxAutomationPeer(this);
	}
}
