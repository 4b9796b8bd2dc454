namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
	using global::Avalonia;
	using global::Avalonia.Controls;
	using global::Avalonia.Input;
	using System;

	/// <summary>
	/// Represents a <see cref="RibbonBackstage"/> content presenter.
	/// </summary>
	public class RibbonBackstageOverlayHost : OverlayHost
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RibbonBackstageOverlayHost"/> class.
		/// </summary>
		/// <param name="backstage">The <see cref="RibbonBackstage"/> for which to display the content.</param>
		public RibbonBackstageOverlayHost(RibbonBackstage backstage) {
			// The backstage is stored as Content, so the getter recovers it by cast. Null is
			// rejected so the host always starts with a backstage.
			Backstage = backstage ?? throw new ArgumentNullException(nameof(backstage));
		}

		/// <summary>
		/// Gets or sets the <see cref="RibbonBackstage"/>.
		/// </summary>
		/// <value>The <see cref="RibbonBackstage"/>.</value>
		private RibbonBackstage Backstage {
			get => base.Content as RibbonBackstage;
			set => base.Content = value;
		}

		/// <summary>
		/// Closes the backstage.
		/// </summary>
		private void Close() {
			// Honors CanClose. If Content is not a backstage, nothing happens.
			if (Backstage?.CanClose ?? false)
				Backstage.IsOpen = false;
		}

		/// <summary>
		/// Invoked when a key is pressed while this control has focus.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnKeyDown(KeyEventArgs e) {
			// Escape is not marked handled, so base handling and bubbling still run after the
			// close.
			if (e.Key == Key.Escape)
				Close();

			base.OnKeyDown(e);
		}
	}
}
