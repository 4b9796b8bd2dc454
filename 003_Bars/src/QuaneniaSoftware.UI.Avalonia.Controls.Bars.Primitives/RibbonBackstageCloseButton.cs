namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	using global::Avalonia;
	using global::Avalonia.Automation.Peers;
	using global::Avalonia.Controls;
	using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
	using System.ComponentModel;

	/// <summary>
	/// Represents a ribbon backstage close button.
	/// </summary>
	[ToolboxItem(false)]
	public class RibbonBackstageCloseButton : Button
	{
		/// <summary>
		/// Invoked when an <see cref="RibbonBackstageCloseButtonAutomationPeer"/> is required.
		/// </summary>
		/// <returns>An <see cref="RibbonBackstageCloseButtonAutomationPeer"/>.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() {
			// Supplies the backstage-specific peer so accessibility tools do not see a generic
			// button.
			return new RibbonBackstageCloseButtonAutomationPeer(this);
		}
	}
}
