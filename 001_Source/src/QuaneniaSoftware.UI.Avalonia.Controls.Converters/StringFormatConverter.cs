using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia.Data.Converters;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Converters;

/// <summary>
/// A <see cref="IMultiValueConverter"/> that formats its second and following values with its first value, a composite format string
/// (e.g. the "+N" text of an <see cref="AvatarGroup"/> from <see cref="AvatarGroup.OverflowStringFormat"/> and <see cref="AvatarGroup.OverflowedItemCount"/>).
/// </summary>
internal class StringFormatConverter : IMultiValueConverter
{
	/// <inheritdoc/>
	public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
		=> values.Count > 0 && values[0] is string format
			? string.Format(culture, format, values.Skip(1).ToArray())
			: null;
}
