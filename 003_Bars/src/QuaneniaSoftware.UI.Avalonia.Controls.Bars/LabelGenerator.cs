using System.Text;
using System.Windows.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Generates labels from keys by splitting them into words (e.g. <c>"FileSave"</c> becomes <c>"File Save"</c>).
/// </summary>
public class LabelGenerator : ILabelGenerator
{
	/// <summary>
	/// Generates a label from a command.
	/// </summary>
	/// <param name="command">The command.</param>
	/// <returns>
	/// Always <c>null</c>, since Avalonia commands carry no text; the label is then generated from the control's key.
	/// </returns>
	public virtual string? FromCommand(ICommand? command) => null;

	/// <summary>
	/// Generates a label from a key by inserting a space between its words.
	/// </summary>
	/// <param name="key">The key, such as <c>"FileSave"</c> or <c>"ExportPDFFile"</c>.</param>
	/// <returns>The label, such as <c>"File Save"</c> or <c>"Export PDF File"</c>, or <c>null</c> if the key is empty.</returns>
	public virtual string? FromKey(string? key)
	{
		if (string.IsNullOrEmpty(key))
			return null;

		// A capital starts a word after a lower-case letter, and the last capital of an acronym starts the next word
		var builder = new StringBuilder(key.Length + 8);
		for (var index = 0; index < key.Length; index++)
		{
			var c = key[index];
			if ((index > 0) && char.IsUpper(c) && (char.IsLower(key[index - 1]) || ((index + 1 < key.Length) && char.IsLower(key[index + 1]))))
				builder.Append(' ');
			builder.Append(c);
		}

		return builder.ToString();
	}
}
