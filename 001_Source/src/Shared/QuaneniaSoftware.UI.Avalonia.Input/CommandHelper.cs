using System.Windows.Input;

namespace QuaneniaSoftware.UI.Avalonia.Input;

/// <summary>
/// Provides methods for invoking commands that may be <c>null</c>.
/// </summary>
public static class CommandHelper
{
	/// <summary>
	/// Returns whether a command can execute with a parameter.
	/// </summary>
	/// <param name="command">The command, or <c>null</c>.</param>
	/// <param name="parameter">The command parameter.</param>
	/// <returns><c>true</c> if there is a command and it can execute.</returns>
	public static bool CanExecute(ICommand? command, object? parameter)
		=> command?.CanExecute(parameter) ?? false;

	/// <summary>
	/// Executes a command, or shows or removes its live preview if it is an <see cref="IPreviewableCommand"/>.
	/// </summary>
	/// <param name="command">The command, or <c>null</c>.</param>
	/// <param name="parameter">The command parameter.</param>
	/// <param name="operation">What the invocation does.</param>
	/// <returns><c>true</c> if the command was invoked.</returns>
	public static bool Invoke(ICommand? command, object? parameter, CommandOperation operation)
	{
		switch (operation)
		{
			case CommandOperation.Execute:
				if (!CanExecute(command, parameter))
					return false;
				command!.Execute(parameter);
				return true;

			case CommandOperation.Preview:
				if (command is not IPreviewableCommand previewable || !previewable.CanExecute(parameter))
					return false;
				previewable.Preview(parameter);
				return true;

			case CommandOperation.CancelPreview:
				if (command is not IPreviewableCommand previewed)
					return false;
				previewed.CancelPreview(parameter);
				return true;

			default:
				return false;
		}
	}
}
