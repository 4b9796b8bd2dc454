/*
 * Exposes the presenter to automation as a pane that scrolls along a single axis, the presenter's
 * Orientation. Requests and queries for the other axis report it as not scrollable, and the
 * presenter's own axis is scrollable only while IsOverflowed is set. Scroll positions are turned
 * into percentages of MaxScrollOffset, and view sizes into percentages of Extent.
 */
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Layout;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Exposes a <see cref="ScrollableOverflowPresenter"/> to automation, as a scrollable pane.
/// </summary>
public class ScrollableOverflowPresenterAutomationPeer : ControlAutomationPeer, IScrollProvider
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ScrollableOverflowPresenterAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The <see cref="ScrollableOverflowPresenter"/> this peer is for.</param>
	public ScrollableOverflowPresenterAutomationPeer(ScrollableOverflowPresenter owner)
		: base(owner)
	{
	}

	/// <inheritdoc/>
	public bool HorizontallyScrollable => this.IsScrollable(Orientation.Horizontal);

	/// <inheritdoc/>
	public double HorizontalScrollPercent => this.GetScrollPercent(Orientation.Horizontal);

	/// <inheritdoc/>
	public double HorizontalViewSize => this.GetViewSize(Orientation.Horizontal);

	/// <inheritdoc/>
	public bool VerticallyScrollable => this.IsScrollable(Orientation.Vertical);

	/// <inheritdoc/>
	public double VerticalScrollPercent => this.GetScrollPercent(Orientation.Vertical);

	/// <inheritdoc/>
	public double VerticalViewSize => this.GetViewSize(Orientation.Vertical);

	/// <summary>
	/// The cast holds because the constructor only accepts a ScrollableOverflowPresenter as owner.
	/// </summary>
	private ScrollableOverflowPresenter Presenter => (ScrollableOverflowPresenter)this.Owner;

	/// <inheritdoc/>
	public void Scroll(ScrollAmount horizontalAmount, ScrollAmount verticalAmount)
	{
		// Only the amount for the presenter's own axis is used; the other argument is ignored.
		var amount = (this.Presenter.Orientation == Orientation.Horizontal) ? horizontalAmount : verticalAmount;
		var viewport = this.Presenter.Viewport;
		// Large steps move by one viewport and small steps by a tenth of one: with a viewport of
		// 200, the steps are ±200 and ±20. NoAmount falls through and does nothing.
		switch (amount)
		{
			case ScrollAmount.LargeDecrement:
				this.Presenter.ScrollBy(-viewport);
				break;
			case ScrollAmount.SmallDecrement:
				this.Presenter.ScrollBy(-viewport / 10);
				break;
			case ScrollAmount.SmallIncrement:
				this.Presenter.ScrollBy(viewport / 10);
				break;
			case ScrollAmount.LargeIncrement:
				this.Presenter.ScrollBy(viewport);
				break;
		}
	}

	/// <inheritdoc/>
	public void SetScrollPercent(double horizontalPercent, double verticalPercent)
	{
		var percent = (this.Presenter.Orientation == Orientation.Horizontal) ? horizontalPercent : verticalPercent;
		// A negative percent, as sent to leave an axis alone, changes nothing; with
		// MaxScrollOffset 400 and percent 25, the presenter scrolls to 100.
		if (percent >= 0)
			this.Presenter.ScrollTo(this.Presenter.MaxScrollOffset * percent / 100);
	}

	/// <inheritdoc/>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Pane;

	private double GetScrollPercent(Orientation orientation)
	{
		if (!this.IsScrollable(orientation))
			return ScrollPatternIdentifiers.NoScroll;

		var maxScrollOffset = this.Presenter.MaxScrollOffset;
		// Offset 150 of a maximum of 600 gives 25; a zero maximum gives 0 instead of dividing by
		// zero.
		return (maxScrollOffset > 0) ? this.Presenter.ScrollOffset * 100 / maxScrollOffset : 0;
	}

	private double GetViewSize(Orientation orientation)
	{
		if (!this.IsScrollable(orientation))
			return 100;

		var extent = this.Presenter.Extent;
		// Viewport 300 of an extent of 1200 gives 25; a zero extent, or an axis that cannot
		// scroll, gives 100, meaning all content is in view.
		return (extent > 0) ? this.Presenter.Viewport * 100 / extent : 100;
	}

	private bool IsScrollable(Orientation orientation)
		=> this.Presenter.IsOverflowed && (this.Presenter.Orientation == orientation);
}
