using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Styling;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// An overlay host containing a window control.
/// </summary>
[TemplatePart("PART_WindowControl", typeof(WindowControl))]
public class WindowControlOverlayHost : OverlayHost {
	/// <summary>
	/// Stays true until the user moves or resizes a window that is in Normal state.
	/// </summary>
	private bool canAutoCenter = true;
	private bool isArranging;
	private WindowControl? windowControl;

	/// <summary>Identifies the <see cref="WindowControlTheme"/> property.</summary>
	public static readonly StyledProperty<ControlTheme?> WindowControlThemeProperty = AvaloniaProperty.Register<WindowControlOverlayHost, ControlTheme?>(
		nameof(WindowControlTheme),
		defaultValue: null
	);

	/// <summary>
	/// Initializes a new instance of the <see cref="WindowControlOverlayHost"/> class.
	/// </summary>
	public WindowControlOverlayHost() {
	}

	/// <summary>Gets or sets the theme for the inner <see cref="WindowControl"/> object.</summary>
	public ControlTheme? WindowControlTheme {
		get => this.GetValue(WindowControlThemeProperty);
		set => this.SetValue(WindowControlThemeProperty, value);
	}

	/// <summary>Gets the window control.</summary>
	protected WindowControl? WindowControl {
		get => this.windowControl;
		private set {
			var old = this.windowControl;
			this.windowControl = value;
			this.OnWindowControlChanged(old, this.windowControl);
		}
	}

	/// <inheritdoc/>
	protected override Size ArrangeOverride(Size finalSize) {
		// Marks the moves and resizes made by this class, so DisableAutoCenterIfMoved ignores
		// them. The finally block clears the flag even if arrange throws.
		this.isArranging = true;
		try {
			var result = base.ArrangeOverride(finalSize);

			// Auto center dialogs that haven't had their position explicitly set
			if (this.canAutoCenter) {
				if (this.WindowControl is { WindowState: WindowState.Normal } windowControl) {
					if (windowControl.FindAncestorOfType<Canvas>() is { } parentCanvas) {
						// For example, a canvas 800 wide and a window 300 wide gives Left = 250.
						windowControl.Left = (parentCanvas.Bounds.Width - windowControl.Bounds.Width) / 2;
						windowControl.Top = (parentCanvas.Bounds.Height - windowControl.Bounds.Height) / 2;
					}
				}
			}

			// A maximized window control follows the size of the host
			if (this.WindowControl is { WindowState: WindowState.Maximized } maximizedControl && maximizedControl.GetVisualParent() is { } parent) {
				// On every arrange, a maximized window is resized to its parent's current bounds.
				maximizedControl.Width = parent.Bounds.Width;
				maximizedControl.Height = parent.Bounds.Height;
			}

			return result;
		}
		finally {
			this.isArranging = false;
		}
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);
		// Get throws if the template has no PART_WindowControl. The setter also moves the event
		// subscriptions to the new control.
		this.WindowControl = e.NameScope.Get<WindowControl>("PART_WindowControl");
	}

	/// <summary>
	/// Occurs when the window control changes.
	/// </summary>
	/// <param name="oldValue">The old window control.</param>
	/// <param name="newValue">The new window control.</param>
	protected virtual void OnWindowControlChanged(WindowControl? oldValue, WindowControl? newValue) {
		// Handlers come off the old control before going onto the new one, so a re-templated host
		// never listens to both.
		if (oldValue != null) {
			oldValue.SizeChanged -= this.WindowControl_SizeChanged;
			oldValue.StateChanged -= this.WindowControl_StateChanged;
			oldValue.LocationChanged -= this.WindowControl_LocationChanged;
		}
		
		if (newValue != null) {
			newValue.SizeChanged += this.WindowControl_SizeChanged;
			newValue.StateChanged += this.WindowControl_StateChanged;
			newValue.LocationChanged += this.WindowControl_LocationChanged;
		}
	}

	/// <summary>
	/// Anytime the user moves the window explicitly, stop auto centering it.
	/// </summary>
	private void DisableAutoCenterIfMoved() {
		// Changes made during arrange or a state change are not treated as user moves.
		if (this.isArranging)
			return;

		// A move or resize while minimized or maximized does not stop centering.
		if ((this.WindowControl is { } windowControl) && (windowControl.WindowState == WindowState.Normal))
			this.canAutoCenter = false;
	}

	/// <summary>
	/// Handles the <see cref="WindowControl.LocationChanged"/> event.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="e">The event arguments.</param>
	private void WindowControl_LocationChanged(object? sender, RoutedEventArgs e) {
		this.DisableAutoCenterIfMoved();
	}

	/// <summary>
	/// Handles the <see cref="WindowControl.SizeChanged"/> event.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="e">The event arguments.</param>
	private void WindowControl_SizeChanged(object? sender, SizeChangedEventArgs e) {
		this.DisableAutoCenterIfMoved();
	}

	/// <summary>
	/// Handles the <see cref="WindowControl.StateChanged"/> event.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="e">The event arguments.</param>
	private void WindowControl_StateChanged(object? sender, RoutedEventArgs e) {
		if (this.WindowControl is not { } windowControl)
			return;

		// The Left/Top/Width/Height assignments below raise location and size events, which must
		// not disable centering.
		this.isArranging = true;
		try {
			switch (windowControl.WindowState) {
				case WindowState.Minimized:
					// A minimized window is parked at the host's origin.
					windowControl.Left = 0;
					windowControl.Top = 0;
					break;

				case WindowState.Maximized:
					if (windowControl.GetVisualParent() is { } parent) {
						windowControl.Left = 0;
						windowControl.Top = 0;
						windowControl.Width = parent.Bounds.Width;
						windowControl.Height = parent.Bounds.Height;
					}
					break;
			}
		}
		finally {
			this.isArranging = false;
		}
	}
}
