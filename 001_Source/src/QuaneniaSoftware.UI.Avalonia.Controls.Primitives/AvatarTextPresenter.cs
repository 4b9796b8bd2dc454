using System;
using QuaneniaSoftware.Extensions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents a control that displays text for the <see cref="AvatarPresenter"/> control.
/// </summary>
public class AvatarTextPresenter : Control {

	/// <summary>Identifies the <see cref="FontFamily"/> avalonia property.</summary>
	public static readonly StyledProperty<FontFamily> FontFamilyProperty;

	/// <summary>Identifies the <see cref="FontWeight"/> avalonia property.</summary>
	public static readonly StyledProperty<FontWeight> FontWeightProperty;

	/// <summary>Identifies the <see cref="Foreground"/> avalonia property.</summary>
	public static readonly StyledProperty<IBrush?> ForegroundProperty;

	/// <summary>Identifies the <see cref="Text"/> avalonia property.</summary>
	public static readonly StyledProperty<string?> TextProperty;

	/// <summary>
	/// Initializes static members of the <see cref="AvatarTextPresenter"/> class.
	/// </summary>
	static AvatarTextPresenter() {
		FontFamilyProperty = TextElement.FontFamilyProperty.AddOwner<AvatarTextPresenter>();
		TextProperty = AvaloniaProperty.Register<AvatarTextPresenter, string?>(nameof(Text));
		ForegroundProperty = TextElement.ForegroundProperty.AddOwner<AvatarTextPresenter>();
		FontWeightProperty = TextElement.FontWeightProperty.AddOwner<AvatarTextPresenter>();
		// These properties only trigger a redraw; text changes never alter the measured size.
		AffectsRender<AvatarTextPresenter>(FontFamilyProperty, FontWeightProperty, ForegroundProperty, TextProperty);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="AvatarTextPresenter"/> class.
	/// </summary>
	public AvatarTextPresenter() {
		// Pinned to left-to-right regardless of any inherited flow direction.
		FlowDirection = FlowDirection.LeftToRight;
	}

	/// <summary>
	/// Gets the foreground color of the control.
	/// </summary>
	/// <value>The <see cref="IBrush"/> used to render the foreground color.</value>
	public IBrush? Foreground {
		get => this.GetValue(ForegroundProperty);
		set => this.SetValue(ForegroundProperty, value);
	}

	/// <summary>
	/// Gets the <see cref="FontFamily"/> for text.
	/// </summary>
	/// <value>The <see cref="FontFamily"/> class to use for the avatar text.</value>
	public FontFamily FontFamily {
		get => this.GetValue(FontFamilyProperty);
		set => this.SetValue(FontFamilyProperty, value);
	}

	/// <summary>
	/// Gets the <see cref="FontWeight"/> for text.
	/// </summary>
	/// <value>The <see cref="FontWeight"/> to use for the avatar text.</value>
	public FontWeight FontWeight {
		get => this.GetValue(FontWeightProperty);
		set => this.SetValue(FontWeightProperty, value);
	}

	/// <summary>
	/// Gets or sets the text displayed.
	/// </summary>
	/// <value>A <see cref="string"/> of text to display.</value>
	public string? Text {
		get => this.GetValue(TextProperty);
		set => this.SetValue(TextProperty, value);
	}

	/// <inheritdoc />
	public override void Render(DrawingContext context) {
		base.Render(context);
		var text = this.Text;
		// Null or empty text draws nothing beyond the base rendering.
		if (string.IsNullOrEmpty(text))
			return;

		// The starting size is half the bounds height, but at least 8. For example, a height of 40
		// gives 20.
		var fontSize = Math.Max(8.0, 0.5 * this.Bounds.Height).Round(RoundMode.Normal);
		FormattedText textLayout;
		while (true) {
			var typeface = new Typeface(this.FontFamily, FontStyle.Normal, this.FontWeight, FontStretch.Normal);
			textLayout = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, this.Foreground);
			// The larger of width and height is used so that wide text also shrinks.
			var height = Math.Max(textLayout.Width, textLayout.Height);

			// Account for the diameter of the bounds in font size
			var offset = (0.35 * this.Bounds.Height).Round(RoundMode.Normal);
			if (height + offset <= this.Bounds.Height)
				break;
			// Shrinking stops at 8 even if the text still does not fit, which also ends the loop.
			if (fontSize <= 8)
				break;

			// Continue shrinking the font
			fontSize = (fontSize - 1.0).Round(RoundMode.Normal);
		}
		// Centred in the bounds; text wider than the bounds gets a negative x.
		context.DrawText(textLayout, new Point((this.Bounds.Width - textLayout.Width) / 2.0, (this.Bounds.Height - textLayout.Height) / 2.0));
	}
}
