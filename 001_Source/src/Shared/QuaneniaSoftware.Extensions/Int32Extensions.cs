namespace QuaneniaSoftware.Extensions;

/// <summary>
/// Provides extension methods for <see cref="int"/> values.
/// </summary>
public static class Int32Extensions
{
	/// <summary>
	/// Returns whether a value is greater than zero.
	/// </summary>
	/// <param name="value">The value.</param>
	/// <returns><c>true</c> if the value is positive.</returns>
	public static bool IsPositive(this int value)
		=> value > 0;
}
