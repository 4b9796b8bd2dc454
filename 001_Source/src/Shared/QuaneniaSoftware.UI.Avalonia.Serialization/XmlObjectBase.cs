using System.Collections.Generic;
using System.Linq;
using Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Serialization;

/// <summary>
/// Serves as the base class of the nodes that an <see cref="XmlSerializerBase{TObject, TRoot}"/> writes to and reads from XML.
/// </summary>
public abstract class XmlObjectBase
{
	/// <summary>
	/// Returns the serialized properties of the node.
	/// </summary>
	/// <returns>The <see cref="IXmlSerializerProperty"/> instances of the node's properties.</returns>
	public virtual IEnumerable<IXmlSerializerProperty> GetSerializerProperties()
		=> Enumerable.Empty<IXmlSerializerProperty>();

	/// <summary>
	/// Converts a point to its serialized text.
	/// </summary>
	/// <param name="point">The point, or <c>null</c>.</param>
	/// <returns>The text, or <c>null</c> if <paramref name="point"/> is <c>null</c>.</returns>
	protected static string? PointToString(Point? point)
		=> point?.ToString();

	/// <summary>
	/// Converts a size to its serialized text.
	/// </summary>
	/// <param name="size">The size.</param>
	/// <returns>The text.</returns>
	protected static string SizeToString(Size size)
		=> size.ToString();

	/// <summary>
	/// Converts serialized text to a point.
	/// </summary>
	/// <param name="value">The text written by <see cref="PointToString"/>, or <c>null</c>.</param>
	/// <returns>The point, or <c>null</c> if <paramref name="value"/> is empty.</returns>
	protected static Point? StringToPoint(string? value)
		=> string.IsNullOrEmpty(value) ? null : Point.Parse(value);

	/// <summary>
	/// Converts serialized text to a size.
	/// </summary>
	/// <param name="value">The text written by <see cref="SizeToString"/>, or <c>null</c>.</param>
	/// <returns>The size, or <c>null</c> if <paramref name="value"/> is empty.</returns>
	protected static Size? StringToSize(string? value)
		=> string.IsNullOrEmpty(value) ? null : Size.Parse(value);
}
