using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Input;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Interactivity;
using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
    /// <summary>
    /// Represents a button that can display a pop-up bar.
    /// </summary>
    public class BarSplitButton : BarPopupButton
    {
        /// <summary>Identifies the <see cref="PopupIndicatorMargin"/> property.</summary>
        public static readonly StyledProperty<Thickness> PopupIndicatorMarginProperty =
            AvaloniaProperty.Register<BarSplitButton, Thickness>(nameof(PopupIndicatorMargin));

        /// <summary>
        /// Identifies the <see cref="ClickEvent"/> routed event.
        /// </summary>
        public static readonly RoutedEvent<RoutedEventArgs> ClickEvent =
            RoutedEvent.Register<BarSplitButton, RoutedEventArgs>("Click", RoutingStrategies.Bubble);

        /// <summary>
        /// Occurs when the user clicks the button.
        /// </summary>
        public event EventHandler<RoutedEventArgs>? Click
        {
            // Click is backed by the bubbling routed ClickEvent, so handlers added here share one
            // route with handlers on ancestor elements.
            add => this.AddHandler(ClickEvent, value);
            remove => this.RemoveHandler(ClickEvent, value);
        }

        /// <summary>
        /// Focuses the button if it supports invocation focus behavior of <see cref="BarFocusBehavior.Self"/>.
        /// </summary>
        private void FocusIfSelfFocusBehavior()
        {
            var invocationFocusBehavior = this.InvocationFocusBehavior;
            switch (invocationFocusBehavior)
            {
                // Default hands focus back to the main focus scope and Self keeps it on the
                // button. Any other value leaves focus where it is.
                case InvocationFocusBehavior.Default:
                    BarsFocusManager.RestoreFocusToMainFocusScope(this);
                    break;
                case InvocationFocusBehavior.Self:
                    this.Focus();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Raises the <see cref="Click"/> event.
        /// </summary>
        internal void RaiseClickEvent()
        {
            // Goes through OnClick so that programmatic clicks get the same CanEffectivelyExecute
            // gate and focus handling as user clicks.
            this.OnClick();
        }

        /// <summary>
        /// Called when the command is executed.
        /// </summary>
        protected override void OnClick()
        {
            // When the command cannot execute, no event is raised, no command runs and focus is
            // not touched.
            if (this.CanEffectivelyExecute)
            {
                // Execute
                var e = new RoutedEventArgs(ClickEvent, this);
                // Click handlers run before the command. A handler that marks the event handled
                // suppresses the command.
                this.RaiseEvent(e);
                if (!e.Handled)
                    e.Handled = CommandHelper.Invoke(this.Command, this.CommandParameter, CommandOperation.Execute);
                // Focus is adjusted after the event and command, whether or not either one handled
                // the click.
                this.FocusIfSelfFocusBehavior();
            }
        }

        /// <summary>
        /// Returns <see langword="class" /> specific <see cref="AutomationPeer" /> implementation for
        /// Avalonia Automation Peer infrastructure.
        /// </summary>
        /// <returns>An instance of <see cref="BarSplitButtonAutomationPeer" />.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new BarSplitButtonAutomationPeer(this);
        }

        /// <summary>
        /// Gets or sets the margin for the popup indicator.
        /// </summary>
        public Thickness PopupIndicatorMargin
        {
            get => this.GetValue(PopupIndicatorMarginProperty);
            set => this.SetValue(PopupIndicatorMarginProperty, value);
        }

        /// <summary>
        /// Called to update all properties that depend on whether the button is effectively enabled or not.
        /// </summary>
        protected override void UpdateEnabledProperties()
        {
            // With no command the button always counts as executable.
            if (this.Command != null)
                this.CanEffectivelyExecute = CommandHelper.CanExecute(this.Command, this.CommandParameter);
            else
                this.CanEffectivelyExecute = true;

            // Without a dedicated popup-opening command, the popup follows the main command, so a
            // command that cannot execute also blocks the popup. Both commands receive the same
            // CommandParameter.
            if (this.PopupOpeningCommand != null)
                this.CanEffectivelyOpenPopup = CommandHelper.CanExecute(this.PopupOpeningCommand, this.CommandParameter);
            else
                this.CanEffectivelyOpenPopup = this.CanEffectivelyExecute;
        }
    }
}
