namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

using global::Avalonia.Automation.Peers;

/// <summary>
/// Exposes a <see cref="Workspace"/> to UI automation.
/// </summary>
public class WorkspaceAutomationPeer : ContentControlAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="WorkspaceAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The workspace.</param>
	public WorkspaceAutomationPeer(Workspace owner)
		: base(owner)
	{
	}

	/// <inheritdoc/>
	protected override AutomationControlType GetAutomationControlTypeCore()
		=> AutomationControlType.Pane;

	/// <inheritdoc/>
	protected override string GetClassNameCore()
		=> this.Owner.GetType().Name;

	/// <inheritdoc/>
	protected override string GetLocalizedControlTypeCore()
		=> "workspace";
}
