using System;
using QuaneniaSoftware.Extensions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// An <see cref="Canvas"/>-based adorner for a <see cref="Badge"/> control. Because the adorned element may have a clipped
/// layout area, this adorner is rendered in the <see cref="AdornerLayer"/> of the adorned element.
/// </summary>
internal class BadgeAdorner : Canvas, IDisposable
{
	static BadgeAdorner()
	{
		// The base of -1000 is shared with UpdateZIndex, which adds the adorned element's ZIndex
		// to it. Change both together.
		ZIndexProperty.OverrideDefaultValue<BadgeAdorner>(-1000);
	}

	private readonly Visual adornedNormal;
	private AdornerLayer? adornerLayer;
	private bool isDisposed;
	private readonly Badge badge;

	/// <summary>
	/// Initializes a new instance of the <see cref="BadgeAdorner"/> class.
	/// </summary>
	/// <param name="badge">The <see cref="Badge"/>.</param>
	/// <param name="adorned">The adorned <see cref="Visual"/>.</param>
	/// <exception cref="ArgumentNullException"><paramref name="badge"/> or <paramref name="adorned"/> is <see langword="null"/>.</exception>
	public BadgeAdorner(Badge badge, Visual adorned)
	{
		this.badge = (badge ?? throw new ArgumentNullException(nameof(badge)));
		adornedNormal = adorned ?? throw new ArgumentNullException(nameof(adorned));

		// The badge's enabled state follows the adorned element through a binding, so disabling
		// the element also disables the badge.
		badge[!InputElement.IsEnabledProperty] = adorned[!InputElement.IsEnabledProperty];
		// The DataContext is inherited only when the badge has none of its own. An explicitly set
		// context is never replaced.
		if (badge.DataContext is null)
		{
			badge[!StyledElement.DataContextProperty] = adorned[!StyledElement.DataContextProperty];
		}

		Children.Add(badge);

		// When the element is not yet in a visual tree, the AttachedToVisualTree handler joins the
		// layer later.
		if (adorned.IsAttachedToVisualTree())
		{
			this.EnsureAttachedToAdornerLayer();
		}

		// Map connection lifetime to that of adorned element
		adorned.AttachedToVisualTree += this.AdornedElement_AttachedToVisualTree;
		adorned.DetachedFromVisualTree += this.AdornedElement_DetachedFromVisualTree;
		adorned.PropertyChanged += this.AdornedElement_PropertyChanged;
		badge.SizeChanged += this.Badge_SizeChanged;

		this.UpdateZIndex();
	}

	/// <summary>
	/// Cleans up any resources being used.
	/// </summary>
	public void Dispose()
	{
		// A second Dispose only suppresses finalization. Handlers are removed and the layer is
		// left exactly once.
		if (!isDisposed)
		{
			adornedNormal.AttachedToVisualTree -= this.AdornedElement_AttachedToVisualTree;
			adornedNormal.DetachedFromVisualTree -= this.AdornedElement_DetachedFromVisualTree;
			adornedNormal.PropertyChanged -= this.AdornedElement_PropertyChanged;
			badge.SizeChanged -= this.Badge_SizeChanged;

			Children.Clear();

			// Runs after the badge is removed from Children, so the layer is emptied of a canvas
			// that no longer holds the badge.
			this.DisconnectFromCurrentAdornerLayer();

			isDisposed = true;
		}

		GC.SuppressFinalize(this);
	}

	private void EnsureAttachedToAdornerLayer()
	{
		if (adornerLayer is null)
		{
			adornerLayer = AdornerLayer.GetAdornerLayer(adornedNormal);
		}

		if (adornerLayer is not null)
		{
			if (adornedNormal.FindAncestorOfType<OverlayHost>() is not null)
			{
				SetCurrentValue(ZIndexProperty, -1);
			}

			adornerLayer.Children.Add(this);
			SetValue(AdornerLayer.AdornedElementProperty, adornedNormal);
			badge[!Visual.IsVisibleProperty] = adornedNormal[!Visual.IsVisibleProperty];

			// Positioning is posted to the UI dispatcher rather than done here, right after the
			// adorner joins the layer.
			Dispatcher.UIThread.InvokeAsync(this.UpdatePosition);
		}
	}

	private void UpdateZIndex()
	{
		// Keep this adorner stacked relative to the adorned element's z-order
		SetCurrentValue(ZIndexProperty, -1000 + adornedNormal.ZIndex);
	}

