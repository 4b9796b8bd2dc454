namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

using global::Avalonia.Controls.Primitives;

/// <summary>
/// Represents the translucent shape that shows where a window dragged out of its place would float.
/// </summary>
public class FloatPreview : TemplatedControl
{
}
