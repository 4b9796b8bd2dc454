using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Metadata;
using Avalonia.Threading;
using System;
using System.Threading.Tasks;

namespace QuaneniaSoftware.UI.Avalonia.Controls
{
    /// <summary>
    /// Displays a message box that can contain text, buttons, and symbols that inform and instruct.
    /// </summary>
    public abstract class MessageBox
    {
        /// <summary>
        /// Wrapping lets long messages flow over several lines inside the width bound passed to
        /// WithAutoSize in Show; the margin applies on the right side only.
        /// </summary>
        private static TextBlock GetMessageBoxContentTextBlock(string text) =>
            new TextBlock
            {
                Text = text,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 10, 0),
            };

        /// <summary>
        /// Gets or sets the callback that is invoked on each <see cref="UserPromptBuilder"/> before a message box is shown.
        /// </summary>
        private static Action<UserPromptBuilder> GlobalBuilderConfigureCallback { get; set; } = _ => { };

        /// <summary>
        /// Registers a callback that enables you to configure a <see cref="UserPromptBuilder"/> before a <see cref="MessageBox"/> is shown.
        /// This can be used to style all message boxes in the same location. It is particularly useful where you may have more than one module (plug-in) running in
        /// the same window that shows message boxes.
        /// </summary>
        /// <param name="callback">The callback to invoke before a prompt is shown.</param>
        /// <remarks>
        /// The callback delegate must take a <see cref="UserPromptBuilder"/> parameter.
        /// </remarks>
        public static void RegisterGlobalBuilderConfigureCallback(Action<UserPromptBuilder> callback) => GlobalBuilderConfigureCallback += callback;

        /// <summary>
        /// Displays a message box that has a message, title bar caption, button, and icon; and that accepts a default message box result and returns a result.
        /// </summary>
        /// <param name="messageBoxText">A <see cref="string"/> that specifies the text to display.</param>
        /// <param name="caption">A <see cref="string"/> that specifies the title bar caption to display.</param>
        /// <param name="button">A <see cref="MessageBoxButtons"/> value that specifies which button or buttons to display.</param>
        /// <param name="image">A <see cref="MessageBoxImage"/> value that specifies the icon to display.</param>
        /// <param name="defaultResult">A <see cref="MessageBoxResult"/> value that specifies the default result of the message box.</param>
        /// <param name="configure">A callback that can configure the <see cref="MessageBox"/> after initialization.</param>
        /// <returns>A <see cref="MessageBoxResult"/> value that specifies which message box button is clicked by the user.</returns>
        public static Task<MessageBoxResult> Show(string messageBoxText, string? caption = null, MessageBoxButtons button = MessageBoxButtons.OK, MessageBoxImage image = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None, Action<UserPromptBuilder>? configure = null) =>
            Show(null, messageBoxText, caption, button, image, defaultResult, configure);

        /// <summary>
        /// Displays a message box that has a message, title bar caption, button, and icon; and that accepts a default message box result and returns a result.
        /// </summary>
        /// <param name="owner">The owner window that will own the message box when it is shown.</param>
        /// <param name="messageBoxText">A <see cref="string"/> that specifies the text to display.</param>
        /// <param name="caption">A <see cref="string"/> that specifies the title bar caption to display.</param>
        /// <param name="button">A <see cref="MessageBoxButtons"/> value that specifies which button or buttons to display.</param>
        /// <param name="image">A <see cref="MessageBoxImage"/> value that specifies the icon to display.</param>
        /// <param name="defaultResult">A <see cref="MessageBoxResult"/> value that specifies the default result of the message box.</param>
        /// <param name="configure">A callback that can configure the <see cref="MessageBox"/> after initialization.</param>
        /// <returns>A <see cref="MessageBoxResult"/> value that specifies which message box button is clicked by the user.</returns>
        public static async Task<MessageBoxResult> Show(TopLevel? owner, string messageBoxText, string? caption = null, MessageBoxButtons button = MessageBoxButtons.OK, MessageBoxImage image = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None, Action<UserPromptBuilder>? configure = null)
        {
            var builder = UserPromptBuilder.Configure();
            // The callback defaults to a no-op, so it is never null here. Registered callbacks are
            // combined with +=, so they all run in registration order, and registering one twice
            // runs it twice. They run before the explicit With calls below, so those calls are
            // applied after anything the global callbacks set.
            GlobalBuilderConfigureCallback.Invoke(builder);

            // The per-call configure callback is handed to AfterInitialize rather than invoked
            // here, so it runs at the builder's post-initialization step and not before the global
            // callbacks.
            return await builder
                .AfterInitialize(configure)
                .WithOwner(owner)
                .WithTitle(caption)
                .WithStatusIcon(image)
                .WithContent(GetMessageBoxContentTextBlock(messageBoxText))
                .WithStandardButtons(button)
                .WithDefaultResult(defaultResult)
                .WithAutoSize(true, 400)
                .Show();
        }
    }
}
