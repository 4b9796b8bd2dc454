/*
 * Exposes a dock guide control to UI automation as a custom control. Its automation id and its
 * localized control type are built from three things: the guide's side, whether it is inner or
 * outer, and whether its target is an MDI container. Both builders follow the same steps, so a
 * change to one should be mirrored in the other to keep the id and the spoken type in step.
 */
using System.Collections.Generic;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using QuaneniaSoftware.Internal;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

public class DockGuideBaseAutomationPeer : ContentControlAutomationPeer
{
	public DockGuideBaseAutomationPeer(QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives.DockGuideBase owner) : base((ContentControl)owner)
	{
	}

	protected override AutomationControlType GetAutomationControlTypeCore()
	{
		return AutomationControlType.Custom;
	}

	/// <summary>
	/// Builds the id as DockGuide, then Inner or Outer, then the side, then an optional Mdi. For
	/// example, an inner guide on Dock.Left whose target is a TabbedMdiContainer yields
	/// DockGuideInnerLeftMdi. An owner that is not a DockGuideBase gets the bare DockGuide.
	/// </summary>
	protected override string GetAutomationIdCore()
	{
		string automationIdCore = "DockGuide";
		DockGuideBase dockGuideBase = base.Owner as DockGuideBase;
		if (dockGuideBase != null)
		{
			Dock? side = dockGuideBase.Side;
			// A null side and any Dock value other than the four edges both map to Center.
			string text = side.HasValue ? side.GetValueOrDefault() switch {
				Dock.Top => "Top", 
				Dock.Left => "Left", 
				Dock.Right => "Right", 
				Dock.Bottom => "Bottom", 
				_ => "Center", 
			} : "Center";
			automationIdCore += (dockGuideBase.IsInner ? "Inner" : "Outer") + text;
			if (dockGuideBase.Target is DockHostLayout || dockGuideBase.Target is TabbedMdiContainer)
			{
				automationIdCore += "Mdi";
			}
		}
		return automationIdCore;
	}

	protected override string GetClassNameCore()
	{
		return this.Owner.GetType().Name;
	}

	/// <summary>
	/// Uses lowercase words in the same order as the id, e.g. an outer top guide over a
	/// DockHostLayout gives "dock guide outer top in mdi".
	/// </summary>
	protected override string GetLocalizedControlTypeCore()
	{
		string localizedControlTypeCore = "dock guide";
		DockGuideBase dockGuideBase = base.Owner as DockGuideBase;
		if (dockGuideBase != null)
		{
			Dock? side = dockGuideBase.Side;
			string text = side.HasValue ? side.GetValueOrDefault() switch {
				Dock.Top => "top", 
				Dock.Left => "left", 
				Dock.Right => "right", 
				Dock.Bottom => "bottom", 
				_ => "center", 
			} : "center";
			localizedControlTypeCore = localizedControlTypeCore + (dockGuideBase.IsInner ? " inner " : " outer ") + text;
			if (dockGuideBase.Target is DockHostLayout || dockGuideBase.Target is TabbedMdiContainer)
			{
				localizedControlTypeCore += " in mdi";
			}
		}
		return localizedControlTypeCore;
	}
}
