using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/////////////////////////////////////////////////////////////////////////////////////////////
/// <summary>
/// Represents the <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonQuickAccessToolBarOverflowButton"/> as an automation peer class for
/// UI automation.
/// </summary>
/////////////////////////////////////////////////////////////////////////////////////////////
public class RibbonQuickAccessToolBarOverflowButtonAutomationPeer : BarButtonAutomationPeer {
	// Methods
	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonQuickAccessToolBarOverflowButtonAutomationPeer"/>
	/// class.
	/// </summary>
	/// <param name="owner">
	/// A <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonQuickAccessToolBarOverflowButton"/>
	/// that is associated with this <see cref="RibbonQuickAccessToolBarOverflowButtonAutomationPeer"/>.
	/// </param>
	/// <exception cref="System.ArgumentNullException">
	/// <paramref name="owner"/> is <c>null</c>.
	/// </exception>
	/////////////////////////////////////////////////////////////////////////////////////////////
	public RibbonQuickAccessToolBarOverflowButtonAutomationPeer(QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonQuickAccessToolBarOverflowButton owner) 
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
		// This text has no "ribbon" prefix. The quick-access toolbar peer removes this peer from
		// its children when the inline overflow button is disabled.
		return "overflow button";
	}
}
