using System;
using System.Collections.Generic;
using System.Linq;
using QuaneniaSoftware.UI.Avalonia.Input;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// An overlay host containing a user prompt control.
/// </summary>
public class UserPromptOverlayHost : WindowControlOverlayHost {
	private readonly UserPromptControl userPromptControl;

	/// <summary>Identifies the <see cref="HasTitleBar"/> property.</summary>
	public static readonly StyledProperty<bool?> HasTitleBarProperty = AvaloniaProperty.Register<UserPromptOverlayHost, bool?>(
		nameof(HasTitleBar),
		coerce: (o, x) => {
			// A null HasTitleBar becomes true exactly when Title is non-empty. For example, a
			// Title of "" gives false. An explicit true or false is kept.
			if (o is UserPromptOverlayHost host && (x is not true) && (x is not false))
				return !string.IsNullOrEmpty(host.Title);
			return x;
		}
	);

	/// <summary>Identifies the <see cref="Title"/> property.</summary>
	public static readonly StyledProperty<string?> TitleProperty = AvaloniaProperty.Register<UserPromptOverlayHost, string?>(
		nameof(Title),
		defaultValue: null
	);

	/// <summary>Identifies the <see cref="UserPromptControl"/> property.</summary>
	public static readonly DirectProperty<UserPromptOverlayHost, UserPromptControl> UserPromptControlProperty = AvaloniaProperty.RegisterDirect<UserPromptOverlayHost, UserPromptControl>(
		nameof(UserPromptControl),
		getter: x => x.UserPromptControl
	);

	static UserPromptOverlayHost() {
		// HasTitleBar is derived from Title, so every Title change coerces it again.
		TitleProperty.Changed.AddClassHandler<UserPromptOverlayHost>((x, _) => x.CoerceValue(HasTitleBarProperty));
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="UserPromptOverlayHost"/> class.
	/// </summary>
	public UserPromptOverlayHost(UserPromptControl userPromptControl, string? title = null) {
		this.userPromptControl = userPromptControl ?? throw new ArgumentNullException(nameof(userPromptControl));
		this.Title = title;
		// Setting a null Title over the null default raises no change, so coercion is forced here
		// to cover that case.
		this.CoerceValue(HasTitleBarProperty);
	}

	/// <summary>Gets or sets whether the overlay host has a title bar.</summary>
	public bool? HasTitleBar {
		get => this.GetValue(HasTitleBarProperty);
		set => this.SetValue(HasTitleBarProperty, value);
	}

	/// <summary>Gets or sets the title.</summary>
	public string? Title {
		get => this.GetValue(TitleProperty);
		set => this.SetValue(TitleProperty, value);
	}

	/// <summary>Gets the user prompt control.</summary>
	public UserPromptControl UserPromptControl => this.userPromptControl;

	/// <summary>Gets the window control.</summary>
	internal WindowControl? WindowControlInternal => this.WindowControl;

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);
		// The window's close ability mirrors IsCloseAllowed as it is when the template is applied.
		if (this.WindowControl is { } windowControl)
			windowControl.CanClose = this.UserPromptControl.IsCloseAllowed;
		// While hosted here, the prompt's own corner radius, border and shadow are turned off.
		this.UserPromptControl.CornerRadius = new CornerRadius(0);
		this.UserPromptControl.BorderThickness = new Thickness(0);
		this.UserPromptControl.IsShadowEnabled = false;
	}

	/// <inheritdoc/>
	protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e) {
		base.OnAttachedToVisualTree(e);
		this.UserPromptControl.DetectAndFocusDefaultButton();
	}

	/// <inheritdoc/>
	protected override void OnKeyDown(KeyEventArgs e) {
		bool isHandled = false;

		PlatformHotkeyConfiguration? hotKeys = Application.Current?.PlatformSettings?.HotkeyConfiguration;
		// Any of the platform's Copy gestures counts. With no hotkey configuration, copying never
		// triggers.
		bool IsCopyEvent(List<KeyGesture>? gestures) => gestures != null && gestures.Any(g => g.Matches(e));

		// The copy gesture is checked before the key switch and takes precedence over it.
		if (IsCopyEvent(hotKeys?.Copy)) {
			this.UserPromptControl.CopyToClipboard(this.Title);
			isHandled = true;
		} else {
			switch (e.Key) {
				case Key.Escape:
					// Escape is marked handled even when closing is not allowed.
					this.TryClose();
					isHandled = true;
					break;

				case Key.F1:
					if (this.UserPromptControl.HelpCommand is { } command)
						command.Execute(this.UserPromptControl.HelpCommandParameter);
					// F1 is consumed even when there is no HelpCommand.
					isHandled = true;
					break;
			}
		}

		// Keys not handled above go on to the base class.
		if (isHandled)
			e.Handled = true;
		else
			base.OnKeyDown(e);
	}

	/// <inheritdoc/>
	protected override void OnPreviewPointerPressed(object? sender, PointerPressedEventArgs e) {
		// Alert the control anytime the mouse is pressed
		base.OnPreviewPointerPressed(sender, e);

		// Allow dragging by the prompt's header when there is no title bar
		if (!e.Handled && (this.HasTitleBar == false) && (this.WindowControl is { } windowControl) && (this.UserPromptControl is { } control) && e.IsPointerOver(control)) {
			// Dragging starts only over descendants that carry one of these automation ids.
			var automationIds = new[] { "HeaderArea", "StatusImage" };
			if (control.GetVisualDescendants().Any(
					x => automationIds.Contains(x.GetValue(AutomationProperties.AutomationIdProperty)) && e.IsPointerOver(x)
				)) {
				e.Handled = true;
				windowControl.DragMove(e);
			}
		}
	}

	/// <inheritdoc/>
	protected override void OnWindowControlChanged(WindowControl? oldValue, WindowControl? newValue) {
		base.OnWindowControlChanged(oldValue, newValue);

		// The old window is unsubscribed first, so a re-templated host does not close twice.
		if (oldValue != null)
			oldValue.Closed -= this.WindowControl_Closed;

		if (newValue != null)
			newValue.Closed += this.WindowControl_Closed;
	}

	/// <summary>
	/// Closes the prompt with a user result.
	/// </summary>
	private void Close() {
		// A null CloseResult closes the prompt with the default MessageBoxResult.
		this.UserPromptControl.Result = this.UserPromptControl.CloseResult.GetValueOrDefault();
	}
	
	/// <summary>
	/// Attempts to close the overlay host.
	/// </summary>
	private void TryClose() {
		// When closing is not allowed, both Escape and the window's Closed event do nothing.
		if (this.UserPromptControl.IsCloseAllowed)
			this.Close();
	}

	/// <summary>
	/// Handles the <see cref="WindowControl"/> object's <see cref="WindowControl.Closed"/> event.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">An <see cref="RoutedEventArgs"/> that contains the event data.</param>
	private void WindowControl_Closed(object? sender, RoutedEventArgs e) {
		this.TryClose();
	}
}
