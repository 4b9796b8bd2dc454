using System;
using System.Linq;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Presents content that may be longer than the presenter along its <see cref="Orientation"/>, and then scrolls it
/// with backward and forward buttons.
/// </summary>
/// <remarks>
/// The content is measured with the presenter's size and may arrange its children beyond it; a panel within the content
/// can report their full length in <see cref="ChildExtent"/>.
/// </remarks>
[TemplatePart("PART_ContentPresenter", typeof(ContentPresenter))]
[TemplatePart("PART_ScrollBackwardButton", typeof(RepeatButton))]
[TemplatePart("PART_ScrollForwardButton", typeof(RepeatButton))]
[PseudoClasses(":overflowed", ":can-scroll-backward", ":can-scroll-forward", ":horizontal", ":vertical")]
public class ScrollableOverflowPresenter : ContentControl
{
	private const double LineScrollAmount = 32;

	private double childExtent;
	private ContentPresenter? contentPresenter;
	private bool isOverflowed;
	private RepeatButton? scrollBackwardButton;
	private RepeatButton? scrollForwardButton;
	private double scrollOffset;

	/// <summary>
	/// Identifies the <see cref="IsOverflowed"/> property.
	/// </summary>
	public static readonly DirectProperty<ScrollableOverflowPresenter, bool> IsOverflowedProperty =
		AvaloniaProperty.RegisterDirect<ScrollableOverflowPresenter, bool>(nameof(IsOverflowed), o => o.IsOverflowed);

	/// <summary>
	/// Identifies the <see cref="Orientation"/> property.
	/// </summary>
	public static readonly StyledProperty<Orientation> OrientationProperty =
		AvaloniaProperty.Register<ScrollableOverflowPresenter, Orientation>(nameof(Orientation), Orientation.Horizontal);

