namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	using global::Avalonia.Automation.Peers;

	/// <summary>
	/// Provides a <see cref="RibbonBackstage"/> control's automation peer implementation.
	/// </summary>
	public class RibbonBackstageAutomationPeer : SelectingItemsControlAutomationPeer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RibbonBackstageAutomationPeer" /> class.
		/// </summary>
		/// <param name="owner">The <see cref="RibbonBackstage" /> that is associated with this <see cref="RibbonBackstageAutomationPeer" />.</param>
		public RibbonBackstageAutomationPeer(RibbonBackstage owner)
			: base(owner)
		{
		}

		/// <inheritdoc/>
		protected override string GetClassNameCore()
		{
			// Uses the runtime type, so a subclass reports its own class name.
			return Owner.GetType().Name;
		}

		/// <inheritdoc/>
		protected override string GetLocalizedControlTypeCore()
		{
			// Fixed English text, the same under every UI culture.
			return "ribbon backstage";
		}
	}
}
