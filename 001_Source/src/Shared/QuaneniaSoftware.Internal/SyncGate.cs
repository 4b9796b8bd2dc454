using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Styling;
using QuaneniaSoftware.UI.Avalonia.Animation;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Runs setter animations on a control, each new animation cancelling the previous one.
/// </summary>
internal class SyncGate
{
	private readonly AnimationRunner runner = new AnimationRunner();

	/// <summary>
	/// Runs an animation from one set of values to another, cancelling the animation run before.
	/// </summary>
	/// <param name="target">The animated control.</param>
	/// <param name="fromSetters">The values at the start.</param>
	/// <param name="toSetters">The values at the end.</param>
	/// <param name="duration">The duration, or <c>null</c> for the default.</param>
	/// <param name="easing">The easing, or <c>null</c> for the default.</param>
	/// <param name="completed">Called when the animation has ended.</param>
	/// <returns>The task of the animation.</returns>
	public async Task RunAsync(Control target, IEnumerable<Setter>? fromSetters, IEnumerable<Setter>? toSetters, TimeSpan? duration, Easing? easing, Action? completed)
	{
		await this.runner.RunAsync(target, fromSetters, toSetters, duration, easing);
		completed?.Invoke();
	}
}
