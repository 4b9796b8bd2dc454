namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;

using System.Collections.Generic;
using System.Linq.Expressions;
using global::Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Serialization;

/// <summary>
/// Represents a serializable collection of <see cref="XmlToolWindowContainer"/> instances.
/// </summary>
[System.Xml.Serialization.XmlType("AutoHideTabStrip")]
public class XmlAutoHideTabStrip : XmlObjectBase
{
	/// <summary>
	/// Created once and never replaced, because deserialized ToolWindowContainer elements are added
	/// to the list returned by Children.
	/// </summary>
	private readonly List<XmlToolWindowContainer> children = new();
	/// <summary>
	/// Keeps Right when the Placement attribute is absent from the XML, since only attributes that
	/// are present get assigned.
	/// </summary>
	private Dock placement = Dock.Right;

	/// <summary>
	/// Gets a collection of child <see cref="XmlToolWindowContainer"/> instances.
	/// </summary>
	[System.Xml.Serialization.XmlElement("ToolWindowContainer")]
	public List<XmlToolWindowContainer> Children => this.children;

	/// <summary>
	/// Gets the serializable properties of the object
	/// </summary>
	/// <returns>
	/// The serializable properties of the object.
	/// </returns>
	public override IEnumerable<IXmlSerializerProperty> GetSerializerProperties()
	{
		// Base-class properties come first, then Children, then Placement.
		foreach (var child in base.GetSerializerProperties())
			yield return child;

		yield return new XmlSerializerProperty<XmlAutoHideTabStrip, List<XmlToolWindowContainer>>(
			x => x.Children);

		yield return new XmlSerializerProperty<XmlAutoHideTabStrip, Dock>(
			x => x.Placement);
	}

	/// <summary>
	/// Gets or sets the <see cref="Dock"/> placement of the <see cref="XmlAutoHideTabStrip"/>.
	/// </summary>
	/// <value>The default value is <see cref="Dock.Right"/>.</value>
	[System.Xml.Serialization.XmlAttribute]
	public Dock Placement
	{
		get => this.placement;
		set => this.placement = value;
	}
}
