using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using Avalonia.Metadata;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/////////////////////////////////////////////////////////////////////////////////////////////
/// <summary>
/// Represents the <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonTabHeader"/> as an automation peer class for
/// UI automation.
/// </summary>
/////////////////////////////////////////////////////////////////////////////////////////////
public class RibbonTabHeaderAutomationPeer : ControlAutomationPeer, ISelectionItemProvider {
	// Constructors
	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonTabHeaderAutomationPeer"/>
	/// class.
	/// </summary>
	/// <param name="owner">
	/// A <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonTabHeader"/> that is associated with this
	/// <see cref="RibbonTabHeaderAutomationPeer"/>.
	/// </param>
	/// <exception cref="ArgumentNullException"><paramref name="owner"/> is <c>null</c>.</exception>
	/////////////////////////////////////////////////////////////////////////////////////////////
	public RibbonTabHeaderAutomationPeer(QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonTabHeader owner) 
		: base(owner) { }

	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// When implemented in a derived class, gets a value indicating whether the <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonTabHeader"/> has selected state.
	/// </summary>
	/// <value>A value indicating whether the <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonTabHeader"/> is selected.</value>
	/////////////////////////////////////////////////////////////////////////////////////////////
	public bool IsSelected => Owner is QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonTabHeader impl && impl.IsSelected;

	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Gets the parent container of the <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonTabHeader"/> in the collection.
	/// </summary>
	/// <value>
	/// The parent container of the <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonTabHeader"/> in the collection.
	/// </value>
	/////////////////////////////////////////////////////////////////////////////////////////////
	ISelectionProvider? ISelectionItemProvider.SelectionContainer => 
		((StyledElement?)Owner.Parent is Control parentControl)
			? GetOrCreate(parentControl).GetProvider<ISelectionProvider>()!
			: null;

	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Adds the <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonTabHeader"/> to the selection of its <see cref="ISelectionItemProvider.SelectionContainer"/>.
	/// </summary>
	/////////////////////////////////////////////////////////////////////////////////////////////
	void ISelectionItemProvider.AddToSelection() {
		((ISelectionItemProvider)this).Select();
	}

	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Removes the <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonTabHeader"/> from the selection of its <see cref="ISelectionItemProvider.SelectionContainer"/>.
	/// </summary>
	/// <exception cref="InvalidOperationException">
	/// Deselect is not supported for this kind of <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonTabHeader"/>. For more information see <see cref="ISelectionProvider.IsSelectionRequired"/> property.
	/// </exception>
	/////////////////////////////////////////////////////////////////////////////////////////////
	void ISelectionItemProvider.RemoveFromSelection() {
		// Deselecting the selected header always throws, because the tab container reports that a
		// selection is required. On a header that is not selected this call does nothing.
		if (IsSelected)
			throw new InvalidOperationException();
	}

	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Clears the selection of all other <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonTabHeader"/> in the collection and selects the current <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonTabHeader"/>.
	/// </summary>
	/////////////////////////////////////////////////////////////////////////////////////////////
	void ISelectionItemProvider.Select() {
		// Runs before any state change, so selecting a disabled header fails without touching
		// IsSelected.
		EnsureEnabled();

		// Only this header's IsSelected is set. Nothing in this peer clears the other headers.
		if (Owner is QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonTabHeader impl)
			impl.IsSelected = true;
	}

	// Methods
	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Gets the control type for the element that is associated with the <see cref="AutomationPeer"/>. This method is
	/// called by GetAutomationControlType.
	/// </summary>
	/// <returns>
	/// The <see cref="AutomationControlType.TabItem"/>.
	/// </returns>
	/////////////////////////////////////////////////////////////////////////////////////////////
	protected override AutomationControlType GetAutomationControlTypeCore() {
		// TabItem pairs with the Tab type reported by RibbonTabHeaderItemsControlAutomationPeer
		// for the header strip.
		return AutomationControlType.TabItem;
	}

	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Gets the System.String that describes the string identifier for the element that is associated with the
	/// <see cref="AutomationPeer"/>. This method is called by GetAutomationId.
	/// </summary>
	/// <returns>
	/// The id of the element that is associated with the <see cref="AutomationPeer"/>.
	/// </returns>
	/////////////////////////////////////////////////////////////////////////////////////////////		
	[return: MaybeNull]
	protected override string GetAutomationIdCore() {
		// The base lookup is passed as a delegate, so it only runs if ResolveAutomationId invokes
		// it. The result may be null.
		return this.ResolveAutomationId(base.GetAutomationIdCore);
	}
	
	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Gets the collection of child elements of the <see cref="RibbonTabHeaderAutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// A collection of the child automation peers.
	/// </returns>
	/// <exception cref="System.InvalidOperationException">
	/// The children are invalid.
	/// </exception>
	/////////////////////////////////////////////////////////////////////////////////////////////
	protected override IReadOnlyList<AutomationPeer>? GetChildrenCore() {
		// Copied into a new list so the tab item's children can be appended without changing the
		// collection the base returned.
		List<AutomationPeer>? result = base.GetChildrenCore()?.ToList();
		
		// The header finds its tab item through its DataContext. If the DataContext is anything
		// other than a RibbonTabItem, only the header's own children are returned.
		if (Owner is QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonTabHeader tabHeader) {
			// Find associated tab item
			if (((StyledElement)tabHeader).DataContext is RibbonTabItem tabItem) {
				// Add owned peers if the tab item is selected
				if (tabItem.IsSelected) {
					// Reuses the tab item's peer or creates it. Any other peer type is treated as
					// absent.
					RibbonTabItemAutomationPeer? tabItemPeer = CreatePeerForElement(tabItem) as RibbonTabItemAutomationPeer;
					if (tabItemPeer is not null) {
						// The selected tab's content peers are appended after the header's own
						// children. This lets clients reach the content through the tab. Headers
						// of unselected tabs expose no content.
						List<AutomationPeer>? tabItemChildren = tabItemPeer.GetChildren()?.ToList();
						if (tabItemChildren is not null) {
							// The base may have returned null. In that case the tab item's list
							// becomes the result as-is.
							if (result is null) 
								result = tabItemChildren;
							else 
								result.AddRange(tabItemChildren);
						}
					}
				}
			}
		}
		
		// Null only when the base returned null and no tab item children were added.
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
		// Uses the runtime type, so subclasses report their own type name.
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
		// Fixed English text reported as the control type. The tab's content reports "ribbon
		// content" instead.
		return "ribbon tab";
	}

	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Gets the name that is associated with the <see cref="ControlAutomationPeer"/>. This method is
	/// called by GetName.
	/// </summary>
	/// <returns>
	/// The string that contains the label.
	/// </returns>
	/////////////////////////////////////////////////////////////////////////////////////////////
	[return: MaybeNull]
	protected override string GetNameCore() {
		// The base name lookup is passed as a delegate, so it only runs if ResolveName invokes it.
		// The name may be null.
		return this.ResolveName(base.GetNameCore);
	}
}
