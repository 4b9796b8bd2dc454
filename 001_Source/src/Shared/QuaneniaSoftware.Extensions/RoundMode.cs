namespace QuaneniaSoftware.Extensions;

/// <summary>
/// Specifies how a value is rounded to a whole number.
/// </summary>
public enum RoundMode
{
	/// <summary>Midpoint values are rounded up, towards positive infinity.</summary>
	Normal,

	/// <summary>Midpoint values are rounded away from zero.</summary>
	AwayFromZero,

	/// <summary>Midpoint values are rounded to the nearest even number.</summary>
	RoundToEven,
}
