namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	/// <summary>
	/// Provides a <see cref="Primitives.RibbonGalleryMoreButton"/> control's automation peer implementation.
	/// </summary>
	public class RibbonGalleryMoreButtonAutomationPeer : BarPopupButtonBaseAutomationPeer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RibbonGalleryMoreButtonAutomationPeer" /> class.
		/// </summary>
		/// <param name="owner">The <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonGalleryMoreButton" /> that is associated with this <see cref="RibbonGalleryMoreButtonAutomationPeer" />.</param>
		public RibbonGalleryMoreButtonAutomationPeer(QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonGalleryMoreButton owner)
			: base(owner)
		{
		}

		/// <inheritdoc/>
		protected override string GetLocalizedControlTypeCore()
		{
			// Fixed English text, the same under every UI culture.
			return "ribbon gallery more button";
		}
	}
}
