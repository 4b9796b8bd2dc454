using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

/// <summary>
/// Exposes an <see cref="AdvancedTabItem"/> to UI automation, named after its header.
/// </summary>
public class AdvancedTabItemAutomationPeer : ListItemAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="AdvancedTabItemAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The tab item.</param>
	public AdvancedTabItemAutomationPeer(AdvancedTabItem owner)
		: base(owner)
	{
	}

	/// <inheritdoc/>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.TabItem;

	/// <inheritdoc/>
	protected override string GetClassNameCore() => this.Owner.GetType().Name;

	/// <inheritdoc/>
	protected override string? GetNameCore()
	{
		var name = base.GetNameCore();
		return (string.IsNullOrEmpty(name) && (this.Owner is AdvancedTabItem { Header: string header })) ? header : name;
	}
}
