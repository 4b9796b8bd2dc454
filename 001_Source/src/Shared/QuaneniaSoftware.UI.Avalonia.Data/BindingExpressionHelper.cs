using Avalonia;
using Avalonia.Data;

namespace QuaneniaSoftware.UI.Avalonia.Data;

/// <summary>
/// Evaluates a binding against an item outside of the visual tree.
/// </summary>
public class BindingExpressionHelper
{
	private readonly EvaluationTarget target = new();

	/// <summary>
	/// Returns the value that a binding gives when its data context is the specified item.
	/// </summary>
	/// <typeparam name="T">The type of the value.</typeparam>
	/// <param name="binding">The binding, such as a member path binding.</param>
	/// <param name="source">The item the binding is evaluated against.</param>
	/// <returns>The value, or the default of <typeparamref name="T"/> if the binding gives none of that type.</returns>
	public T? GetBindingValue<T>(IBinding binding, object? source)
	{
		object? value;
		this.target.DataContext = source;
		using (this.target.Bind(EvaluationTarget.ValueProperty, binding))
			value = this.target.GetValue(EvaluationTarget.ValueProperty);
		this.target.DataContext = null;
		return value is T typedValue ? typedValue : default;
	}

	/// <summary>
	/// Represents the element whose property the binding is applied to.
	/// </summary>
	private sealed class EvaluationTarget : StyledElement
	{
		/// <summary>
		/// Identifies the property that receives the binding value.
		/// </summary>
		public static readonly StyledProperty<object?> ValueProperty = AvaloniaProperty.Register<EvaluationTarget, object?>("Value");
	}
}
