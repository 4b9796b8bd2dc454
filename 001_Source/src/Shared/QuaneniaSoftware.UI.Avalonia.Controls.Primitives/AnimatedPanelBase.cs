using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Animation;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents a panel whose children glide from their previous to their new arrange rectangle when the panel arranges
/// them at another place, while <see cref="ThemeProperties.IsAnimationEnabledProperty"/> is <c>true</c>.
/// </summary>
public abstract class AnimatedPanelBase : Panel
{
	private static readonly ConditionalWeakTable<Control, ArrangeState> ArrangeStates = new();

	private bool isAnimationFrameRequested;

	/// <summary>
	/// Returns the rectangle a child was last arranged to by <see cref="ArrangeChildWithAnimation"/>, where it is when its
	/// animation ends, or its bounds if it was not.
	/// </summary>
	/// <param name="child">The child.</param>
	/// <returns>The final arrange rectangle.</returns>
	public static Rect GetArrangeBounds(Control child)
		=> (ArrangeStates.TryGetValue(child, out var state) && state.Target.HasValue) ? state.Target.Value : child.Bounds;

	/// <summary>
	/// Arranges a child, animating it from where it was arranged before when animations are enabled.
	/// </summary>
	/// <param name="child">The child.</param>
	/// <param name="bounds">The rectangle to arrange the child to.</param>
	/// <param name="animateSize">Whether the size is animated too; otherwise only the position is.</param>
	protected void ArrangeChildWithAnimation(Control child, Rect bounds, bool animateSize = true)
	{
		var state = ArrangeStates.GetOrCreateValue(child);
		var settings = AnimationSettings.Instance;
		var duration = settings.StandardMoveDuration;

		if ((state.Target is not { } previousTarget) || (state.Panel != this) || !ThemeProperties.GetIsAnimationEnabled(this)
			|| (duration <= TimeSpan.Zero) || (TopLevel.GetTopLevel(this) is null))
		{
			state.Panel = this;
			state.Target = bounds;
			state.Stopwatch = null;
			child.Arrange(bounds);
			return;
		}

		if (previousTarget != bounds)
		{
			// Start from where the child is shown now, which is within a running animation or at its previous target
			state.From = (state.Stopwatch is not null) ? state.Current : previousTarget;
			state.Target = bounds;
			state.Stopwatch = Stopwatch.StartNew();
		}

		if (state.Stopwatch is null)
		{
			child.Arrange(bounds);
			return;
		}

		var progress = Math.Min(1, state.Stopwatch.Elapsed.TotalMilliseconds / duration.TotalMilliseconds);
		if (progress >= 1)
		{
			state.Stopwatch = null;
			child.Arrange(bounds);
			return;
		}

		var eased = settings.StandardMoveEasing.Ease(progress);
		var from = state.From;
		var x = from.X + ((bounds.X - from.X) * eased);
		var y = from.Y + ((bounds.Y - from.Y) * eased);
		var current = animateSize
			? new Rect(x, y, Math.Max(0, from.Width + ((bounds.Width - from.Width) * eased)), Math.Max(0, from.Height + ((bounds.Height - from.Height) * eased)))
			: new Rect(x, y, bounds.Width, bounds.Height);

		state.Current = current;
		child.Arrange(current);
		this.RequestAnimationFrame();
	}

	/// <summary>
	/// Arranges the children again on the next frame, to move the animated ones on.
	/// </summary>
	private void RequestAnimationFrame()
	{
		if (this.isAnimationFrameRequested || (TopLevel.GetTopLevel(this) is not { } topLevel))
			return;

		this.isAnimationFrameRequested = true;
		topLevel.RequestAnimationFrame(_ =>
		{
			this.isAnimationFrameRequested = false;
			this.InvalidateArrange();
		});
	}

	/// <summary>
	/// The arrange and animation state of a child.
	/// </summary>
	private sealed class ArrangeState
	{
		public Rect Current { get; set; }

		public Rect From { get; set; }

		public AnimatedPanelBase? Panel { get; set; }

		public Stopwatch? Stopwatch { get; set; }

		public Rect? Target { get; set; }
	}
}
