/*
 * Exposes a standard MDI host as a group whose children are peers for its windows, in the order
 * the Windows collection yields them.
 */
using System.Collections.Generic;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

public class StandardMdiHostAutomationPeer : ControlAutomationPeer
{
	public StandardMdiHostAutomationPeer(StandardMdiHost owner) : base((Control)owner)
	{
	}

	protected override AutomationControlType GetAutomationControlTypeCore()
	{
		return AutomationControlType.Group;
	}

	/// <summary>
	/// Null windows and windows without a peer are skipped, and null is returned instead of an
	/// empty list when nothing was added.
	/// </summary>
	protected override IReadOnlyList<AutomationPeer> GetChildrenCore()
	{
		List<AutomationPeer> list = null;
		StandardMdiHost standardMdiHost = base.Owner as StandardMdiHost;
		if (standardMdiHost != null)
		{
			foreach (DockingWindow window in standardMdiHost.Windows)
			{
				if (window == null)
				{
					continue;
				}
				AutomationPeer automationPeer = ControlAutomationPeer.CreatePeerForElement(window);
				if (automationPeer != null)
				{
					list = list ?? new List<AutomationPeer>();
					list.Add(automationPeer);
				}
			}
		}
		return list?.AsReadOnly();
	}

	protected override string GetClassNameCore()
	{
		return this.Owner.GetType().Name;
	}

	protected override string GetLocalizedControlTypeCore()
	{
		return "standard mdi host";
	}
}
