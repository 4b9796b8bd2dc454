using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/////////////////////////////////////////////////////////////////////////////////////////////
/// <summary>
/// Represents the <see cref="RibbonQuickAccessToolBar"/> as an automation peer class for
/// UI automation.
/// </summary>
/////////////////////////////////////////////////////////////////////////////////////////////
public class RibbonQuickAccessToolBarAutomationPeer : ItemsControlAutomationPeer {
	// Constructors
	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonQuickAccessToolBarAutomationPeer"/>
	/// class.
	/// </summary>
	/// <param name="owner">
	/// A <see cref="RibbonQuickAccessToolBar"/> that is associated with this
	/// <see cref="RibbonQuickAccessToolBarAutomationPeer"/>.
	/// </param>
	/// <exception cref="ArgumentNullException"><paramref name="owner"/> is <c>null</c>.</exception>
	/////////////////////////////////////////////////////////////////////////////////////////////
	public RibbonQuickAccessToolBarAutomationPeer(RibbonQuickAccessToolBar owner) 
		: base(owner) { }

	// Methods
	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Gets the control type for the element that is associated with the <see cref="AutomationPeer"/>. This method is
	/// called by GetAutomationControlType.
	/// </summary>
	/// <returns>
	/// The <see cref="AutomationControlType.ToolBar"/>.
	/// </returns>
	/////////////////////////////////////////////////////////////////////////////////////////////
	protected override AutomationControlType GetAutomationControlTypeCore() {
		return AutomationControlType.ToolBar;
	}

	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Gets the collection of child elements of the <see cref="RibbonQuickAccessToolBarAutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// A collection of the child automation peers.
	/// </returns>
	/// <exception cref="System.InvalidOperationException">
	/// The children are invalid.
	/// </exception>
	/////////////////////////////////////////////////////////////////////////////////////////////
	protected override IReadOnlyList<AutomationPeer>? GetChildrenCore() {
		// Copied into a new list so entries can be removed without changing the collection the
		// base returned.
		List<AutomationPeer>? result = base.GetChildrenCore()?.ToList();
		
		if (result is not null && Owner is RibbonQuickAccessToolBar quickAccessToolBar) {
			// Walks backwards so that removing an entry does not shift the entries still to be
			// visited.
			for (int i = result.Count - 1; i >= 0; i--) {
				var peer = result[i];
				
				if (peer is RibbonQuickAccessToolBarCustomizeButtonAutomationPeer) {
					// The customize peer is dropped when the toolbar hides the customize button,
					// or when the inline button exists and is disabled. A null
					// InlineCustomizeButton makes the comparison false, so a missing button alone
					// does not remove the peer.
					if (quickAccessToolBar.InlineCustomizeButton?.IsEnabled == false || !quickAccessToolBar.IsCustomizeButtonVisible)
						result.Remove(peer);
				}
					
				if (peer is RibbonQuickAccessToolBarOverflowButtonAutomationPeer) {
					// The overflow peer is dropped only when the inline button exists and is
					// disabled. A null InlineOverflowButton keeps the peer.
					if (quickAccessToolBar.InlineOverflowButton?.IsEnabled == false)
						result.Remove(peer);
				}
			}
		}
		
		// Null when the base returned null. In that case nothing is filtered.
		return result;
	}

	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Gets a string class name that represents the element that is associated with the
	/// <see cref="ControlAutomationPeer"/>. This method is called by GetClassName.
	/// </summary>
	/// <returns>
	/// The class name.
	/// </returns>
	/////////////////////////////////////////////////////////////////////////////////////////////
	protected override string GetClassNameCore() {
		return Owner.GetType().Name;
	}

	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Gets the localized control type for the element that is associated with the <see cref="AutomationPeer"/>. This method is
	/// called by GetLocalizedControlType.
	/// </summary>
	/// <returns>
	/// The localized control type.
	/// </returns>
	/////////////////////////////////////////////////////////////////////////////////////////////
	protected override string GetLocalizedControlTypeCore() {
		return "ribbon quick-access toolbar";
	}
}
