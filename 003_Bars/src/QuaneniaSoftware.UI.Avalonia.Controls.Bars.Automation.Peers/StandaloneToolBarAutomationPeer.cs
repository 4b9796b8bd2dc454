using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Provides the automation peer of a <see cref="StandaloneToolBar"/>.
/// </summary>
public class StandaloneToolBarAutomationPeer : ItemsControlAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="StandaloneToolBarAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The tool bar.</param>
	public StandaloneToolBarAutomationPeer(StandaloneToolBar owner)
		: base(owner)
	{
	}

	/// <inheritdoc/>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.ToolBar;

	/// <inheritdoc/>
	protected override string? GetAutomationIdCore() => this.ResolveAutomationId(base.GetAutomationIdCore);

	/// <inheritdoc/>
	protected override string GetClassNameCore() => this.Owner.GetType().Name;
}
