using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Diagnostics;
using Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a rich tool tip for bar controls, showing a header (with the input gesture), the content and a footer.
/// </summary>
public class ScreenTip : ToolTip
{
	/// <summary>
	/// Identifies the <see cref="Footer"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> FooterProperty =
		AvaloniaProperty.Register<ScreenTip, object?>(nameof(Footer));

	/// <summary>
	/// Identifies the <see cref="Header"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> HeaderProperty =
		AvaloniaProperty.Register<ScreenTip, object?>(nameof(Header));

	/// <summary>
	/// Identifies the <see cref="InputGestureText"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> InputGestureTextProperty =
		AvaloniaProperty.Register<ScreenTip, string?>(nameof(InputGestureText));

	/// <summary>
	/// Initializes a new instance of the <see cref="ScreenTip"/> class.
	/// </summary>
	public ScreenTip()
	{
		((IPopupHostProvider)this).PopupHostChanged += this.OnPopupHostChanged;
	}

	/// <summary>
	/// Gets or sets the footer, shown below a separator.
	/// </summary>
	public object? Footer
	{
		get => this.GetValue(FooterProperty);
		set => this.SetValue(FooterProperty, value);
	}

	/// <summary>
	/// Gets or sets the header, usually the title of the command.
	/// </summary>
	public object? Header
	{
		get => this.GetValue(HeaderProperty);
		set => this.SetValue(HeaderProperty, value);
	}

	/// <summary>
	/// Gets or sets the text of the input gesture, shown beside the header.
	/// </summary>
	public string? InputGestureText
	{
		get => this.GetValue(InputGestureTextProperty);
		set => this.SetValue(InputGestureTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the control the screen tip describes.
	/// </summary>
	internal Control? Target { get; set; }

	/// <summary>
	/// Makes the screen tip the current one of the <see cref="ScreenTipService"/> while it is open, so that a key press hides it.
	/// </summary>
	/// <param name="popupHost">The popup host, or <c>null</c> when the screen tip closes.</param>
	private void OnPopupHostChanged(IPopupHost? popupHost)
	{
		if (popupHost is not null)
			ScreenTipService.Current.UpdateCurrentScreenTip(this, this.Target);
		else if (ScreenTipService.Current.CurrentScreenTip == this)
			ScreenTipService.Current.UpdateCurrentScreenTip();
	}
}
