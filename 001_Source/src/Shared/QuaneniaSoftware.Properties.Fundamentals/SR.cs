using System;
using System.Globalization;

namespace QuaneniaSoftware.Properties.Fundamentals;

/// <summary>
/// Gives access to the Fundamentals string resources.
/// </summary>
public static class SR
{
	/// <summary>
	/// Gets a string resource, formatted with the given arguments if there are any.
	/// </summary>
	/// <param name="name">The name of the resource.</param>
	/// <param name="args">The format arguments.</param>
	/// <returns>The text.</returns>
	public static string GetString(SRName name, params object?[] args)
	{
		var text = name switch
		{
			SRName.UIExceptionPromptToggleDetailsCollapsedText => "Show details",
			SRName.UIExceptionPromptToggleDetailsExpandedText => "Hide details",
			SRName.UIExceptionPromptCopyButtonText => "Copy to clipboard",
			SRName.UIExceptionPromptDetailsLabelText => "_Details:",
			_ => throw new ArgumentOutOfRangeException(nameof(name)),
		};

		return args is { Length: > 0 } ? string.Format(CultureInfo.CurrentCulture, text, args) : text;
	}
}
