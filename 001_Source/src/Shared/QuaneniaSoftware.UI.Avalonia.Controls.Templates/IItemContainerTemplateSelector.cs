using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Templates;

/// <summary>
/// Selects the template that builds the container of an item in an <see cref="ItemsControl"/>.
/// </summary>
public interface IItemContainerTemplateSelector
{
	/// <summary>
	/// Returns the template that builds the container of an item.
	/// </summary>
	/// <param name="item">The item.</param>
	/// <param name="parentItemsControl">The <see cref="ItemsControl"/> the container is built for.</param>
	/// <returns>The template, or <c>null</c> to use the default container.</returns>
	IDataTemplate? SelectTemplate(object? item, ItemsControl parentItemsControl);
}
