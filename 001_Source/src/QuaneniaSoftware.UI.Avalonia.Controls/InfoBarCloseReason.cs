namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies why an <see cref="InfoBar"/> is closing.
/// </summary>
public enum InfoBarCloseReason
{
	/// <summary>The bar is closed by code, e.g. by setting <see cref="InfoBar.IsOpen"/> to <c>false</c>.</summary>
	Programmatic,

	/// <summary>The user clicked the close button.</summary>
	CloseButton,
}
