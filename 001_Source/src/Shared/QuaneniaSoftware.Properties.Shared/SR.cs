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
			SRName.MessageBoxYesText => "Yes",
			SRName.MessageBoxNoText => "No",
			SRName.MessageBoxAbortText => "Abort",
			SRName.MessageBoxRetryText => "Retry",
			SRName.MessageBoxIgnoreText => "Ignore",
			SRName.MessageBoxHelpText => "Help",
			SRName.MessageBoxCloseText => "Close",
			SRName.UIUserPromptTitleError => "Error",
			SRName.UIUserPromptTitleInformation => "Information",
			SRName.UIUserPromptTitleQuestion => "Question",
			SRName.UIUserPromptTitleWarning => "Warning",
			SRName.UIUserPromptTitleGeneral => "Message",
			_ => throw new ArgumentOutOfRangeException(nameof(name)),
		};
}
