namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// Provides the layout values that depend on the user interface density of the current theme.
/// </summary>
public class LayoutSettings
{
	/// <summary>
	/// Gets the single instance.
	/// </summary>
	public static LayoutSettings Instance { get; } = new LayoutSettings();

	/// <summary>
	/// Gets the base unit of spacing and sizes: 4 when compact, 6 when normal, 8 when spacious.
	/// </summary>
	public double ScaleUnit
		=> this.UserInterfaceDensity switch
		{
			UserInterfaceDensity.Compact => 4d,
			UserInterfaceDensity.Spacious => 8d,
			_ => 6d,
		};

	/// <summary>
	/// Gets the user interface density of the current <see cref="ModernTheme"/>, or <see cref="UserInterfaceDensity.Normal"/> if there is none.
	/// </summary>
	public UserInterfaceDensity UserInterfaceDensity
		=> ModernTheme.TryGetCurrent(out var theme) && theme.Definition != null ? theme.Definition.UserInterfaceDensity : UserInterfaceDensity.Normal;

	/// <summary>
	/// Returns a size in multiples of <see cref="ScaleUnit"/>.
	/// </summary>
	/// <param name="factor">The number of scale units.</param>
	/// <returns>The size.</returns>
	public double ScaleDouble(double factor)
		=> factor * this.ScaleUnit;
}
