using Avalonia.Automation.Peers;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Represents the UI Automation peer object for a <see cref="Avatar"/> control.
/// </summary>
public class AvatarAutomationPeer : ButtonAutomationPeer {
	/// <summary>
	/// Initializes a new instance of the <see cref="AvatarAutomationPeer"/> class.
	/// </summary>
	public AvatarAutomationPeer(Avatar owner)
		: base((Button)owner) {
	}

	/// <summary>
	/// Gets the control type for the element that is associated with the UI Automation peer.
	/// </summary>
	/// <returns>The localized control type string from the resource.</returns>
	protected override string GetLocalizedControlTypeCore() => "avatar";
}
