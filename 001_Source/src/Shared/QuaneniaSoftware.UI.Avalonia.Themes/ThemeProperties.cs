using Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// Provides attached properties that control themes read.
/// </summary>
public static class ThemeProperties
{
	/// <summary>
	/// Identifies the <c>CopyClassesFrom</c> attached property: the element whose classes are added to the classes of the element it is set on.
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

	static ThemeProperties()
	{
		CopyClassesFromProperty.Changed.AddClassHandler<StyledElement>((element, e) =>
		{
			if (e.NewValue is StyledElement source)
			{
				foreach (var className in source.Classes)
				{
					if (!className.StartsWith(':') && !element.Classes.Contains(className))
						element.Classes.Add(className);
				}
			}
		});
	}

	/// <summary>
	/// Gets the element whose classes are copied to an element.
	/// </summary>
	/// <param name="element">The element.</param>
	/// <returns>The element whose classes are copied.</returns>
	public static StyledElement? GetCopyClassesFrom(StyledElement element)
		=> element.GetValue(CopyClassesFromProperty);

	/// <summary>
	/// Sets the element whose classes are copied to an element.
	/// </summary>
	/// <param name="element">The element.</param>
	/// <param name="value">The element whose classes are copied.</param>
	public static void SetCopyClassesFrom(StyledElement element, StyledElement? value)
		=> element.SetValue(CopyClassesFromProperty, value);

	/// <summary>
	/// Gets whether the window that holds an element is active.
	/// </summary>
	/// <param name="element">The element.</param>
	/// <returns><c>true</c> if active.</returns>
	public static bool GetIsActive(AvaloniaObject element)
		=> element.GetValue(IsActiveProperty);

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

	/// <summary>
	/// Gets the scale at which an element is rendered.
	/// </summary>
	/// <param name="element">The element.</param>
	/// <returns>The scale.</returns>
	public static double GetScale(AvaloniaObject element)
		=> element.GetValue(ScaleProperty);

	/// <summary>
	/// Sets the scale at which an element is rendered.
	/// </summary>
	/// <param name="element">The element.</param>
	/// <param name="value">The scale.</param>
	public static void SetScale(AvaloniaObject element, double value)
		=> element.SetValue(ScaleProperty, value);
}
