namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;

using System.Collections.Generic;
using System.Linq.Expressions;
using QuaneniaSoftware.UI.Avalonia.Serialization;

/// <summary>
/// Represents a serializable collection of <see cref="XmlAutoHideTabStrip"/> instances.
/// </summary>
public class XmlAutoHideContainers : XmlObjectBase
{
	/// <summary>
	/// Created once and never replaced. The XML serializer fills a get-only collection by adding to
	/// the instance its getter returns, so this list must never be null.
	/// </summary>
	private readonly List<XmlAutoHideTabStrip> children = new();

	/// <summary>
	/// Gets a collection of child <see cref="XmlAutoHideTabStrip"/> instances.
	/// </summary>
	[System.Xml.Serialization.XmlElement("AutoHideTabStrip")]
	public List<XmlAutoHideTabStrip> Children => this.children;

	/// <summary>
	/// Gets the serializable properties of the object
	/// </summary>
	/// <returns>
	/// The serializable properties of the object.
	/// </returns>
	public override IEnumerable<IXmlSerializerProperty> GetSerializerProperties()
	{
		// Base-class properties are reported before this type's own.
		foreach (var child in base.GetSerializerProperties())
			yield return child;

		yield return new XmlSerializerProperty<XmlAutoHideContainers, List<XmlAutoHideTabStrip>>(
			x => x.Children);
	}
}
