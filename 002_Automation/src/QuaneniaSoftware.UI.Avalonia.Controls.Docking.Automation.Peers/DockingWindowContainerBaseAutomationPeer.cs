/*
 * Base peer for docking window containers, exposed as tabs. Its children are built in order: title
 * bar panel peers kept from the default children, then the items presenter panel when any of its
 * children is visible, then peers of the visible ordered tab items. When no tab item is visible,
 * peers of the raw windows are used instead of the tab items. When the owner has no automation id
 * of its own, one is composed by walking up through split container, workspace, dock host and dock
 * site peers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using QuaneniaSoftware.Internal;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

public abstract class DockingWindowContainerBaseAutomationPeer : ControlAutomationPeer
{
	protected DockingWindowContainerBaseAutomationPeer(DockingWindowContainerBase owner) : base((Control)owner)
	{
	}

	protected override AutomationControlType GetAutomationControlTypeCore()
	{
		return AutomationControlType.Tab;
	}

	/// <summary>
	/// Walks up while each parent is one of those four kinds, prepending that parent's id, or its
	/// class name when it has none, with a double underscore. A split container also appends the
	/// index of the child it was reached from. The walk stops after a parent that has its own id,
	/// or after a dock site. Example: an owner with class name ToolWindowContainer sits at index 1
	/// of an id-less split container, which sits under site Main; the result is
	/// Main__SplitContainer[1]__ToolWindowContainer.
	/// </summary>
	protected override string GetAutomationIdCore()
	{
		string automationIdCore = base.GetAutomationIdCore();
		if (!string.IsNullOrEmpty(automationIdCore))
		{
			return automationIdCore;
		}
		automationIdCore = GetClassNameCore();
		AutomationPeer child = this;
		AutomationPeer parent = child.GetParent();
		while (parent != null)
		{
			bool isSplitContainer = parent is SplitContainerAutomationPeer;
			bool isDockSite = parent is DockSiteAutomationPeer;
			if (!isSplitContainer && !(parent is WorkspaceAutomationPeer) && !(parent is DockHostAutomationPeer) && !isDockSite)
			{
				break;
			}
			string parentId = parent.GetAutomationId();
			bool hasParentId = !string.IsNullOrEmpty(parentId);
			if (!hasParentId)
			{
				parentId = parent.GetClassName();
			}
			if (isSplitContainer)
			{
				int index = parent.GetChildren().ToList().IndexOf(child);
				if (index != -1)
				{
					parentId += $"[{index}]";
				}
			}
			automationIdCore = parentId + "__" + automationIdCore;
			if (hasParentId || isDockSite)
			{
				break;
			}
			child = parent;
			parent = child.GetParent();
		}
		return automationIdCore;
	}

	protected override IReadOnlyList<AutomationPeer> GetChildrenCore()
	{
		IReadOnlyList<AutomationPeer> children = base.GetChildrenCore();
		List<AutomationPeer> list = ((children != null) ? children.OfType<TitleBarPanelAutomationPeer>().Cast<AutomationPeer>().ToList() : null);
		List<AutomationPeer> childPeers = list;
		DockingWindowContainerBase dockingWindowContainerBase = base.Owner as DockingWindowContainerBase;
		if (dockingWindowContainerBase != null)
		{
			Panel panel = dockingWindowContainerBase.TabControl?.ItemsPresenterPanel;
			if (panel != null && panel.Children.OfType<Visual>().Any((Visual x) => x.IsVisible))
			{
				AutomationPeer automationPeer = ControlAutomationPeer.CreatePeerForElement(panel);
				if (automationPeer != null)
				{
					childPeers = childPeers ?? new List<AutomationPeer>();
					childPeers.Add(automationPeer);
				}
			}
			AdvancedTabItem[] array = dockingWindowContainerBase.GetVisibleOrderedTabItems().ToArray();
			if (array.Length != 0)
			{
				AdvancedTabItem[] visibleTabItems = array;
				foreach (AdvancedTabItem advancedTabItem in visibleTabItems)
				{
					if (advancedTabItem == null)
					{
						continue;
					}
					AutomationPeer tabItemPeer = ControlAutomationPeer.CreatePeerForElement(advancedTabItem);
					if (tabItemPeer != null)
					{
						childPeers = childPeers ?? new List<AutomationPeer>();
						childPeers.Add(tabItemPeer);
					}
				}
			}
			else
			{
				IReadOnlyList<DockingWindow> windowsCore = dockingWindowContainerBase.WindowsCore;
				foreach (DockingWindow item in windowsCore)
				{
					if (item == null)
					{
						continue;
					}
					AutomationPeer windowPeer = ControlAutomationPeer.CreatePeerForElement(item);
					if (windowPeer != null)
					{
						childPeers = childPeers ?? new List<AutomationPeer>();
						childPeers.Add(windowPeer);
					}
				}
			}
		}
		// Null rather than an empty list when nothing was added.
		return childPeers?.AsReadOnly();
	}

	protected override string GetClassNameCore()
	{
		return this.Owner.GetType().Name;
	}
}
