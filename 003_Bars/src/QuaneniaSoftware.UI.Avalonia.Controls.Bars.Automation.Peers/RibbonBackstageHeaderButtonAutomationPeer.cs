namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	using System.Collections.Generic;
	using global::Avalonia.Automation.Peers;

	/// <summary>
	/// Provides a <see cref="RibbonBackstageHeaderButton"/> control's automation peer implementation.
	/// </summary>
	public class RibbonBackstageHeaderButtonAutomationPeer : ButtonAutomationPeer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RibbonBackstageHeaderButtonAutomationPeer" /> class.
		/// </summary>
		/// <param name="owner">The <see cref="RibbonBackstageHeaderButton" /> that is associated with this <see cref="RibbonBackstageHeaderButtonAutomationPeer" />.</param>
		public RibbonBackstageHeaderButtonAutomationPeer(RibbonBackstageHeaderButton owner)
			: base(owner)
		{
		}

		/// <inheritdoc/>
		protected override string GetAutomationIdCore()
		{
			// ResolveAutomationId receives the base implementation as a delegate rather than its
			// result, so it decides whether the base is consulted at all.
			return this.ResolveAutomationId(base.GetAutomationIdCore);
		}

		/// <inheritdoc/>
		protected override IReadOnlyList<AutomationPeer> GetChildrenCore()
		{
			// Null children exposes the button as a single leaf element.
			return null;
		}

		/// <inheritdoc/>
		protected override string GetClassNameCore()
		{
			return Owner.GetType().Name;
		}

		/// <inheritdoc/>
		protected override string GetLocalizedControlTypeCore()
		{
			return "ribbon backstage header button";
		}
	}
}
