namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using global::Avalonia.Automation;
	using global::Avalonia.Automation.Peers;
	using global::Avalonia.Automation.Provider;

	/// <summary>
	/// Provides a <see cref="Ribbon"/> control's automation peer implementation.
	/// </summary>
	public class RibbonAutomationPeer : ControlAutomationPeer, IExpandCollapseProvider
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RibbonAutomationPeer" /> class.
		/// </summary>
		/// <param name="owner">The <see cref="Ribbon" /> that is associated with this <see cref="RibbonAutomationPeer" />.</param>
		public RibbonAutomationPeer(Ribbon owner)
			: base(owner)
		{
		}

		/// <summary>
		/// Collapse means minimizing the ribbon; a ribbon that cannot be minimized throws
		/// InvalidOperationException rather than ignoring the request.
		/// </summary>
		void IExpandCollapseProvider.Collapse()
		{
			if (!IsEnabled())
				throw new ElementNotEnabledException();

			if ((Owner as Ribbon) is Ribbon ribbon)
			{
				if (!ribbon.IsMinimizable)
					throw new InvalidOperationException();
				
				ribbon.IsMinimized = true;
			}
		}

		void IExpandCollapseProvider.Expand()
		{
			if (!IsEnabled())
				throw new ElementNotEnabledException();

			// Expand does not check IsMinimizable, so it is always allowed on an enabled ribbon.
			if (Owner is Ribbon ribbon)
				ribbon.IsMinimized = false;
		}

		ExpandCollapseState IExpandCollapseProvider.ExpandCollapseState
		{
			get
			{
				// A non-minimizable ribbon always reports Expanded, so clients never see a state
				// they could not reach through Collapse.
				return (Owner as Ribbon) is Ribbon ribbon && ribbon.IsMinimizable
					? ribbon.IsMinimized ? ExpandCollapseState.Collapsed : ExpandCollapseState.Expanded
					: ExpandCollapseState.Expanded;
			}
		}

		bool IExpandCollapseProvider.ShowsMenu
			=> false;

		/// <summary>
		/// Raises the expand/collapse state property changed event.
		/// </summary>
		/// <param name="isMinimized">A value indicating whether the state has changed to minimized.</param>
		internal void RaiseExpandCollapseStatePropertyChangedAutomationEvent(bool isMinimized)
		{
			// The old value is taken as the opposite of the new one: isMinimized true reports
			// Expanded to Collapsed. Nothing is raised while disabled.
			if (IsEnabled())
				RaisePropertyChangedEvent(
					ExpandCollapsePatternIdentifiers.ExpandCollapseStateProperty,
					isMinimized ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed,
					isMinimized ? ExpandCollapseState.Collapsed : ExpandCollapseState.Expanded
				);
		}

		/// <inheritdoc/>
		protected override AutomationControlType GetAutomationControlTypeCore()
		{
			return AutomationControlType.ToolBar;
		}

		/// <inheritdoc/>
		protected override IReadOnlyList<AutomationPeer> GetChildrenCore()
		{
			// Tab item peers are dropped from the ribbon's children; a null base list stays null.
			var children = base.GetChildrenCore()?.ToList();
			children?.RemoveAll(p => p is RibbonTabItemAutomationPeer);
			return children;
		}

		/// <inheritdoc/>
		protected override string GetClassNameCore()
		{
			return Owner.GetType().Name;
		}

		/// <inheritdoc/>
		protected override string GetLocalizedControlTypeCore()
		{
			return "ribbon";
		}
	}
}
