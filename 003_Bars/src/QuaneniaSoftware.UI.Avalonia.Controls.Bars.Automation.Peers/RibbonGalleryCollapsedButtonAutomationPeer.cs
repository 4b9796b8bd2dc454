namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	/// <summary>
	/// Provides a <see cref="Primitives.RibbonGalleryCollapsedButton"/> control's automation peer implementation.
	/// </summary>
	public class RibbonGalleryCollapsedButtonAutomationPeer : BarPopupButtonAutomationPeer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RibbonGalleryCollapsedButtonAutomationPeer" /> class.
		/// </summary>
		/// <param name="owner">The <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonGalleryCollapsedButton" /> that is associated with this <see cref="RibbonGalleryCollapsedButtonAutomationPeer" />.</param>
		public RibbonGalleryCollapsedButtonAutomationPeer(QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonGalleryCollapsedButton owner)
			: base(owner)
		{
		}

		/// <inheritdoc/>
		protected override string GetLocalizedControlTypeCore()
		{
			// Fixed English text, the same under every UI culture.
			return "ribbon gallery collapsed button";
		}
	}
}
