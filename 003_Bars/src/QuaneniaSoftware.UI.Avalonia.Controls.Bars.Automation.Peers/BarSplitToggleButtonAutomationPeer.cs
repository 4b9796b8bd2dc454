namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using global::Avalonia.Automation;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Automation.Provider;

/// <summary>
/// Represents a <see cref="AutomationPeer" /> for <see cref="BarSplitToggleButton" />.
/// </summary>
public class BarSplitToggleButtonAutomationPeer : BarSplitButtonAutomationPeer, IToggleProvider
{
	/// <summary>
	/// Initializes a new instance of the <see cref="BarSplitToggleButtonAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The <see cref="AutomationPeer"/> owner.</param>
	public BarSplitToggleButtonAutomationPeer(BarSplitToggleButton owner) : base(owner)
	{
	}

	ToggleState IToggleProvider.ToggleState
	{
		get
		{
			// An owner that is not a BarSplitToggleButton reports Indeterminate, since there is no
			// checked state to read.
			if (Owner is not BarSplitToggleButton barSplitToggleButton)
				return ToggleState.Indeterminate;

			// IsChecked is a plain bool here, so a real owner only ever reports On or Off.
			return barSplitToggleButton.IsChecked
				? ToggleState.On
				: ToggleState.Off;
		}
	}

	/// <summary>
	/// Cycles through the toggle states of the control.
	/// </summary>
	void IToggleProvider.Toggle()
	{
		// Toggling a disabled button is rejected rather than ignored.
		if (!IsEnabled())
			throw new ElementNotEnabledException();

		if (Owner is BarSplitToggleButton barSplitToggleButton)
			barSplitToggleButton.Toggle();
	}

	/// <summary>
	/// Gets a description of the type of control that is supported by the automation peer.
	/// </summary>
	/// <returns>
	/// A String that contains the control type.
	/// </returns>
	protected override string GetLocalizedControlTypeCore()
		=> "bar split toggle button";
}
