namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	using global::Avalonia.Controls;

	/// <summary>
	/// Provides a <see cref="BarTextBox"/> control's automation peer implementation.
	/// </summary>
	public class BarTextBoxAutomationPeer : global::Avalonia.Automation.Peers.TextBoxAutomationPeer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BarTextBoxAutomationPeer"/> class.
		/// </summary>
		/// <param name="owner">The <see cref="BarTextBox"/> that is associated with this <see cref="BarTextBoxAutomationPeer"/>.</param>
		public BarTextBoxAutomationPeer(BarTextBox owner)
			: base(owner)
		{
		}

		/// <summary>
		/// Returns the string that uniquely identifies the corresponding element that is associated with this peer.
		/// </summary>
		/// <returns>
		/// The string that contains the unique identifier.
		/// </returns>
		protected override string GetAutomationIdCore()
		{
			// The base implementation is passed as a delegate rather than its result, so
			// ResolveAutomationId decides whether to call it.
			return this.ResolveAutomationId(base.GetAutomationIdCore);
		}

		/// <inheritdoc/>
		protected override string GetClassNameCore()
		{
			// Uses the runtime type, so a subclass of BarTextBox reports its own class name.
			return Owner.GetType().Name;
		}

		/// <inheritdoc/>
		protected override string GetLocalizedControlTypeCore()
		{
			return "bar textbox";
		}

		/// <inheritdoc/>
		protected override string GetNameCore()
		{
			// Same delegate pattern as the automation id.
			return this.ResolveName(base.GetNameCore);
		}
	}
}
