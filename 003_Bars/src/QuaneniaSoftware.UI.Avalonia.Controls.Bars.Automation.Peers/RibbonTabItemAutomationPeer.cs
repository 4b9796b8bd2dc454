using System.Diagnostics.CodeAnalysis;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using Avalonia.Metadata;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/////////////////////////////////////////////////////////////////////////////////////////////
/// <summary>
/// Represents the <see cref="RibbonTabItem"/> as an automation peer class for
/// UI automation.
/// </summary>
/////////////////////////////////////////////////////////////////////////////////////////////
public class RibbonTabItemAutomationPeer : ControlAutomationPeer, IScrollProvider {
	/// <summary>
	/// Captured once in the constructor. It stays null when the tab item has no overflow presenter
	/// or when its peer has no scroll provider. A presenter that appears later is not picked up.
	/// </summary>
	private readonly IScrollProvider? scrollProvider;

	// Constructors
	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonTabItemAutomationPeer"/>
	/// class.
	/// </summary>
	/// <param name="owner">
	/// A <see cref="RibbonTabItem"/> that is associated with this
	/// <see cref="RibbonTabItemAutomationPeer"/>.
	/// </param>
	/// <exception cref="ArgumentNullException"><paramref name="owner"/> is <c>null</c>.</exception>
	/////////////////////////////////////////////////////////////////////////////////////////////
	public RibbonTabItemAutomationPeer(RibbonTabItem owner) 
		: base(owner) {
		// The pattern match only guards the access. A missing overflow presenter simply leaves
		// scrollProvider null.
		if (Owner is RibbonTabItem ribbonTabItem) {
			ScrollableOverflowPresenter? overflowPresenter = ribbonTabItem.OverflowPresenter;
			if (overflowPresenter is null)
				return;
			
			var scrollPeer = CreatePeerForElement(overflowPresenter);
			// A presenter peer without a scroll provider also leaves the field null. This hides
			// the scroll pattern below.
			scrollProvider = scrollPeer?.GetProvider<IScrollProvider>();
		}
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

	// Methods
	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Gets the control type for the element that is associated with the <see cref="AutomationPeer"/>. This method is
	/// called by GetAutomationControlType.
	/// </summary>
	/// <returns>
	/// The <see cref="AutomationControlType.Pane"/>.
	/// </returns>
	/////////////////////////////////////////////////////////////////////////////////////////////
	protected override AutomationControlType GetAutomationControlTypeCore() {
		// The content area is a Pane. The tab role belongs to the header peer, which also lists
		// this peer's children while the tab is selected.
		return AutomationControlType.Pane;
	}

	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Gets the System.String that describes the string identifier for the element that is associated with the
	/// <see cref="ControlAutomationPeer"/>. This method is called by GetAutomationId.
	/// </summary>
	/// <returns>
	/// The id of the element that is associated with the <see cref="ControlAutomationPeer"/>.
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
		// Fixed English text, distinct from the header's "ribbon tab", so clients can tell the
		// content from its header.
		return "ribbon content";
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

	/////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Gets the actual UI automation provider for an <see cref="AutomationPeer"/>.
	/// </summary>
	/// <param name="providerType">The provider type.</param>
	/////////////////////////////////////////////////////////////////////////////////////////////
	protected override object? GetProviderCore(Type providerType) {
		// Hides the scroll pattern when there is nothing to forward to. The base would otherwise
		// expose this class, since it implements IScrollProvider.
		if (providerType == typeof(IScrollProvider) && scrollProvider is null)
			return null;

		return base.GetProviderCore(providerType);
	}
}
