using System;
using System.Linq.Expressions;

namespace QuaneniaSoftware.UI.Avalonia.Serialization;

/// <summary>
/// Describes a serialized property of an <see cref="XmlObjectBase"/>, given by a property expression.
/// </summary>
/// <typeparam name="TObject">The type of the node.</typeparam>
/// <typeparam name="TValue">The type of the property.</typeparam>
public class XmlSerializerProperty<TObject, TValue> : IXmlSerializerProperty
{
	/// <summary>
	/// Initializes a new instance of the <see cref="XmlSerializerProperty{TObject, TValue}"/> class.
	/// </summary>
	/// <param name="property">The expression of the property, such as <c>x => x.Content</c>.</param>
	/// <param name="shouldSerialize">Returns whether the property of a node is written, or <c>null</c> to always write it.</param>
	public XmlSerializerProperty(Expression<Func<TObject, TValue>> property, Func<TObject, bool>? shouldSerialize = null)
	{
	}
}
