using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// An automation peer abstraction for <see cref="SettingsGroup"/>.
/// </summary>
public class SettingsGroupAutomationPeer : ItemsControlAutomationPeer
{	
	/// <summary>
	/// Initializes a new instance of the <see cref="SettingsGroupAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The owner of the instance.</param>
	public SettingsGroupAutomationPeer(SettingsGroup owner) : base(owner)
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
		// Reported as a group, so the settings items read as members of one block.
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
		return "settings group";
	}
}
