using System;
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Converters;

/// <summary>
/// A <see cref="IValueConverter"/> that converts a <see cref="MessageBoxResult"/> or the Tag of a <see cref="Button"/> within a <see cref="UserPromptControl"/> control to button text.
/// </summary>
public class UserPromptUIButtonTextConverter : IValueConverter {
	/// <inheritdoc/>
	public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
		MessageBoxResult result;
		if (value is MessageBoxResult mbResult)
			result = mbResult;
		else if (value is Button button)
			result = UserPromptControl.GetButtonResult(button);
		else {
			var tagValueString = (value != null) ? value.ToString() : null;
			// Text naming no result is shown as is, and null fails to parse so null is returned.
			// Numeric text parses even without a matching defined value.
			if (!Enum.TryParse(tagValueString, out result))
				return tagValueString!;
		}

		return result.ToUIButtonText();
	}

	/// <inheritdoc/>
	public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
		// One-way only; this reports a binding error instead of throwing.
		return new BindingNotification(new NotImplementedException(), BindingErrorType.Error);
	}
}
