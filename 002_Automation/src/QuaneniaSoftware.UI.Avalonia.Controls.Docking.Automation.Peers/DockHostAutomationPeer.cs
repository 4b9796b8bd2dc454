/*
 * Exposes a dock host to UI automation as a group. Its children come in this order: the auto-hide
 * tab groups from its left, top, right and bottom tab strips, then its main child, then its
 * auto-hide popup. The popup is added only while it is open and the dock site hosts popups. The
 * automation id is prefixed with the enclosing dock site peer's id or class name.
 * OnChildrenChanged lets owning code raise the children-changed event so clients re-query this
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using QuaneniaSoftware.Internal;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

public class DockHostAutomationPeer : ControlAutomationPeer
{
	public DockHostAutomationPeer(DockHost owner) : base((Control)owner)
	{
	}

	/// <summary>
	/// Appends a peer for the realized AutoHideTabGroup container of each ToolWindowContainer item
	/// in the strip, creating the list lazily through the ref parameter. A null strip, an item with
	/// no such container, or a null peer adds nothing.
	/// </summary>
	private static void AddChild(ref List<AutomationPeer> children, QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives.AutoHideTabStrip e)
	{
		if (e != null)
		{
			foreach (ToolWindowContainer item in e.Items.OfType<ToolWindowContainer>())
			{
				if (item == null)
				{
					continue;
				}
				QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives.AutoHideTabGroup autoHideTabGroup = e.ContainerFromItem(item) as QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives.AutoHideTabGroup;
				if (autoHideTabGroup == null)
				{
					continue;
				}
				AutomationPeer automationPeer = ControlAutomationPeer.CreatePeerForElement(autoHideTabGroup);
				if (automationPeer != null)
				{
					children = children ?? new List<AutomationPeer>();
					children.Add(automationPeer);
				}
			}
		}
	}

	internal void OnChildrenChanged()
	{
		RaiseChildrenChangedEvent();
	}

	protected override AutomationControlType GetAutomationControlTypeCore()
	{
		return AutomationControlType.Group;
	}

	/// <summary>
	/// Only a direct DockSiteAutomationPeer parent adds a prefix; e.g. site id MainSite and base id
	/// Host give MainSite.Host, and a site with no id uses its class name instead.
	/// </summary>
	protected override string GetAutomationIdCore()
	{
		string automationIdCore = base.GetAutomationIdCore();
		DockSiteAutomationPeer dockSiteAutomationPeer = base.GetParent() as DockSiteAutomationPeer;
		if (dockSiteAutomationPeer != null)
		{
			string parentId = dockSiteAutomationPeer.GetAutomationId();
			if (string.IsNullOrEmpty(parentId))
			{
				parentId = dockSiteAutomationPeer.GetClassName();
			}
			automationIdCore = parentId + "." + automationIdCore;
		}
		return automationIdCore;
	}

	protected override IReadOnlyList<AutomationPeer> GetChildrenCore()
	{
		List<AutomationPeer> list = null;
		DockHost dockHost = base.Owner as DockHost;
		if (dockHost != null)
		{
			AddChild(ref list, dockHost.GetLeftHostTabStrip());
			AddChild(ref list, dockHost.GetTopHostTabStrip());
			AddChild(ref list, dockHost.GetRightHostTabStrip());
			AddChild(ref list, dockHost.GetBottomHostTabStrip());
			Control child = dockHost.Child;
			if (child != null)
			{
				AutomationPeer automationPeer = ControlAutomationPeer.CreatePeerForElement(child);
				if (automationPeer != null)
				{
					list = list ?? new List<AutomationPeer>();
					list.Add(automationPeer);
				}
			}
			if (dockHost.IsAutoHidePopupOpen && (dockHost.DockSite?.ShouldHostPopups() ?? false))
			{
				Control autoHidePopup = dockHost.AutoHidePopup;
				if (autoHidePopup != null)
				{
					AutomationPeer autoHidePopupPeer = ControlAutomationPeer.CreatePeerForElement(autoHidePopup);
					if (autoHidePopupPeer != null)
					{
						list = list ?? new List<AutomationPeer>();
						list.Add(autoHidePopupPeer);
					}
				}
			}
		}
		// Returns null rather than an empty list when no peer was added.
		return list?.AsReadOnly();
	}

	protected override string GetClassNameCore()
	{
		return this.Owner.GetType().Name;
	}

	protected override string GetLocalizedControlTypeCore()
	{
		return "dock host";
	}
}
