namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

using global::Avalonia;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Media;

/// <summary>
/// Represents the shape that shows where dragged windows would dock.
/// </summary>
public class DockPreview : TemplatedControl
{
	/// <summary>
	/// Identifies the <see cref="Geometry"/> styled property.
	/// </summary>
	public static readonly StyledProperty<Geometry?> GeometryProperty = AvaloniaProperty.Register<DockPreview, Geometry?>(nameof(Geometry));

	/// <summary>
	/// Gets or sets the shape of the preview.
	/// </summary>
	public Geometry? Geometry
	{
		get => this.GetValue(GeometryProperty);
		set => this.SetValue(GeometryProperty, value);
	}
}
