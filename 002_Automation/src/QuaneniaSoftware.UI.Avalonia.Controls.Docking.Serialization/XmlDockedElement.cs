namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;

using System;
using System.ComponentModel;
using System.Xml.Serialization;
using global::Avalonia;
using QuaneniaSoftware.Internal;

/// <summary>
/// Serves as the base class of the XML representation of an element that takes part in the sizing of a split.
/// </summary>
public abstract class XmlDockedElement : XmlDockingObject
{
	/// <summary>
	/// Gets or sets the docked size of the element.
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

	/// <inheritdoc/>
	internal override void Deserialize(AvaloniaObject obj)
	{
		if (obj is not DockedElement element)
			throw new ArgumentException("Object must be a docked element");
		base.Deserialize(obj);

		element.DockedSize = this.DockedSize;
	}

	/// <inheritdoc/>
	internal override void Serialize(AvaloniaObject obj)
	{
		if (obj is not DockedElement element)
			throw new ArgumentException("Object must be a docked element");
		base.Serialize(obj);

		this.DockedSize = element.DockedSize;
	}
}
