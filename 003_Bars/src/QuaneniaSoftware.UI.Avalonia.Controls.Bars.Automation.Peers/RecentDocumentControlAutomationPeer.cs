namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	using global::Avalonia.Automation.Peers;

	/// <summary>
	/// Provides a <see cref="RecentDocumentControl"/> control's automation peer implementation.
	/// </summary>
	public class RecentDocumentControlAutomationPeer : ItemsControlAutomationPeer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RecentDocumentControlAutomationPeer" /> class.
		/// </summary>
		/// <param name="owner">The <see cref="RecentDocumentControl" /> that is associated with this <see cref="RecentDocumentControlAutomationPeer" />.</param>
		public RecentDocumentControlAutomationPeer(RecentDocumentControl owner)
			: base(owner)
		{
		}

		/// <summary>
		/// Allows the parent to clear its known children cache.
		/// </summary>
		internal void ResetChildrenCache()
		{
			// Raising the children-changed event makes automation clients re-query the item peers
			// instead of keeping the list they already read.
			base.RaiseChildrenChangedEvent();
		}

		/// <inheritdoc/>
		protected override AutomationControlType GetAutomationControlTypeCore()
		{
			// Exposed as a List so that its items can be reported as list items beneath it.
			return AutomationControlType.List;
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
			return "recent documents";
		}
	}
}
