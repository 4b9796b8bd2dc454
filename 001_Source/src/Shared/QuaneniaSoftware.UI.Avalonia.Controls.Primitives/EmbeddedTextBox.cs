using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents a <see cref="TextBox"/> embedded in another control, which tells that control when typed text was applied.
/// </summary>
public class EmbeddedTextBox : TextBox
{
	/// <summary>
	/// Occurs after text input has been applied to the text.
	/// </summary>
	public event EventHandler<RoutedEventArgs>? PostTextInput;

	/// <inheritdoc/>
	protected override Type StyleKeyOverride => typeof(TextBox);

	/// <inheritdoc/>
	protected override void OnTextInput(TextInputEventArgs e)
	{
		base.OnTextInput(e);
		this.PostTextInput?.Invoke(this, new RoutedEventArgs(null, this));
	}
}
