namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;

using System.Xml.Serialization;

/// <summary>
/// Represents a serializable reference to a <see cref="ToolWindow"/> within a container.
/// </summary>
[XmlType("ToolWindowReference")]
public class XmlToolWindowReference : XmlDockingWindowReference
{
}
