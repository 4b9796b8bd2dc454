namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies how a <see cref="Badge"/> is drawn.
/// </summary>
public enum BadgeKind
{
	/// <summary>A dot when the badge has no content or content template, otherwise its content.</summary>
	Default,

	/// <summary>Always a dot.</summary>
	Dot,

	/// <summary>Always the content.</summary>
	Content,
}
