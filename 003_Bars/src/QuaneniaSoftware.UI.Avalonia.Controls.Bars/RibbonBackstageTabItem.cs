using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a tab of a <see cref="RibbonBackstage"/>: a header in the backstage's header column and the page it shows.
/// </summary>
public class RibbonBackstageTabItem : TabItem, ISupportsCoerceKeyTipText
{
	/// <summary>
	/// Identifies the <see cref="KeyTipText"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> KeyTipTextProperty =
		KeyTipService.KeyTipTextProperty.AddOwner<RibbonBackstageTabItem>();

	/// <summary>
	/// Initializes static members of the <see cref="RibbonBackstageTabItem"/> class.
	/// </summary>
	static RibbonBackstageTabItem()
	{
		KeyTipService.KeyTipInvokedEvent.AddClassHandler<RibbonBackstageTabItem>(static (x, e) => x.OnKeyTipInvoked(e));
		// A string header is the label that an empty key tip text is generated from
		HeaderProperty.Changed.AddClassHandler<RibbonBackstageTabItem>(static (x, _) => BarControlService.SetLabel(x, x.Header as string));
	}

	/// <summary>
	/// Gets or sets the key tip text.
	/// </summary>
	public string? KeyTipText
	{
		get => this.GetValue(KeyTipTextProperty);
		set => this.SetValue(KeyTipTextProperty, value);
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonBackstageTabItemAutomationPeer(this);

	/// <summary>
	/// Selects the tab when it is pressed with the left button, since the <see cref="RibbonBackstage"/> leaves that to its tabs.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected override void OnPointerPressed(PointerPressedEventArgs e)
	{
		base.OnPointerPressed(e);
		if (!e.Handled && e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
		{
			this.SetCurrentValue(IsSelectedProperty, true);
			e.Handled = true;
		}
	}

	/// <summary>
	/// Called when a key tip is invoked for the tab, which selects it and moves the key tips into its page.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e)
	{
		if (e.Source != this)
			return;

		this.SetCurrentValue(IsSelectedProperty, true);
		if (this.Content is InputElement content)
			e.TargetScope = content;
		e.Handled = true;
	}
}
