namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	using System.Collections.Generic;
	using global::Avalonia.Automation.Peers;

	/// <summary>
	/// Provides a <see cref="Primitives.RibbonBackstageCloseButton"/> control's automation peer implementation.
	/// </summary>
	public class RibbonBackstageCloseButtonAutomationPeer : ButtonAutomationPeer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RibbonBackstageCloseButtonAutomationPeer" /> class.
		/// </summary>
		/// <param name="owner">The <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonBackstageCloseButton" /> that is associated with this <see cref="RibbonBackstageCloseButtonAutomationPeer" />.</param>
		public RibbonBackstageCloseButtonAutomationPeer(QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonBackstageCloseButton owner)
			: base(owner)
		{
		}

		/// <inheritdoc/>
		protected override IReadOnlyList<AutomationPeer> GetChildrenCore()
		{
			// Null children keeps the button a leaf, so its content is not exposed as separate
			// elements.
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
			return "ribbon backstage close button";
		}

		/// <inheritdoc/>
		protected override string GetNameCore()
		{
			// The accessible name is always "Close", whatever the button displays.
			return "Close";
		}
	}
}
