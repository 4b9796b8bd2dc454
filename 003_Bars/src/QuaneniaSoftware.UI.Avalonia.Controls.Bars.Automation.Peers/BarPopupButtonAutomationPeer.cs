namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using global::Avalonia.Automation;
using global::Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents a <see cref="AutomationPeer" /> for <see cref="BarPopupButton" />.
/// </summary>
public class BarPopupButtonAutomationPeer : BarPopupButtonBaseAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="BarPopupButtonAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The <see cref="AutomationPeer"/> owner.</param>
	public BarPopupButtonAutomationPeer(BarPopupButton owner) : base(owner)
	{
	}

	/// <summary>
	/// Gets a description of the type of control that is supported by the automation peer.
	/// </summary>
	/// <returns>
	/// A String that contains the control type.
	/// </returns>
	protected override string GetLocalizedControlTypeCore()
		=> "bar popup button";
}
