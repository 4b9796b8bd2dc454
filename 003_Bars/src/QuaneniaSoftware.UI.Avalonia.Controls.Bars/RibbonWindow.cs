using System;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a window that hosts a <see cref="Ribbon"/>, whose Quick Access Toolbar may show in the title bar (a
/// <see cref="Primitives.RibbonQuickAccessToolBarHost"/> in the window's template).
/// </summary>
public class RibbonWindow : Window
{
	/// <inheritdoc/>
	protected override Type StyleKeyOverride => typeof(RibbonWindow);
}
