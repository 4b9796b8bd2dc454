namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	/// <summary>
	/// Provides a <see cref="RibbonApplicationButton"/> control's automation peer implementation.
	/// </summary>
	public class RibbonApplicationButtonAutomationPeer : BarButtonAutomationPeer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RibbonApplicationButtonAutomationPeer" /> class.
		/// </summary>
		/// <param name="owner">The <see cref="RibbonApplicationButton" /> that is associated with this <see cref="RibbonApplicationButtonAutomationPeer" />.</param>
		public RibbonApplicationButtonAutomationPeer(RibbonApplicationButton owner)
			: base(owner)
		{
		}

		/// <inheritdoc/>
		protected override string GetLocalizedControlTypeCore()
		{
			// A fixed English string, not looked up from resources, so it stays the same under
			// every UI culture.
			return "ribbon application button";
		}
	}
}
