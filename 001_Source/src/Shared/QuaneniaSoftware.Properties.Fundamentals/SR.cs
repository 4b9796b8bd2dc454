using System;

namespace QuaneniaSoftware.Properties.Fundamentals;

/// <summary>
/// Gives access to the Fundamentals string resources.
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
			SRName.UIExceptionPromptToggleDetailsCollapsedText => "Show details",
			SRName.UIExceptionPromptToggleDetailsExpandedText => "Hide details",
			SRName.UIExceptionPromptCopyButtonText => "Copy to clipboard",
			SRName.UIExceptionPromptDetailsLabelText => "_Details:",
			_ => throw new ArgumentOutOfRangeException(nameof(name)),
		};
}
