namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using global::Avalonia.Automation;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Controls;

using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents a <see cref="AutomationPeer" /> for <see cref="BarMenuControlWrapper" />.
/// </summary>
public class BarMenuControlWrapperAutomationPeer : MenuItemAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="BarMenuControlWrapperAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The <see cref="AutomationPeer"/> owner.</param>
	public BarMenuControlWrapperAutomationPeer(BarMenuControlWrapper owner) : base(owner)
	{
	}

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
		=> "bar menu control wrapper";

	/// <summary>
	/// Gets the text label of the control that is associated with this automation peer.
	/// </summary>
	/// <returns>The text label.</returns>
	protected override string GetNameCore()
	{
		var wrapper = Owner as BarMenuControlWrapper;
		// Only a Control header is used. A string or other non-control header goes straight to the
		// base name.
		var header = wrapper?.Header as Control;
		// The name is the label attached to the header element through
		// BarControlService.LabelProperty. It is read from that element's peer, not from the
		// header's own name.
		var result = header != null
			? (CreatePeerForElement(header) as ControlAutomationPeer).GetStringPropertyValue(BarControlService.LabelProperty)
			: null;
		// If there is no control header or no label, the default menu item name is used.
		result ??= base.GetNameCore();
		return result;
	}
}
