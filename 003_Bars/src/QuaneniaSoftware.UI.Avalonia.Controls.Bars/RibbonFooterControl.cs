using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents the strip shown under a <see cref="Ribbon"/> for its <see cref="Ribbon.FooterContent"/>, with a button that
/// runs <see cref="Ribbon.ClearFooterCommand"/>.
/// </summary>
public class RibbonFooterControl : ContentControl
{
	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonFooterControlAutomationPeer(this);
}
