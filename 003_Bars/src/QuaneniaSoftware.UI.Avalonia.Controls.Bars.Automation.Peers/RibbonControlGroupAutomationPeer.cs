namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	using global::Avalonia.Automation.Peers;

	/// <summary>
	/// Provides a <see cref="RibbonControlGroup"/> control's automation peer implementation.
	/// </summary>
	public class RibbonControlGroupAutomationPeer : ControlAutomationPeer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RibbonControlGroupAutomationPeer" /> class.
		/// </summary>
		/// <param name="owner">The <see cref="RibbonControlGroup" /> that is associated with this <see cref="RibbonControlGroupAutomationPeer" />.</param>
		public RibbonControlGroupAutomationPeer(RibbonControlGroup owner)
			: base(owner)
		{
		}

		/// <inheritdoc/>
		protected override AutomationControlType GetAutomationControlTypeCore()
		{
			// Reported as a Group, but RibbonGroupAutomationPeer unwraps these groups and lifts
			// their children into itself.
			return AutomationControlType.Group;
		}

		/// <inheritdoc/>
		protected override string GetClassNameCore()
		{
			return Owner.GetType().Name;
		}

		/// <inheritdoc/>
		protected override string GetLocalizedControlTypeCore()
		{
			return "ribbon control group";
		}

		/// <inheritdoc/>
		protected override string GetNameCore()
		{
			// Always null, so the group never carries an accessible name of its own.
			return null;
		}
	}
}
