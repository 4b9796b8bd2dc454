namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies the severity of an <see cref="InfoBar"/>, which decides its look and its default icon.
/// </summary>
public enum InfoBarSeverity
{
	/// <summary>An informational message.</summary>
	Information,

	/// <summary>A message about a successful operation.</summary>
	Success,

	/// <summary>A warning.</summary>
	Warning,

	/// <summary>An error.</summary>
	Error,
}
