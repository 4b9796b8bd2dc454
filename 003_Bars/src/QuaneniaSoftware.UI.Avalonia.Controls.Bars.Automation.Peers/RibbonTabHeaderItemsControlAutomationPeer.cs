using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/////////////////////////////////////////////////////////////////////////////////////////////
/// <summary>
/// Represents the <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonTabHeaderItemsControl"/> as an automation peer class for
/// UI automation.
/// </summary>
/////////////////////////////////////////////////////////////////////////////////////////////
public class RibbonTabHeaderItemsControlAutomationPeer : ItemsControlAutomationPeer, IScrollProvider, ISelectionProvider {
	/// <summary>
	/// Captured once in the constructor. It stays null when there is no overflow presenter or when
	/// its peer has no scroll provider. A presenter that appears later is not picked up.
	/// </summary>
	private readonly IScrollProvider? scrollProvider;

	// Methods
	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonTabHeaderItemsControlAutomationPeer"/>
	/// class.
	/// </summary>
	/// <param name="owner">
	/// A <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonTabHeaderItemsControl"/> that is associated with this
	/// <see cref="RibbonTabHeaderItemsControlAutomationPeer"/>.
	/// </param>
	/// <exception cref="ArgumentNullException"><paramref name="owner"/> is <c>null</c>.</exception>
	/////////////////////////////////////////////////////////////////////////////////////////////
	public RibbonTabHeaderItemsControlAutomationPeer(QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonTabHeaderItemsControl owner) 
		: base(owner) {
		// Without an overflow presenter the peer still works, but it exposes no scroll pattern.
		ScrollableOverflowPresenter? overflowPresenter = owner.OverflowPresenter;
		if (overflowPresenter is null)
			return;

		var scrollPeer = CreatePeerForElement(overflowPresenter);
		// The null-forgiving operator only silences the compiler. A null result still leaves
		// scrollProvider null.
		scrollProvider = scrollPeer?.GetProvider<IScrollProvider>()!;
	}
		
	/// <summary>
	/// Each member forwards to the presenter's provider. With no provider it returns values for
	/// content that is not scrollable.
	/// </summary>
	bool IScrollProvider.HorizontallyScrollable => scrollProvider?.HorizontallyScrollable ?? false;

	/// <summary>
	/// A scroll percent of -1 with a view size of 100 describes content that fits completely, with
	/// nothing to scroll.
	/// </summary>
	double IScrollProvider.HorizontalScrollPercent => scrollProvider?.HorizontalScrollPercent ?? -1d;

	double IScrollProvider.HorizontalViewSize=> scrollProvider?.HorizontalViewSize ?? 100d;
		
	bool IScrollProvider.VerticallyScrollable => scrollProvider?.VerticallyScrollable ?? false;

	double IScrollProvider.VerticalScrollPercent => scrollProvider?.VerticalScrollPercent ?? -1;

	double IScrollProvider.VerticalViewSize => scrollProvider?.VerticalViewSize ?? 100;

	/// <summary>
	/// Without a provider, scroll requests are ignored rather than failing.
	/// </summary>
	void IScrollProvider.Scroll(ScrollAmount horizontalAmount, ScrollAmount verticalAmount) {
		if (scrollProvider is null)
			return;

		scrollProvider.Scroll(horizontalAmount, verticalAmount);
	}

	/// <summary>
	/// Without a provider, percent requests are ignored rather than failing.
	/// </summary>
	void IScrollProvider.SetScrollPercent(double horizontalPercent, double verticalPercent) {
		if (scrollProvider is null)
			return;

		scrollProvider.SetScrollPercent(horizontalPercent, verticalPercent);
	}

	/// <summary>
	/// Only one tab header can be selected at a time.
	/// </summary>
	bool ISelectionProvider.CanSelectMultiple => false;

	/// <summary>
	/// The selection is the child peers that implement ISelectionItemProvider and report
	/// IsSelected. With single selection this is normally zero or one header.
	/// </summary>
	IReadOnlyList<AutomationPeer> ISelectionProvider.GetSelection() => GetChildren().Where(x => (x is ISelectionItemProvider itemProvider) && itemProvider.IsSelected).ToList();

	/// <summary>
	/// RibbonTabHeaderAutomationPeer relies on this. It throws when clients try to deselect the
	/// selected header.
	/// </summary>
	bool ISelectionProvider.IsSelectionRequired => true;

	// Methods
	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Notifies the <see cref="ISelectionProvider.GetSelection"/> has changed.
	/// </summary>
	/////////////////////////////////////////////////////////////////////////////////////////////
	internal void NotifySelectionChanged() {
		// Old and new values are passed as null, so clients must call GetSelection again to learn
		// the new selection.
		RaisePropertyChangedEvent(SelectionPatternIdentifiers.SelectionProperty, null, null);
	}

	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Gets the control type for the element that is associated with the <see cref="AutomationPeer"/>. This method is
	/// called by GetAutomationControlType.
	/// </summary>
	/// <returns>
	/// The <see cref="AutomationControlType.Tab"/>.
	/// </returns>
	/////////////////////////////////////////////////////////////////////////////////////////////
	protected override AutomationControlType GetAutomationControlTypeCore() {
		// Tab pairs with the TabItem type of each header peer.
		return AutomationControlType.Tab;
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
		return "ribbon tabs";
	}

	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Gets the actual UI automation provider for an <see cref="AutomationPeer"/>.
	/// </summary>
	/// <param name="providerType">The provider type.</param>
	/////////////////////////////////////////////////////////////////////////////////////////////
	protected override object? GetProviderCore(Type providerType) {
		// Hides the scroll pattern when there is nothing to forward to. Clients therefore never
		// see an IScrollProvider that only returns fallback values.
		if (providerType == typeof(IScrollProvider) && scrollProvider is null)
			return null;

		return base.GetProviderCore(providerType);
	}
}
