namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

/// <summary>
/// Exposes a <see cref="ToolWindow"/> to UI automation.
/// </summary>
public class ToolWindowAutomationPeer : DockingWindowAutomationPeerBase
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ToolWindowAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The tool window.</param>
	public ToolWindowAutomationPeer(ToolWindow owner)
		: base(owner)
	{
	}

	/// <inheritdoc/>
	protected override string GetLocalizedControlTypeCore()
		=> "tool window";
}
