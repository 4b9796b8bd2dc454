/*
 * Exposes a dock site to UI automation as a group with its runtime type name as class name and a
 * fixed localized type. The dock host and container peers treat it as the point where their id
 * prefixes stop.
 */
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

public class DockSiteAutomationPeer : ControlAutomationPeer
{
	public DockSiteAutomationPeer(DockSite owner) : base((Control)owner)
	{
	}

	protected override AutomationControlType GetAutomationControlTypeCore()
	{
		return AutomationControlType.Group;
	}

	protected override string GetClassNameCore()
	{
		return this.Owner.GetType().Name;
	}

	protected override string GetLocalizedControlTypeCore()
	{
		return "dock site";
	}
}
