namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;

using System.Collections.Generic;
using System.Xml.Serialization;
using QuaneniaSoftware.UI.Avalonia.Serialization;

/// <summary>
/// Represents the XML representation of a <see cref="StandardMdiHost"/>.
/// </summary>
[XmlType("StandardMdiHost")]
public class XmlStandardMdiHost : XmlDockingObject
{
	/// <summary>
	/// Gets or sets a value indicating whether the windows of the host were maximized.
	/// </summary>
	[XmlAttribute]
	public bool AreWindowsMaximized { get; set; }

	/// <summary>
	/// Gets the references to the windows of the host.
	/// </summary>
	[XmlElement("ToolWindowReference", typeof(XmlToolWindowReference))]
	[XmlElement("DocumentWindowReference", typeof(XmlDocumentWindowReference))]
	public List<XmlObjectBase> Children { get; } = new();
}
