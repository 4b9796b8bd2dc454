namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using global::Avalonia.Automation;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Automation.Provider;
using global::Avalonia.Threading;

/// <summary>
/// Represents a <see cref="AutomationPeer" /> for <see cref="BarSplitButton" />.
/// </summary>
public class BarSplitButtonAutomationPeer : BarPopupButtonAutomationPeer, IInvokeProvider
{
	/// <summary>
	/// Initializes a new instance of the BarSplitButtonAutomationPeer class.
	/// </summary>
	/// <param name="owner">The <see cref="AutomationPeer"/> owner.</param>
	public BarSplitButtonAutomationPeer(BarSplitButton owner) : base(owner)
	{
	}

	/// <summary>
	/// Raises a click event on behalf of a specific control pattern provider.
	/// </summary>
	void IInvokeProvider.Invoke()
	{
		// A disabled split button rejects Invoke, in line with the other patterns on these peers.
		if (!IsEnabled())
			throw new ElementNotEnabledException();

		// The click is queued on the UI thread at Input priority rather than raised directly.
		// Invoke therefore returns before any click handler runs.
		if (Owner is BarSplitButton barSplitButton)
			Dispatcher.UIThread.InvokeAsync(() => barSplitButton.RaiseClickEvent(), DispatcherPriority.Input);
	}
		
	/// <summary>
	/// Requests the control type of the element that's associated with this
	/// UI Automation peer. This method is called by GetAutomationControlType.
	/// </summary>
	/// <returns>The automation property value.</returns>
	protected override AutomationControlType GetAutomationControlTypeCore()
		=> AutomationControlType.SplitButton;

	/// <summary>
	/// Gets a description of the type of control that is supported by the automation peer.
	/// </summary>
	/// <returns>
	/// A String that contains the control type.
	/// </returns>
	protected override string GetLocalizedControlTypeCore()
		=> "bar split button";
}
