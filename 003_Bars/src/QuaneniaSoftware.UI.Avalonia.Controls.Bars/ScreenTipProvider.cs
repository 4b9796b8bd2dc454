using Avalonia;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Builds the <see cref="ScreenTip"/> of bar controls from their tool tip, header, footer, label and input gesture.
/// </summary>
public class ScreenTipProvider
{
	/// <summary>
	/// Creates a <see cref="ScreenTip"/> for an object.
	/// </summary>
	/// <param name="obj">The object whose tool tip is coerced.</param>
	/// <param name="tipValue">The tool tip value set on the object, used as the content of the screen tip.</param>
	/// <returns>The screen tip, or <c>null</c> if there is nothing to show.</returns>
	public virtual ScreenTip? CreateScreenTipUsingContent(AvaloniaObject obj, object? tipValue)
	{
		var header = ScreenTipService.GetScreenTipHeader(obj)
			?? BarControlService.GetTitle(obj)
			?? BarControlService.CoerceTitleFromLabel(obj);
		var footer = ScreenTipService.GetScreenTipFooter(obj);
		var inputGestureText = BarControlService.GetIsInputGestureTextVisible(obj)
			? BarControlService.Current.InputGestureDisplayStringProvider.GetDisplayString(BarControlService.GetInputGesture(obj))
			: null;

		if ((header is null) && (footer is null) && (tipValue is null) && string.IsNullOrEmpty(inputGestureText))
			return null;

		return new ScreenTip()
		{
			Content = tipValue,
			Footer = footer,
			Header = header,
			InputGestureText = inputGestureText,
			Target = obj as Control,
		};
	}

	/// <summary>
	/// Returns whether a tool tip should be shown for an object.
	/// </summary>
	/// <param name="obj">The object whose tool tip is coerced.</param>
	/// <param name="value">The coerced tool tip value.</param>
	/// <returns>
	/// <c>false</c> if there is no tool tip, or if it only repeats the label the object shows; otherwise, <c>true</c>.
	/// </returns>
	public virtual bool IsToolTipEnabled(AvaloniaObject obj, object? value)
	{
		if (value is null)
			return false;

		if ((value is ScreenTip screenTip) && (screenTip.Content is null) && (screenTip.Footer is null) && string.IsNullOrEmpty(screenTip.InputGestureText)
			&& BarControlService.GetIsLabelVisible(obj) && (screenTip.Header is string header) && (header == BarControlService.CoerceTitleFromLabel(obj)))
			return false;

		return true;
	}
}
