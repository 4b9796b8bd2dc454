using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Turns a <see cref="Thickness"/> given for a tab strip at the top into the one for the side the tab strip is placed on:
/// its top faces the tab strip and its left is at the start of the strip.
/// </summary>
public class PlacementThicknessConverter : IValueConverter
{
	/// <summary>
	/// Gets or sets the side the tab strip is placed on.
	/// </summary>
	public Dock TabStripPlacement { get; set; } = Dock.Top;

	/// <inheritdoc/>
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
	{
		if (value is not Thickness t)
			return value;

		return this.TabStripPlacement switch
		{
			Dock.Left => new Thickness(t.Top, t.Left, t.Bottom, t.Right),
			Dock.Right => new Thickness(t.Bottom, t.Left, t.Top, t.Right),
			Dock.Bottom => new Thickness(t.Left, t.Bottom, t.Right, t.Top),
			_ => t,
		};
	}

	/// <inheritdoc/>
	public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
		=> new BindingNotification(new NotSupportedException(), BindingErrorType.Error);
}
