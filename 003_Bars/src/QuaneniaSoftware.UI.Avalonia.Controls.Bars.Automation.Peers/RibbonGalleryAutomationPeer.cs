/*
 * Exposes a RibbonGallery to UI automation as an expand/collapse element whose state follows the
 * gallery's IsPopupOpen flag. It also adds the gallery's visible collapsed and more buttons after
 * the children reported by the base gallery peer. Expand and Collapse throw on a disabled element,
 * and do nothing when the owner is not a RibbonGallery.
 */
namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	using System.Collections.Generic;
	using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
	using global::Avalonia.Automation;
	using global::Avalonia.Automation.Peers;
	using global::Avalonia.Automation.Provider;

	/// <summary>
	/// Provides a <see cref="RibbonGallery"/> control's automation peer implementation.
	/// </summary>
	public class RibbonGalleryAutomationPeer : BarGalleryBaseAutomationPeer, IExpandCollapseProvider
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RibbonGalleryAutomationPeer" /> class.
		/// </summary>
		/// <param name="owner">The <see cref="RibbonGallery" /> that is associated with this <see cref="RibbonGalleryAutomationPeer" />.</param>
		public RibbonGalleryAutomationPeer(RibbonGallery owner)
			: base(owner)
		{
		}

		void IExpandCollapseProvider.Collapse()
		{
			if (!IsEnabled())
				throw new ElementNotEnabledException();

			if (Owner is RibbonGallery gallery)
				gallery.IsPopupOpen = false;
		}

		void IExpandCollapseProvider.Expand()
		{
			if (!IsEnabled())
				throw new ElementNotEnabledException();

			if (Owner is RibbonGallery gallery)
				gallery.IsPopupOpen = true;
		}

		ExpandCollapseState IExpandCollapseProvider.ExpandCollapseState
		{
			// A non-RibbonGallery owner makes the conditional access yield null, which is not
			// equal to true, so the state is reported as Collapsed.
			get => (Owner as RibbonGallery)?.IsPopupOpen == true
				? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed;
		}

		bool IExpandCollapseProvider.ShowsMenu
			=> true;

		/// <inheritdoc/>
		protected override IReadOnlyList<AutomationPeer> GetChildrenCore()
		{
			var owner = Owner as RibbonGallery;
			var collection = base.GetChildrenCore();

			// An owner that is not a RibbonGallery returns the base children unchanged, possibly
			// null.
			if (owner is not null)
			{
				// A fresh list gives a non-null result holding the buttons even when the base peer
				// returned null.
				var list = new List<AutomationPeer>();
				if (collection is not null)
					list.AddRange(collection);

				RibbonGalleryCollapsedButton collapsedButton = owner.CollapsedButton;
				// A null or hidden button is skipped, so the final order is base children, then
				// collapsed button, then more button.
				if (collapsedButton?.IsVisible == true)
				{
					var collapsedButtonPeer = ControlAutomationPeer.CreatePeerForElement(collapsedButton);
					if (collapsedButtonPeer != null)
						list.Add(collapsedButtonPeer);
				}

				RibbonGalleryMoreButton moreButton = owner.MoreButton;
				if (moreButton?.IsVisible == true)
				{
					var moreButtonPeer = ControlAutomationPeer.CreatePeerForElement(moreButton);
					if (moreButtonPeer != null)
						list.Add(moreButtonPeer);
				}

				collection = list;
			}

			return collection;
		}

		/// <inheritdoc/>
		protected override string GetLocalizedControlTypeCore()
		{
			return "ribbon gallery";
		}
	}
}
