/*
 * Describes a docking site's saved layout: its auto-hide containers, main content, dock hosts,
 * document windows, tool windows, a serialization format and a version. GetSerializerProperties
 * takes the base class's descriptors and adds one for each of these members. Each descriptor pairs
 * a getter with an optional predicate. The list predicates skip empty lists, and Version is left
 * out while it keeps its default of 1. The three lists are get-only and start empty, so a reader
 * fills them rather than replacing them.
 */
using QuaneniaSoftware.UI.Avalonia.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Serialization;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization
{
	// Represents the serialized layout of a docking site that can be persisted to a storage medium
	[XmlType("DockSiteLayout")]
	public class XmlDockSiteLayout : XmlObjectBase
	{
		// Constructors
		public XmlDockSiteLayout()
		{
		}

		// Properties
		[XmlElement("AutoHideContainers")]
		public XmlAutoHideContainers AutoHideContainers { get; set; }
		[XmlElement("Content")]
		public XmlObjectBase Content { get; set; }
		public List<XmlDockHost> DockHosts { get; } = new List<XmlDockHost>();

		/// <summary>
		/// Returns false for an empty list, so no DockHosts element is written; XmlSerializer also
		/// picks up this ShouldSerialize{Name} pattern by itself.
		/// </summary>
		public virtual bool ShouldSerializeDockHosts()
		{
			return DockHosts.Any();
		}
		public List<XmlDocumentWindow> DocumentWindows { get; } = new List<XmlDocumentWindow>();
		/// <summary>
		/// Base descriptors come first, then this class's members; the three lists and Version
		/// carry a predicate that can drop them from output.
		/// </summary>
		public override IEnumerable<IXmlSerializerProperty> GetSerializerProperties()
		{
			foreach (var property in base.GetSerializerProperties())
				yield return property;
			yield return new XmlSerializerProperty<XmlDockSiteLayout, XmlAutoHideContainers>(
				x => x.AutoHideContainers);
			yield return new XmlSerializerProperty<XmlDockSiteLayout, XmlObjectBase>(
				x => x.Content);
			yield return new XmlSerializerProperty<XmlDockSiteLayout, List<XmlDockHost>>(
				x => x.DockHosts,
				x => x.ShouldSerializeDockHosts());
			yield return new XmlSerializerProperty<XmlDockSiteLayout, List<XmlDocumentWindow>>(
				x => x.DocumentWindows,
				x => x.ShouldSerializeDocumentWindows());
			yield return new XmlSerializerProperty<XmlDockSiteLayout, DockSiteSerializationBehavior>(
				x => x.SerializationFormat);
			yield return new XmlSerializerProperty<XmlDockSiteLayout, List<XmlToolWindow>>(
				x => x.ToolWindows,
				x => x.ShouldSerializeToolWindows());
			yield return new XmlSerializerProperty<XmlDockSiteLayout, int>(
				x => x.Version,
				x => x.ShouldSerializeVersion());
		}
		public virtual bool ShouldSerializeDocumentWindows()
		{
			return DocumentWindows.Any();
		}
		[XmlAttribute]
		public DockSiteSerializationBehavior SerializationFormat { get; set; }
		public List<XmlToolWindow> ToolWindows { get; } = new List<XmlToolWindow>();

		public virtual bool ShouldSerializeToolWindows()
		{
			return ToolWindows.Any();
		}
		[XmlAttribute]
		public int Version { get; set; } = 1;

		/// <summary>
		/// Version 2 returns true and is written; a Version of 1 or less returns false and is left
		/// out, and on reading the initializer gives 1 again.
		/// </summary>
		public virtual bool ShouldSerializeVersion()
		{
			return (Version > 1);
		}
	}
}
