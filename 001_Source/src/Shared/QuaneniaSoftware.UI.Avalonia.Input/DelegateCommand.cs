using System;
using System.Windows.Input;

namespace QuaneniaSoftware.UI.Avalonia.Input;

/// <summary>
/// A command that calls delegates to execute and to decide whether it can execute.
/// </summary>
/// <typeparam name="T">The type of the command parameter.</typeparam>
public class DelegateCommand<T> : ICommand
{
	private readonly Action<T> execute;
	private readonly Func<T, bool>? canExecute;

	/// <summary>
	/// Initializes a new instance of the <see cref="DelegateCommand{T}"/> class.
	/// </summary>
	/// <param name="execute">Called to execute the command.</param>
	/// <param name="canExecute">Called to decide whether the command can execute, or <c>null</c> if it always can.</param>
	public DelegateCommand(Action<T> execute, Func<T, bool>? canExecute = null)
	{
		this.execute = execute;
		this.canExecute = canExecute;
	}

	/// <summary>
	/// Occurs when whether the command can execute may have changed.
	/// </summary>
	public event EventHandler? CanExecuteChanged;

	/// <summary>
	/// Returns whether the command can execute with a parameter.
	/// </summary>
	/// <param name="parameter">The command parameter.</param>
	/// <returns><c>true</c> if the command can execute.</returns>
	public bool CanExecute(object? parameter)
		=> this.canExecute?.Invoke(ConvertParameter(parameter)) ?? true;

	/// <summary>
	/// Executes the command with a parameter.
	/// </summary>
	/// <param name="parameter">The command parameter.</param>
	public void Execute(object? parameter)
		=> this.execute(ConvertParameter(parameter));

	/// <summary>
	/// Raises the <see cref="CanExecuteChanged"/> event.
	/// </summary>
	public void RaiseCanExecuteChanged()
		=> this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);

	private static T ConvertParameter(object? parameter)
		=> parameter is T value ? value : default!;
}
