using System;
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Converts a <see cref="Dock"/> side into an <see cref="Orientation"/>.
/// </summary>
public class DockToOrientationConverter : IValueConverter
{
	/// <summary>
	/// Gets or sets whether the result runs along the side (horizontal for the top and bottom sides) rather than across it.
	/// </summary>
	public bool IsAlongSide { get; set; }

	/// <inheritdoc/>
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
		=> ((value is Dock.Top or Dock.Bottom) == this.IsAlongSide) ? Orientation.Horizontal : Orientation.Vertical;

	/// <inheritdoc/>
	public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
		=> new BindingNotification(new NotSupportedException(), BindingErrorType.Error);
}
