using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents the dialog launcher button shown in the label row of a <see cref="RibbonGroup"/>.
/// </summary>
public class RibbonGroupLauncherButton : Button, ISupportsCoerceKeyTipText
{
	/// <summary>
	/// Initializes static members of the <see cref="RibbonGroupLauncherButton"/> class.
	/// </summary>
	static RibbonGroupLauncherButton()
	{
		KeyTipService.KeyTipInvokedEvent.AddClassHandler<RibbonGroupLauncherButton>(static (x, e) => x.OnKeyTipInvoked(e));
		ScreenTipService.ConfigureScreenTipProperties<RibbonGroupLauncherButton>();
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonGroupLauncherButtonAutomationPeer(this);

	/// <summary>
	/// Called when a key tip is invoked for the button, which clicks it.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e)
	{
		if (e.Source == this)
		{
			this.OnClick();
			e.Handled = true;
		}
	}
}
