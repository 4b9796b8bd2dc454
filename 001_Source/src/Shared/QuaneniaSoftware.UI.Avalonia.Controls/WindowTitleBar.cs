using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Platform;
using QuaneniaSoftware.UI.Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a title bar that drives the <see cref="Window"/> it is in: dragging it moves the window, double-clicking it
/// maximizes or restores the window, and its caption buttons change the window's state or close it.
/// </summary>
/// <remarks>
/// When the title bar is part of the window's own template, the window handles the title bar's pointer input itself.
/// </remarks>
public class WindowTitleBar : ChromedTitleBar
{
	/// <summary>
	/// Identifies the <see cref="CanConfigureWindowClientArea"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> CanConfigureWindowClientAreaProperty =
		AvaloniaProperty.Register<WindowTitleBar, bool>(nameof(CanConfigureWindowClientArea), true);

	/// <summary>
	/// Initializes a new instance of the <see cref="WindowTitleBar"/> class.
	/// </summary>
	public WindowTitleBar()
	{
		this.CloseCommand = new DelegateCommand<object?>(_ => this.ParentWindow?.Close());
	}

	/// <summary>
	/// Gets or sets whether the title bar may extend the window's client area over the system title bar, to take its place.
	/// </summary>
	public bool CanConfigureWindowClientArea
	{
		get => this.GetValue(CanConfigureWindowClientAreaProperty);
		set => this.SetValue(CanConfigureWindowClientAreaProperty, value);
	}

	/// <inheritdoc/>
	internal override AvaloniaObject? Host => this.ParentWindow;

	/// <inheritdoc/>
	internal override StyledProperty<WindowState>? HostWindowStateProperty => Window.WindowStateProperty;

	private Window? ParentWindow => TopLevel.GetTopLevel(this) as Window;

	/// <inheritdoc/>
	protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
	{
		base.OnAttachedToVisualTree(e);

		if (this.CanConfigureWindowClientArea && (this.ParentWindow is { } window) && (window.SystemDecorations != SystemDecorations.None))
		{
			window.ExtendClientAreaToDecorationsHint = true;
			window.ExtendClientAreaChromeHints = ExtendClientAreaChromeHints.NoChrome;
		}
	}

	/// <inheritdoc/>
	protected override void OnPointerPressed(PointerPressedEventArgs e)
	{
		base.OnPointerPressed(e);

		if (e.Handled || (this.ParentWindow is not { } window) || (this.TemplatedParent == window) || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
			return;

		if (e.ClickCount == 2)
		{
			if (window.WindowState == WindowState.Maximized)
			{
				if (this.IsRestoreButtonAllowed)
					window.WindowState = WindowState.Normal;
			}
			else if (this.IsMaximizeButtonAllowed && window.CanResize)
			{
				window.WindowState = WindowState.Maximized;
			}
		}
		else
		{
			window.BeginMoveDrag(e);
		}

		e.Handled = true;
	}
}
