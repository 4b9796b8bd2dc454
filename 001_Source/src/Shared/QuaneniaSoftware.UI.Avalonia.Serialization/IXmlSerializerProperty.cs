namespace QuaneniaSoftware.UI.Avalonia.Serialization;

/// <summary>
/// Describes a serialized property of an <see cref="XmlObjectBase"/>.
/// </summary>
public interface IXmlSerializerProperty
{
	/// <summary>
	/// Gets the property name.
	/// </summary>
	string Name { get; }

	/// <summary>
	/// Returns whether the property of a node has a value to write.
	/// </summary>
	/// <param name="obj">The node.</param>
	/// <returns><c>true</c> if the property is written; otherwise, <c>false</c>.</returns>
	bool ShouldSerialize(object obj);
}
