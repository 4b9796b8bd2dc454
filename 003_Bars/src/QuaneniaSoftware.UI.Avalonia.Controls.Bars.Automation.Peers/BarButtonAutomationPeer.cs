using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Represents a <see cref="ButtonAutomationPeer"/> for the <see cref="BarButton"/> control.
/// </summary>
public class BarButtonAutomationPeer : ButtonAutomationPeer {
	/// <summary>
	/// Initializes a new instance of the <see cref="BarButtonAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The <see cref="BarButton"/> view to associate with this <see cref="ButtonAutomationPeer"/>.</param>
	public BarButtonAutomationPeer(BarButton owner) : base(owner) {
	}

	/// <summary>
	/// Gets the automation ID of the element.
	/// </summary>
	/// <returns>A <see cref="string"/> that contains the automation ID of the element.</returns>
	protected override string GetAutomationIdCore()
		=> this.ResolveAutomationId(base.GetAutomationIdCore);

	/// <summary>
	/// Gets the collection of child elements of the <see cref="BarButtonAutomationPeer"/> element.
	/// </summary>
	/// <returns>The collection of child elements.</returns>
	protected override IReadOnlyList<AutomationPeer> GetChildrenCore()
		// Shouldn't have children exposed to UIA
		=> null!;

	/// <summary>
	/// Gets the class name.
	/// </summary>
	/// <returns>The class name.</returns>
	protected override string GetClassNameCore()
		=> Owner.GetType().Name;

	/// <summary>
	/// Gets the localized name of the underlying control type for this <see cref="BarButtonAutomationPeer"/> element.
	/// </summary>
	/// <returns>The localized name of the control type.</returns>
	protected override string GetLocalizedControlTypeCore()
		=> "bar button";
}
