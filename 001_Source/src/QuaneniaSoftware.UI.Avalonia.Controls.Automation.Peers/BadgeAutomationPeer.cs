using Avalonia.Automation.Peers;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Represents the UI Automation peer object for a <see cref="Badge"/> control.
/// </summary>
public class BadgeAutomationPeer : ContentControlAutomationPeer {
	/// <summary>
	/// Initializes a new instance of the <see cref="BadgeAutomationPeer"/> class.
	/// </summary>
	public BadgeAutomationPeer(Badge owner)
		: base(owner) {
	}

	/// <summary>
	/// Gets the control type for the element that is associated with the UI Automation peer.
	/// </summary>
	/// <returns>The control type.</returns>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Custom;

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
	protected override string GetLocalizedControlTypeCore() => "badge";

	/// <summary>
	/// Gets a value that indicates whether the element that is associated with this peer contains data that is presented to the user.
	/// </summary>
	/// <returns>
	/// true if the element is a content element; otherwise, false.
	/// </returns>
	protected override bool IsContentElementCore() => false;

	/// <summary>
	/// Gets a value that indicates whether the element that is associated with this peer is understood by the end user as
	/// interactive or as contributing to the logical structure of the control in the GUI.
	/// </summary>
	/// <returns>
	/// true if the element is a control element; otherwise, false.
	/// </returns>
	protected override bool IsControlElementCore() => false;
}
