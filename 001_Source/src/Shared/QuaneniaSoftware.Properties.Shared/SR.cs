using System;

namespace QuaneniaSoftware.Properties.Shared;

/// <summary>
/// Gives access to the shared string resources.
/// </summary>
public static class SR
{
	/// <summary>
	/// Gets a string resource.
	/// </summary>
	/// <param name="name">The name of the resource.</param>
	/// <returns>The text.</returns>
	public static string GetString(SRName name)
		=> name switch
		{
			SRName.MessageBoxOKText => "OK",
			SRName.MessageBoxCancelText => "Cancel",
			SRName.MessageBoxYesText => "_Yes",
			SRName.MessageBoxNoText => "_No",
			SRName.MessageBoxAbortText => "_Abort",
			SRName.MessageBoxRetryText => "_Retry",
			SRName.MessageBoxIgnoreText => "_Ignore",
			SRName.MessageBoxHelpText => "_Help",
			SRName.MessageBoxCloseText => "_Close",
			SRName.UIUserPromptTitleError => "Error",
			SRName.UIUserPromptTitleInformation => "Information",
			SRName.UIUserPromptTitleQuestion => "Question",
			SRName.UIUserPromptTitleWarning => "Warning",
			SRName.UIUserPromptTitleGeneral => "Message",
			_ => throw new ArgumentOutOfRangeException(nameof(name)),
		};
}
