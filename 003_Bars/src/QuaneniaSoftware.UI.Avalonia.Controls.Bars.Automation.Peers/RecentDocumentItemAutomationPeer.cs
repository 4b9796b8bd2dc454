namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	using System.Collections.Generic;
	using global::Avalonia.Automation;
	using global::Avalonia.Automation.Peers;
	using global::Avalonia.Automation.Provider;

	/// <summary>
	/// Provides a <see cref="RecentDocumentItem"/> control's automation peer implementation.
	/// </summary>
	public class RecentDocumentItemAutomationPeer : ButtonAutomationPeer, IToggleProvider
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RecentDocumentItemAutomationPeer" /> class.
		/// </summary>
		/// <param name="owner">The <see cref="RecentDocumentItem" /> that is associated with this <see cref="RecentDocumentItemAutomationPeer" />.</param>
		public RecentDocumentItemAutomationPeer(RecentDocumentItem owner)
			: base(owner)
		{
		}

		/// <summary>
		/// The toggle pattern reflects pinning, not selection: IsPinned maps to On, unpinned to
		/// Off, and an owner of another type to Indeterminate.
		/// </summary>
		ToggleState IToggleProvider.ToggleState
		{
			get
			{
				if (Owner is not RecentDocumentItem item)
					return ToggleState.Indeterminate;

				return item.IsPinned
					? ToggleState.On
					: ToggleState.Off;
			}
		}

		/// <summary>
		/// Toggling pins or unpins the document; a disabled item throws ElementNotEnabledException
		/// instead.
		/// </summary>
		void IToggleProvider.Toggle()
		{
			if (!IsEnabled())
				throw new ElementNotEnabledException();

			(Owner as RecentDocumentItem)?.TogglePin();
		}

		/// <inheritdoc/>
		protected override string GetAutomationIdCore()
		{
			return this.ResolveAutomationId(base.GetAutomationIdCore);
		}

		/// <inheritdoc/>
		protected override AutomationControlType GetAutomationControlTypeCore()
		{
			return AutomationControlType.ListItem;
		}

		/// <inheritdoc/>
		protected override IReadOnlyList<AutomationPeer> GetChildrenCore()
		{
			// Returning null exposes the item as a leaf, so none of its visual children appear to
			// automation clients.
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
			return "recent document";
		}
	}
}
