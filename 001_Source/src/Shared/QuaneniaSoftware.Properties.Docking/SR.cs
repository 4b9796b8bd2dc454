using System;

namespace QuaneniaSoftware.Properties.Docking;

/// <summary>
/// Gives access to the Docking string resources.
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
}
