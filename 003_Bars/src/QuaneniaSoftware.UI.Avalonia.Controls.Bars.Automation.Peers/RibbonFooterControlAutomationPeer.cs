namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	using global::Avalonia.Automation.Peers;

	/// <summary>
	/// Provides a <see cref="RibbonFooterControl"/> control's automation peer implementation.
	/// </summary>
	public class RibbonFooterControlAutomationPeer : ControlAutomationPeer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RibbonFooterControlAutomationPeer" /> class.
		/// </summary>
		/// <param name="owner">The <see cref="RibbonFooterControl" /> that is associated with this <see cref="RibbonFooterControlAutomationPeer" />.</param>
		public RibbonFooterControlAutomationPeer(RibbonFooterControl owner)
			: base(owner)
		{
		}

		/// <inheritdoc/>
		protected override AutomationControlType GetAutomationControlTypeCore()
		{
			// Reported as a Pane, a generic container with no interaction pattern of its own.
			return AutomationControlType.Pane;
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
			return "ribbon footer";
		}
	}
}
