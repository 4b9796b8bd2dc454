using System;
using System.Globalization;

namespace QuaneniaSoftware.Properties.Docking;

/// <summary>
/// Gives access to the Docking string resources.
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
			SRName.UICommandCloseWindowText => "Close",
			SRName.UICommandCloseOthersText => "Close All But This",
			SRName.UICommandCloseAllDocumentsText => "Close All Documents",
			SRName.UICommandCloseAllInContainerText => "Close All in Container",
			SRName.UICommandMakeFloatingWindowText => "Float",
			SRName.UICommandMakeDockedWindowText => "Dock",
			SRName.UICommandMakeDocumentWindowText => "Dock as Tabbed Document",
			SRName.UICommandFloatAllInContainerText => "Float All",
			SRName.UICommandPinTabText => "Pin Tab",
			SRName.UICommandKeepTabOpenText => "Keep Tab Open",
			SRName.UICommandMoveToNewHorizontalContainerText => "New Horizontal Tab Group",
			SRName.UICommandMoveToNewVerticalContainerText => "New Vertical Tab Group",
			SRName.UICommandMoveToPreviousContainerText => "Move to Previous Tab Group",
			SRName.UICommandMoveToNextContainerText => "Move to Next Tab Group",
			SRName.UICommandMoveToPrimaryMdiHostText => "Move to Main Document Area",
			SRName.UICommandToggleWindowAutoHideStateText => "Auto Hide",
			_ => throw new ArgumentOutOfRangeException(nameof(name)),
		};

		return args is { Length: > 0 } ? string.Format(CultureInfo.CurrentCulture, text, args) : text;
	}
}
