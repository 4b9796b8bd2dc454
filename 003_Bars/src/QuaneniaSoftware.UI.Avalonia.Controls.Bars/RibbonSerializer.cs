/*
 * Converts a ribbon's user-facing state (layout mode, minimized flag, quick access toolbar label,
 * location and mode settings, plus the quick access toolbar's items) to and from a small XML
 * document rooted at a Ribbon element. Serialize walks writeRibbonSerialization, which writes a
 * Properties block from GetSerializedRibbonProperties and then a QuickAccessToolBarItems block of
 * item keys. Deserialize loads the XML into an XDocument and dispatches each known child element
 * to SetSerializedRibbonProperty or to a routine that clears and refills the toolbar by key.
 * RibbonSerializerOptions flags gate every part on both sides. The property names written and the
 * names matched on reading must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Avalonia;
using Avalonia.Controls;
using System.Xml;
using System.Xml.Linq;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Serializes or deserializes a <see cref="Ribbon" /> object.
/// </summary>
public class RibbonSerializer {
	
	/// <summary>
	/// CloseInput makes disposing this reader also dispose the StringReader. A null xml string
	/// fails in the StringReader constructor with ArgumentNullException.
	/// </summary>
	private static System.Xml.XmlReader ribbonXmlToReader(string xml) {
		return XmlReader.Create(new System.IO.StringReader(xml), createRibbonXmlReaderSettings());
	}
	
	private static System.Xml.XmlReaderSettings createRibbonXmlReaderSettings() {
		return new XmlReaderSettings {
				CloseInput = true,
				IgnoreComments = true,
				IgnoreProcessingInstructions = true,
				IgnoreWhitespace = true
			};
	}
	
	private static System.Xml.XmlWriter createRibbonXmlWriter(System.Text.StringBuilder sb) {
		return XmlWriter.Create(sb, createRibbonXmlWriterSettings());
	}
	
	/// <summary>
	/// Because OmitXmlDeclaration is set, the WriteStartDocument call in Serialize emits no XML
	/// declaration. Nested elements are indented with one tab per level.
	/// </summary>
	private static System.Xml.XmlWriterSettings createRibbonXmlWriterSettings() {
		return new XmlWriterSettings {
				OmitXmlDeclaration = true,
				Indent = true,
				IndentChars = "\t"
			};
	}

	/// <summary>
	/// Children are handled in document order, and any element other than Properties or
	/// QuickAccessToolBarItems is ignored. The Version attribute on the root is not read here.
	/// </summary>
	private void deserializeRibbonElement(System.Xml.Linq.XElement element, Ribbon ribbon, RibbonSerializerOptions options) {
		foreach (var childNode in element.Elements()) {
			switch (childNode.Name.LocalName) {
				case "Properties":
					this.deserializeRibbonProperties(childNode, ribbon, options);
					break;
				case "QuickAccessToolBarItems":
					this.deserializeRibbonQuickAccessToolBarItems(childNode, ribbon, options);
					break;
			}
		}
	}

	private void deserializeRibbonProperties(XElement element, Ribbon ribbon, RibbonSerializerOptions options) {
		foreach (var propertyElement in element.Elements()) {
			this.deserializeRibbonProperty(propertyElement, ribbon, options);
		}
	}

	private void deserializeRibbonProperty(XElement element, Ribbon ribbon, RibbonSerializerOptions options) {
		// Only leaf elements carry a value. An element with children is skipped, so its text is
		// never passed to SetSerializedRibbonProperty.
		if (element.HasElements) return;

		var name = element.Name.LocalName;
		var value = element.Value;
		this.SetSerializedRibbonProperty(ribbon, name, value, options);
	}

	private void deserializeRibbonQuickAccessToolBarItems(System.Xml.Linq.XElement element, Ribbon ribbon, RibbonSerializerOptions options) {
		// The toolbar is left untouched when this option is off, even though the XML holds items.
		if (!options.HasFlag(RibbonSerializerOptions.QuickAccessToolBarItems)) return;
		if (ribbon.QuickAccessToolBar == null) throw new InvalidOperationException("Unable to restore Quick Access ToolBar items because the 'Ribbon.QuickAccessToolBar' is undefined.");

		// Existing items are removed before the saved keys are added, so the result mirrors the
		// saved list rather than merging with it. If the collection can't be cleared, the method
		// throws before anything is added.
		var success = tryClearQuickAccessToolBarItems(ribbon.QuickAccessToolBar);
		if (!success) throw new InvalidOperationException("Unable to restore Quick Access ToolBar items because the current collection of items could not be cleared. Ensure the 'RibbonQuickAccessToolBar.ItemsSource' supports modification and/or remove the 'RibbonSerializerOptions.QuickAccessToolBarItems' option when deserializing.");

		// Each child is tried on its own, and the bool result is dropped. A key that can't be
		// resolved or an UnsupportedItem element is skipped silently, and the rest are still
		// restored.
		foreach (var childNode in element.Elements()) {
			deserializeRibbonQuickAccessToolBarItem(childNode, ribbon);
		}
	}

	private static bool deserializeRibbonQuickAccessToolBarItem(XElement element, Ribbon ribbon) {
		if (element.Name.LocalName == "Key") {
			var key = element.Value;
			if (string.IsNullOrEmpty(key)) return false;
			return deserializeRibbonQuickAccessToolBarItemKey(key, ribbon);
		}

		return false;
	}

	private static bool deserializeRibbonQuickAccessToolBarItemKey(string key, Ribbon ribbon) {
		if (string.IsNullOrEmpty(key)) return false;
		// TryAddElement decides whether the key maps to an element. A toolbar that has gone null
		// yields false instead of throwing.
		return ribbon.QuickAccessToolBar?.TryAddElement(key) ?? false;
	}

	private static bool tryClearQuickAccessToolBarItems(RibbonQuickAccessToolBar quickAccessToolBar) {
		return quickAccessToolBar.TryClearItems();
	}
	
	/// <summary>
	/// The Properties element is opened lazily on the first entry, so an empty or null sequence
	/// writes nothing. An entry whose value is null or empty still opens the element, but adds no
	/// child to it.
	/// </summary>
	private static void writeRibbonProperties(System.Xml.XmlWriter writer, IEnumerable<KeyValuePair<string, string>> properties) {
		if (properties != null) {
			var hasProperties = false;

			foreach (var property in properties) {
				if (!hasProperties) {
					writer.WriteStartElement("Properties");
					hasProperties = true;
				}

				writeRibbonProperty(writer, property.Key, property.Value);
			}

			if (hasProperties) writer.WriteEndElement();
		}
	}

	/// <summary>
	/// Each property becomes an element named after the property, with the value as its text, for
	/// example LayoutMode holding its enum name. The name must be a valid XML element name.
	/// </summary>
	private static void writeRibbonProperty(XmlWriter writer, string name, string value) {
		if (string.IsNullOrEmpty(value)) return;

		writer.WriteStartElement(name);
		writer.WriteString(value);
		writer.WriteEndElement();
	}
	
	/// <summary>
	/// Items with a key round-trip as Key elements. Items without one are written as
	/// UnsupportedItem, using their ToString text or their type name, so they are recorded but
	/// never restored on load.
	/// </summary>
	private void writeRibbonQuickAccessToolBarItem(System.Xml.XmlWriter writer, Ribbon ribbon, object item, RibbonSerializerOptions options) {
		if (item == null) return;

		var key = GetQuickAccessToolBarItemKey(ribbon, item);
		if (!string.IsNullOrEmpty(key)) {
			writer.WriteStartElement("Key");
			writer.WriteString(key);
			writer.WriteEndElement();
		}
		else {
			writer.WriteStartElement("UnsupportedItem");
			writer.WriteString(item.ToString() ?? item.GetType().ToString());
			writer.WriteEndElement();
		}
	}
	
	private void writeRibbonQuickAccessToolBarItems(System.Xml.XmlWriter writer, Ribbon ribbon, RibbonSerializerOptions options) {
		if (!options.HasFlag(RibbonSerializerOptions.QuickAccessToolBarItems)) return;
		if (ribbon.QuickAccessToolBar == null) return;

		var hasItems = false;
		
		// Null entries are skipped before the wrapper element is opened. A toolbar whose items are
		// all null therefore writes no QuickAccessToolBarItems element at all.
		using var enumerator = ribbon.QuickAccessToolBar.Items.GetEnumerator();
		while (enumerator.MoveNext()) {
			var item = enumerator.Current;
			if (item == null) continue;
			
			if (!hasItems) {
				writer.WriteStartElement("QuickAccessToolBarItems");
				hasItems = true;
			}
			
			writeRibbonQuickAccessToolBarItem(writer, ribbon, item, options);
		}

		if (!hasItems) return;
		writer.WriteEndElement();
	}

	private void writeRibbonSerialization(System.Xml.XmlWriter writer, Ribbon ribbon, RibbonSerializerOptions options) {
		writer.WriteStartElement("Ribbon");
		// The version attribute is always the literal "1".
		writer.WriteAttributeString("Version", 1.ToString());

		this.writeSerializedRibbonProperties(writer, ribbon, options);
		this.writeRibbonQuickAccessToolBarItems(writer, ribbon, options);

		writer.WriteEndElement();
	}

	private void writeSerializedRibbonProperties(XmlWriter writer, Ribbon ribbon, RibbonSerializerOptions options) {
		writeRibbonProperties(writer, this.GetSerializedRibbonProperties(ribbon, options));
	}
	
	/// <summary>
	/// Deserializes the specified XML back into a ribbon object.
	/// </summary>
	/// <param name="ribbon">The target ribbon object to deserialize into.</param>
	/// <param name="xml">The XML to deserialize from.</param>
	public void Deserialize(Ribbon ribbon, string xml) {
		this.Deserialize(ribbon, xml, RibbonSerializerOptions.All);
	}

	/// <summary>
	/// Deserializes the specified XML back into a ribbon object using the specified <see cref="RibbonSerializerOptions" />.
	/// </summary>
	/// <param name="ribbon">The target ribbon object to deserialize into.</param>
	/// <param name="xml">The XML to deserialize from.</param>
	/// <param name="options">The <see cref="RibbonSerializerOptions" /> to use when restoring the ribbon.</param>
	public void Deserialize(Ribbon ribbon, string xml, RibbonSerializerOptions options) {
		if (ribbon == null) throw new ArgumentNullException(nameof(ribbon));
		// With no option flags set, the XML is not parsed at all, so even malformed input returns
		// without error.
		if (options == RibbonSerializerOptions.None) return;

		using (var reader = ribbonXmlToReader(xml)) {
			var doc = XDocument.Load(reader);
			// Nothing is applied unless the root element's local name is Ribbon. Any other root is
			// ignored without an exception.
			if (doc?.Root?.Name.LocalName == "Ribbon") this.deserializeRibbonElement(doc.Root, ribbon, options);
		}
	}

	/// <summary>
	/// Gets the quick access toolbar item key.
	/// </summary>
	/// <param name="ribbon">The ribbon instance on which to operate.</param>
	/// <param name="item">The item for which to get a key.</param>
	/// <returns>A <see cref="System.String" />.</returns>
	protected virtual string? GetQuickAccessToolBarItemKey(Ribbon ribbon, object item) {
		// Any AvaloniaObject gets its key from BarControlService and returns it even when that key
		// is null. The resolver and container lookups below apply only to plain data items.
		if (item is AvaloniaObject avaloniaObject) return BarControlService.GetKey(avaloniaObject);

		var key = BarKeyedObjectResolver.GetObjectKey(item);
		if (key is not null) return key;

		// A data item that the resolver can't map is looked up through its generated container.
		// That only works while the item is still in the toolbar's Items and has a realized
		// container, and null is returned otherwise.
		if (ribbon.QuickAccessToolBar?.Items.Contains(item) != true) return null;
		var container = ribbon.QuickAccessToolBar.ContainerFromItem(item);
		if (container == null) return null;

		return BarControlService.GetKey((Control) container);
	}

	/// <summary>
	/// Gets the properties that should be serialized.
	/// </summary>
	/// <param name="ribbon">The ribbon instance on which to operate.</param>
	/// <param name="options">The <see cref="RibbonSerializerOptions" /> to use when serializing the ribbon.</param>
	protected virtual IEnumerable<KeyValuePair<string, string>> GetSerializedRibbonProperties(Ribbon ribbon, RibbonSerializerOptions options) {
		// This is an iterator, so options are tested only as the caller enumerates. Entries come
		// in a fixed order. Each name comes from nameof and must match a case label in
		// SetSerializedRibbonProperty to round-trip.
		if (options.HasFlag(RibbonSerializerOptions.LayoutMode))
			yield return new KeyValuePair<string, string>(nameof(Ribbon.LayoutMode), ribbon.LayoutMode.ToString());
		
		if (options.HasFlag(RibbonSerializerOptions.MinimizedState))
			yield return new KeyValuePair<string, string>(nameof(Ribbon.IsMinimized), System.Xml.XmlConvert.ToString(ribbon.IsMinimized));
		
		if (options.HasFlag(RibbonSerializerOptions.QuickAccessToolBarAllowLabels))
			yield return new KeyValuePair<string, string>(nameof(Ribbon.AllowLabelsOnQuickAccessToolBar), System.Xml.XmlConvert.ToString(ribbon.AllowLabelsOnQuickAccessToolBar));

		if (options.HasFlag(RibbonSerializerOptions.QuickAccessToolBarLocation))
			yield return new KeyValuePair<string, string>(nameof(Ribbon.QuickAccessToolBarLocation), ribbon.QuickAccessToolBarLocation.ToString());

		if (options.HasFlag(RibbonSerializerOptions.QuickAccessToolBarMode))
			yield return new KeyValuePair<string, string>(nameof(Ribbon.QuickAccessToolBarMode), ribbon.QuickAccessToolBarMode.ToString());
	}
	
	/// <summary>
	/// Serializes the specified ribbon to XML.
	/// </summary>
	/// <param name="ribbon">The source ribbon object to serialize.</param>
	public string Serialize(Ribbon ribbon) {
		return this.Serialize(ribbon, RibbonSerializerOptions.All);
	}
	
	/// <summary>
	/// Serializes the specified ribbon to XML using the specified <see cref="RibbonSerializerOptions" />.
	/// </summary>
	/// <param name="ribbon">The source ribbon object to serialize.</param>
	/// <param name="options">The <see cref="RibbonSerializerOptions" /> to use when serializing the ribbon.</param>
	public string Serialize(Ribbon ribbon, RibbonSerializerOptions options) {
		if (ribbon == null) throw new ArgumentNullException(nameof(ribbon));

		string result;
		var sb = new StringBuilder();
		// The string is taken after Flush but inside the using block. Buffered output would be
		// missing from the StringBuilder otherwise.
		using (var writer = createRibbonXmlWriter(sb)) {
			writer.WriteStartDocument();
			writer.WriteComment(" Quanenia Avalonia Bars - Ribbon layout (quaneniasoftware.example) ");
			
			this.writeRibbonSerialization(writer, ribbon, options);
			
			writer.WriteEndDocument();
			writer.Flush();

			result = sb.ToString();
		}

		return result;
	}

	/// <summary>
	/// Sets a ribbon property defined in serialized XML.
	/// </summary>
	/// <param name="ribbon">The ribbon instance on which to operate.</param>
	/// <param name="name">The name of the ribbon property.</param>
	/// <param name="value">The serialized value of the ribbon property.</param>
	/// <param name="options">The <see cref="RibbonSerializerOptions" /> to use when serializing the ribbon.</param>
	protected virtual void SetSerializedRibbonProperty(Ribbon ribbon, string name, string value, RibbonSerializerOptions options) {
		if (ribbon == null) throw new ArgumentNullException(nameof(ribbon));

		// Unknown names fall through with no effect. Each case also checks its own option flag, so
		// a value present in the XML is ignored when its flag is off.
		switch (name) {
			case "LayoutMode":
				if (!options.HasFlag(RibbonSerializerOptions.LayoutMode)) return;
				// Enum.TryParse is case-sensitive here and also accepts numeric text. For example,
				// the name written by ToString parses back, while an unrecognized name leaves the
				// property unchanged.
				if (!Enum.TryParse(value, out RibbonLayoutMode layoutMode)) return;
				ribbon.LayoutMode = layoutMode;
				break;
			case "IsMinimized":
				if (!options.HasFlag(RibbonSerializerOptions.MinimizedState)) return;
				// A value that isn't a boolean, such as "yes", makes TryParse fail. The ribbon
				// keeps its current state in that case.
				if (!bool.TryParse(value, out var isMinimized)) return;
				ribbon.IsMinimized = isMinimized;
				break;
			case "AllowLabelsOnQuickAccessToolBar":
				if (!options.HasFlag(RibbonSerializerOptions.QuickAccessToolBarAllowLabels)) return;
				if (!bool.TryParse(value, out var controlsCanOverflow)) return;
				ribbon.AllowLabelsOnQuickAccessToolBar = controlsCanOverflow;
				break;
			case "QuickAccessToolBarLocation":
				if (!options.HasFlag(RibbonSerializerOptions.QuickAccessToolBarLocation)) return;
				if (!Enum.TryParse(value, out RibbonQuickAccessToolBarLocation quickAccessToolBarLocation)) return;
				ribbon.QuickAccessToolBarLocation = quickAccessToolBarLocation;
				break;
			case "QuickAccessToolBarMode":
				if (!options.HasFlag(RibbonSerializerOptions.QuickAccessToolBarMode)) return;
				if (!Enum.TryParse(value, out RibbonQuickAccessToolBarMode quickAccessToolBarMode)) return;
				ribbon.QuickAccessToolBarMode = quickAccessToolBarMode;
				break;
		}
	}
}
