using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/////////////////////////////////////////////////////////////////////////////////////////////
/// <summary>
/// Represents the <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonGroupOverflowButton"/> as an automation peer class for
/// UI automation.
/// </summary>
/////////////////////////////////////////////////////////////////////////////////////////////
public class RibbonGroupOverflowButtonAutomationPeer : BarPopupButtonBaseAutomationPeer {
	// Methods
	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonGroupOverflowButtonAutomationPeer"/>
	/// class.
	/// </summary>
	/// <param name="owner">
	/// A <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonGroupOverflowButton"/> that is
	/// associated with this <see cref="RibbonGroupOverflowButtonAutomationPeer"/>.
	/// </param>
	/// <exception cref="System.ArgumentNullException">
	/// <paramref name="owner"/> is <c>null</c>.
	/// </exception>
	/////////////////////////////////////////////////////////////////////////////////////////////
	public RibbonGroupOverflowButtonAutomationPeer(QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonGroupOverflowButton owner) 
		: base(owner) { }

	// Methods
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
		// This text is the only member this class overrides. Every other member, including how the
		// popup state is exposed, is inherited from BarPopupButtonBaseAutomationPeer.
		return "ribbon group overflow button";
	}
}
