namespace QuaneniaSoftware.Properties.Fundamentals;

/// <summary>
/// The names of the Fundamentals string resources.
/// </summary>
public enum SRName
{
	/// <summary>Show details</summary>
	UIExceptionPromptToggleDetailsCollapsedText,
	/// <summary>Hide details</summary>
	UIExceptionPromptToggleDetailsExpandedText,
	/// <summary>Copy to clipboard</summary>
	UIExceptionPromptCopyButtonText,
	/// <summary>_Details:</summary>
	UIExceptionPromptDetailsLabelText
}
