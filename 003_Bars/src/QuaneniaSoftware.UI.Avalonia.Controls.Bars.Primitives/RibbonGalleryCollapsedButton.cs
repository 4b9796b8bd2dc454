using System.ComponentModel;
using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents the collapsed <see cref="RibbonGallery"/> button.
/// </summary>
[ToolboxItem(false)]
public class RibbonGalleryCollapsedButton : BarPopupButton {
	/// <summary>
	/// Creates an <see cref="AutomationPeer"/> for this control.
	/// </summary>
	/// <returns>An <see cref="AutomationPeer"/> for this control.</returns>
	protected override AutomationPeer OnCreateAutomationPeer() {
#pragma warning disable IDE0022
		// A control-specific peer lets automation clients tell this collapsed gallery button apart
		// from a plain popup button.
		return new RibbonGalleryCollapsedButtonAutomationPeer(this);
#pragma warning restore IDE0022
	}
}
