using System;

namespace QuaneniaSoftware.UI.Avalonia.Serialization;

/// <summary>
/// Provides data for the events raised when an item has been serialized to, or deserialized from, an <see cref="XmlObjectBase"/> node.
/// </summary>
public class ItemSerializationEventArgs : EventArgs
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ItemSerializationEventArgs"/> class.
	/// </summary>
	/// <param name="item">The item.</param>
	/// <param name="node">The node.</param>
	public ItemSerializationEventArgs(object item, XmlObjectBase node)
	{
		this.Item = item;
		this.Node = node;
	}

	/// <summary>
	/// Gets the item.
	/// </summary>
	public object Item { get; }

	/// <summary>
	/// Gets the node.
	/// </summary>
	public XmlObjectBase Node { get; }
}
