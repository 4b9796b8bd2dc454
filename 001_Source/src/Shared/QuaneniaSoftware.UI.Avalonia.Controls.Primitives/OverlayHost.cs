using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents content shown over the whole content of a <see cref="TopLevel"/> by <see cref="WindowOverlayManager"/>,
/// such as a dialog or a backstage; it keeps keyboard focus within itself while shown.
/// </summary>
public class OverlayHost : ContentControl
{
	static OverlayHost()
	{
		FocusableProperty.OverrideDefaultValue<OverlayHost>(true);
		KeyboardNavigation.TabNavigationProperty.OverrideDefaultValue<OverlayHost>(KeyboardNavigationMode.Cycle);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="OverlayHost"/> class.
	/// </summary>
	public OverlayHost()
	{
		this.AddHandler(PointerPressedEvent, this.OnPreviewPointerPressed, RoutingStrategies.Tunnel);
	}

	/// <inheritdoc/>
	protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
	{
		base.OnAttachedToVisualTree(e);

		if (!this.IsKeyboardFocusWithin)
			this.Focus();
	}

	/// <inheritdoc/>
	protected override void OnKeyDown(KeyEventArgs e)
	{
		// Tab from the overlay itself goes into its content, not to the window beneath
		if ((e.Key == Key.Tab) && this.IsFocused && (this.GetFirstTabStopVisualDescendant() is { } element))
		{
			element.Focus(NavigationMethod.Tab);
			e.Handled = true;
		}

		base.OnKeyDown(e);
	}

	/// <summary>
	/// Called when a pointer is pressed anywhere within the overlay, before the element under the pointer handles it.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The event data.</param>
	protected virtual void OnPreviewPointerPressed(object? sender, PointerPressedEventArgs e)
	{
		// Keep keyboard focus within the overlay
		if (!this.IsKeyboardFocusWithin)
			this.Focus(NavigationMethod.Pointer);
	}
}
