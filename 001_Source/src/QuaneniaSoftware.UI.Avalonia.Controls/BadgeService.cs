using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Avalonia;

using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a service that tracks and displays <see cref="Badge">Badge</see> objects.
/// </summary>
public class BadgeService
{
	/// <summary>
	/// A WeakReference key is compared by reference, so finding a visual means scanning and
	/// comparing live targets. Entries whose target has been collected are skipped.
	/// </summary>
	private static readonly Dictionary<WeakReference<Visual>, BadgeAdorner> activeAdorners;
	/// <summary>
	/// Every read and write of activeAdorners happens under this lock.
	/// </summary>
	private static readonly object syncRootAdorners = new object();

	/// <summary>
	/// Identifies the Badge attached property.
	/// </summary>
	public static readonly AttachedProperty<Badge?> BadgeProperty = AvaloniaProperty.RegisterAttached<Visual, Badge?>(
		"Badge",
		typeof(BadgeService),
		(Badge?)null);

	/// <summary>
	/// Identifies the HorizontalAlignment attached property.
	/// </summary>
	public static readonly AttachedProperty<AdornmentHorizontalAlignment> HorizontalAlignmentProperty = AvaloniaProperty.RegisterAttached<Visual, AdornmentHorizontalAlignment>(
		"HorizontalAlignment",
		typeof(BadgeService),
		AdornmentHorizontalAlignment.CenterRight);

	/// <summary>
	/// Identifies the HorizontalOffset attached property.
	/// </summary>
	public static readonly AttachedProperty<double> HorizontalOffsetProperty = AvaloniaProperty.RegisterAttached<Visual, double>(
		"HorizontalOffset",
		typeof(BadgeService),
		0d);

	/// <summary>
	/// Identifies the VerticalAlignment attached property.
	/// </summary>
	public static readonly AttachedProperty<AdornmentVerticalAlignment> VerticalAlignmentProperty = AvaloniaProperty.RegisterAttached<Visual, AdornmentVerticalAlignment>(
		"VerticalAlignment",
		typeof(BadgeService),
		AdornmentVerticalAlignment.CenterTop);

	/// <summary>
	/// Identifies the VerticalOffset attached property.
	/// </summary>
	public static readonly AttachedProperty<double> VerticalOffsetProperty = AvaloniaProperty.RegisterAttached<Visual, double>(
		"VerticalOffset",
		typeof(BadgeService),
		0d);

	private static BadgeService? instance;

	/// <summary>
	/// Initializes the static members of the <see cref="BadgeService"/> class.
	/// </summary>
	static BadgeService()
	{
		// Created before the class handlers are registered, since those handlers use the
		// dictionary.
		activeAdorners = new Dictionary<WeakReference<Visual>, BadgeAdorner>();

		BadgeProperty.Changed.AddClassHandler<Visual>(Badge_PropertyChanged);
		// An alignment or offset change repositions an existing adorner. A visual without an
		// adorner is ignored.
		HorizontalAlignmentProperty.Changed.AddClassHandler<Visual>((c, e) => UpdateBadgePosition(c));
		HorizontalOffsetProperty.Changed.AddClassHandler<Visual>((c, e) => UpdateBadgePosition(c));
		VerticalAlignmentProperty.Changed.AddClassHandler<Visual>((c, e) => UpdateBadgePosition(c));
		VerticalOffsetProperty.Changed.AddClassHandler<Visual>((c, e) => UpdateBadgePosition(c));
	}

	/// <summary>
	/// Only static members are used; instances are never created here.
	/// </summary>
	private BadgeService()
	{
	}

