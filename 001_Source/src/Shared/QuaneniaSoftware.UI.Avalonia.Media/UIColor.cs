using System;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Media;

/// <summary>
/// Represents a color held either in the RGB or in the HSL color space, which can be tinted and mixed.
/// </summary>
public struct UIColor
{
	private Color rgb;
	private HslColor hsl;
	private bool isHsl;

	/// <summary>
	/// Initializes a new instance of the <see cref="UIColor"/> structure from an RGB color.
	/// </summary>
	/// <param name="color">The RGB color.</param>
	private UIColor(Color color)
	{
		this.rgb = color;
		this.hsl = default;
		this.isHsl = false;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="UIColor"/> structure from an HSL color.
	/// </summary>
	/// <param name="color">The HSL color.</param>
	private UIColor(HslColor color)
	{
		this.rgb = default;
		this.hsl = color;
		this.isHsl = true;
	}

	/// <summary>
	/// Gets or sets the alpha component, from <c>0</c> to <c>255</c>.
	/// </summary>
	public byte RgbAlpha
	{
		get => this.isHsl ? (byte)Math.Round(this.hsl.A * 255d) : this.rgb.A;
		set
		{
			if (this.isHsl)
				this.hsl = new HslColor(value / 255d, this.hsl.H, this.hsl.S, this.hsl.L);
			else
				this.rgb = Color.FromArgb(value, this.rgb.R, this.rgb.G, this.rgb.B);
		}
	}

	/// <summary>
	/// Returns the color in the HSL color space.
	/// </summary>
	private HslColor ToHsl()
		=> this.isHsl ? this.hsl : this.rgb.ToHsl();

	/// <summary>
	/// Returns the color in the RGB color space.
	/// </summary>
	/// <returns>The <see cref="UIColor"/> in the RGB color space.</returns>
	public UIColor ToRgb()
		=> this.isHsl ? new UIColor(this.hsl.ToRgb()) : this;

	/// <summary>
	/// Returns this color tinted with another: the hue and saturation of <paramref name="tint"/>, with the lightness and alpha of this color.
	/// </summary>
	/// <param name="tint">The tint color.</param>
	/// <returns>The tinted color, in the HSL color space.</returns>
	public UIColor Tint(UIColor tint)
	{
		var source = this.ToHsl();
		var tintHsl = tint.ToHsl();
		return new UIColor(new HslColor(source.A, tintHsl.H, tintHsl.S, source.L));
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
		var from = color1.ToHsl();
		var to = color2.ToHsl();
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
			from.L + (to.L - from.L) * amount));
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
		=> color.isHsl ? color.hsl.ToRgb() : color.rgb;
}
