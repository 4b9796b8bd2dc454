namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

using global::Avalonia.Controls;
using global::Avalonia.VisualTree;
using QuaneniaSoftware.Internal;

/// <summary>
/// Represents the splitter on the inner edge of an <see cref="AutoHidePopupPanel"/>; dragging it resizes the popup.
/// </summary>
public class AutoHidePopupSplitter : Splitter
{
	/// <summary>
	/// Gets or sets the side of the dock host the popup slides out from.
	/// </summary>
	internal Dock Side { get; set; }

	/// <inheritdoc/>
	private protected override SplitterDragHandlerBase? CreateDragHandler()
	{
		var dockHost = this.FindAncestorOfType<AutoHidePopupPanel>()?.DockHost;
		var dockSite = dockHost?.DockSite;
		if ((dockHost == null) || (dockSite == null) || ((this.ElementBefore ?? this.ElementAfter) is not ToolWindowContainer))
			return null;

		return new ToolWindowSplitter(dockHost, this, this.Side, dockSite.IsLiveSplittingEnabled, dockSite.ShouldHostPopups());
	}
}
