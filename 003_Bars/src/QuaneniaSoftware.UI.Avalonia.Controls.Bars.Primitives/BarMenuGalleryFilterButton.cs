namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
	using global::Avalonia.Automation.Peers;

	/// <summary>
	/// Represents a galley filter button with a popup.
	/// </summary>
	[System.ComponentModel.ToolboxItem(false)]
	public class BarMenuGalleryFilterButton : BarPopupButtonBase
	{
		/// <summary>
		/// Returns the class-specific automation peer.
		/// </summary>
		/// <returns>The class-specific automation peer to return.</returns>
		protected override AutomationPeer OnCreateAutomationPeer()
			=> new BarMenuGalleryFilterButtonAutomationPeer(this);
	}
}
