using System;
using System.Globalization;
using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Converters;

/// <summary>
/// A <see cref="IValueConverter"/> that converts an icon (a <see cref="WindowIcon"/>, a <see cref="Bitmap"/>, an <see cref="IImage"/>,
/// or any value with an <see cref="IDataTemplate"/> passed as the converter parameter) to a <see cref="WindowIcon"/>.
/// </summary>
public class WindowIconConverter : IValueConverter
{
	/// <summary>
	/// The size, in pixels, at which an icon that is not a bitmap is rendered.
	/// </summary>
	private const int RenderSize = 32;

	/// <inheritdoc/>
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
	{
		// A WindowIcon is returned as is and a Bitmap is wrapped directly; only other values are
		// rendered.
		switch (value)
		{
			case null:
				return null;
			case WindowIcon windowIcon:
				return windowIcon;
			case Bitmap bitmap:
				return new WindowIcon(bitmap);
		}

		// A template passed as the parameter wins over treating the value as an IImage. Any other
		// value without a template gives no icon.
		Control? content = parameter is IDataTemplate template
			? template.Build(value)
			: value is IImage image ? new Image { Source = image } : null;
		if (content == null)
			return null;

		// Render the icon content into a bitmap
		var bounds = new Rect(0, 0, RenderSize, RenderSize);
		content.DataContext = value;
		// Layout must run before Render, or the control has no size and draws nothing.
		content.Measure(bounds.Size);
		content.Arrange(bounds);
		using var renderTarget = new RenderTargetBitmap(new PixelSize(RenderSize, RenderSize));
		renderTarget.Render(content);
		var stream = new MemoryStream();
		renderTarget.Save(stream);
		// Rewind so WindowIcon reads the saved image from the start.
		stream.Position = 0;
		return new WindowIcon(stream);
	}

	/// <inheritdoc/>
	public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
		=> new BindingNotification(new NotSupportedException(), BindingErrorType.Error);
}
