namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// Specifies how densely controls are laid out.
/// </summary>
public enum UserInterfaceDensity
{
	/// <summary>Small spacing.</summary>
	Compact,

	/// <summary>Normal spacing.</summary>
	Normal,

	/// <summary>Large spacing.</summary>
	Spacious,
}
