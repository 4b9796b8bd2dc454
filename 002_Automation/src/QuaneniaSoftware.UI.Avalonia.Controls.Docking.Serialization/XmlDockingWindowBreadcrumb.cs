namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;

using System;
using System.ComponentModel;
using System.Xml.Serialization;
using global::Avalonia;

/// <summary>
/// Represents the XML representation of the place a closed or moved window left in a container.
/// </summary>
[XmlType("Breadcrumb")]
public class XmlDockingWindowBreadcrumb : XmlDockingObject
{
	/// <summary>
	/// Gets or sets the size of the container when the window was docked in it.
	/// </summary>
	[XmlIgnore]
	public Size ContainerDockedSize { get; set; }

	/// <summary>
	/// Gets or sets the serialized value of the <see cref="ContainerDockedSize"/> property.
	/// </summary>
	[XmlAttribute("ContainerDockedSize"), EditorBrowsable(EditorBrowsableState.Never)]
	public string ContainerDockedSizeSerializable
	{
		get => SizeToString(this.ContainerDockedSize);
		set => this.ContainerDockedSize = StringToSize(value) ?? default;
	}

	/// <summary>
	/// Gets or sets the unique ID of the window.
	/// </summary>
	[XmlAttribute]
	public Guid UniqueId { get; set; }

	/// <inheritdoc/>
	internal override void Deserialize(AvaloniaObject obj)
	{
		if (obj is not WindowBreadcrumb breadcrumb)
			throw new ArgumentException("Object must be of type WindowBreadcrumb");
		base.Deserialize(obj);

		breadcrumb.UniqueId = this.UniqueId;
		breadcrumb.ContainerDockedSize = this.ContainerDockedSize;
	}

	/// <inheritdoc/>
	internal override void Serialize(AvaloniaObject obj)
	{
		if (obj is not WindowBreadcrumb breadcrumb)
			throw new ArgumentException("Object must be of type WindowBreadcrumb");
		base.Serialize(obj);

		this.UniqueId = breadcrumb.UniqueId;
		this.ContainerDockedSize = breadcrumb.ContainerDockedSize;
	}
}
