using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Represents a <see cref="ToggleButtonAutomationPeer"/> for the <see cref="BarCheckBox"/> control.
/// </summary>
public class BarCheckBoxAutomationPeer : BarToggleButtonAutomationPeer {
	/// <summary>
	/// Initializes a new instance of the <see cref="BarCheckBoxAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The <see cref="BarCheckBox"/> view to associate with this <see cref="ToggleButtonAutomationPeer"/>.</param>
	public BarCheckBoxAutomationPeer(BarCheckBox owner) : base(owner) {
	}

	/// <summary>
	/// Gets the localized name of the underlying control type for this <see cref="BarCheckBoxAutomationPeer"/> element.
	/// </summary>
	/// <returns>The localized name of the control type.</returns>
	protected override string GetLocalizedControlTypeCore()
		=> "bar checkbox";
}
