namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

using global::Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Exposes a <see cref="TitleBarPanel"/> to UI automation.
/// </summary>
public class TitleBarPanelAutomationPeer : ControlAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="TitleBarPanelAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The title bar.</param>
	public TitleBarPanelAutomationPeer(TitleBarPanel owner)
		: base(owner)
	{
	}

	/// <inheritdoc/>
	protected override AutomationControlType GetAutomationControlTypeCore()
		=> AutomationControlType.TitleBar;

	/// <inheritdoc/>
	protected override string GetClassNameCore()
		=> this.Owner.GetType().Name;
}
