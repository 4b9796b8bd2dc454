using System;
using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a toggle button displayed as a check box with a label.
/// </summary>
public class BarCheckBox : BarToggleButton
{
	/// <summary>
	/// Initializes static members of the <see cref="BarCheckBox"/> class.
	/// </summary>
	static BarCheckBox()
	{
		ScreenTipService.ConfigureScreenTipProperties<BarCheckBox>();
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new BarCheckBoxAutomationPeer(this);

	/// <summary>
	/// Gets the type used as the style key, which is <see cref="BarCheckBox"/>.
	/// </summary>
	protected override Type StyleKeyOverride => typeof(BarCheckBox);
}
