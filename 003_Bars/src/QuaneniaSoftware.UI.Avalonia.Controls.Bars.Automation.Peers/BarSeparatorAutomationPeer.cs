namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using global::Avalonia.Automation;
using global::Avalonia.Automation.Peers;

/// <summary>
/// Represents a <see cref="AutomationPeer" /> for <see cref="BarSeparator" />.
/// </summary>
public class BarSeparatorAutomationPeer : ControlAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="BarSeparatorAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The <see cref="AutomationPeer"/> owner.</param>
	public BarSeparatorAutomationPeer(BarSeparator owner) : base(owner)
	{
	}

	/// <summary>
	/// Gets the type of automation control that is reported by the automation peer.
	/// </summary>
	/// <returns>A <see cref="AutomationControlType.Separator" />.</returns>
	protected override AutomationControlType GetAutomationControlTypeCore()
		=> AutomationControlType.Separator;

	/// <summary>
	/// Gets the string that identifies the class that is associated with this <see cref="AutomationPeer" />.
	/// </summary>
	/// <returns>The automation class name.</returns>
	protected override string GetClassNameCore()
		=> Owner.GetType().Name;

	/// <summary>
	/// Gets a description of the control that this AutomationPeer type represents.
	/// </summary>
	/// <returns>
	/// A string that contains the automation control description.
	/// </returns>
	protected override string GetLocalizedControlTypeCore()
		=> "bar separator";

	/// <summary>
	/// Indicates whether an element is an element that conveys content to users. This is defined on the supporting automation peer class for each control.
	/// </summary>
	/// <returns>
	/// True if the control is an automation peer that represents content; otherwise false. The default is true.
	/// </returns>
	protected override bool IsContentElementCore()
		=> false;
}