	static ScrollableOverflowPresenter()
	{
		OrientationProperty.Changed.AddClassHandler<ScrollableOverflowPresenter>((x, _) => x.UpdateScrollState());
		RequestBringIntoViewEvent.AddClassHandler<ScrollableOverflowPresenter>((x, e) => x.OnRequestBringIntoView(e));
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="ScrollableOverflowPresenter"/> class.
	/// </summary>
	public ScrollableOverflowPresenter()
	{
		this.UpdatePseudoClasses(0);
	}

	/// <summary>
	/// Occurs when the content is scrolled.
	/// </summary>
	public event EventHandler<RoutedEventArgs>? ScrollOffsetChanged;

	/// <summary>
	/// Gets or sets the full length of the content along the orientation, as arranged by the panel within it.
	/// </summary>
	public double ChildExtent
	{
		get => this.childExtent;
		set
		{
			if (this.childExtent != value)
			{
				this.childExtent = value;
				this.UpdateScrollState();
			}
		}
	}

	/// <summary>
	/// Gets whether the content is longer than the presenter, so that it can be scrolled.
	/// </summary>
	public bool IsOverflowed
	{
		get => this.isOverflowed;
		private set => this.SetAndRaise(IsOverflowedProperty, ref this.isOverflowed, value);
	}

	/// <summary>
	/// Gets or sets the orientation along which the content is scrolled.
	/// </summary>
	public Orientation Orientation
	{
		get => this.GetValue(OrientationProperty);
		set => this.SetValue(OrientationProperty, value);
	}

	/// <summary>
	/// Gets the length of the content along the orientation: the larger of <see cref="ChildExtent"/> and the far edge of the
	/// children of the panel the content presents.
	/// </summary>
	internal double Extent
	{
		get
		{
			var extent = this.childExtent;
			if (this.contentPresenter is not { } presenter)
				return extent;

			// Find the panel within the content, which arranges its children beyond the presenter when they do not fit
			Visual visual = presenter;
			while ((visual is not Panel) && (visual.GetVisualChildren().Take(2).Count() == 1))
				visual = visual.GetVisualChildren().First();

			if (visual is Panel panel)
			{
				foreach (var child in panel.Children)
				{
					if (child.IsVisible && (child.TransformToVisual(presenter) is { } transform))
					{
						var bounds = new Rect(child.Bounds.Size).TransformToAABB(transform);
						extent = Math.Max(extent, this.IsHorizontal ? bounds.Right : bounds.Bottom);
					}
				}
			}

			return extent;
		}
	}

	/// <summary>
	/// Gets the largest scroll offset.
	/// </summary>
	internal double MaxScrollOffset => Math.Max(0, this.Extent - this.Viewport);

	/// <summary>
	/// Gets the distance the content is scrolled by.
	/// </summary>
	internal double ScrollOffset => this.scrollOffset;

	/// <summary>
	/// Gets the length of the visible part of the content along the orientation.
	/// </summary>
	internal double Viewport => this.IsHorizontal ? this.Bounds.Width : this.Bounds.Height;

	private bool IsHorizontal => this.Orientation == Orientation.Horizontal;

	/// <summary>
	/// Returns whether a control within a <see cref="ScrollableOverflowPresenter"/> lies within the visible part of its content.
	/// </summary>
	/// <param name="descendant">The control.</param>
	/// <returns>
	/// <c>true</c> if the control is not in a <see cref="ScrollableOverflowPresenter"/> or is at least partly scrolled into view;
	/// otherwise, <c>false</c>.
	/// </returns>
	public static bool IsDescendantVisibleWithin(Control descendant)
	{
		var presenter = descendant.FindAncestorOfType<ScrollableOverflowPresenter>();
		if (presenter is null)
			return true;

		if (descendant.TransformToVisual(presenter) is not { } transform)
			return false;

		var bounds = new Rect(descendant.Bounds.Size).TransformToAABB(transform);
		return bounds.Intersects(new Rect(presenter.Bounds.Size));
	}

	/// <summary>
	/// Scrolls the content by a distance, within the scrollable range.
	/// </summary>
	/// <param name="delta">The distance, negative to scroll backward.</param>
	internal void ScrollBy(double delta) => this.ScrollTo(this.scrollOffset + delta);

	/// <summary>
	/// Scrolls the content to an offset, within the scrollable range.
	/// </summary>
	/// <param name="offset">The offset.</param>
	internal void ScrollTo(double offset)
	{
		offset = Math.Max(0, Math.Min(this.MaxScrollOffset, offset));
		if (this.scrollOffset == offset)
			return;

		this.scrollOffset = offset;
		this.UpdateScrollState();
		this.ScrollOffsetChanged?.Invoke(this, new RoutedEventArgs(null, this));
	}

	/// <inheritdoc/>
	protected override Size ArrangeOverride(Size finalSize)
	{
		var result = base.ArrangeOverride(finalSize);
		this.UpdateScrollState(result);
		return result;
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		if (this.contentPresenter is not null)
		{
			this.contentPresenter.RenderTransform = null;
			this.contentPresenter.LayoutUpdated -= this.OnContentPresenterLayoutUpdated;
		}
		if (this.scrollBackwardButton is not null)
			this.scrollBackwardButton.Click -= this.OnScrollBackwardButtonClick;
		if (this.scrollForwardButton is not null)
			this.scrollForwardButton.Click -= this.OnScrollForwardButtonClick;

		this.contentPresenter = e.NameScope.Find<ContentPresenter>("PART_ContentPresenter");
		this.scrollBackwardButton = e.NameScope.Find<RepeatButton>("PART_ScrollBackwardButton");
		this.scrollForwardButton = e.NameScope.Find<RepeatButton>("PART_ScrollForwardButton");

		if (this.contentPresenter is not null)
			this.contentPresenter.LayoutUpdated += this.OnContentPresenterLayoutUpdated;
		if (this.scrollBackwardButton is not null)
			this.scrollBackwardButton.Click += this.OnScrollBackwardButtonClick;
		if (this.scrollForwardButton is not null)
			this.scrollForwardButton.Click += this.OnScrollForwardButtonClick;

		this.UpdateScrollState();
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer()
		=> new ScrollableOverflowPresenterAutomationPeer(this);

	/// <summary>
	/// Scrolls the content so that a descendant asking to be brought into view is visible.
	/// </summary>
	private void OnRequestBringIntoView(RequestBringIntoViewEventArgs e)
	{
		if ((this.contentPresenter is null) || (e.TargetObject is not { } target) || (target == this))
			return;

		if (target.TransformToVisual(this.contentPresenter) is not { } transform)
			return;

		var targetRect = (e.TargetRect == default) ? new Rect(target.Bounds.Size) : e.TargetRect;
		var rect = targetRect.TransformToAABB(transform);
		double start = this.IsHorizontal ? rect.Left : rect.Top;
		double end = this.IsHorizontal ? rect.Right : rect.Bottom;

		var offset = this.scrollOffset;
		if (start < offset)
			offset = start;
		else if (end > offset + this.Viewport)
			offset = Math.Min(start, end - this.Viewport);

		this.ScrollTo(offset);
		e.Handled = true;
	}

	/// <summary>
	/// Updates the overflow state after a layout pass, in which the content may have changed its length.
	/// </summary>
	private void OnContentPresenterLayoutUpdated(object? sender, EventArgs e) => this.UpdateScrollState();

	private void OnScrollBackwardButtonClick(object? sender, RoutedEventArgs e) => this.ScrollBy(-LineScrollAmount);

	private void OnScrollForwardButtonClick(object? sender, RoutedEventArgs e) => this.ScrollBy(LineScrollAmount);

	private void UpdatePseudoClasses(double maxScrollOffset)
	{
		this.PseudoClasses.Set(":overflowed", this.IsOverflowed);
		this.PseudoClasses.Set(":can-scroll-backward", this.IsOverflowed && (this.scrollOffset > 0));
		this.PseudoClasses.Set(":can-scroll-forward", this.IsOverflowed && (this.scrollOffset < maxScrollOffset));
		this.PseudoClasses.Set(":horizontal", this.IsHorizontal);
		this.PseudoClasses.Set(":vertical", !this.IsHorizontal);
	}

	private void UpdateScrollState() => this.UpdateScrollState(this.Bounds.Size);

	/// <summary>
	/// Updates the overflow state and the scroll offset after the content or the presenter changed size.
	/// </summary>
	private void UpdateScrollState(Size size)
	{
		var viewport = this.IsHorizontal ? size.Width : size.Height;
		var extent = this.Extent;
		this.IsOverflowed = extent > viewport + 0.5;

		var maxScrollOffset = this.IsOverflowed ? extent - viewport : 0;
		var offset = Math.Max(0, Math.Min(maxScrollOffset, this.scrollOffset));
		var offsetChanged = offset != this.scrollOffset;
		this.scrollOffset = offset;

		if (this.contentPresenter is not null)
			this.contentPresenter.RenderTransform = (offset == 0) ? null : this.IsHorizontal ? new TranslateTransform(-offset, 0) : new TranslateTransform(0, -offset);

		this.UpdatePseudoClasses(maxScrollOffset);
		if (offsetChanged)
			this.ScrollOffsetChanged?.Invoke(this, new RoutedEventArgs(null, this));
	}
}
