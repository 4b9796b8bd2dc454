namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies how a <see cref="CopyButton"/> shows that it copied its text.
/// </summary>
public enum CopyButtonFeedbackKind
{
	/// <summary>No feedback.</summary>
	None = 0,

	/// <summary>The button shows an active status (the <c>:copied</c> pseudo-class) for a moment.</summary>
	StatusActive,
}
