using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a separator line in the header column of a <see cref="RibbonBackstage"/>.
/// </summary>
public class RibbonBackstageHeaderSeparator : Separator
{
	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonBackstageHeaderSeparatorAutomationPeer(this);
}
