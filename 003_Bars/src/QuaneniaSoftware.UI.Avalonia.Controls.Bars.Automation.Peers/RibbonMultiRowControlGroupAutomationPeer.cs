using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/////////////////////////////////////////////////////////////////////////////////////////////
/// <summary>
/// Represents the <see cref="RibbonMultiRowControlGroup"/> as an automation peer class for
/// UI automation.
/// </summary>
/////////////////////////////////////////////////////////////////////////////////////////////
public class RibbonMultiRowControlGroupAutomationPeer : ControlAutomationPeer {
	// Constructors
	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonMultiRowControlGroupAutomationPeer"/>
	/// class.
	/// </summary>
	/// <param name="owner">
	/// A <see cref="RibbonMultiRowControlGroup"/> that is associated with this
	/// <see cref="RibbonMultiRowControlGroupAutomationPeer"/>.
	/// </param>
	/// <exception cref="ArgumentNullException"><paramref name="owner"/> is <c>null</c>.</exception>
	/////////////////////////////////////////////////////////////////////////////////////////////
	public RibbonMultiRowControlGroupAutomationPeer(RibbonMultiRowControlGroup owner) 
		: base(owner) { }

	// Methods
	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Gets the control type for the element that is associated with the <see cref="AutomationPeer"/>. This method is
	/// called by GetAutomationControlType.
	/// </summary>
	/// <returns>
	/// The <see cref="AutomationControlType.Group"/>.
	/// </returns>
	/////////////////////////////////////////////////////////////////////////////////////////////
	protected override AutomationControlType GetAutomationControlTypeCore() {
		// Reported as a Group so clients treat it as a container.
		// RibbonGroupCollapsedButtonAutomationPeer never yields this type as a child; it lifts the
		// group's items up instead.
		return AutomationControlType.Group;
	}

	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Gets a string class name that represents the element that is associated with the
	/// <see cref="ControlAutomationPeer"/>. This method is called by GetClassName.
	/// </summary>
	/// <returns>
	/// The class name.
	/// </returns>
	/////////////////////////////////////////////////////////////////////////////////////////////
	protected override string GetClassNameCore() {
		// Uses the runtime type, so subclasses report their own type name.
		return Owner.GetType().Name;
	}

	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Gets the localized control type for the element that is associated with the <see cref="AutomationPeer"/>. This method is
	/// called by GetLocalizedControlType.
	/// </summary>
	/// <returns>
	/// The localized control type.
	/// </returns>
	/////////////////////////////////////////////////////////////////////////////////////////////
	protected override string GetLocalizedControlTypeCore() {
		// Fixed English text reported as the control type.
		return "ribbon multi-row control group";
	}

	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Gets the name that is associated with the <see cref="RibbonMultiRowControlGroup"/>. This method is
	/// called by GetName.
	/// </summary>
	/// <returns>
	/// <c>NULL</c>.
	/// </returns>
	/////////////////////////////////////////////////////////////////////////////////////////////
	protected override string? GetNameCore() {
		// The base name lookup is never consulted. The group therefore stays nameless even when a
		// name is set on the owner, and clients describe it only through its children.
		return null;
	}
}
