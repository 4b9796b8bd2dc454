using Avalonia.Automation.Peers;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Represents the UI Automation peer object for a <see cref="Card"/> control.
/// </summary>
public class CardAutomationPeer : ButtonAutomationPeer {
	/// <summary>
	/// Initializes a new instance of the <see cref="CardAutomationPeer"/> class.
	/// </summary>
	public CardAutomationPeer(Card owner)
		: base((Button)owner) {
	}

	/// <summary>
	/// Gets the control type for the element that is associated with the UI Automation peer.
	/// </summary>
	/// <returns>The control type.</returns>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Group;

	/// <summary>
	/// Gets the control type for the element that is associated with the UI Automation peer.
	/// </summary>
	/// <returns>The localized control type string from the resource.</returns>
	protected override string GetLocalizedControlTypeCore() => "card";
}
