namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using global::Avalonia.Automation;
using global::Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents a <see cref="AutomationPeer" /> for <see cref="BarMenuGallery" />.
/// </summary>
public class BarMenuGalleryAutomationPeer : BarGalleryBaseAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="BarMenuGalleryAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The <see cref="AutomationPeer"/> owner.</param>
	public BarMenuGalleryAutomationPeer(BarMenuGallery owner) : base(owner)
	{
	}

	/// <summary>
	/// Gets a description of the type of control that is supported by the automation peer.
	/// </summary>
	/// <returns>
	/// A String that contains the control type.
	/// </returns>
	protected override string GetLocalizedControlTypeCore()
		=> "bar menu gallery";
}
