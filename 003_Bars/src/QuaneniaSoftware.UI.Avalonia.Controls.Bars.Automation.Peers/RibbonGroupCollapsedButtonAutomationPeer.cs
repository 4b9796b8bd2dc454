using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Metadata;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/////////////////////////////////////////////////////////////////////////////////////////////
/// <summary>
/// Represents the <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonGroupCollapsedButton"/> as an automation peer class for
/// UI automation.
/// </summary>
/////////////////////////////////////////////////////////////////////////////////////////////
public class RibbonGroupCollapsedButtonAutomationPeer : BarButtonAutomationPeer {
	// Methods
	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonGroupCollapsedButtonAutomationPeer"/>
	/// class.
	/// </summary>
	/// <param name="owner">
	/// A <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonGroupCollapsedButton"/> that is
	/// associated with this <see cref="RibbonGroupCollapsedButtonAutomationPeer"/>.
	/// </param>
	/// <exception cref="System.ArgumentNullException">
	/// <paramref name="owner"/> is <c>null</c>.
	/// </exception>
	/////////////////////////////////////////////////////////////////////////////////////////////
	public RibbonGroupCollapsedButtonAutomationPeer(QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonGroupCollapsedButton owner) 
		: base(owner) { }

	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Resets the children cache.
	/// </summary>
	/////////////////////////////////////////////////////////////////////////////////////////////
	internal void ResetChildrenCache() =>
		// Raise children changed event so that the automation peer is recomputing the children
		RaiseChildrenChangedEvent();

	// Methods
	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Gets the collection of child elements of the <see cref="RibbonGroupCollapsedButtonAutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// A collection of the child automation peers.
	/// </returns>
	/// <exception cref="System.InvalidOperationException">
	/// The children are invalid.
	/// </exception>
	/////////////////////////////////////////////////////////////////////////////////////////////
	protected override IReadOnlyList<AutomationPeer>? GetChildrenCore() {
		// Return flyout element
		return Owner is QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonGroupCollapsedButton groupCollapsedButton && groupCollapsedButton.IsPopupOpen && groupCollapsedButton.Flyout is not null
			? GetChildren(groupCollapsedButton.Flyout).ToList()!
			: null;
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
		// This fixed English text is what automation clients announce as the control type. It is
		// not looked up from resources.
		return "ribbon group collapsed button";
	}

	/// <summary>
	/// Walks the flyout's visual tree and yields the nearest descendant controls that have a peer.
	/// Those become the flattened children of this button. A non-Visual root yields an empty
	/// sequence.
	/// </summary>
	static IEnumerable<AutomationPeer> GetChildren(AvaloniaObject baseObject) {
		Stack<Visual>? stack = null;
		// For a non-Visual root the stack stays null, so the loop below never runs.
		if (baseObject is Visual visual) { 
			stack = new Stack<Visual>();
			stack.Push(visual);
		}

		while (stack is not null && stack.Any()) {
			var child = stack.Pop();

			// Control groups are never reported themselves, even if they have a peer. The walk
			// descends into them so their items surface directly under this button.
			if (child is Control childControl && childControl is not RibbonControlGroup && childControl is not RibbonMultiRowControlGroup) {
				var childPeer = ControlAutomationPeer.CreatePeerForElement(childControl);
				if (childPeer is not null) {
					yield return childPeer;
					// A control that produced a peer is not descended into. That peer reports its
					// own children.
					continue;
				}
			}

			// Children are pushed in visual order and popped from a stack, so siblings are yielded
			// last-first.
			foreach (var subChild in child.GetVisualChildren()) {
				if (subChild is not null)
					stack.Push(subChild);
			}
		}
	}
}
