namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

/// <summary>
/// Exposes a <see cref="ToolWindowContainer"/> to UI automation.
/// </summary>
public class ToolWindowContainerAutomationPeer : DockingWindowContainerBaseAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ToolWindowContainerAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The tool window container.</param>
	public ToolWindowContainerAutomationPeer(ToolWindowContainer owner)
		: base(owner)
	{
	}

	/// <inheritdoc/>
	protected override string GetLocalizedControlTypeCore()
		=> "tool window container";
}
