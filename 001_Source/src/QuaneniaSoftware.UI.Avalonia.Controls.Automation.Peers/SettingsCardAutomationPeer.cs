using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// An automation peer abstraction for <see cref="SettingsCard"/>.
/// </summary>
public class SettingsCardAutomationPeer : ButtonAutomationPeer
{	
	/// <summary>
	/// Initializes a new instance of the <see cref="SettingsCardAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The owner of the instance.</param>
	public SettingsCardAutomationPeer(SettingsCard owner) : base(owner)
	{
	}
	
	/// <summary>
	/// Gets the control type used by the <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// The control type.
	/// </returns>
	protected override AutomationControlType GetAutomationControlTypeCore()
	{
		// Reported as a group, while the ButtonAutomationPeer base still supplies its button
		// behaviour.
		return AutomationControlType.Group;
	}

	/// <summary>
	/// Gets the string that describes the type used by the <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// The control's localized name.
	/// </returns>
	protected override string GetLocalizedControlTypeCore()
	{
		// A fixed string, returned the same for every culture.
		return "settings card";
	}
}
