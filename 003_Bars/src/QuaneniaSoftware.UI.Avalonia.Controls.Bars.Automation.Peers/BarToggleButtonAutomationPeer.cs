namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	using global::Avalonia.Automation;
	using global::Avalonia.Automation.Provider;

	/// <summary>
	/// Provides a <see cref="BarToggleButton"/> control's automation peer implementation.
	/// </summary>
	public class BarToggleButtonAutomationPeer : BarButtonAutomationPeer, IToggleProvider
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BarToggleButtonAutomationPeer" /> class.
		/// </summary>
		/// <param name="owner">The <see cref="BarToggleButton" /> that is associated with this <see cref="BarToggleButtonAutomationPeer" />.</param>
		public BarToggleButtonAutomationPeer(BarToggleButton owner)
			: base(owner)
		{
		}

		/// <summary>
		/// Reports Indeterminate only when the owner is not a BarToggleButton; otherwise IsChecked
		/// maps to a two-state On or Off.
		/// </summary>
		ToggleState IToggleProvider.ToggleState
		{
			get => Owner is BarToggleButton button
				? (button.IsChecked ? ToggleState.On : ToggleState.Off)
				: ToggleState.Indeterminate;
		}

		/// <summary>
		/// A disabled button rejects automation toggling with ElementNotEnabledException; an owner
		/// of another type makes this a no-op.
		/// </summary>
		void IToggleProvider.Toggle()
		{
			if (!IsEnabled())
				throw new ElementNotEnabledException();

			(Owner as BarToggleButton)?.Toggle();
		}

		/// <inheritdoc/>
		protected override string GetLocalizedControlTypeCore()
		{
			return "bar toggle button";
		}
	}
}
