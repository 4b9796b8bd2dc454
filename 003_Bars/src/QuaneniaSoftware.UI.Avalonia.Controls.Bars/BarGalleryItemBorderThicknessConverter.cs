namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using global::Avalonia;
using global::Avalonia.Data;
using global::Avalonia.Data.Converters;
using System;
using System.Globalization;

/// <summary>
/// Converts a <see cref="BarGalleryItemLayoutBehavior"/> into a <see cref="Thickness"/>.
/// </summary>
public class BarGalleryItemBorderThicknessConverter : IValueConverter {
	
	/// <summary>
	/// Converts a value.
	/// </summary>
	/// <param name="value">The value produced by the binding source.</param>
	/// <param name="targetType">The type of the binding target property.</param>
	/// <param name="parameter">The converter parameter to use.</param>
	/// <param name="culture">The culture to use in the converter.</param>
	/// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
	public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
		// Every edge is either one unit wide or omitted.
		var width = 1;

		if (value is BarGalleryItemLayoutBehavior layoutBehavior)
			switch (layoutBehavior) {
				// In a run Start, Inner, …, End, only Start draws a top and only End draws a
				// bottom, so the group shows one outline with no edges between items.
				case BarGalleryItemLayoutBehavior.GroupEnd:
					return new Thickness(width, 0, width, width);
				case BarGalleryItemLayoutBehavior.GroupInner:
					return new Thickness(width, 0, width, 0);
				case BarGalleryItemLayoutBehavior.GroupStart:
					return new Thickness(width, width, width, 0);
			}

		// Default, MenuItem, null and non-enum values all get a uniform one-unit border.
		return new Thickness(width);
	}

	/// <summary>
	/// Converts a value.
	/// </summary>
	/// <param name="value">The value that is produced by the binding target.</param>
	/// <param name="targetType">The type to convert to.</param>
	/// <param name="parameter">The converter parameter to use.</param>
	/// <param name="culture">The culture to use in the converter.</param>
	/// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
	public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
		// A converted-back value is reported as a binding error, so use this converter one way
		// only.
		return new BindingNotification(new NotImplementedException(), BindingErrorType.Error);
	}
}
