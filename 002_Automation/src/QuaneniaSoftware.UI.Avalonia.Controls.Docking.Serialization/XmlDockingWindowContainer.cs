namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;

using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using QuaneniaSoftware.UI.Avalonia.Serialization;

/// <summary>
/// Serves as the base class of the XML representation of a <see cref="DockingWindowContainerBase"/>.
/// </summary>
public abstract class XmlDockingWindowContainer : XmlDockedElement
{
	/// <summary>
	/// Gets the references to the windows, and the breadcrumbs, in the container.
	/// </summary>
	[XmlElement("ToolWindowReference", typeof(XmlToolWindowReference))]
	[XmlElement("DocumentWindowReference", typeof(XmlDocumentWindowReference))]
	[XmlElement("Breadcrumb", typeof(XmlDockingWindowBreadcrumb))]
	public List<XmlObjectBase> Children { get; } = new();

	/// <summary>
	/// Gets or sets the unique ID of the selected window.
	/// </summary>
	[XmlAttribute]
	public Guid SelectedWindowUniqueId { get; set; }
}
