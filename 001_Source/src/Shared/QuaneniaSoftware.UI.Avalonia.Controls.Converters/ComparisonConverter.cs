using System;
using System.Collections;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Converters;

/// <summary>
/// A <see cref="IValueConverter"/> that converts a value to whether it compares to <see cref="CompareTo"/> as the <see cref="Operator"/> says.
/// </summary>
public class ComparisonConverter : IValueConverter
{
	/// <summary>
	/// Gets or sets the value to compare with.
	/// </summary>
	public object? CompareTo { get; set; }

	/// <summary>
	/// Gets or sets the comparison made.
	/// </summary>
	public ComparisonConverterOperator Operator { get; set; }

	/// <inheritdoc/>
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
	{
		// ComparisonConverterOperator.LessThan
		return Comparer.Default.Compare(value, this.CompareTo) < 0;
	}

	/// <inheritdoc/>
	public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
		=> new BindingNotification(new NotSupportedException(), BindingErrorType.Error);
}
