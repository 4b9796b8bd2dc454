namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using System;
using System.Collections.Generic;
using global::Avalonia.Automation;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Automation.Provider;

using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents a <see cref="AutomationPeer" /> for <see cref="BarPopupButtonBase" />.
/// </summary>
public class BarPopupButtonBaseAutomationPeer : ControlAutomationPeer, IExpandCollapseProvider
{
	/// <summary>
	/// Initializes a new instance of the <see cref="BarPopupButtonBaseAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The <see cref="AutomationPeer"/> owner.</param>
	public BarPopupButtonBaseAutomationPeer(BarPopupButtonBase owner) : base(owner)
	{
	}

	/// <summary>
	/// Hides all items in a container that support a collapsed and expanded state.
	/// </summary>
	void IExpandCollapseProvider.Collapse()
	{
		// A disabled owner rejects the request. This keeps automation clients from opening or
		// closing a popup that users cannot reach.
		if (!IsEnabled())
			throw new ElementNotEnabledException();

		// The button's own Close is used rather than setting IsOpen, so any closing logic it has
		// still runs.
		if (Owner is BarPopupButtonBase barPopupButton)
			barPopupButton.Close();
	}

	/// <summary>
	/// Displays all child nodes, controls, or content in a container that supports
	/// a collapsed and expanded state.
	/// </summary>
	void IExpandCollapseProvider.Expand()
	{
		if (!IsEnabled())
			throw new ElementNotEnabledException();

		if (Owner is BarPopupButtonBase barPopupButton)
			barPopupButton.Open();
	}
		
	/// <summary>
	/// Gets the state, expanded or collapsed, of the control.
	/// </summary>
	ExpandCollapseState IExpandCollapseProvider.ExpandCollapseState
	{
		get
		{
			// An owner of any other type is always reported as Collapsed.
			return Owner is not BarPopupButtonBase barPopupButton
				? ExpandCollapseState.Collapsed
				: barPopupButton.IsOpen
				    ? ExpandCollapseState.Expanded
				    : ExpandCollapseState.Collapsed;
		}
	}

	/// <summary>
	/// Gets a value that indicates whether the element toggles the display of
	/// additional UI such as a popup or dropdown.
	/// </summary>
	bool IExpandCollapseProvider.ShowsMenu => true;

	/// <summary>
	/// Raises a PropertyChanged event to indicate that the
	/// <see cref="AutomationPeer.GetExpandCollapseState"/> value has changed.
	/// </summary>
	/// <param name="isOpen">If <c>true</c>, the drop-down is expanded; otherwise the drop-down is collapsed.</param>
	internal void RaiseExpandCollapseStatePropertyChangedAutomationEvent(bool isOpen)
	{
		// The old value is assumed to be the opposite of the new one. For example, isOpen = false
		// reports Expanded changing to Collapsed.
		RaisePropertyChangedEvent(
			ExpandCollapsePatternIdentifiers.ExpandCollapseStateProperty,
			isOpen ? ExpandCollapseState.Collapsed : ExpandCollapseState.Expanded,
			isOpen ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed);
	}

	/// <summary>
	/// Resets the peers for the children cache.
	/// </summary>
	internal void ResetChildrenCache()
	{
		// Raise an event to clear the children cache
		RaiseChildrenChangedEvent();
	}

	/// <summary>
	/// Requests the control type of the element that's associated with this
	/// UI Automation peer. This method is called by GetAutomationControlType.
	/// </summary>
	/// <returns>The automation property value.</returns>
	protected override AutomationControlType GetAutomationControlTypeCore()
		=> AutomationControlType.Button;
		
	/// <summary>
	/// Gets the string that communicates the visual status of the <see cref="AutomationPeer" />.
	/// </summary>
	/// <returns>The string that contains the automation identifier.</returns>
	protected override string? GetAutomationIdCore()
		=> this.ResolveAutomationId(base.GetAutomationIdCore);

	/// <summary>
	/// Gets the collection of child peers that are associated with this peer.
	/// </summary>
	/// <returns>The collection of child elements.</returns>
	protected override IReadOnlyList<AutomationPeer>? GetChildrenCore()
	{
		// Items are exposed only while the popup is open and has items. A closed or empty button
		// returns null, so hidden entries never reach the tree.
		if (Owner is BarPopupButtonBase barPopupButton &&
			barPopupButton.IsOpen &&
			barPopupButton.Items.Count > 0)
		{
			// Get the peer for each child container
			var childrenPeers = new List<AutomationPeer>(barPopupButton.Items.Count);
			for (var index = 0; index < barPopupButton.Items.Count; index++)
			{
				// An item with no container yields no peer and is skipped. The result can
				// therefore be shorter than Items.Count: 5 items with 3 containers give 3 peers.
				var container = barPopupButton.ContainerFromIndex(index);
				if (container != null)
				{
					var peer = CreatePeerForElement(container);
					if (peer != null)
						childrenPeers.Add(peer);
				}
			}

			return childrenPeers;
		}
		return null;
	}

	/// <summary>
	/// Gets the string that identifies the class that is associated with this <see cref="AutomationPeer" />.
	/// </summary>
	/// <returns>The automation class name.</returns>
	protected override string GetClassNameCore()
		=> Owner.GetType().Name;

	/// <summary>
	/// Gets the text label of the control that is associated with this automation peer.
	/// </summary>
	/// <returns>The text label.</returns>
	protected override string? GetNameCore()
		=> this.ResolveName(base.GetNameCore);
}
