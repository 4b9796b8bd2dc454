namespace QuaneniaSoftware.UI.Avalonia.Controls.Converters;

/// <summary>
/// Specifies the comparison that a <see cref="ComparisonConverter"/> makes.
/// </summary>
public enum ComparisonConverterOperator
{
	/// <summary>
	/// The value is less than <see cref="ComparisonConverter.CompareTo"/>.
	/// </summary>
	LessThan,
}
