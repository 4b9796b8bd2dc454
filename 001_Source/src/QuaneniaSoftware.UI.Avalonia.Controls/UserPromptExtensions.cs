namespace QuaneniaSoftware.UI.Avalonia.Controls
{
	using global::Avalonia.Controls;
	using Properties.Fundamentals;
	using SharedSR = Properties.Shared.SR;
	using SharedSRName = Properties.Shared.SRName;
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Provides extension methods for a <see cref="UserPromptBuilder"/>.
	/// </summary>
	public static class UserPromptExtensions
	{
		/// <summary>
		/// Configures a prompt for an <see cref="Exception"/>.
		/// </summary>
		/// <param name="builder">The builder.</param>
		/// <param name="ex">The exception.</param>
		/// <param name="header">The header.</param>
		/// <param name="maxDetailLines">The maximum lines to display for details.</param>
		/// <returns>
		/// An updated <see cref="UserPromptBuilder"/>.
		/// </returns>
		public static UserPromptBuilder ForException(
			this UserPromptBuilder builder,
			Exception ex,
			string? header = null,
			int maxDetailLines = 7)
		{
			if (builder is null) throw new ArgumentNullException(nameof(builder));
			if (ex is null) throw new ArgumentNullException(nameof(ex));

			// The details are computed once and shared by the clipboard text, the copy button and
			// the text box, so all three always show the same text.
			string details = ex.ToString();

			// A null header falls back to the exception's type name. A non-positive maxDetailLines
			// falls back to 7 lines.
			return builder
				.WithCanResize(true)
				.WithHeaderContent(header ?? ex.GetType().Name)
				.WithContent(ex.Message)
				.WithStandardButtons(MessageBoxButtons.OK)
				.WithStatusIcon(MessageBoxImage.Error)

				.WithExpandedInformationHeaderText(
					SR.GetString(SRName.UIExceptionPromptToggleDetailsCollapsedText),
					SR.GetString(SRName.UIExceptionPromptToggleDetailsExpandedText))
				.WithExpandedInformationContentClipboardText(details)
				.WithExpandedInformationContent(userPromptControl =>
				{
					// The text box is built before the panel so the label below can take it as its
					// Target. Its background is bound to the control's tray background, so it
					// follows later changes to that property.
					var detailsTextBox = new TextBox()
					{
						IsReadOnly = true,
						MaxLines = maxDetailLines > 0 ? maxDetailLines : 7,
						Text = details,
						[ScrollViewer.HorizontalScrollBarVisibilityProperty] = global::Avalonia.Controls.Primitives.ScrollBarVisibility.Auto,
						[ScrollViewer.VerticalScrollBarVisibilityProperty] = global::Avalonia.Controls.Primitives.ScrollBarVisibility.Auto,
						[!global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty] = userPromptControl[!UserPromptControl.TrayBackgroundProperty],
					};

					return new StackPanel()
					{
						Children =
						{
							new DockPanel()
							{
								// The copy button comes first so it docks to the right. As the
								// last child, the label fills the space that is left.
								Children =
								{
									new CopyButton()
									{
										Classes = { "theme-link", "accent" },
										ContentTemplate = new global::Avalonia.Controls.Templates.FuncDataTemplate<object?>((_, _) => new TextBlock()
										{
											Text = SR.GetString(SRName.UIExceptionPromptCopyButtonText),
											TextDecorations = global::Avalonia.Media.TextDecorations.Underline,
										}),
										CopyText = details,
										FeedbackKind = CopyButtonFeedbackKind.StatusActive,
										Padding = default,
										[DockPanel.DockProperty] = Dock.Right,
									},
									new Label()
									{
										Content = SR.GetString(SRName.UIExceptionPromptDetailsLabelText),
										FontWeight = global::Avalonia.Media.FontWeight.SemiBold,
										HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Left,
										Padding = default,
										Target = detailsTextBox,
									},
								},
								Margin = new global::Avalonia.Thickness(3),
							},
							detailsTextBox,
						},
					};
				});
		}

		/// <summary>
		/// Gets the final UI button text to display for a result.
		/// </summary>
		/// <param name="result">The result.</param>
		/// <returns>
		/// The final UI button text to display for a result or <c>null</c> if the result does not map to a button.
		/// </returns>
		public static string? ToUIButtonText(this MessageBoxResult result)
		{
			// CustomButton, None and any unlisted value have no standard caption and return null.
			return result switch
			{
				MessageBoxResult.Cancel => SharedSR.GetString(SharedSRName.MessageBoxCancelText),
				MessageBoxResult.Close => SharedSR.GetString(SharedSRName.MessageBoxCloseText),
				MessageBoxResult.No => SharedSR.GetString(SharedSRName.MessageBoxNoText),
				MessageBoxResult.OK => SharedSR.GetString(SharedSRName.MessageBoxOKText),
				MessageBoxResult.Yes => SharedSR.GetString(SharedSRName.MessageBoxYesText),
				MessageBoxResult.Abort => SharedSR.GetString(SharedSRName.MessageBoxAbortText),
				MessageBoxResult.CustomButton => null,
				MessageBoxResult.Ignore => SharedSR.GetString(SharedSRName.MessageBoxIgnoreText),
				MessageBoxResult.None => null,
				MessageBoxResult.Retry => SharedSR.GetString(SharedSRName.MessageBoxRetryText),
				MessageBoxResult.Help => SharedSR.GetString(SharedSRName.MessageBoxHelpText),
				_ => null,
			};
		}

		/// <summary>
		/// Converts a <see cref="MessageBoxButtons"/> to complex <see cref="MessageBoxResult"/> values.
		/// </summary>
		/// <param name="buttons">The buttons.</param>
		/// <returns>Ane enumeration of <see cref="MessageBoxResult"/> values.</returns>
		internal static IEnumerable<MessageBoxResult> ToResults(this MessageBoxButtons buttons)
		{
			// Order matters
			var test = new[]
			{
				MessageBoxButtons.OK,
				MessageBoxButtons.Yes,
				MessageBoxButtons.No,
				MessageBoxButtons.Abort,
				MessageBoxButtons.Retry,
				MessageBoxButtons.Ignore,
				MessageBoxButtons.Close,
				MessageBoxButtons.Cancel,
				MessageBoxButtons.Help,
			};

			// The order of the array above sets the order of the yielded results, so callers see
			// OK, Yes, No and so on, whatever order the flags were combined in. Each flag set in
			// the combined value yields one result.
			foreach (var individualButton in test)
			{
				if (buttons.HasFlag(individualButton))
					yield return GetMessageBoxResult(individualButton);
			}
		}

		/// <summary>
		/// Gets the <see cref="MessageBoxResult"/> for a <see cref="MessageBoxButtons"/>.
		/// </summary>
		/// <param name="individualButton">The button.</param>
		/// <returns>The equivalent <see cref="MessageBoxResult"/>.</returns>
		internal static MessageBoxResult GetMessageBoxResult(MessageBoxButtons individualButton)
		{
			// Any value not listed here, including a combination of several flags, maps to None.
			return individualButton switch
			{
				MessageBoxButtons.Abort => MessageBoxResult.Abort,
				MessageBoxButtons.Cancel => MessageBoxResult.Cancel,
				MessageBoxButtons.Close => MessageBoxResult.Close,
				MessageBoxButtons.Help => MessageBoxResult.Help,
				MessageBoxButtons.Ignore => MessageBoxResult.Ignore,
				MessageBoxButtons.No => MessageBoxResult.No,
				MessageBoxButtons.OK => MessageBoxResult.OK,
				MessageBoxButtons.Retry => MessageBoxResult.Retry,
				MessageBoxButtons.Yes => MessageBoxResult.Yes,
				_ => MessageBoxResult.None,
			};
		}
	}
}
