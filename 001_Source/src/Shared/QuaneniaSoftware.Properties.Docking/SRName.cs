namespace QuaneniaSoftware.Properties.Docking;

/// <summary>
/// The names of the Docking string resources.
/// </summary>
public enum SRName
{
	/// <summary>Close</summary>
	UICommandCloseWindowText,
	/// <summary>Close All But This</summary>
	UICommandCloseOthersText,
	/// <summary>Close All Documents</summary>
	UICommandCloseAllDocumentsText,
	/// <summary>Close All in Container</summary>
	UICommandCloseAllInContainerText,
	/// <summary>Float</summary>
	UICommandMakeFloatingWindowText,
	/// <summary>Dock</summary>
	UICommandMakeDockedWindowText,
	/// <summary>Dock as Tabbed Document</summary>
	UICommandMakeDocumentWindowText,
	/// <summary>Float All</summary>
	UICommandFloatAllInContainerText,
	/// <summary>Pin Tab</summary>
	UICommandPinTabText,
	/// <summary>Keep Tab Open</summary>
	UICommandKeepTabOpenText,
	/// <summary>New Horizontal Tab Group</summary>
	UICommandMoveToNewHorizontalContainerText,
	/// <summary>New Vertical Tab Group</summary>
	UICommandMoveToNewVerticalContainerText,
	/// <summary>Move to Previous Tab Group</summary>
	UICommandMoveToPreviousContainerText,
	/// <summary>Move to Next Tab Group</summary>
	UICommandMoveToNextContainerText,
	/// <summary>Move to Main Document Area</summary>
	UICommandMoveToPrimaryMdiHostText,
	/// <summary>Auto Hide</summary>
	UICommandToggleWindowAutoHideStateText
}
