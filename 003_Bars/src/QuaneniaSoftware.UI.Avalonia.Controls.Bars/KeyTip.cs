using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Threading;
using QuaneniaSoftware.UI.Avalonia.Animation;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
    /// <summary>Represents a key tip that displays the access key of an element.</summary>
    [PseudoClasses(":alert")]
    [ToolboxItem(false)]
    public class KeyTip : TemplatedControl
    {
        private CancellationTokenSource alertCancellationTokenSource;

        /// <summary>Identifies the <see cref="KeyTip.Text"/> dependency property.</summary>
        public static readonly StyledProperty<string> TextProperty;

        /// <summary>Initializes static members of the <see cref="KeyTip"/> class.</summary>
        static KeyTip()
        {
            // Text defaults to an empty string rather than null, and the one-way default binding
            // mode means a binding only flows from source into the key tip.
            TextProperty = AvaloniaProperty.Register<KeyTip, string>("Text", string.Empty, false, BindingMode.OneWay, null, null, false);
        }

        /// <summary>Gets the duration of the alert feedback.</summary>
        private static TimeSpan AlertDuration => AnimationSettings.Instance.EmphasizedEnterDuration;

        /// <summary>Gets or sets the text displayed by the key tip.</summary>
        public string Text
        {
            get => GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>Clears the alert feedback state.</summary>
        private void ClearAlertFeedback()
        {
            // Cancelling the current source makes any pending delayed clear drop out, so it cannot
            // act after this clear.
            alertCancellationTokenSource?.Cancel();
            PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":alert", false);
        }

        /// <summary>Performs a visual feedback that the key tips cannot find the pressed access key in the current context.</summary>
        internal async void ShowAlertFeedback()
        {
            var duration = AlertDuration;
            // A zero or negative duration skips the feedback entirely, so :alert is never set.
            if (duration <= TimeSpan.Zero)
                return;

            PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":alert", true);

            var cts = new CancellationTokenSource();
            // Swapping in a new source cancels any earlier pending alert, so only the most recent
            // call's delay ends by clearing :alert.
            Interlocked.Exchange(ref alertCancellationTokenSource, cts)?.Cancel();

            // The token comes from this call's own source, not the field, so a later swap is seen
            // as cancellation here.
            var token = cts.Token;
            await Task.Delay(duration);

            if (token.IsCancellationRequested) return;

            // Clearing is queued on the UI thread, where the pseudo-class is changed.
            Dispatcher.UIThread.Post(ClearAlertFeedback, default(DispatcherPriority));
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return GetType().FullName + "[Text='" + Text + "']";
        }
    }
}
