using System;
using Avalonia.Utilities;

namespace QuaneniaSoftware.Extensions;

/// <summary>
/// Provides extension methods for <see cref="double"/> values.
/// </summary>
public static class DoubleExtensions
{
	/// <summary>
	/// Clamps a value so that it is not negative.
	/// </summary>
	/// <param name="value">The value.</param>
	/// <returns>The value, or zero if it is negative.</returns>
	public static double ClampToNonnegative(this double value)
		=> Math.Max(0d, value);

	/// <summary>
	/// Clamps a value to the range zero to one.
	/// </summary>
	/// <param name="value">The value.</param>
	/// <returns>The clamped value.</returns>
	public static double ClampToPercentage(this double value)
		=> value.ClampToRange(0d, 1d);

	/// <summary>
	/// Clamps a value to a range.
	/// </summary>
	/// <param name="value">The value.</param>
	/// <param name="minimum">The smallest value allowed.</param>
	/// <param name="maximum">The largest value allowed.</param>
	/// <returns>The clamped value.</returns>
	public static double ClampToRange(this double value, double minimum, double maximum)
		=> Math.Max(minimum, Math.Min(maximum, value));

	/// <summary>
	/// Returns whether a value is equal to another within a small tolerance.
	/// </summary>
	/// <param name="value">The value.</param>
	/// <param name="other">The value to compare with.</param>
	/// <returns><c>true</c> if the values are close.</returns>
	public static bool IsCloseTo(this double value, double other)
		=> MathUtilities.AreClose(value, other);

	/// <summary>
	/// Returns whether a value is greater than another by more than a small tolerance.
	/// </summary>
	/// <param name="value">The value.</param>
	/// <param name="other">The value to compare with.</param>
	/// <returns><c>true</c> if the value is greater.</returns>
	public static bool IsGreaterThan(this double value, double other)
		=> MathUtilities.GreaterThan(value, other);

	/// <summary>
	/// Returns whether a value is zero or greater.
	/// </summary>
	/// <param name="value">The value.</param>
	/// <returns><c>true</c> if the value is not negative.</returns>
	public static bool IsNonnegative(this double value)
		=> value >= 0d;

	/// <summary>
	/// Rounds a value to a whole number.
	/// </summary>
	/// <param name="value">The value.</param>
	/// <param name="mode">How midpoint values are rounded.</param>
	/// <returns>The rounded value.</returns>
	public static double Round(this double value, RoundMode mode = RoundMode.Normal)
		=> mode switch
		{
			RoundMode.AwayFromZero => Math.Round(value, MidpointRounding.AwayFromZero),
			RoundMode.RoundToEven => Math.Round(value, MidpointRounding.ToEven),
			_ => Math.Floor(value + 0.5d),
		};
}
