using System.Windows.Input;

namespace QuaneniaSoftware.UI.Avalonia.Input;

/// <summary>
/// A command that can show a live preview of its effect, for example while the pointer rests on a gallery item.
/// </summary>
public interface IPreviewableCommand : ICommand
{
	/// <summary>
	/// Shows a live preview of executing the command with a parameter.
	/// </summary>
	/// <param name="parameter">The command parameter.</param>
	void Preview(object? parameter);

	/// <summary>
	/// Removes the live preview shown for a parameter.
	/// </summary>
	/// <param name="parameter">The command parameter.</param>
	void CancelPreview(object? parameter);
}
