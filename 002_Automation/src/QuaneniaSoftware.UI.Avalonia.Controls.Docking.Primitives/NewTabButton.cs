using System.ComponentModel;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Represents the button after the tabs of an <see cref="AdvancedTabControl"/> that requests a new tab.
/// </summary>
[ToolboxItem(false)]
public class NewTabButton : Button
{
}
