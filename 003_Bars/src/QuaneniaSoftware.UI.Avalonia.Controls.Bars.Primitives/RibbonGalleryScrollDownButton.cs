using Avalonia.Controls;
using System.ComponentModel;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents a control that scrolls down on a <see cref="RibbonGallery"/>.
/// </summary>
[ToolboxItem(false)]
public class RibbonGalleryScrollDownButton : RepeatButton
{
	/// <summary>
	/// Initializes static members on the <see cref="RibbonGalleryScrollDownButton"/> class.
	/// </summary>
	static RibbonGalleryScrollDownButton()
	{
		// A static constructor runs once for this type, so the screen tip setup covers every
		// scroll-down button.
		ScreenTipService.ConfigureScreenTipProperties<RibbonGalleryScrollDownButton>();
	}
}
