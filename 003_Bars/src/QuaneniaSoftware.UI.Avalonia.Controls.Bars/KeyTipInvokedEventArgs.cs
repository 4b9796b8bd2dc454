using System;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
    /// <summary>Provides data about a KeyTipInvoked event.</summary>
    public class KeyTipInvokedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// False by default, so focus is not restored unless a handler sets it.
        /// </summary>
        private Boolean canRestoreFocus;
        private Action popScopeAction;
        private InputElement targetScope;

        /// <summary>Initializes a new instance of the <see cref="KeyTipInvokedEventArgs"/> class.</summary>
        public KeyTipInvokedEventArgs()
        {
            // Presetting the routed event lets these arguments be raised without the caller
            // assigning it.
            RoutedEvent = KeyTipService.KeyTipInvokedEvent;
        }

        /// <summary>Gets or sets whether focus can be restored to the invoking element when a key tip scope pop-up closes.</summary>
        public Boolean CanRestoreFocus { get => canRestoreFocus; set => canRestoreFocus = value; }

        /// <summary>Gets or sets the action that pops the current key tip scope.</summary>
        public Action PopScopeAction { get => popScopeAction; set => popScopeAction = value; }

        /// <summary>Gets or sets the reference to scoping UI element for traversal of key tips.</summary>
        public InputElement TargetScope { get => targetScope; set => targetScope = value; }
    }
}
