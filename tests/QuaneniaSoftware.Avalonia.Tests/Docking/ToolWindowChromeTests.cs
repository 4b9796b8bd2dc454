using Avalonia.Controls;
using Path = Avalonia.Controls.Shapes.Path;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using Xunit;

namespace QuaneniaSoftware.Tests.Docking;

/// <summary>
/// What a user sees of a tool window: its title bar buttons, no tab strip while it is alone in its container, and its
/// title on the floating window.
/// </summary>
public class ToolWindowChromeTests
{
	private static T Part<T>(Control control, string name) where T : Control
		=> control.GetVisualDescendants().OfType<T>().First(c => c.Name == name);

	[AvaloniaFact]
	public void TitleBarButtons_ShowTheirGlyphs()
	{
		var site = new DockingTestSite();
		var container = site.Left.ParentContainer!;

		foreach (var name in new[] { "PART_OptionsButton", "PART_AutoHideButton", "PART_CloseButton" })
		{
			var button = Part<Button>(container, name);
			Assert.True(button.IsEffectivelyVisible, name);
			Assert.NotNull(button.GetVisualDescendants().OfType<Path>().Single().Stroke);
		}
	}

	[AvaloniaFact]
	public void ALoneToolWindow_HasNoTabStrip_AndStaysShownWhenItsContainerMoves()
	{
		var site = new DockingTestSite();
		var container = site.Bottom.ParentContainer!;
		Assert.Equal(0, Part<Control>(container, "PART_TabStrip").Bounds.Height);

		// Docking another window beside it moves its container into a new split container
		site.Left.Dock(site.Bottom, Dock.Right);
		site.Layout();
		Assert.NotNull(site.Bottom.GetVisualRoot());
		Assert.True(site.Bottom.Bounds.Height > 0);

		container.Windows.Add(new ToolWindow { Title = "Second" });
		site.Layout();
		Assert.True(Part<Control>(container, "PART_TabStrip").Bounds.Height > 0);
	}

	[AvaloniaFact]
	public void AFloatingToolWindow_GivesItsTitleToTheFloatingWindow()
	{
		var site = new DockingTestSite();

		site.Left.Float();
		site.Layout();

		var floatingWindow = site.Find<FloatingWindowControl>(f => f.IsVisible);
		Assert.Equal("Left", floatingWindow.Title);
	}
}
