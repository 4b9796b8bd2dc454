namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking
{
    /// <summary>
    /// Provides information about an event that applies to an <see cref="AdvancedTabItem"/> within a <see cref="TabStrip"/>.
    /// </summary>
    public class AdvancedTabItemEventArgs : global::Avalonia.Interactivity.CancelRoutedEventArgs
    {
        /// <summary>
        /// Settable only through an object initializer via the init accessor; the parameterless
        /// constructor otherwise leaves it null.
        /// </summary>
        private readonly AdvancedTabItem tabItem;
    
        /// <summary>
        /// Gets the tab item that is the source of the event.
        /// </summary>
        /// <value>The tab item that is the source of the event.</value>
        public AdvancedTabItem TabItem { get => tabItem; init => tabItem = value; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AdvancedTabItemEventArgs"/> class.
        /// </summary>
        public AdvancedTabItemEventArgs()
        {
        }
    }
}
