namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using global::Avalonia.Automation.Peers;

/// <summary>
/// Represents a <see cref="AutomationPeer" /> for <see cref="BarGalleryItem" />.
/// </summary>
public class BarGalleryItemAutomationPeer : ControlAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the BarGalleryItemAutomationPeer class.
	/// </summary>
	/// <param name="owner">The <see cref="AutomationPeer"/> owner.</param>
	public BarGalleryItemAutomationPeer(BarGalleryItem? owner) : base(owner)
	{
	}

	/// <summary>
	/// Gets the string that communicates the visual status of the <see cref="AutomationPeer" />.
	/// </summary>
	/// <returns>The string that contains the automation identifier.</returns>
	protected override string? GetAutomationIdCore()
		=> this.ResolveAutomationId(base.GetAutomationIdCore);

	/// <summary>
	/// Gets the string that identifies the class that is associated with this <see cref="AutomationPeer" />.
	/// </summary>
	/// <returns>The automation class name.</returns>
	protected override string GetClassNameCore()
		=> Owner.GetType().Name;

	/// <summary>
	/// Gets a description of the control that this AutomationPeer type represents.
	/// </summary>
	/// <returns>
	/// A string that contains the automation control description.
	/// </returns>
	protected override string GetLocalizedControlTypeCore()
		=> "bar gallery item";

	/// <summary>
	/// Gets the text label of the control that is associated with this automation peer.
	/// </summary>
	/// <returns>The text label.</returns>
	protected override string? GetNameCore()
		=> this.ResolveName(base.GetNameCore);
}
