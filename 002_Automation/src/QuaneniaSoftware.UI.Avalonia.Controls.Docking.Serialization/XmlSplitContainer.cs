namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;

using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using global::Avalonia;
using global::Avalonia.Layout;
using QuaneniaSoftware.UI.Avalonia.Serialization;

/// <summary>
/// Represents the XML representation of a <see cref="SplitContainer"/>.
/// </summary>
[XmlType("SplitContainer")]
public class XmlSplitContainer : XmlDockedElement
{
	/// <summary>
	/// Gets the panes of the split, in order.
	/// </summary>
	[XmlElement("SplitContainer", typeof(XmlSplitContainer))]
	[XmlElement("ToolWindowContainer", typeof(XmlToolWindowContainer))]
	[XmlElement("TabbedMdiContainer", typeof(XmlTabbedMdiContainer))]
	[XmlElement("Workspace", typeof(XmlWorkspace))]
	public List<XmlObjectBase> Children { get; } = new();

	/// <summary>
	/// Gets or sets the orientation of the split.
	/// </summary>
	[XmlAttribute]
	public Orientation Orientation { get; set; }

	/// <inheritdoc/>
	internal override void Deserialize(AvaloniaObject obj)
	{
		if (obj is not SplitContainer splitContainer)
			throw new ArgumentException("Object must be of type SplitContainer");
		base.Deserialize(obj);

		splitContainer.Orientation = this.Orientation;
	}

	/// <inheritdoc/>
	internal override void Serialize(AvaloniaObject obj)
	{
		if (obj is not SplitContainer splitContainer)
			throw new ArgumentException("Object must be of type SplitContainer");
		base.Serialize(obj);

		this.Orientation = splitContainer.Orientation;
	}
}
