namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;

using System.Xml.Serialization;

/// <summary>
/// Represents the XML representation of a <see cref="ToolWindow"/>.
/// </summary>
[XmlType("ToolWindow")]
public class XmlToolWindow : XmlDockingWindow
{
	/// <inheritdoc/>
	private protected override DockingWindow CreateWindow() => new ToolWindow();
}
