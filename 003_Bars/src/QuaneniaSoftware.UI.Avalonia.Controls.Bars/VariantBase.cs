using Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a variant (size or set).
/// </summary>
public abstract class VariantBase : AvaloniaObject, IVariant {
	
}
