namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;

using System.Xml.Serialization;
using QuaneniaSoftware.UI.Avalonia.Serialization;

/// <summary>
/// Represents the XML representation of a <see cref="TabbedMdiHost"/>.
/// </summary>
[XmlType("TabbedMdiHost")]
public class XmlTabbedMdiHost : XmlDockingObject
{
	/// <summary>
	/// Gets or sets the content of the host: a container or a split of containers.
	/// </summary>
	[XmlElement("Content")]
	public XmlObjectBase? Content { get; set; }
}
