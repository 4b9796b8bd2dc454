using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Templates;

/// <summary>
/// Selects the template that presents an item in its container.
/// </summary>
public interface IDataTemplateSelector
{
	/// <summary>
	/// Returns the template that presents an item.
	/// </summary>
	/// <param name="item">The item.</param>
	/// <param name="container">The container of the item.</param>
	/// <returns>The template, or <c>null</c> to keep the container's template.</returns>
	IDataTemplate? SelectTemplate(object? item, Control container);
}
