using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;

namespace QuaneniaSoftware.UI.Avalonia.Serialization;

/// <summary>
/// Serves as the base class of a serializer that saves an object as a tree of <see cref="XmlObjectBase"/> nodes in XML and applies such a tree to an object.
/// </summary>
/// <typeparam name="TObject">The type of the serialized object.</typeparam>
/// <typeparam name="TRoot">The type of the root node.</typeparam>
public abstract class XmlSerializerBase<TObject, TRoot>
	where TRoot : XmlObjectBase
{
	private readonly List<Type> types = new();
	private XmlSerializer? serializer;

	/// <summary>
	/// Initializes a new instance of the <see cref="XmlSerializerBase{TObject, TRoot}"/> class.
	/// </summary>
	/// <param name="root">The root node to apply, or <c>null</c>.</param>
	protected XmlSerializerBase(TRoot? root)
		=> this.RootNode = root;

	/// <summary>
	/// Occurs when an item has been deserialized from a node.
	/// </summary>
	public event EventHandler<ItemSerializationEventArgs>? ObjectDeserialized;

	/// <summary>
	/// Occurs when an item has been serialized to a node.
	/// </summary>
	public event EventHandler<ItemSerializationEventArgs>? ObjectSerialized;

	/// <summary>
	/// Gets the root node last created, loaded or passed to the constructor.
	/// </summary>
	public TRoot? RootNode { get; private set; }

	/// <summary>
	/// Applies the <see cref="RootNode"/> to an object.
	/// </summary>
	/// <param name="obj">The object.</param>
	public abstract void ApplyTo(TObject obj);

	/// <summary>
	/// Creates the root node that represents an object.
	/// </summary>
	/// <param name="obj">The object.</param>
	/// <returns>The root node.</returns>
	public abstract TRoot? CreateRootNodeFor(TObject obj);

	/// <summary>
	/// Reads a root node from XML and applies it to an object.
	/// </summary>
	/// <param name="xml">The XML written by <see cref="SaveToString"/>.</param>
	/// <param name="obj">The object.</param>
	public void LoadFromString(string xml, TObject obj)
	{
		using (var reader = new StringReader(xml))
			this.RootNode = (TRoot?)this.GetSerializer().Deserialize(reader);
		this.ApplyTo(obj);
	}

	/// <summary>
	/// Creates the root node of an object and writes it as XML.
	/// </summary>
	/// <param name="obj">The object.</param>
	/// <returns>The XML.</returns>
	public string SaveToString(TObject obj)
	{
		this.RootNode = this.CreateRootNodeFor(obj);
		using var writer = new StringWriter(CultureInfo.InvariantCulture);
		this.GetSerializer().Serialize(writer, this.RootNode);
		return writer.ToString();
	}

	/// <summary>
	/// Raises the <see cref="ObjectDeserialized"/> event.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected void RaiseObjectDeserialized(ItemSerializationEventArgs e)
		=> this.ObjectDeserialized?.Invoke(this, e);

	/// <summary>
	/// Raises the <see cref="ObjectSerialized"/> event.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected void RaiseObjectSerialized(ItemSerializationEventArgs e)
		=> this.ObjectSerialized?.Invoke(this, e);

	/// <summary>
	/// Registers a node type that may stand where a property declares a base node type.
	/// </summary>
	/// <typeparam name="T">The node type.</typeparam>
	protected void RegisterType<T>()
		where T : XmlObjectBase
	{
		this.types.Add(typeof(T));
		this.serializer = null;
	}

	/// <summary>
	/// Returns the <see cref="XmlSerializer"/> of the root node type and the registered node types.
	/// </summary>
	private XmlSerializer GetSerializer()
		=> this.serializer ??= new XmlSerializer(typeof(TRoot), this.types.ToArray());
}
