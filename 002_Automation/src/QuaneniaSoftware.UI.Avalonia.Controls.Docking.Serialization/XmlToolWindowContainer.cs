namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;

using System.Xml.Serialization;

/// <summary>
/// Represents the XML representation of a <see cref="ToolWindowContainer"/>.
/// </summary>
[XmlType("ToolWindowContainer")]
public class XmlToolWindowContainer : XmlDockingWindowContainer
{
}
