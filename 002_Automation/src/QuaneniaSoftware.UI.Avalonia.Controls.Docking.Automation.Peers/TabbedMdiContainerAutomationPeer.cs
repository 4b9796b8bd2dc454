namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

/// <summary>
/// Exposes a <see cref="TabbedMdiContainer"/> to UI automation.
/// </summary>
public class TabbedMdiContainerAutomationPeer : DockingWindowContainerBaseAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="TabbedMdiContainerAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The tabbed MDI container.</param>
	public TabbedMdiContainerAutomationPeer(TabbedMdiContainer owner)
		: base(owner)
	{
	}

	/// <inheritdoc/>
	protected override string GetLocalizedControlTypeCore()
		=> "tabbed mdi container";
}
