namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	using global::Avalonia.Automation.Peers;

	/// <summary>
	/// Provides a <see cref="RibbonBackstageHeaderSeparator"/> control's automation peer implementation.
	/// </summary>
	public class RibbonBackstageHeaderSeparatorAutomationPeer : ControlAutomationPeer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RibbonBackstageHeaderSeparatorAutomationPeer" /> class.
		/// </summary>
		/// <param name="owner">The <see cref="RibbonBackstageHeaderSeparator" /> that is associated with this <see cref="RibbonBackstageHeaderSeparatorAutomationPeer" />.</param>
		public RibbonBackstageHeaderSeparatorAutomationPeer(RibbonBackstageHeaderSeparator owner)
			: base(owner)
		{
		}

		/// <inheritdoc/>
		protected override AutomationControlType GetAutomationControlTypeCore()
		{
			return AutomationControlType.Separator;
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
			return "ribbon backstage header separator";
		}

		/// <inheritdoc/>
		protected override bool IsContentElementCore()
		{
			// Kept out of the content view because it carries no content; it still appears in the
			// control view as a Separator.
			return false;
		}
	}
}
