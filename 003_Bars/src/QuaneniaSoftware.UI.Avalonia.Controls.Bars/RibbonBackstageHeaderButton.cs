using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a button in the header column of a <see cref="RibbonBackstage"/>, which runs a command instead of showing a page.
/// </summary>
public class RibbonBackstageHeaderButton : Button, ISupportsCoerceKeyTipText
{
	/// <summary>
	/// Initializes static members of the <see cref="RibbonBackstageHeaderButton"/> class.
	/// </summary>
	static RibbonBackstageHeaderButton()
	{
		KeyTipService.KeyTipInvokedEvent.AddClassHandler<RibbonBackstageHeaderButton>(static (x, e) => x.OnKeyTipInvoked(e));
		// A string content is the label that an empty key tip text is generated from
		ContentProperty.Changed.AddClassHandler<RibbonBackstageHeaderButton>(static (x, _) => BarControlService.SetLabel(x, x.Content as string));
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonBackstageHeaderButtonAutomationPeer(this);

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
