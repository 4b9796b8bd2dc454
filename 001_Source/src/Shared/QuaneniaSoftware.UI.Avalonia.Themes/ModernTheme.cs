using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Avalonia;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Styling;

namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// The theme of the library's controls: add it to the application's styles after <c>FluentTheme</c>.
/// </summary>
/// <remarks>
/// It merges the control themes of the Fundamentals, Docking and Bars parts.
/// </remarks>
public class ModernTheme : Styles
{
	private static readonly string[] PartThemes =
	{
		"avares://QuaneniaSoftware.Avalonia/Themes/Fundamentals/Fundamentals.axaml",
		"avares://QuaneniaSoftware.Avalonia/Themes/Docking/Docking.axaml",
		"avares://QuaneniaSoftware.Avalonia/Themes/Bars/Bars.axaml",
	};

	/// <summary>
	/// Initializes a new instance of the <see cref="ModernTheme"/> class.
	/// </summary>
	public ModernTheme()
	{
		var baseUri = new Uri("avares://QuaneniaSoftware.Avalonia/");
		foreach (var partTheme in PartThemes)
			this.Resources.MergedDictionaries.Add(new ResourceInclude(baseUri) { Source = new Uri(partTheme) });
	}

	/// <summary>
	/// Gets the settings of the theme.
	/// </summary>
	public ThemeDefinition? Definition { get; } = new ThemeDefinition();

	/// <summary>
	/// Finds the <see cref="ModernTheme"/> in the styles of the current application.
	/// </summary>
	/// <param name="theme">The theme, if the application uses it.</param>
	/// <returns><c>true</c> if the application uses the theme; otherwise, <c>false</c>.</returns>
	public static bool TryGetCurrent([NotNullWhen(true)] out ModernTheme? theme)
	{
		theme = Application.Current?.Styles.OfType<ModernTheme>().LastOrDefault();
		return theme is not null;
	}
}
