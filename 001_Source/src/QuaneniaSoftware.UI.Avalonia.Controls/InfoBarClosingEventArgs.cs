using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls
{
    /// <summary>
    /// Provides data for the closing event that occurs when an info bar has been closed.
    /// </summary>
    public class InfoBarClosingEventArgs : CancelRoutedEventArgs
    {

        /// <summary>
        /// Set once at construction and exposed read-only, so handlers can cancel the close through
        /// the base arguments but cannot change the reported reason.
        /// </summary>
        private readonly InfoBarCloseReason reason;

        /// <summary>
        /// Initializes a new instance of the InfoBarClosingEventArgs class.
        /// </summary>
        /// <param name="reason">The reason the info bar was closed.</param>
        public InfoBarClosingEventArgs(InfoBarCloseReason reason)
            : base()
        {
            this.reason = reason;
        }

        /// <summary>
        /// Gets the reason the info bar was closed.
        /// </summary>
        public InfoBarCloseReason Reason => this.reason;
    }
}