	// Handles when the Badge property changes
	private static void Badge_PropertyChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e)
	{
		if (obj is not Visual visual)
			return;

		(var badgeOld, var badgeNew) = e.GetOldAndNewValue<Badge?>();
		// A change between two null values has no adorner to add or remove.
		if (badgeOld is null && badgeNew is null)
			return;

		// Update Adorners
		lock (syncRootAdorners)
		{
			// Remove any existing adorner for this target
			if (badgeOld is not null)
			{
				// Only the first entry matching the visual is removed. The break is required
				// because continuing the foreach after Remove would throw.
				foreach (var item in activeAdorners)
				{
					if (item.Key.TryGetTarget(out var wr))
						if (wr.Equals(visual))
						{
							activeAdorners.Remove(item.Key);
							// Disposing unhooks the adorner from the visual and from its layer.
							item.Value.Dispose();
							break;
						}
				}
			}

			// Attach new adorner for visual
			if (badgeNew is not null)
			{
				// The constructor subscribes to the visual's events and joins the adorner layer if
				// the visual is already attached.
				var adorner = new BadgeAdorner(badgeNew, visual);
				// A new WeakReference never equals an existing key, so this always adds an entry
				// rather than replacing one.
				activeAdorners[new WeakReference<Visual>(visual)] = adorner;
			}
		}
	}

	// Attempt to retrieve an Adorner with a given target
	private static bool TryGetAdorner(Visual target, [NotNullWhen(true)] out BadgeAdorner? adorner)
	{
		lock (syncRootAdorners)
		{
			foreach (var item in activeAdorners)
			{
				if (item.Key.TryGetTarget(out var wr))
					if (wr.Equals(target))
					{
						adorner = item.Value;
						return true;
					}
			}
		}

		adorner = null;
		return false;
	}

	// Update the badge's adorner position if we can find one
	private static void UpdateBadgePosition(AvaloniaObject obj)
	{
		if (obj is not Visual visual)
			return;

		if (TryGetAdorner(visual, out var adorner))
			adorner.UpdatePosition();
	}

	/// <summary>
	/// Gets the badge that is associated with the specified object.
	/// </summary>
	/// <param name="obj">The object.</param>
	/// <returns>
	/// The <see cref="Badge"/> that is associated with the object.
	/// </returns>
	public static Badge? GetBadge(AvaloniaObject obj)
	{
		return obj.GetValue(BadgeProperty);
	}

	/// <summary>
	/// Sets the badge that is associated with the specified object.
	/// </summary>
	/// <param name="obj">The object.</param>
	/// <param name="value">The badge.</param>
	public static void SetBadge(AvaloniaObject obj, Badge? value)
	{
		if (value is not null)
		{
			// IsActive is held false while the property changes and the adorner is built, then
			// restored to its earlier value.
			var isActive = value.IsActive;
			if (isActive)
				value.IsActive = false;
			obj.SetValue(BadgeProperty, value);
			value.IsActive = isActive;
		}
		else
		{
			// Setting null makes the change handler remove and dispose the visual's adorner.
			obj.SetValue(BadgeProperty, value);
		}
	}

	/// <summary>
	/// Gets the horizontal alignment of the <see cref="Badge"/> on this visual relative to its logical parent.
	/// </summary>
	/// <returns>
	/// The <see cref="AdornmentHorizontalAlignment">AdornmentHorizontalAlignment</see>. The default is <see cref="AdornmentHorizontalAlignment.CenterRight">AdornmentHorizontalAlignment.CenterRight</see>.
	/// </returns>
	public static AdornmentHorizontalAlignment GetHorizontalAlignment(AvaloniaObject obj)
	{
		return obj.GetValue(HorizontalAlignmentProperty);
	}

	/// <summary>
	/// Sets the horizontal alignment of the <see cref="Badge"/> on this visual relative to its logical parent.
	/// </summary>
	/// <param name="value">The <see cref="AdornmentHorizontalAlignment">AdornmentHorizontalAlignment</see>.</param>
	public static void SetHorizontalAlignment(AvaloniaObject obj, AdornmentHorizontalAlignment value)
	{
		obj.SetValue(HorizontalAlignmentProperty, value);
	}

	/// <summary>
	/// Gets the horizontal offset of the adorned <see cref="Badge"/>.
	/// </summary>
	/// <returns>
	/// A <see cref="Double"/> value that indicates the horizontal offset.
	/// </returns>
	public static double GetHorizontalOffset(AvaloniaObject obj)
	{
		return obj.GetValue(HorizontalOffsetProperty);
	}

	/// <summary>
	/// Sets the horizontal offset of the adorned <see cref="Badge"/>.
	/// </summary>
	/// <param name="value">A <see cref="Double"/> that indicates the horizontal offset.</param>
	public static void SetHorizontalOffset(AvaloniaObject obj, double value)
	{
		obj.SetValue(HorizontalOffsetProperty, value);
	}

	/// <summary>
	/// Gets the vertical alignment of this visual relative to its logical parent.
	/// </summary>
	/// <returns>
	/// The <see cref="AdornmentVerticalAlignment">AdornmentVerticalAlignment</see>. The default is <see cref="AdornmentVerticalAlignment.TopCenter">AdornmentVerticalAlignment.TopCenter</see>.
	/// </returns>
	public static AdornmentVerticalAlignment GetVerticalAlignment(AvaloniaObject obj)
	{
		// The registered default is CenterTop.
		return obj.GetValue(VerticalAlignmentProperty);
	}

	/// <summary>
	/// Sets the vertical alignment of this visual relative to its logical parent.
	/// </summary>
	/// <param name="value">The <see cref="AdornmentVerticalAlignment">AdornmentVerticalAlignment</see>.</param>
	public static void SetVerticalAlignment(AvaloniaObject obj, AdornmentVerticalAlignment value)
	{
		obj.SetValue(VerticalAlignmentProperty, value);
	}

	/// <summary>
	/// Gets the vertical offset of the adorned <see cref="Badge"/>.
	/// </summary>
	/// <returns>
	/// A <see cref="Double"/> value that indicates the vertical offset.
	/// </returns>
	public static double GetVerticalOffset(AvaloniaObject obj)
	{
		return obj.GetValue(VerticalOffsetProperty);
	}

	/// <summary>
	/// Sets the vertical offset of the adorned <see cref="Badge"/>.
	/// </summary>
	/// <param name="value">A <see cref="Double"/> that indicates the vertical offset.</param>
	public static void SetVerticalOffset(AvaloniaObject obj, double value)
	{
		obj.SetValue(VerticalOffsetProperty, value);
	}
}
