namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	using System.Collections.Generic;
	using global::Avalonia.Automation.Peers;

	/// <summary>
	/// Provides a <see cref="RibbonBackstageTabItem"/> control's automation peer implementation.
	/// </summary>
	public class RibbonBackstageTabItemAutomationPeer : ListItemAutomationPeer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RibbonBackstageTabItemAutomationPeer" /> class.
		/// </summary>
		/// <param name="owner">The <see cref="RibbonBackstageTabItem" /> that is associated with this <see cref="RibbonBackstageTabItemAutomationPeer" />.</param>
		public RibbonBackstageTabItemAutomationPeer(RibbonBackstageTabItem owner)
			: base(owner)
		{
		}

		/// <inheritdoc/>
		protected override string GetAutomationIdCore()
		{
			return this.ResolveAutomationId(base.GetAutomationIdCore);
		}

		/// <inheritdoc/>
		protected override IReadOnlyList<AutomationPeer> GetChildrenCore()
		{
			// Null children exposes the tab as a single leaf list item.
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
			return "ribbon backstage tab";
		}

		/// <inheritdoc/>
		protected override string GetNameCore()
		{
			// The name, like the automation id, goes through a Resolve helper that receives the
			// base implementation as a delegate.
			return this.ResolveName(base.GetNameCore);
		}
	}
}
