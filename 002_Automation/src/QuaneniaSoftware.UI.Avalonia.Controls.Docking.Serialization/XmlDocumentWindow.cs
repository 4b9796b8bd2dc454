namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;

using System.Xml.Serialization;

/// <summary>
/// Represents the XML representation of a <see cref="DocumentWindow"/>.
/// </summary>
[XmlType("DocumentWindow")]
public class XmlDocumentWindow : XmlDockingWindow
{
	/// <inheritdoc/>
	private protected override DockingWindow CreateWindow() => new DocumentWindow();
}
