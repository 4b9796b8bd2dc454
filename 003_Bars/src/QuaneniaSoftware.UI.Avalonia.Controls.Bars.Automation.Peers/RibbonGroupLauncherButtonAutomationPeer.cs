using System.Diagnostics.CodeAnalysis;
using Avalonia.Automation.Peers;
using Avalonia.Metadata;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/////////////////////////////////////////////////////////////////////////////////////////////
/// <summary>
/// Represents the <see cref="RibbonGroupLauncherButton"/> as an automation peer class for
/// UI automation.
/// </summary>
/////////////////////////////////////////////////////////////////////////////////////////////
public class RibbonGroupLauncherButtonAutomationPeer : ButtonAutomationPeer {
	// Constructors
	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonGroupLauncherButtonAutomationPeer"/>
	/// class.
	/// </summary>
	/// <param name="owner">
	/// A <see cref="RibbonGroupLauncherButton"/> that is associated with this
	/// <see cref="RibbonGroupLauncherButtonAutomationPeer"/>.
	/// </param>
	/// <exception cref="ArgumentNullException"><paramref name="owner"/> is <c>null</c>.</exception>
	/////////////////////////////////////////////////////////////////////////////////////////////
	public RibbonGroupLauncherButtonAutomationPeer(RibbonGroupLauncherButton owner) 
		: base(owner) { }

	// Methods
	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Gets the System.String that describes the string identifier for the element that is associated with the
	/// <see cref="ButtonAutomationPeer"/>. This method is called by GetAutomationId.
	/// </summary>
	/// <returns>
	/// The id of the element that is associated with the <see cref="ButtonAutomationPeer"/>.
	/// </returns>
	/////////////////////////////////////////////////////////////////////////////////////////////		
	[return: MaybeNull]
	protected override string GetAutomationIdCore() {
		// The base lookup is passed as a delegate rather than as its result, so it only runs if
		// ResolveAutomationId invokes it. The result may be null, as the MaybeNull attribute
		// declares.
		return this.ResolveAutomationId(base.GetAutomationIdCore);
	}

	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Gets a string class name that represents the element that is associated with the
	/// <see cref="ButtonAutomationPeer"/>. This method is called by GetClassName.
	/// </summary>
	/// <returns>
	/// The class name.
	/// </returns>
	/////////////////////////////////////////////////////////////////////////////////////////////
	protected override string GetClassNameCore() {
		// Uses the runtime type, so a subclass of RibbonGroupLauncherButton reports its own type
		// name.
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
		// Fixed English text reported as the control type. This class derives from
		// ButtonAutomationPeer rather than the bar peer bases used by the other ribbon buttons.
		return "ribbon group launcher button";
	}
}
