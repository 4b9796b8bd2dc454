namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;

using QuaneniaSoftware.UI.Avalonia.Serialization;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.Versioning;
using System.Xml.Serialization;

/// <summary>
/// Represents a workspace in the docking framework.
/// </summary>
[XmlType("Workspace")]
public class XmlWorkspace : XmlDockingObject {

	XmlObjectBase? content;

	/// <summary>
	/// Gets or sets the workspace content.
	/// </summary>
    [XmlElement("Content")]
	public XmlObjectBase? Content { get => this.content; set => this.content = value; }

	/// <summary>
	/// Gets a sequence of public <see cref="IXmlSerializerProperty"/> objects for the object.
	/// </summary>
	/// <returns>
	/// An <see cref="IEnumerable{T}"/> of <see cref="IXmlSerializerProperty"/> objects.
	/// </returns>
	public override IEnumerable<IXmlSerializerProperty> GetSerializerProperties() {
		// Inherited properties are yielded first, so Content always follows them in the sequence.
		foreach (var item in base.GetSerializerProperties()) yield return item;
		// Content is the only property this type adds to the inherited set.
		yield return new XmlSerializerProperty<XmlWorkspace, XmlObjectBase?>(x => x.Content, null);
	}
}
