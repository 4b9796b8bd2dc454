namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	using global::Avalonia.Data;
	using global::Avalonia.Data.Converters;
	using System;
	using System.Globalization;
	using System.IO;

	/// <summary>
	/// Converts from a location path to a location display string.
	/// </summary>
	public class RecentDocumentDisplayLocationConverter : IValueConverter
	{
		/// <summary>
		/// Converts a value.
		/// </summary>
		/// <param name="value">The value produced by the binding source.</param>
		/// <param name="targetType">The type of the target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>The converted value.</returns>
		public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
			// Null and any non-Uri value produce an empty string.
			if (value is Uri uri) {
				try {
					if (uri.IsAbsoluteUri) {
						var scheme = uri.Scheme ?? string.Empty;

						// Only file URIs are turned into local paths. Other schemes fall through
						// to ToString.
						if (scheme.Equals("file", StringComparison.OrdinalIgnoreCase)) {
							var filePath = uri.LocalPath;
							// A null or false parameter shows the containing folder, and a true
							// parameter shows the full path. A parameter that cannot be read as a
							// Boolean throws and falls back to ToString.
							if (!System.Convert.ToBoolean(parameter)) {
								var directoryPath = Path.GetDirectoryName(filePath);
								// A root path has no directory, so the file path itself is shown.
								return !string.IsNullOrEmpty(directoryPath)
									? directoryPath
									: filePath;
							}
							else {
								return filePath;
							}
						}
					}
				}
				catch { }

				// Also reached after any exception above.
				return uri.ToString();
			}

			return string.Empty;
		}

		/// <summary>
		/// Converts a value.
		/// </summary>
		/// <param name="value">The value that is produced by the binding target.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>The converted value.</returns>
		public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
			return new BindingNotification(new NotImplementedException(), BindingErrorType.Error);
		}
	}
}
