namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;

using System.Xml.Serialization;

/// <summary>
/// Represents a serializable reference to a <see cref="DocumentWindow"/> within a container.
/// </summary>
[XmlType("DocumentWindowReference")]
public class XmlDocumentWindowReference : XmlDockingWindowReference
{
}
