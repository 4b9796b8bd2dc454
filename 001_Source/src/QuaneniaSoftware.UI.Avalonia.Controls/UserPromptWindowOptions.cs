namespace QuaneniaSoftware.UI.Avalonia.Controls;

using global::Avalonia.Controls;

/// <summary>
/// Represents the options of a <see cref="UserPromptWindow"/>.
/// </summary>
public class UserPromptWindowOptions
{
	/// <summary>
	/// Gets or sets whether the <see cref="UserPromptWindow"/> can be resized.
	/// </summary>
	public bool? CanResize { get; set; }

	/// <summary>
	/// Gets or sets the chromed decorations of the <see cref="UserPromptWindow"/>.
	/// </summary>
	public ChromedDecorations? ChromedDecorations { get; set; }

	/// <summary>
	/// Gets or sets the initial action for showing the <see cref="UserPromptWindow"/>.
	/// </summary>
	public Action<UserPromptWindow>? InitializeAction { get; set; }

	/// <summary>
	/// Gets or sets the window that is the owner of the <see cref="UserPromptWindow"/>.
	/// </summary>
	public Window? Owner { get; set; }

	/// <summary>
	/// Gets or sets the title of the <see cref="UserPromptWindow"/>.
	/// </summary>
	public string? Title { get; set; }
}
