namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// Defines the settings of a <see cref="ModernTheme"/>.
/// </summary>
public class ThemeDefinition
{
	/// <summary>
	/// Gets or sets how densely controls are laid out. The default is <see cref="UserInterfaceDensity.Normal"/>.
	/// </summary>
	public UserInterfaceDensity UserInterfaceDensity { get; set; } = UserInterfaceDensity.Normal;
}
