namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using global::Avalonia;
using global::Avalonia.Layout;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Serialization;

/// <summary>
/// Represents the XML representation of a <see cref="SplitContainer"/>.
/// </summary>
[XmlType("SplitContainer")]
public class XmlSplitContainer : XmlDockingObject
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
	/// Gets or sets the docked size of the split.
	/// </summary>
	[XmlIgnore]
	public Size DockedSize { get; set; }

	/// <summary>
	/// Gets or sets the serialized value of the <see cref="DockedSize"/> property.
	/// </summary>
	[XmlAttribute("DockedSize"), EditorBrowsable(EditorBrowsableState.Never)]
	public string DockedSizeSerializable
	{
		get => SizeToString(this.DockedSize);
		set => this.DockedSize = StringToSize(value) ?? default;
	}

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
		((DockedElement)splitContainer).DockedSize = this.DockedSize;
	}

	/// <inheritdoc/>
	internal override void Serialize(AvaloniaObject obj)
	{
		if (obj is not SplitContainer splitContainer)
			throw new ArgumentException("Object must be of type SplitContainer");
		base.Serialize(obj);

		this.Orientation = splitContainer.Orientation;
		this.DockedSize = ((DockedElement)splitContainer).DockedSize;
	}

	/// <inheritdoc/>
	public override IEnumerable<IXmlSerializerProperty> GetSerializerProperties()
	{
		foreach (var property in base.GetSerializerProperties())
			yield return property;
		yield return new XmlSerializerProperty<XmlSplitContainer, List<XmlObjectBase>>(x => x.Children);
		yield return new XmlSerializerProperty<XmlSplitContainer, string>(x => x.DockedSizeSerializable);
		yield return new XmlSerializerProperty<XmlSplitContainer, Orientation>(x => x.Orientation);
	}
}
