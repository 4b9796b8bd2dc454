using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Marks a control whose empty key tip text is generated from its label.
/// </summary>
public interface ISupportsCoerceKeyTipText
{
}

/// <summary>
/// Marks a control whose empty label is generated from its command or key.
/// </summary>
public interface ISupportsCoerceLabel
{
}

/// <summary>
/// Represents a control whose key tip leads directly into a nested key tip scope.
/// </summary>
public interface IHasNestedKeyTipElements
{
	/// <summary>
	/// Returns the element whose descendants provide the nested key tips.
	/// </summary>
	/// <returns>The nested key tip scope, or <c>null</c> if there is none.</returns>
	InputElement? GetNestedKeyTipScope();
}
