namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using global::Avalonia.Automation;
using global::Avalonia.Automation.Peers;

/// <summary>
/// Represents a <see cref="AutomationPeer" /> for <see cref="BarMainMenu" />.
/// </summary>
public class BarMainMenuAutomationPeer : ItemsControlAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="BarMainMenuAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The <see cref="AutomationPeer"/> owner.</param>
	public BarMainMenuAutomationPeer(BarMainMenu owner) : base(owner)
	{
	}

	/// <summary>
	/// Gets the type of automation control that is reported by the automation peer.
	/// </summary>
	/// <returns>A <see cref="AutomationControlType.Menu"/>.</returns>
	protected override AutomationControlType GetAutomationControlTypeCore()
		=> AutomationControlType.Menu;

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
		=> "main menu";
}
