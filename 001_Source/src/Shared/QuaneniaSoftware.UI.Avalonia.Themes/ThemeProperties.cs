using Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// Provides attached properties that control themes read.
/// </summary>
public static class ThemeProperties
{
	/// <summary>
	/// Identifies the <c>CopyClassesFrom</c> attached property: the element that the element it is set on takes its style classes from.
	/// </summary>
	public static readonly AttachedProperty<StyledElement?> CopyClassesFromProperty =
		AvaloniaProperty.RegisterAttached<StyledElement, StyledElement?>("CopyClassesFrom", typeof(ThemeProperties));

	/// <summary>
	/// Identifies the <c>IsActive</c> attached property: whether the window that holds the element is active.
	/// </summary>
	public static readonly AttachedProperty<bool> IsActiveProperty =
		AvaloniaProperty.RegisterAttached<AvaloniaObject, bool>("IsActive", typeof(ThemeProperties));

	/// <summary>
	/// Identifies the <c>IsAnimationEnabled</c> attached property: whether animations run in the element and its descendants.
	/// </summary>
	public static readonly AttachedProperty<bool> IsAnimationEnabledProperty =
		AvaloniaProperty.RegisterAttached<AvaloniaObject, bool>("IsAnimationEnabled", typeof(ThemeProperties), defaultValue: true, inherits: true);

	/// <summary>
	/// Identifies the <c>Scale</c> attached property: the scale at which the element and its descendants are rendered.
	/// </summary>
	public static readonly AttachedProperty<double> ScaleProperty =
		AvaloniaProperty.RegisterAttached<AvaloniaObject, double>("Scale", typeof(ThemeProperties), defaultValue: 1d, inherits: true);

	/// <summary>
	/// Sets whether the window that holds an element is active.
	/// </summary>
	/// <param name="element">The element.</param>
	/// <param name="value"><c>true</c> if active.</param>
	public static void SetIsActive(AvaloniaObject element, bool value)
		=> element.SetValue(IsActiveProperty, value);

	/// <summary>
	/// Gets whether animations run in an element.
	/// </summary>
	/// <param name="element">The element.</param>
	/// <returns><c>true</c> if animations run.</returns>
	public static bool GetIsAnimationEnabled(AvaloniaObject element)
		=> element.GetValue(IsAnimationEnabledProperty);

	/// <summary>
	/// Sets whether animations run in an element.
	/// </summary>
	/// <param name="element">The element.</param>
	/// <param name="value"><c>true</c> if animations run.</param>
	public static void SetIsAnimationEnabled(AvaloniaObject element, bool value)
		=> element.SetValue(IsAnimationEnabledProperty, value);
}
