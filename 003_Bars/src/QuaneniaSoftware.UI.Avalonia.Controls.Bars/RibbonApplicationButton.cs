using System;
using System.ComponentModel;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
	
	/// <summary>
	/// Represents a ribbon.
	/// </summary>
	public partial class Ribbon : SelectingItemsControl, ICustomKeyboardNavigation, IRootBarControl {

		private void OnRibbonContextRequested(object sender, ContextRequestedEventArgs e) {
			// The event is marked handled only if a context menu was actually opened for the
			// source control.
			if (!e.Handled && (e.Source is Control element)) {
				e.Handled = OpenContextMenuForElement(element);
			}
		}

		private void OnRibbonKeyDown(object? sender, KeyEventArgs e) {
			OnEmulatedKeyDown(e);
		}

		private void UpdateQuickAccessToolBarIsActive() {
			var quickAccessToolBar = this.QuickAccessToolBar;
			// Activity is mirrored only for a toolbar placed in the window title bar. It reads as
			// inactive when the top level is not a WindowBase.
			if (quickAccessToolBar != null && quickAccessToolBar.IsInWindowTitleBar) {
				ThemeProperties.SetIsActive(quickAccessToolBar, (this.AncestorTopLevel as WindowBase)?.IsActive ?? false);
			}
		}

		private void ExecuteClearFooterContent(object parameter) => this.FooterContent = null;

		private void CompletePendingUpdate() {
			// Contextual groups are updated before the pending flag is cleared.
			UpdateContextualTabGroups();
			isLayoutUpdatePending = false;
		}

		private void UpdateAncestorTopLevel() => AncestorTopLevel = TopLevel.GetTopLevel(this);

		private void ClearAncestorTopLevel() => AncestorTopLevel = null;

		private void SetLayoutMode(RibbonLayoutMode value) => LayoutMode = value;

		private void SetIsMinimized(bool value) => IsMinimized = value;

		private void ExecuteAddToQuickAccessToolBar(AvaloniaObject item) => this.AddToQuickAccessToolBar(item);

		/// <summary>
		/// The quick access toolbar's own internal items can never be added to it.
		/// </summary>
		private bool CanExecuteAddToQuickAccessToolBar(AvaloniaObject item) => this.CanAddToQuickAccessToolBar(item) && (IsInternalQuickAccessToolBar(item) == false);

		private void ExecuteRemoveFromQuickAccessToolBar(AvaloniaObject item) => this.RemoveFromQuickAccessToolBar(item);

		private bool CanExecuteRemoveFromQuickAccessToolBar(AvaloniaObject item) => this.CanRemoveFromQuickAccessToolBar(item);

		private void ExecuteSetQuickAccessToolBarLocation(RibbonQuickAccessToolBarLocation value) => this.SetCurrentValue(QuickAccessToolBarLocationProperty, value);

		private void ExecuteSetQuickAccessToolBarMode(RibbonQuickAccessToolBarMode value) {
			this.SetCurrentValue(QuickAccessToolBarModeProperty, value);
		}

		private void ExecuteToggleAllowLabelsOnQuickAccessToolBar(object parameter) {
			this.SetCurrentValue(AllowLabelsOnQuickAccessToolBarProperty, !this.AllowLabelsOnQuickAccessToolBar);
		}
	}

	/// <summary>
	/// Represents an application button in a ribbon.
	/// </summary>
	[ToolboxItem(false)]
	public class RibbonApplicationButton : BarButton, QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.ISupportsCoerceKeyTipText {

		/// <summary>
		/// Initializes the <see cref="RibbonApplicationButton"/> type. 
		/// </summary>
		static RibbonApplicationButton() {
			// The default label comes from resources. HasLabel and the key tip are both derived
			// from that same string, so an empty label leaves HasLabel false.
			ScreenTipService.ConfigureScreenTipProperties<RibbonApplicationButton>();

			var label = QuaneniaSoftware.Properties.Bars.SR.GetString(QuaneniaSoftware.Properties.Bars.SRName.UIApplicationButtonText);

			// Set a default label
			LabelProperty.OverrideDefaultValue<RibbonApplicationButton>(label);
			HasLabelProperty.OverrideDefaultValue<RibbonApplicationButton>(!string.IsNullOrEmpty(label));

			// Configure the key tip
			KeyTipTextProperty.OverrideDefaultValue<RibbonApplicationButton>(BarControlService.KeyTipTextGenerator.FromLabel(label));
		}

		/// <summary>
		/// Does nothing when the button has no ancestor Ribbon.
		/// </summary>
		private void CloseBackstage() {
			var ribbon = Ribbon;
			if (ribbon != null) {
				ribbon.IsBackstageOpen = false;
			}
		}

		/// <summary>
		/// Gets whether there is a <see cref="RibbonBackstage"/> control available.
		/// </summary>
		internal bool HasBackstage {
			get { return Ribbon?.Backstage != null; }
		}

		private void OpenBackstage() {
			var ribbon = Ribbon;
			if (ribbon != null) {
				ribbon.IsBackstageOpen = true;
			}
		}

		/// <summary>
		/// Gets the parent <see cref="Ribbon"/> that owns this button.
		/// </summary>
		private Ribbon? Ribbon {
			get {
				// Walks the visual tree on every read. Returns null while the button is detached.
				return this.FindAncestorOfType<Ribbon>();
			}
		}

		/// <summary>
		/// Called when the control is clicked by the user.
		/// </summary>
		protected override void OnClick() {
			// When a backstage exists, a click only opens it and the base click behaviour is
			// skipped.
			if (HasBackstage) {
				OpenBackstage();
				return;
			}
			base.OnClick();
		}

		/// <summary>
		/// Returns class-specific <see cref="AutomationPeer"/> implementations for the automation infrastructure.
		/// </summary>
		/// <returns>The class-specific subclass of <see cref="AutomationPeer"/>.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() => new RibbonApplicationButtonAutomationPeer(this);

		/// <summary>
		/// Handles the invocation of a <see cref="KeyTip"/> for a source element that is associated with the scope.
		/// </summary>
		/// <param name="e">A <see cref="KeyTipInvokedEventArgs"/> that contains the event data.</param>
		protected override void OnKeyTipInvoked(KeyTipInvokedEventArgs e) {
			// Key tip navigation continues inside the backstage. Leaving that scope closes the
			// backstage and returns focus to this button.
			if ((e.Source == this) && HasBackstage) {
				OpenBackstage();

				var parent = Ribbon;
				var parentBackstage = parent != null ? parent.Backstage : null;
				if (parentBackstage != null) {
					e.TargetScope = parentBackstage;
					e.PopScopeAction = new Action(CloseBackstageAndFocus);
				}
			}
		}

		/// <summary>
		/// Handles the pre-opening of a <see cref="KeyTip"/> for a source element that is associated with the scope.
		/// </summary>
		/// <param name="e">A <see cref="KeyTipOpeningEventArgs"/> that contains the event data.</param>
		protected override void OnKeyTipOpening(KeyTipOpeningEventArgs e) {
			// Shifts only this button's own key tip down by 2.
			if (e.Source == this)
				e.VerticalOffset = 2d;
		}

		private void CloseBackstageAndFocus() {
			CloseBackstage();
			Focus(NavigationMethod.Tab, KeyModifiers.None);
		}
	}

}
