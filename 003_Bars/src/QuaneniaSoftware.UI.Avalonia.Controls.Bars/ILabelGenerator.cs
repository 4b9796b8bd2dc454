using System.Windows.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a generator of labels for controls that have none.
/// </summary>
public interface ILabelGenerator
{
	/// <summary>
	/// Generates a label from a command.
	/// </summary>
	/// <param name="command">The command.</param>
	/// <returns>The label, or <c>null</c> if the command provides none.</returns>
	string? FromCommand(ICommand? command);

	/// <summary>
	/// Generates a label from a key.
	/// </summary>
	/// <param name="key">The key, such as <c>"FileSave"</c>.</param>
	/// <returns>The label, such as <c>"File Save"</c>, or <c>null</c> if the key is empty.</returns>
	string? FromKey(string? key);
}
