using Avalonia.Automation.Peers;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Represents the UI Automation peer object for a <see cref="AvatarGroup"/> control.
/// </summary>
public class AvatarGroupAutomationPeer : ItemsControlAutomationPeer {
	/// <summary>
	/// Initializes a new instance of the <see cref="AvatarGroupAutomationPeer"/> class.
	/// </summary>
	public AvatarGroupAutomationPeer(AvatarGroup owner)
		: base(owner) {
	}

	/// <summary>
	/// Gets the control type for the element that is associated with the UI Automation peer.
	/// </summary>
	/// <returns>The localized control type string from the resource.</returns>
	protected override string GetLocalizedControlTypeCore() => "avatar group";
}
