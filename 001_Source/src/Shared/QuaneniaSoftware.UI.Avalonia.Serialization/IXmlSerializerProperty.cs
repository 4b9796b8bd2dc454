namespace QuaneniaSoftware.UI.Avalonia.Serialization;

/// <summary>
/// Describes a serialized property of an <see cref="XmlObjectBase"/>.
/// </summary>
public interface IXmlSerializerProperty
{
}
