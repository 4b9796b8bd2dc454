namespace QuaneniaSoftware.Properties.Shared;

/// <summary>
/// The names of the shared string resources.
/// </summary>
public enum SRName
{
	/// <summary>OK</summary>
	MessageBoxOKText,
	/// <summary>Cancel</summary>
	MessageBoxCancelText,
	/// <summary>Yes</summary>
	MessageBoxYesText,
	/// <summary>No</summary>
	MessageBoxNoText,
	/// <summary>Abort</summary>
	MessageBoxAbortText,
	/// <summary>Retry</summary>
	MessageBoxRetryText,
	/// <summary>Ignore</summary>
	MessageBoxIgnoreText,
	/// <summary>Help</summary>
	MessageBoxHelpText,
	/// <summary>Close</summary>
	MessageBoxCloseText,
	/// <summary>Error</summary>
	UIUserPromptTitleError,
	/// <summary>Information</summary>
	UIUserPromptTitleInformation,
	/// <summary>Question</summary>
	UIUserPromptTitleQuestion,
	/// <summary>Warning</summary>
	UIUserPromptTitleWarning,
	/// <summary>Message</summary>
	UIUserPromptTitleGeneral
}
