/*
 * Exposes the standard switcher to UI automation as a single-selection list. Both the children and
 * the selection are read from the StandardSwitcherItem children of the panel returned by
 * _GetSwitcherItemsHost. An item therefore appears only once it is in that panel.
 * RaiseSelectionChanged lets owning code tell clients to re-read the selection.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

public class StandardSwitcherAutomationPeer : ControlAutomationPeer, ISelectionProvider
{
	public StandardSwitcherAutomationPeer(StandardSwitcher owner) : base((Control)owner)
	{
	}

	/// <summary>
	/// Only one item may be selected at a time.
	/// </summary>
	bool ISelectionProvider.CanSelectMultiple
	{
		get
		{
			return false;
		}
	}

	bool ISelectionProvider.IsSelectionRequired
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Unlike GetChildrenCore, this always returns a list; it is empty when the owner has no items
	/// host or no item has IsSelected set.
	/// </summary>
	IReadOnlyList<AutomationPeer> ISelectionProvider.GetSelection()
	{
		List<AutomationPeer> children = new List<AutomationPeer>();
		StandardSwitcher standardSwitcher = base.Owner as StandardSwitcher;
		if (standardSwitcher != null)
		{
			Panel panel = standardSwitcher._GetSwitcherItemsHost();
			if (panel != null)
			{
				foreach (QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives.StandardSwitcherItem item in panel.Children.OfType<QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives.StandardSwitcherItem>())
				{
					if (item?.IsSelected == true)
					{
						AutomationPeer automationPeer = ControlAutomationPeer.CreatePeerForElement(item);
						if (automationPeer != null)
						{
							children.Add(automationPeer);
						}
					}
				}
			}
		}
		return children.AsReadOnly();
	}

	/// <summary>
	/// Raises the selection property change with null old and new values, so clients must call
	/// GetSelection for the current value.
	/// </summary>
	internal void RaiseSelectionChanged()
	{
		RaisePropertyChangedEvent(SelectionPatternIdentifiers.SelectionProperty, null, null);
	}

	protected override AutomationControlType GetAutomationControlTypeCore()
	{
		return AutomationControlType.List;
	}

	protected override IReadOnlyList<AutomationPeer> GetChildrenCore()
	{
		List<AutomationPeer> list = null;
		StandardSwitcher standardSwitcher = base.Owner as StandardSwitcher;
		if (standardSwitcher != null)
		{
			Panel panel = standardSwitcher._GetSwitcherItemsHost();
			if (panel != null)
			{
				foreach (QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives.StandardSwitcherItem item in panel.Children.OfType<QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives.StandardSwitcherItem>())
				{
					if (item != null)
					{
						AutomationPeer automationPeer = ControlAutomationPeer.CreatePeerForElement(item);
						if (automationPeer != null)
						{
							list = list ?? new List<AutomationPeer>();
							list.Add(automationPeer);
						}
					}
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
		return "standard switcher";
	}

	/// <summary>
	/// The name is fixed and does not depend on the selected item.
	/// </summary>
	protected override string GetNameCore()
	{
		return "Switcher";
	}
}
