using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Input;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
    /// <summary>
    /// Represents a menu item that can be highlighted and pressed separately from its submenu.
    /// </summary>
    [TemplatePart("PART_PopupToggle", typeof(IInputElement))]
    [System.ComponentModel.ToolboxItem(false)]
    [PseudoClasses(":pressed")]
    public class BarSplitMenuItem : BarMenuItem
    {
        private bool isPressed;
        /// <summary>
        /// Assigned in OnApplyTemplate. Until then IsOverPopupToggle returns false, so the whole
        /// item counts as header.
        /// </summary>
        private Visual? PART_PopupToggle;

        /// <summary>
        /// Closes the first parent <see cref="StyledElement"/> that is a <see cref="MenuBase"/>.
        /// </summary>
        /// <param name="element">The <see cref="StyledElement"/> instance.</param>
        private static void CloseMenuRecursivelyIfMenu(StyledElement? element)
        {
            // Walks up the logical Parent chain and closes only the nearest MenuBase. With no
            // enclosing menu, or a null element, nothing happens.
            while (element != null)
            {
                if (element is MenuBase menu)
                {
                    menu.Close();
                    return;
                }
                element = element.Parent;
            }
        }

        /// <summary>
        /// Gets whether the <see cref="PointerEventArgs"/> instance is over the <see cref="MenuItem.HeaderHost"/> <see cref="Control"/>.
        /// </summary>
        /// <param name="e">The <see cref="PointerEventArgs"/> instance.</param>
        private bool IsOverHeader(PointerEventArgs e)
        {
            // The header is any part of this item outside the popup toggle. Pointer input over the
            // toggle is left to the base class, which handles the submenu.
            if (!e.IsPointerOver(this))
                return false;
            return !this.IsOverPopupToggle(e);
        }

        /// <summary>
        /// Gets whether the <see cref="PointerEventArgs"/> instance is over the popup toggle <see cref="Control"/>.
        /// </summary>
        /// <param name="e">The <see cref="PointerEventArgs"/> instance.</param>
        private bool IsOverPopupToggle(PointerEventArgs e)
        {
            var control = this.PART_PopupToggle;
            if (control != null)
                return e.IsPointerOver(control);
            return false;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is pressed.
        /// </summary>
        private bool IsPressed
        {
            get => this.isPressed;
            set
            {
                // Skips redundant pseudo class updates when the state does not change.
                if (this.isPressed == value)
                    return;

                this.isPressed = value;
                PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":pressed", this.isPressed);
            }
        }

        /// <summary>
        /// Gets whether the <see cref="BarMenuItem"/> can be toggled using a mouse gesture.
        /// </summary>
        protected override bool CanExplicitlyToggleOnClick => this.ItemsView.Count > 0;

        /// <summary>
        /// Called by the layout system to allow an implementation to apply specific visual states and perform other interactions
        /// irrespective of whether a <see cref="TemplateBinding"/> is used.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);
            // The template is expected to supply PART_PopupToggle. It is what separates the header
            // area from the submenu toggle in the pointer hit tests.
            this.PART_PopupToggle = e.NameScope.Get<Visual>("PART_PopupToggle");
        }

        /// <summary>
        /// Returns class-specific <see cref="AutomationPeer"/> implementation for Avalonia automation peer infrastructure.
        /// </summary>
        /// <returns>An instance of <see cref="BarSplitMenuItemAutomationPeer"/>.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new BarSplitMenuItemAutomationPeer(this);
        }

        /// <summary>
        /// Provides class handling for the <see cref="InputElement.KeyDownEvent"/> that occurs when
        /// a key is pressed while the control has focus.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == global::Avalonia.Input.Key.Enter)
            {
                // Enter invokes the item itself rather than the submenu. The event is marked
                // handled before the base class sees it.
                e.Handled = true;
                this.OnClick(e);
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Called when an unhandled <see cref="InputElement.PointerPressedEvent"/> reaches this
        /// class in its event route.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            if (this.IsOverHeader(e))
            {
                var pointerPoint = e.GetCurrentPoint(this);
                var pointerProperties = pointerPoint.Properties;
                if (pointerProperties.IsLeftButtonPressed)
                {
                    // A left press on the header only records the pressed state and closes the
                    // submenu. The click happens on release, so moving off the header before
                    // releasing cancels it.
                    this.IsPressed = true;
                    this.IsSubMenuOpen = false;
                    e.Handled = true;
                    return;
                }
            }
            base.OnPointerPressed(e);
        }

        /// <summary>
        /// Called when an unhandled <see cref="InputElement.PointerReleasedEvent"/> reaches this
        /// class in its event route.
        /// </summary>
        /// <param name="e">The <see cref="PointerReleasedEventArgs"/> instance containing the event data.</param>
        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            if (this.IsPressed)
            {
                this.IsPressed = false;
                // The pressed state is always cleared here. A click fires only if the release is
                // over the header and the press started with the left button.
                if (this.IsOverHeader(e) && e.InitialPressMouseButton == MouseButton.Left)
                {
                    this.OnClick(e);
                    // Closes the nearest enclosing menu unless the item is configured to stay open
                    // on click.
                    if (!base.StaysOpenOnClick)
                        CloseMenuRecursivelyIfMenu(this);
                    e.Handled = true;
                    return;
                }
            }
            base.OnPointerReleased(e);
        }

        /// <summary>
        /// Called to update all properties that depend on whether the button is effectively enabled or not.
        /// </summary>
        protected override void UpdateEnabledProperties()
        {
            if (this.Command != null)
                this.CanEffectivelyExecute = CommandHelper.CanExecute(this.Command, this.CommandParameter);
            else
                this.CanEffectivelyExecute = true;

            // The popup can open only when there is a submenu, in both branches. Without a
            // popup-opening command it also requires the main command to be executable.
            if (this.PopupOpeningCommand != null)
                this.CanEffectivelyOpenPopup = CommandHelper.CanExecute(this.PopupOpeningCommand, this.CommandParameter) && this.HasSubMenu;
            else
                this.CanEffectivelyOpenPopup = this.CanEffectivelyExecute && this.HasSubMenu;
        }
    }
}
