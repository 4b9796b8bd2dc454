/*
 * Derives new brushes and colors from existing ones: a solid brush from a linear gradient's last
 * stop, and tinted copies of solid or gradient brushes.
 */
using System.Collections.Generic;
using QuaneniaSoftware.UI.Avalonia.Media;
using Avalonia.Media;

namespace QuaneniaSoftware.Internal;

internal abstract class GradientBrushHelper
{
	/// <summary>
	/// Returns the brush itself when it is not a linear gradient, has no stops, or its last stop is
	/// null.
	/// </summary>
	public static IBrush GetEndColorBrush(IBrush brush)
	{
		ILinearGradientBrush linearGradientBrush = brush as ILinearGradientBrush;
		if (linearGradientBrush != null && linearGradientBrush.GradientStops.Count > 0)
		{
			IReadOnlyList<IGradientStop> gradientStops = linearGradientBrush.GradientStops;
			IGradientStop gradientStop = gradientStops[gradientStops.Count - 1];
			if (gradientStop != null)
			{
				return new SolidColorBrush(gradientStop.Color);
			}
		}
		return brush;
	}

	public static IBrush TintBrush(IBrush brush, Color tint, bool blendAlpha)
	{
		if (brush == null)
		{
			return null;
		}
		// The tint is applied to the clone, not to the given brush. A transparent tint or any
		// other brush type returns the clone unchanged.
		IBrush clone = brush.Clone(true);
		if (tint != Colors.Transparent)
		{
			SolidColorBrush solidColorBrush;
			GradientBrush gradientBrush;
			if (!((solidColorBrush = clone as SolidColorBrush) != null))
			{
				if ((gradientBrush = clone as GradientBrush) != null)
				{
					foreach (GradientStop gradientStop in gradientBrush.GradientStops)
					{
						gradientStop.Color = TintColor(gradientStop.Color, tint, blendAlpha);
					}
				}
			}
			else
			{
				solidColorBrush.Color = TintColor(solidColorBrush.Color, tint, blendAlpha);
			}
		}
		return clone;
	}

	public static Color TintColor(Color color, Color tint, bool blendAlpha)
	{
		UIColor uiColor = color.ToUIColor();
		UIColor result = uiColor.Tint((UIColor)tint);
		if (blendAlpha)
		{
			// The tint's alpha sets the mix amount. With color alpha 200, mixed alpha 100 and tint
			// alpha 51 (amount 0.2), the result alpha is 200 − 100 × 0.2 = 180.
			double amount = tint.A / 255.0;
			UIColor mixed = UIColor.FromMix((UIColor)color, result, amount, ColorInterpolationMode.Hsl);
			mixed.RgbAlpha = (byte)(color.A - (color.A - mixed.RgbAlpha) * amount);
			result = (UIColor)mixed.ToRgb();
		}
		return (Color)result;
	}
}
