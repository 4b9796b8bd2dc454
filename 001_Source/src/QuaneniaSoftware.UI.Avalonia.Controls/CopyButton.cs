using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Threading;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// A button that copies a text to the clipboard when it is clicked.
/// </summary>
[PseudoClasses(":copied")]
public class CopyButton : Button
{
	/// <summary>
	/// Identifies the <see cref="CopyText"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> CopyTextProperty =
		AvaloniaProperty.Register<CopyButton, string?>(nameof(CopyText));

	/// <summary>
	/// Identifies the <see cref="FeedbackKind"/> property.
	/// </summary>
	public static readonly StyledProperty<CopyButtonFeedbackKind> FeedbackKindProperty =
		AvaloniaProperty.Register<CopyButton, CopyButtonFeedbackKind>(nameof(FeedbackKind));

	private IDisposable? feedbackTimer;

	/// <summary>
	/// Gets or sets the text that is copied to the clipboard.
	/// </summary>
	public string? CopyText
	{
		get => this.GetValue(CopyTextProperty);
		set => this.SetValue(CopyTextProperty, value);
	}

	/// <summary>
	/// Gets or sets how the button shows that it copied the text.
	/// </summary>
	/// <value>The default value is <see cref="CopyButtonFeedbackKind.None"/>.</value>
	public CopyButtonFeedbackKind FeedbackKind
	{
		get => this.GetValue(FeedbackKindProperty);
		set => this.SetValue(FeedbackKindProperty, value);
	}

	/// <inheritdoc/>
	protected override async void OnClick()
	{
		base.OnClick();

		if (this.CopyText is not { } text || TopLevel.GetTopLevel(this)?.Clipboard is not { } clipboard)
			return;

		await clipboard.SetTextAsync(text);

		if (this.FeedbackKind == CopyButtonFeedbackKind.StatusActive)
		{
			// Show the copied status for a moment
			this.feedbackTimer?.Dispose();
			this.PseudoClasses.Set(":copied", true);
			this.feedbackTimer = DispatcherTimer.RunOnce(() => this.PseudoClasses.Set(":copied", false), TimeSpan.FromSeconds(2));
		}
	}
}
