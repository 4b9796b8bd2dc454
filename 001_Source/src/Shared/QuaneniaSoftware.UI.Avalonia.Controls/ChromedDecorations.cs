namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies which decorations (chrome) the library draws for a window in place of the system's.
/// </summary>
public enum ChromedDecorations
{
	/// <summary>The library draws the title bar; the system draws the borders.</summary>
	TitleBarOnly,

	/// <summary><see cref="TitleBarOnly"/> where the platform supports it (not on Linux), otherwise <see cref="Full"/>.</summary>
	TitleBarOnlyPreferred,

	/// <summary>The library draws the title bar and the borders.</summary>
	Full,
}
