using System;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
    /// <summary>Provides data about a KeyTipOpening event.</summary>
    public class KeyTipOpeningEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// By default the key tip is centred horizontally on the target and vertically on the
        /// target's bottom edge.
        /// </summary>
        private KeyTipHorizontalAlignment horizontalAlignment = KeyTipHorizontalAlignment.KeyTipCenterAtTargetCenter;
        private Double horizontalOffset;
        /// <summary>
        /// Visible by default; a handler sets this to false to hide this key tip.
        /// </summary>
        private Boolean isVisible = true;
        private InputElement placementTarget;
        private KeyTipVerticalAlignment verticalAlignment = KeyTipVerticalAlignment.KeyTipCenterAtTargetBottom;
        private Double verticalOffset;

        /// <summary>Initializes a new instance of the <see cref="KeyTipOpeningEventArgs"/> class.</summary>
        public KeyTipOpeningEventArgs()
        {
            // Presetting the routed event lets these arguments be raised without the caller
            // assigning it; both offsets start at zero.
            RoutedEvent = KeyTipService.KeyTipOpeningEvent;
        }

        /// <summary>Gets or sets the horizontal alignment of key tip relative to placement target.</summary>
        public KeyTipHorizontalAlignment HorizontalAlignment { get => horizontalAlignment; set => horizontalAlignment = value; }

        /// <summary>Gets or sets the horizontal offset to apply to the key tip's location.</summary>
        public Double HorizontalOffset { get => horizontalOffset; set => horizontalOffset = value; }

        /// <summary>Gets or sets whether the key tip is visible.</summary>
        public Boolean IsVisible { get => isVisible; set => isVisible = value; }

        /// <summary>Gets or sets the placement target for key tip.</summary>
        public InputElement PlacementTarget { get => placementTarget; set => placementTarget = value; }

        /// <summary>Gets or sets the vertical alignment of key tip relative to placement target.</summary>
        public KeyTipVerticalAlignment VerticalAlignment { get => verticalAlignment; set => verticalAlignment = value; }

        /// <summary>Gets or sets the vertical offset to apply to the key tip's location.</summary>
        public Double VerticalOffset { get => verticalOffset; set => verticalOffset = value; }
    }
}
