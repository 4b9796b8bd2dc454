using System;
using Avalonia;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Data.Core;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;

namespace QuaneniaSoftware.UI.Avalonia;

/// <summary>
/// Provides extension methods for binding properties in code.
/// </summary>
public static class BindingExtensions
{
	/// <summary>
	/// Binds a property of an object to a property of a source object.
	/// </summary>
	/// <param name="target">The object whose property is bound.</param>
	/// <param name="targetProperty">The bound property.</param>
	/// <param name="source">The source object.</param>
	/// <param name="sourceProperty">The source property.</param>
	/// <param name="mode">The binding mode.</param>
	/// <param name="converter">The converter of the values, or <c>null</c>.</param>
	/// <param name="converterParameter">The parameter passed to the converter.</param>
	/// <returns>An object that removes the binding when disposed.</returns>
	public static IDisposable BindToProperty(this AvaloniaObject target, AvaloniaProperty targetProperty, object? source, AvaloniaProperty sourceProperty,
		BindingMode mode = BindingMode.Default, IValueConverter? converter = null, object? converterParameter = null)
	{
		var path = new CompiledBindingPathBuilder()
			.Property(sourceProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
			.Build();

		var binding = new CompiledBindingExtension(path)
		{
			Source = source,
			Mode = mode,
			Converter = converter,
			ConverterParameter = converterParameter,
		};

		return target.Bind(targetProperty, binding);
	}
}
