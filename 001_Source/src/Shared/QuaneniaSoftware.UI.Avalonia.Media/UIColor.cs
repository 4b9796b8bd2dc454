using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Media;

/// <summary>
/// Represents a color that can be tinted and mixed in the HSL color space.
/// </summary>
public struct UIColor
{
	private Color color;

	private UIColor(Color color)
	{
		this.color = color;
	}

	/// <summary>
	/// Gets or sets the alpha component, from <c>0</c> to <c>255</c>.
	/// </summary>
	public byte RgbAlpha
	{
		get => this.color.A;
		set => this.color = Color.FromArgb(value, this.color.R, this.color.G, this.color.B);
	}

	/// <summary>
	/// Returns the color in the RGB color space.
	/// </summary>
	/// <returns>The <see cref="UIColor"/> in the RGB color space.</returns>
	public UIColor ToRgb()
		=> this;

	/// <summary>
	/// Returns this color tinted with another: the hue and saturation of <paramref name="tint"/>, with the lightness and alpha of this color.
	/// </summary>
	/// <param name="tint">The tint color.</param>
	/// <returns>The tinted color.</returns>
	public UIColor Tint(UIColor tint)
	{
		var source = this.color.ToHsl();
		var tintHsl = tint.color.ToHsl();
		return new UIColor(new HslColor(source.A, tintHsl.H, tintHsl.S, source.L).ToRgb());
	}

	/// <summary>
	/// Mixes two colors.
	/// </summary>
	/// <param name="color1">The first color.</param>
	/// <param name="color2">The second color.</param>
	/// <param name="amount">The share of <paramref name="color2"/>, from <c>0</c> (only <paramref name="color1"/>) to <c>1</c> (only <paramref name="color2"/>).</param>
	/// <param name="mode">The color space in which the colors are interpolated.</param>
	/// <returns>The mixed color.</returns>
	public static UIColor FromMix(UIColor color1, UIColor color2, double amount, ColorInterpolationMode mode)
	{
		// ColorInterpolationMode.Hsl
		var from = color1.color.ToHsl();
		var to = color2.color.ToHsl();
		var hueDelta = to.H - from.H;
		if (hueDelta > 180d)
			hueDelta -= 360d;
		else if (hueDelta < -180d)
			hueDelta += 360d;
		var hue = (from.H + hueDelta * amount + 360d) % 360d;
		return new UIColor(new HslColor(
			from.A + (to.A - from.A) * amount,
			hue,
			from.S + (to.S - from.S) * amount,
			from.L + (to.L - from.L) * amount).ToRgb());
	}

	/// <summary>
	/// Converts a <see cref="Color"/> to a <see cref="UIColor"/>.
	/// </summary>
	/// <param name="color">The color.</param>
	public static explicit operator UIColor(Color color)
		=> new(color);

	/// <summary>
	/// Converts a <see cref="UIColor"/> to a <see cref="Color"/>.
	/// </summary>
	/// <param name="color">The color.</param>
	public static explicit operator Color(UIColor color)
		=> color.color;
}
