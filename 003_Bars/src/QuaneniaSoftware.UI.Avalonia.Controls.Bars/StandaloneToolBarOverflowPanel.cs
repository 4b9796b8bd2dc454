using System.ComponentModel;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// <see cref="OverflowingItemsControlOverflowPanel"/> that provides overflow functionality for <see cref="StandaloneToolBar"/> and
/// <see cref="StandaloneToolBarTray"/> controls.
/// </summary>
[ToolboxItem(false)]
public class StandaloneToolBarOverflowPanel : OverflowingItemsControlOverflowPanel {
	// No code needed, but is derived from OverflowingItemsControlOverflowPanel
}
