namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies the status icon of a message box or user prompt.
/// </summary>
public enum MessageBoxImage
{
	/// <summary>No icon.</summary>
	None = 0,

	/// <summary>An error icon.</summary>
	Error,

	/// <summary>An information icon.</summary>
	Information,

	/// <summary>A question icon.</summary>
	Question,

	/// <summary>A warning icon.</summary>
	Warning,
}
