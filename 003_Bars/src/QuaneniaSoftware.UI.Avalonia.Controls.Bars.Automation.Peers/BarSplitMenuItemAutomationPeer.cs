namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using global::Avalonia.Automation.Peers;

/// <summary>
/// Represents a <see cref="AutomationPeer" /> for <see cref="BarSplitMenuItem" />.
/// </summary>
public class BarSplitMenuItemAutomationPeer : MenuItemAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="BarSplitMenuItemAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The <see cref="AutomationPeer"/> owner.</param>
	public BarSplitMenuItemAutomationPeer(BarSplitMenuItem owner) : base(owner)
	{
	}

	/// <summary>
	/// Gets a description of the type of control that is supported by the automation peer.
	/// </summary>
	/// <returns>
	/// A String that contains the control type.
	/// </returns>
	protected override string GetLocalizedControlTypeCore()
		=> "bar split menu item";
}
