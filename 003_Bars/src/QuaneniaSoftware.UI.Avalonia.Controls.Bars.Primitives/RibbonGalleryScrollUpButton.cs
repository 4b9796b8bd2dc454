using Avalonia.Controls;
using System.ComponentModel;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents a control that scrolls up on a <see cref="RibbonGallery"/>.
/// </summary>
[ToolboxItem(false)]
public class RibbonGalleryScrollUpButton : RepeatButton
{
	/// <summary>
	/// Initializes static members on the <see cref="RibbonGalleryScrollUpButton"/> class.
	/// </summary>
	static RibbonGalleryScrollUpButton()
	{
		// A static constructor runs once for this type, so the screen tip setup covers every
		// scroll-up button.
		ScreenTipService.ConfigureScreenTipProperties<RibbonGalleryScrollUpButton>();
	}
}
