namespace QuaneniaSoftware.UI.Avalonia.Input;

/// <summary>
/// Specifies what an invocation of a command does.
/// </summary>
public enum CommandOperation
{
	/// <summary>Executes the command.</summary>
	Execute,

	/// <summary>Shows a live preview of what executing the command would do.</summary>
	Preview,

	/// <summary>Removes a live preview shown before.</summary>
	CancelPreview,
}
