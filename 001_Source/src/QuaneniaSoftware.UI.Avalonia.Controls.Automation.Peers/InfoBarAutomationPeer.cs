using Avalonia.Automation.Peers;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Represents the UI Automation peer object for a <see cref="InfoBar"/> control.
/// </summary>
public class InfoBarAutomationPeer : ContentControlAutomationPeer {
	/// <summary>
	/// Initializes a new instance of the <see cref="InfoBarAutomationPeer"/> class.
	/// </summary>
	public InfoBarAutomationPeer(InfoBar owner)
		: base(owner) {
	}

	/// <summary>
	/// Gets the control type for the element that is associated with the UI Automation peer.
	/// </summary>
	/// <returns>The control type.</returns>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.StatusBar;

	/// <summary>
	/// Gets an string that contains the name of the control that is associated with this peer.
	/// </summary>
	/// <returns>
	/// A string that indicates the name of this control.
	/// </returns>
	protected override string GetClassNameCore() => this.Owner.GetType().Name;

	/// <summary>
	/// Gets the control type for the element that is associated with the UI Automation peer.
	/// </summary>
	/// <returns>The localized control type string from the resource.</returns>
	protected override string GetLocalizedControlTypeCore() => "info bar";
}
