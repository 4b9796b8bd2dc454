using Avalonia.Controls;
using Path = Avalonia.Controls.Shapes.Path;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using Xunit;

namespace QuaneniaSoftware.Tests.Docking;

/// <summary>
/// What a user sees of a tool window: its title bar buttons, and no tab strip while it is alone in its container.
/// </summary>
public class ToolWindowChromeTests
{
	[AvaloniaFact]
	public void TitleBarButtons_ShowTheirGlyphs()
	{
		var site = new DockingTestSite();
		var container = site.Left.ParentContainer!;

		foreach (var name in new[] { "PART_OptionsButton", "PART_AutoHideButton", "PART_CloseButton" })
		{
			var button = DockingTestSite.Part<Button>(container, name);
			Assert.True(button.IsEffectivelyVisible, name);
			// Each button must hold exactly one Path, and a stroke on it means the glyph is drawn.
			Assert.NotNull(button.GetVisualDescendants().OfType<Path>().Single().Stroke);
		}
	}

	[AvaloniaFact]
	public void ALoneToolWindow_HasNoTabStrip_AndStaysShownWhenItsContainerMoves()
	{
		var site = new DockingTestSite();
		var container = site.Bottom.ParentContainer!;
		// While the container holds a single window its tab strip takes no height.
		Assert.Equal(0, DockingTestSite.Part<Control>(container, "PART_TabStrip").Bounds.Height);

		// Docking another window beside it moves its container into a new split container
		site.Left.Dock(site.Bottom, Dock.Right);
		site.Layout();
		// The window must stay in the visual tree after its container has been moved into another
		// split.
		Assert.NotNull(site.Bottom.GetVisualRoot());
		Assert.True(site.Bottom.Bounds.Height > 0);

		// A second window in the same container makes the tab strip show.
		container.Windows.Add(new ToolWindow { Title = "Second" });
		site.Layout();
		Assert.True(DockingTestSite.Part<Control>(container, "PART_TabStrip").Bounds.Height > 0);
	}
}
