/*
 * Base for serialized references that store only a docking window's Guid. Serialize takes the Guid
 * from a DockingWindow. Deserialize always throws. The descriptor list adds UniqueId, which is
 * omitted when the Guid is empty.
 */
using QuaneniaSoftware.UI.Avalonia.Serialization;
using Avalonia;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization
{
	// Represents a serializable reference to a DockingWindow
	public abstract class XmlDockingWindowReference : XmlDockingObject
	{
		// Properties
		[System.Xml.Serialization.XmlAttribute]
		public Guid UniqueId { get; set; }

		internal override void Deserialize(AvaloniaObject obj)
		{
			throw new InvalidOperationException("XmlDockingWindowReference cannot be explicitly deserialized to any object.");
		}

		internal override void Serialize(AvaloniaObject obj)
		{
			if (obj is null)
				throw new ArgumentNullException(nameof(obj));
			// This double negation amounts to "obj is not a DockingWindow", so any other
			// AvaloniaObject is rejected here.
			if (!((obj as DockingWindow) is not null))
				throw new ArgumentException("Object must be of type DockingWindow");
			// The base class serializes first; UniqueId is set only after both checks have passed.
			base.Serialize(obj);

			UniqueId = ((DockingWindow)obj).UniqueId;
		}

		// Methods
		public override IEnumerable<IXmlSerializerProperty> GetSerializerProperties()
		{
			foreach (var property in base.GetSerializerProperties())
				yield return property;
			yield return new XmlSerializerProperty<XmlDockingWindowReference, Guid>(
				x => x.UniqueId,
				x => x.ShouldSerializeUniqueId());
		}
		/// <summary>
		/// Guid.Empty counts as having no id, so the UniqueId attribute is written only after
		/// Serialize has copied a non-empty Guid.
		/// </summary>
		public virtual bool ShouldSerializeUniqueId()
		{
			return (UniqueId != Guid.Empty);
		}

	}
}
