using Avalonia;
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
	/// Identifies the <see cref="KeyTipText"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> KeyTipTextProperty =
		KeyTipService.KeyTipTextProperty.AddOwner<RibbonGroupLauncherButton>();

	/// <summary>
	/// Identifies the <see cref="Label"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> LabelProperty =
		BarControlService.LabelProperty.AddOwner<RibbonGroupLauncherButton>();

	/// <summary>
	/// Identifies the <see cref="ScreenTipFooter"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> ScreenTipFooterProperty =
		ScreenTipService.ScreenTipFooterProperty.AddOwner<RibbonGroupLauncherButton>();

	/// <summary>
	/// Identifies the <see cref="ScreenTipHeader"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> ScreenTipHeaderProperty =
		ScreenTipService.ScreenTipHeaderProperty.AddOwner<RibbonGroupLauncherButton>();

	/// <summary>
	/// Initializes static members of the <see cref="RibbonGroupLauncherButton"/> class.
	/// </summary>
	static RibbonGroupLauncherButton()
	{
		KeyTipService.KeyTipInvokedEvent.AddClassHandler<RibbonGroupLauncherButton>(static (x, e) => x.OnKeyTipInvoked(e));
		ScreenTipService.ConfigureScreenTipProperties<RibbonGroupLauncherButton>();
	}

	/// <summary>
	/// Gets or sets the key tip text.
	/// </summary>
	public string? KeyTipText
	{
		get => this.GetValue(KeyTipTextProperty);
		set => this.SetValue(KeyTipTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the label, shown in the screen tip and when the button is cloned into a menu.
	/// </summary>
	public string? Label
	{
		get => this.GetValue(LabelProperty);
		set => this.SetValue(LabelProperty, value);
	}

	/// <summary>
	/// Gets or sets the footer of the button's screen tip.
	/// </summary>
	public object? ScreenTipFooter
	{
		get => this.GetValue(ScreenTipFooterProperty);
		set => this.SetValue(ScreenTipFooterProperty, value);
	}

	/// <summary>
	/// Gets or sets the header of the button's screen tip.
	/// </summary>
	public object? ScreenTipHeader
	{
		get => this.GetValue(ScreenTipHeaderProperty);
		set => this.SetValue(ScreenTipHeaderProperty, value);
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
