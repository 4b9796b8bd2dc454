using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a circular button that shows a person or item by its initials (text content) or its image, e.g. within an <see cref="AvatarGroup"/>.
/// </summary>
public class Avatar : Button
{
	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new AvatarAutomationPeer(this);
}
