namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using global::Avalonia.Automation;
using global::Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents a <see cref="AutomationPeer" /> for <see cref="BarGalleryBase" />-derived types.
/// </summary>
public class BarGalleryBaseAutomationPeer : SelectingItemsControlAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="BarGalleryBaseAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The <see cref="AutomationPeer"/> owner.</param>
	public BarGalleryBaseAutomationPeer(BarGalleryBase owner) : base(owner)
	{
	}

	/// <summary>
	/// Gets the string that communicates the visual status of the <see cref="AutomationPeer" />.
	/// </summary>
	/// <returns>The string that contains the automation identifier.</returns>
	protected override string GetAutomationIdCore()
		=> this.ResolveAutomationId(base.GetAutomationIdCore);

	/// <summary>
	/// Gets the type of automation control that is reported by the automation peer.
	/// </summary>
	/// <returns>A <see cref="AutomationControlType.MenuItem"/>.</returns>
	protected override AutomationControlType GetAutomationControlTypeCore()
		=> AutomationControlType.MenuItem;

	/// <summary>
	/// Gets the string that identifies the class that is associated with this <see cref="AutomationPeer" />.
	/// </summary>
	/// <returns>The automation class name.</returns>
	protected override string GetClassNameCore()
		=> Owner.GetType().Name;

	/// <summary>
	/// Naming goes through ResolveName, which is given the base lookup as a delegate. Subclasses
	/// such as the combo box and menu gallery inherit this. They also inherit the MenuItem control
	/// type unless they override it, as the combo box does.
	/// </summary>
	protected override string GetNameCore()
		=> this.ResolveName(base.GetNameCore);
}
