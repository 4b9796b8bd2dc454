namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies how a user prompt is shown.
/// </summary>
public enum UserPromptDisplayMode
{
	/// <summary>A dialog window where the platform supports one, otherwise an overlay.</summary>
	DialogPreferred = 0,

	/// <summary>A dialog window.</summary>
	Dialog,

	/// <summary>An overlay over the owner's content.</summary>
	Overlay,
}
