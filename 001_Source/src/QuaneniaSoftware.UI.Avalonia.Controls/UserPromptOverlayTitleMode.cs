namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies when a user prompt shown as an overlay has a title bar.
/// </summary>
public enum UserPromptOverlayTitleMode
{
	/// <summary>The title is shown when the prompt has no header.</summary>
	ShowWhenNoHeader = 0,

	/// <summary>The title is always shown.</summary>
	AlwaysShow,

	/// <summary>The title is never shown.</summary>
	AlwaysHide,
}
