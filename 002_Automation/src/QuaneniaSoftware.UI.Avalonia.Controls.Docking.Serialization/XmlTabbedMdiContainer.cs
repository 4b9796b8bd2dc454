namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;

using System.Xml.Serialization;

/// <summary>
/// Represents the XML representation of a <see cref="TabbedMdiContainer"/>.
/// </summary>
[XmlType("TabbedMdiContainer")]
public class XmlTabbedMdiContainer : XmlDockingWindowContainer
{
}
