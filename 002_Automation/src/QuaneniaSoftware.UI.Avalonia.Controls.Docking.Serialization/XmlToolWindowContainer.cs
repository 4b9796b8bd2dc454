namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using global::Avalonia;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Serialization;

/// <summary>
/// Represents the XML representation of a <see cref="ToolWindowContainer"/>.
/// </summary>
[XmlType("ToolWindowContainer")]
public class XmlToolWindowContainer : XmlDockingObject
{
	/// <summary>
	/// Gets the references to the windows, and the breadcrumbs, in the container.
	/// </summary>
	[XmlElement("ToolWindowReference", typeof(XmlToolWindowReference))]
	[XmlElement("Breadcrumb", typeof(XmlDockingWindowBreadcrumb))]
	public List<XmlObjectBase> Children { get; } = new();

	/// <summary>
	/// Gets or sets the docked size of the container.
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
	/// Gets or sets the unique ID of the selected window.
	/// </summary>
	[XmlAttribute]
	public Guid SelectedWindowUniqueId { get; set; }

	/// <inheritdoc/>
	internal override void Deserialize(AvaloniaObject obj)
	{
		if (obj is not ToolWindowContainer container)
			throw new ArgumentException("Object must be of type ToolWindowContainer");
		base.Deserialize(obj);

		((DockedElement)container).DockedSize = this.DockedSize;
	}

	/// <inheritdoc/>
	internal override void Serialize(AvaloniaObject obj)
	{
		if (obj is not ToolWindowContainer container)
			throw new ArgumentException("Object must be of type ToolWindowContainer");
		base.Serialize(obj);

		this.DockedSize = ((DockedElement)container).DockedSize;
	}

	/// <inheritdoc/>
	public override IEnumerable<IXmlSerializerProperty> GetSerializerProperties()
	{
		foreach (var property in base.GetSerializerProperties())
			yield return property;
		yield return new XmlSerializerProperty<XmlToolWindowContainer, List<XmlObjectBase>>(x => x.Children, x => x.Children.Any());
		yield return new XmlSerializerProperty<XmlToolWindowContainer, string>(x => x.DockedSizeSerializable);
		yield return new XmlSerializerProperty<XmlToolWindowContainer, Guid>(x => x.SelectedWindowUniqueId, x => x.ShouldSerializeSelectedWindowUniqueId());
	}

	/// <summary>
	/// Gets a value indicating whether the <see cref="SelectedWindowUniqueId"/> property should be serialized.
	/// </summary>
	/// <returns><c>true</c> if a window is selected; otherwise, <c>false</c>.</returns>
	public virtual bool ShouldSerializeSelectedWindowUniqueId() => this.SelectedWindowUniqueId != Guid.Empty;
}
