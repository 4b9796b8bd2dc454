using Avalonia.Layout;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents an element that lays out its content along an orientation.
/// </summary>
/// <remarks>
/// Along the orientation a size is called its extent, across it its ascent (see <see cref="OrientedElementExtensions"/>).
/// </remarks>
public interface IOrientedElement
{
	/// <summary>
	/// Gets the orientation along which the element lays out.
	/// </summary>
	Orientation Orientation { get; }
}