	// Make sure the badge adorner updates position whenever the adorned element changes location/visibility
	private void AdornedElement_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs c)
	{
		if (c.Property == Visual.IsVisibleProperty)
		{
			badge.IsAdornedElementVisible = c.GetNewValue<bool>();
		}
		else if (c.Property == Visual.BoundsProperty)
		{
			this.UpdatePosition();
		}
		else if (c.Property == Visual.ZIndexProperty)
		{
			this.UpdateZIndex();
		}
	}

	private void Badge_SizeChanged(object? sender, SizeChangedEventArgs c)
	{
		this.UpdatePosition();
	}


	// Subscribed to the AttachedToVisualTree/DetachedFromVisualTree events of adorned Control
	private void AdornedElement_AttachedToVisualTree(object? sender, VisualTreeAttachmentEventArgs c)
	{
		// An adorner layer within the attached subtree attaches after the adorned element: join it once the subtree is attached
		Dispatcher.UIThread.Post(() =>
		{
			// The element may have been detached again before the post runs. An adorner that
			// already has a parent must not be added to a layer a second time.
			if (adornedNormal.IsAttachedToVisualTree() && this.GetVisualParent() is null)
				this.EnsureAttachedToAdornerLayer();
		});
	}

	// Subscribed to the AttachedToVisualTree/DetachedFromVisualTree events of adorned Control
	private void AdornedElement_DetachedFromVisualTree(object? sender, VisualTreeAttachmentEventArgs c)
	{
		this.DisconnectFromCurrentAdornerLayer();
	}

	private void DisconnectFromCurrentAdornerLayer()
	{
		if (adornerLayer is not null)
		{
			adornerLayer.Children.Remove(this);
			SetValue(AdornerLayer.AdornedElementProperty, null);
			adornerLayer = null;
		}
	}

	/// <summary>
	/// Halves the value and then rounds it with the default RoundMode. For example, Center with an
	/// element 40 wide and a badge 16 wide gives RoundHalf(24) = 12.
	/// </summary>
	private static double RoundHalf(double value)
	{
		return (value / 2d).Round(default(RoundMode));
	}

	internal void UpdatePosition()
	{
		// This uses the badge's current Bounds. Badge_SizeChanged reruns the method whenever the
		// badge is resized.
		var badgeSize = badge.Bounds.Size;
		var adornedSize = adornedNormal.Bounds.Size;

		// Placement is done entirely through Canvas Left/Top, so the badge's own alignment is
		// pinned to Left/Top.
		badge.HorizontalAlignment = HorizontalAlignment.Left;
		badge.VerticalAlignment = VerticalAlignment.Top;

		var horizontalAlignment = BadgeService.GetHorizontalAlignment(adornedNormal);
		// With the default CenterRight and an element 40 wide, left is 20. Alignment values not
		// listed fall back to 0.
		var left = horizontalAlignment switch
		{
			AdornmentHorizontalAlignment.Center => RoundHalf(adornedSize.Width - badgeSize.Width),
			AdornmentHorizontalAlignment.CenterLeft => RoundHalf(adornedSize.Width) - badgeSize.Width,
			AdornmentHorizontalAlignment.CenterRight => RoundHalf(adornedSize.Width),
			AdornmentHorizontalAlignment.Left => -RoundHalf(badgeSize.Width),
			AdornmentHorizontalAlignment.LeftInside => 0d,
			AdornmentHorizontalAlignment.LeftOutside => -badgeSize.Width,
			AdornmentHorizontalAlignment.Right => adornedSize.Width - RoundHalf(badgeSize.Width),
			AdornmentHorizontalAlignment.RightInside => adornedSize.Width - badgeSize.Width,
			AdornmentHorizontalAlignment.RightOutside => adornedSize.Width,
			_ => 0d
		};

		var verticalAlignment = BadgeService.GetVerticalAlignment(adornedNormal);
		// With the default CenterTop, an element 40 high and a badge 16 high, top is 20 - 16 = 4,
		// so the badge sits just above the centre.
		var top = verticalAlignment switch
		{
			AdornmentVerticalAlignment.Center => RoundHalf(adornedSize.Height - badgeSize.Height),
			AdornmentVerticalAlignment.CenterTop => RoundHalf(adornedSize.Height) - badgeSize.Height,
			AdornmentVerticalAlignment.CenterBottom => RoundHalf(adornedSize.Height),
			AdornmentVerticalAlignment.Top => -RoundHalf(badgeSize.Height),
			AdornmentVerticalAlignment.TopInside => 0d,
			AdornmentVerticalAlignment.TopOutside => -badgeSize.Height,
			AdornmentVerticalAlignment.Bottom => adornedSize.Height - RoundHalf(badgeSize.Height),
			AdornmentVerticalAlignment.BottomInside => adornedSize.Height - badgeSize.Height,
			AdornmentVerticalAlignment.BottomOutside => adornedSize.Height,
			_ => 0d
		};

		// Offsets are applied after alignment and shift the badge from the aligned spot.
		left += BadgeService.GetHorizontalOffset(adornedNormal);
		top += BadgeService.GetVerticalOffset(adornedNormal);

		SetLeft(badge, left);
		SetTop(badge, top);

		// Set clipping behavior depending on whether the badge is completely within the bounds or not
		var preferredBadgeBounds = new Rect(left, top, badge.Bounds.Width, badge.Bounds.Height);
		var adornedBounds = new Rect(adornedSize);
		// Clipping is on only while the badge lies wholly inside the element. A badge that sticks
		// out is drawn unclipped.
		var clipEnabled = adornedBounds.Contains(preferredBadgeBounds);
		// The layer is re-arranged only when the clip setting actually changes, not on every
		// reposition.
		if (AdornerLayer.GetIsClipEnabled(this) != clipEnabled)
		{
			AdornerLayer.SetIsClipEnabled(this, clipEnabled);
			adornerLayer?.InvalidateArrange();

			// The layer reads the clip setting when the adorned element is set, so set it again
			if (this.GetVisualParent() is AdornerLayer)
			{
				// Clearing the adorned element and then setting it again makes the layer pick up
				// the new clip setting.
				SetValue(AdornerLayer.AdornedElementProperty, null);
				SetValue(AdornerLayer.AdornedElementProperty, adornedNormal);
			}
		}
	}
}
