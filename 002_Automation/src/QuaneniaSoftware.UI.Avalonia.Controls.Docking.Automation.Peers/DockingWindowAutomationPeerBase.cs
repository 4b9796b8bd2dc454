/*
 * Base peer for docking windows. It presents them as panes named by their title and implements the
 * invoke pattern to activate the window.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

public abstract class DockingWindowAutomationPeerBase : ContentControlAutomationPeer, IInvokeProvider
{
	protected DockingWindowAutomationPeerBase(DockingWindow owner) : base((ContentControl)owner)
	{
	}

	/// <summary>
	/// Throws ElementNotEnabledException when the element is disabled. Otherwise it activates the
	/// window only when it is attached to a dock site, and does nothing for one without.
	/// </summary>
	void IInvokeProvider.Invoke()
	{
		if (!base.IsEnabled())
		{
			throw new ElementNotEnabledException();
		}
		DockingWindow dockingWindow = base.Owner as DockingWindow;
		if (dockingWindow != null && dockingWindow.DockSite != null)
		{
			dockingWindow.Activate(true);
		}
	}

	protected override AutomationControlType GetAutomationControlTypeCore()
	{
		return AutomationControlType.Pane;
	}

	protected override string GetClassNameCore()
	{
		return this.Owner.GetType().Name;
	}

	/// <summary>
	/// A null or empty title falls back to the base name.
	/// </summary>
	protected override string GetNameCore()
	{
		string text = (base.Owner as DockingWindow)?.Title;
		return (string.IsNullOrEmpty(text)) ? base.GetNameCore() : text;
	}
}
