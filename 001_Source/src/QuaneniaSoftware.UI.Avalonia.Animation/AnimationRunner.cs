/*
 * Builds an Avalonia animation from optional start and end setters and runs it on a control. The
 * only shared state is the token source of the latest run, which each call cancels before starting
 * its own animation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Styling;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Animation;

/// <summary>
/// Provides a way to run multiple overlapping animations to a target animation object, where each new animation cancels the previous one.
/// </summary>
internal class AnimationRunner
{
	private CancellationTokenSource? _cts;

	/// <summary>
	/// Runs an animation.
	/// </summary>
	public async Task RunAsync(Control animationTarget, IEnumerable<Setter>? fromSetters, IEnumerable<Setter>? toSetters, TimeSpan? duration = null, Easing? easing = null)
	{
		var animation = new global::Avalonia.Animation.Animation
		{
			// Forward fill keeps the last keyframe's values applied after the animation ends.
			FillMode = FillMode.Forward
		};

		// When animation is disabled for the target, duration and easing keep the Animation
		// defaults.
		if (ThemeProperties.GetIsAnimationEnabled(animationTarget))
		{
			animation.Duration = duration ?? AnimationSettings.Instance.ValueChangeDuration;
			animation.Easing = easing ?? AnimationSettings.Instance.ValueChangeEasing;
		}

		if (fromSetters != null)
		{
			// Cue 0 marks the start of the timeline; cue 1 marks its end.
			var fromKeyframe = new KeyFrame { Cue = new Cue(0d) };
			fromKeyframe.Setters.AddRange(fromSetters);
			animation.Children.Add(fromKeyframe);
		}

		if (toSetters != null)
		{
			var toKeyframe = new KeyFrame { Cue = new Cue(1d) };
			toKeyframe.Setters.AddRange(toSetters);
			animation.Children.Add(toKeyframe);
		}

		// Cancelling the previous run stops it from competing with the new one on the same target.
		_cts?.Cancel();

		_cts = new CancellationTokenSource();
		var ct = _cts.Token;

		await animation.RunAsync(animationTarget, ct);
	}
}
