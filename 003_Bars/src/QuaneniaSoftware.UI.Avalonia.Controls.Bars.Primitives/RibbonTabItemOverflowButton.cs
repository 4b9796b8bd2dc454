using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives {

	/// <summary>Represents the button used for showing a <see cref="RibbonTabItem" /> overflow menu.</summary>
	[ToolboxItem(false)]
	public class RibbonTabItemOverflowButton : BarPopupButtonBase {
		/// <summary>
		/// Bindings created for the open overflow menu; null after close.
		/// </summary>
		private List<IDisposable> ribbonOverflowMenuBindings;

		/// <summary>
		/// Initializes static members of the <see cref="RibbonTabItemOverflowButton"/> class.
		/// </summary>
		static RibbonTabItemOverflowButton() {
			BarControlService.IsOverflowMenuItemHostProperty.OverrideDefaultValue<RibbonTabItemOverflowButton>(true);

			KeyTipTextProperty.OverrideDefaultValue<RibbonTabItemOverflowButton>("00");

			ScreenTipService.ConfigureScreenTipProperties<RibbonTabItemOverflowButton>();
		}

		private static void DisposeInitializations(List<IDisposable> bindings) {
			if (bindings != null) {
				foreach (var item in bindings)
					item?.Dispose();
			}
		}

		#region Properties

		/// <summary>Gets the owner of the <see cref="RibbonTabItemOverflowButton" />.</summary>
		/// <value>The owner of the <see cref="RibbonTabItemOverflowButton" />.</value>
		internal RibbonTabItem Owner => this.TemplatedParent as RibbonTabItem;

		/// <summary>Gets the <see cref="Ribbon" />.</summary>
		/// <value>The <see cref="Ribbon" />.</value>
		private Ribbon Ribbon => BarControlService.GetRootBarControl(this) as Ribbon;

		#endregion

		#region Methods

		/// <summary>
		/// Occurs after the popup has closed.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnClosed(RoutedEventArgs e) {
			// Takes the bindings and clears the field in one atomic step, so a later open or close
			// cannot dispose the same list twice.
			var ribbonOverflowMenuBindings = Interlocked.Exchange(ref this.ribbonOverflowMenuBindings, null);
			if (ribbonOverflowMenuBindings != null)
			{
				// Disposal is queued on the UI thread, so the popup finishes closing first and the
				// menu bindings stay live until the queued work runs.
				Dispatcher.UIThread.InvokeAsync(() => DisposeInitializations(ribbonOverflowMenuBindings));
			}

			base.OnClosed(e);
		}

		/// <summary>
		/// Creates the automation peer for this <see cref="RibbonTabItemOverflowButton" />.
		/// </summary>
		/// <returns>The automation peer.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() {
			return new RibbonTabItemOverflowButtonAutomationPeer(this);
		}

		/// <summary>
		/// Called immediately before this element is activated for a KeyTip.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnKeyTipOpening(KeyTipOpeningEventArgs e) {
			// Only this button's own key tip is realigned; tips from other sources pass through.
			if (e.Source == this) {
				e.VerticalAlignment = KeyTipVerticalAlignment.KeyTipTopAtTargetBottom;
				e.Handled = true;
			}
		}

		/// <summary>
		/// Occurs before the popup opens.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnOpening(CancelRoutedEventArgs e) {
			base.OnOpening(e);

			// An opening marked handled by a handler skips menu initialization.
			if (e != null && e.Handled)
				return;

			var ribbon = this.Ribbon;
			// Stores the new bindings and disposes the previously held list, so opening again
			// without a close leaves no stale bindings. Without a Ribbon root the field becomes
			// null.
			DisposeInitializations(Interlocked.Exchange(ref this.ribbonOverflowMenuBindings, ribbon != null ? ribbon.InitializeRibbonTabItemOverflowButtonMenu(this) : null));
		}

		#endregion
	}
}
