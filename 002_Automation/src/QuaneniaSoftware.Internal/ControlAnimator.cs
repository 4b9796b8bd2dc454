/*
 * Runs opacity and scale transitions on controls by passing from and to setter lists, plus an
 * easing, to a per-control SyncGate. Gates live in a static dictionary keyed by weak references,
 * so a control can be collected while its entry remains. Such dead entries are pruned during
 * lookups. Properties that are not animated get their current value in both lists, so they stay as
 * they are.
 */
using System;
using System.Collections.Generic;
using QuaneniaSoftware.UI.Avalonia.Animation;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Styling;

namespace QuaneniaSoftware.Internal;

internal abstract class ControlAnimator
{
	private static readonly Dictionary<WeakReference<Control>, SyncGate> states = new Dictionary<WeakReference<Control>, SyncGate>();

	/// <summary>
	/// Linear scan. Because of the break, dead entries are collected only up to the match. They are
	/// removed after the loop because changing the dictionary while enumerating it throws. A
	/// control with no live entry gets a new gate.
	/// </summary>
	private static SyncGate GetState(Control control)
	{
		SyncGate state = null;
		HashSet<WeakReference<Control>> deadReferences = null;
		foreach (KeyValuePair<WeakReference<Control>, SyncGate> item in states)
		{
			WeakReference<Control> key = item.Key;
			if (key == null)
			{
				continue;
			}
			if (!key.TryGetTarget(out var target))
			{
				if (deadReferences == null)
				{
					deadReferences = new HashSet<WeakReference<Control>>();
				}
				deadReferences.Add(key);
			}
			else if (control == target)
			{
				state = item.Value;
				break;
			}
		}
		if (deadReferences != null)
		{
			foreach (WeakReference<Control> deadReference in deadReferences)
			{
				states.Remove(deadReference);
			}
		}
		if (state != null)
		{
			return state;
		}
		state = new SyncGate();
		states.Add(new WeakReference<Control>(control), state);
		return state;
	}

	public static void RunFadeAnimation(Control control, TimeSpan duration, bool animateOpacity, bool animateScale, bool isExiting, double opacity, double scale)
	{
		// Entering animates from the given values to 1, and exiting animates from 1 to them. With
		// opacity 0 and scale 0.9, entering gives 0→1 and 0.9→1, and exiting gives 1→0 and 1→0.9.
		StartAnimation(control, duration, animateOpacity, animateScale, isExiting ? 1 : opacity, isExiting ? opacity : 1, isExiting ? 1 : scale, isExiting ? scale : 1);
	}

	public static void StartAnimation(Control control, TimeSpan duration, bool animateOpacity, bool animateScale, double fromOpacity, double toOpacity, double fromScale, double toScale)
	{
		if (control == null)
		{
			throw new ArgumentNullException("control");
		}
		if (!animateOpacity && !animateScale)
		{
			return;
		}
		// If any animated value grows, the enter easing is chosen, so a fade from 1 to 0 uses the
		// exit easing.
		bool isEntering = (animateOpacity && toOpacity > fromOpacity) || (animateScale && toScale > fromScale);
		SyncGate state = GetState(control);
		Setter[] fromSetters = new Setter[3]
		{
			new Setter(Visual.OpacityProperty, animateOpacity ? fromOpacity : control.Opacity),
			new Setter(ScaleTransform.ScaleXProperty, animateScale ? fromScale : control.GetValue(ScaleTransform.ScaleXProperty)),
			new Setter(ScaleTransform.ScaleYProperty, animateScale ? fromScale : control.GetValue(ScaleTransform.ScaleYProperty))
		};
		Setter[] toSetters = new Setter[3]
		{
			new Setter(Visual.OpacityProperty, animateOpacity ? toOpacity : control.Opacity),
			new Setter(ScaleTransform.ScaleXProperty, animateScale ? toScale : control.GetValue(ScaleTransform.ScaleXProperty)),
			new Setter(ScaleTransform.ScaleYProperty, animateScale ? toScale : control.GetValue(ScaleTransform.ScaleYProperty))
		};
		state.RunAsync(control, new SetterList<Setter>(fromSetters), new SetterList<Setter>(toSetters), duration, isEntering ? AnimationSettings.Instance.StandardEnterEasing : AnimationSettings.Instance.StandardExitEasing, null);
	}
}
