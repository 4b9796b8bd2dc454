/*
 * Exposes a tab item of a docking window container as a tab item whose id, children and name
 * derive from the docking window it holds as content. Its id is that window's automation id plus
 * Tab. Its children are the base children that are buttons, followed by the window's peer. Its
 * name is the header when the header is a string.
 */
using System.Collections.Generic;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

public class DockingWindowContainerTabItemAutomationPeer : ContentControlAutomationPeer
{
	public DockingWindowContainerTabItemAutomationPeer(QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives.DockingWindowContainerTabItem owner) : base((ContentControl)owner)
	{
	}

	/// <summary>
	/// Returns null when the content is not a DockingWindow, which every caller treats as having no
	/// window.
	/// </summary>
	private AutomationPeer GetDockingWindowPeer()
	{
		DockingWindow dockingWindow = base.Owner.Content as DockingWindow;
		return (dockingWindow == null) ? null : ControlAutomationPeer.CreatePeerForElement(dockingWindow);
	}

	protected override AutomationControlType GetAutomationControlTypeCore()
	{
		return AutomationControlType.TabItem;
	}

	/// <summary>
	/// e.g. a window with id Output gives OutputTab; with no window or an empty window id, the base
	/// id is used.
	/// </summary>
	protected override string GetAutomationIdCore()
	{
		AutomationPeer dockingWindowPeer = GetDockingWindowPeer();
		string automationIdCore = ((dockingWindowPeer != null) ? dockingWindowPeer.GetAutomationId() : null);
		return (!string.IsNullOrEmpty(automationIdCore)) ? automationIdCore + "Tab" : base.GetAutomationIdCore();
	}

	protected override IReadOnlyList<AutomationPeer> GetChildrenCore()
	{
		List<AutomationPeer> list = null;
		IReadOnlyList<AutomationPeer> children = base.GetChildrenCore();
		if (children != null)
		{
			foreach (AutomationPeer item in children)
			{
				if (item != null && item.GetAutomationControlType() == AutomationControlType.Button)
				{
					list = list ?? new List<AutomationPeer>();
					list.Add(item);
				}
			}
		}
		AutomationPeer dockingWindowPeer = GetDockingWindowPeer();
		if (dockingWindowPeer != null)
		{
			list = list ?? new List<AutomationPeer>();
			list.Add(dockingWindowPeer);
		}
		return list?.AsReadOnly();
	}

	protected override string GetClassNameCore()
	{
		return this.Owner.GetType().Name;
	}

	/// <summary>
	/// Only a string header counts; any other header object, or an empty string, falls back to the
	/// base name.
	/// </summary>
	protected override string GetNameCore()
	{
		DockingWindowContainerTabItem dockingWindowContainerTabItem = base.Owner as DockingWindowContainerTabItem;
		string nameCore;
		if (dockingWindowContainerTabItem != null)
		{
			object header = ((HeaderedContentControl)dockingWindowContainerTabItem).Header;
			string text = header as string;
			nameCore = text;
		}
		else
		{
			nameCore = null;
		}
		return (!string.IsNullOrEmpty(nameCore)) ? nameCore : base.GetNameCore();
	}

	protected override string GetLocalizedControlTypeCore()
	{
		return "docking window container tab";
	}
}
