using System;
using System.Globalization;
using Avalonia;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// A <see cref="IValueConverter"/> that passes a value on unless it is a <see cref="Visual"/>, which is converted to <c>null</c>.
/// </summary>
public class NonVisualConverter : IValueConverter
{
	/// <inheritdoc/>
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
		=> value is Visual ? null : value;

	/// <inheritdoc/>
	public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
		=> new BindingNotification(new NotSupportedException(), BindingErrorType.Error);
}
