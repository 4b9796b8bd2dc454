using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

/// <summary>
/// Exposes the <see cref="AdvancedTabControlButtonPanel"/> of an <see cref="AdvancedTabControl"/> to UI automation.
/// </summary>
public class AdvancedTabControlButtonPanelAutomationPeer : ControlAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="AdvancedTabControlButtonPanelAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The button panel.</param>
	public AdvancedTabControlButtonPanelAutomationPeer(AdvancedTabControlButtonPanel owner)
		: base(owner)
	{
	}

	/// <inheritdoc/>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Pane;

	/// <inheritdoc/>
	protected override string GetClassNameCore() => this.Owner.GetType().Name;
}
