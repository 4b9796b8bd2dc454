using System;
using Avalonia.Animation.Easings;

namespace QuaneniaSoftware.UI.Avalonia.Animation;

/// <summary>
/// Provides the durations and easings of the animations of the controls.
/// </summary>
public class AnimationSettings
{
	/// <summary>
	/// Gets the single instance.
	/// </summary>
	public static AnimationSettings Instance { get; } = new AnimationSettings();

	/// <summary>
	/// Gets the duration of an emphasized entrance, such as an alert.
	/// </summary>
	public TimeSpan EmphasizedEnterDuration { get; } = TimeSpan.FromMilliseconds(500);

	/// <summary>
	/// Gets the duration of a change that happens at once.
	/// </summary>
	public TimeSpan InstantDuration { get; } = TimeSpan.Zero;

	/// <summary>
	/// Gets the duration of an element entering.
	/// </summary>
	public TimeSpan StandardEnterDuration { get; } = TimeSpan.FromMilliseconds(250);

	/// <summary>
	/// Gets the easing of an element entering.
	/// </summary>
	public Easing StandardEnterEasing { get; } = new SplineEasing(0.1, 0.9, 0.2, 1.0);

	/// <summary>
	/// Gets the duration of an element exiting.
	/// </summary>
	public TimeSpan StandardExitDuration { get; } = TimeSpan.FromMilliseconds(150);

	/// <summary>
	/// Gets the easing of an element exiting.
	/// </summary>
	public Easing StandardExitEasing { get; } = new SplineEasing(0.7, 0.0, 1.0, 0.5);

	/// <summary>
	/// Gets the duration of an element moving.
	/// </summary>
	public TimeSpan StandardMoveDuration { get; } = TimeSpan.FromMilliseconds(250);

	/// <summary>
	/// Gets the easing of an element moving.
	/// </summary>
	public Easing StandardMoveEasing { get; } = new SplineEasing(0.55, 0.55, 0.0, 1.0);

	/// <summary>
	/// Gets the duration of a value change.
	/// </summary>
	public TimeSpan ValueChangeDuration { get; } = TimeSpan.FromMilliseconds(200);

	/// <summary>
	/// Gets the easing of a value change.
	/// </summary>
	public Easing ValueChangeEasing { get; } = new SplineEasing(0.1, 0.9, 0.2, 1.0);
}
