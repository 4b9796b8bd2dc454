using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Provides the automation peer of a <see cref="StandaloneToolBarOverflowButton"/>, which expands into the overflow menu.
/// </summary>
public class StandaloneToolBarOverflowButtonAutomationPeer : BarButtonAutomationPeer, IExpandCollapseProvider
{
	/// <summary>
	/// Initializes a new instance of the <see cref="StandaloneToolBarOverflowButtonAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The overflow button.</param>
	public StandaloneToolBarOverflowButtonAutomationPeer(StandaloneToolBarOverflowButton owner)
		: base(owner)
	{
	}

	ExpandCollapseState IExpandCollapseProvider.ExpandCollapseState
		=> ((this.Owner as StandaloneToolBarOverflowButton)?.IsPopupOpen ?? false) ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed;

	bool IExpandCollapseProvider.ShowsMenu => true;

	void IExpandCollapseProvider.Collapse()
	{
		if (!this.IsEnabled())
			throw new ElementNotEnabledException();

		if (this.Owner is StandaloneToolBarOverflowButton button)
			button.IsPopupOpen = false;
	}

	void IExpandCollapseProvider.Expand()
	{
		if (!this.IsEnabled())
			throw new ElementNotEnabledException();

		if (this.Owner is StandaloneToolBarOverflowButton button)
			button.IsPopupOpen = true;
	}

	/// <inheritdoc/>
	protected override string GetLocalizedControlTypeCore() => "tool bar overflow button";
}
