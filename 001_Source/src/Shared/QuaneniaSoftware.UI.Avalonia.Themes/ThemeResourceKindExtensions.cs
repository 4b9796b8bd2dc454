namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// Provides extension methods for <see cref="ThemeResourceKind"/>.
/// </summary>
public static class ThemeResourceKindExtensions
{
	/// <summary>
	/// Gets the key under which a theme resource is stored in resource dictionaries.
	/// </summary>
	/// <param name="kind">The kind of resource.</param>
	/// <returns>The resource key, <c>"Quanenia"</c> followed by the name of the kind, e.g. <c>QuaneniaScrollBarThickness</c>.</returns>
	public static object ToResourceKey(this ThemeResourceKind kind)
		=> "Quanenia" + kind.ToString();
}
