/*
 * Tests how AvatarGroup splits its six string items between the inline AvatarGroupPanel and an
 * overflow popup. Show assigns the items and hosts the group in a window, then runs the dispatcher
 * so that layout has placed the avatars. The split follows MaxInlineCount or the available width.
 * The rest goes behind the "+N" overflow toggle button, and clicking that button opens a popup
 * with the hidden avatars.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using Xunit;

namespace QuaneniaSoftware.Tests.Fundamentals;

public class AvatarGroupTests
{
	/// <summary>
	/// Six items, so OverflowedItemCount is 6 minus the number of inline avatars.
	/// </summary>
	private static readonly string[] Initials = { "AL", "GH", "KJ", "MB", "TC", "RS" };

	private static Window Show(AvatarGroup group, double width = 600)
	{
		group.ItemsSource = Initials;
		var window = new Window { Width = width, Height = 300, Content = group };
		window.Show();
		Dispatcher.UIThread.RunJobs();
		return window;
	}

	private static T Part<T>(Control control, string name) where T : Control
		=> control.GetVisualDescendants().OfType<T>().First(c => c.Name == name);

	/// <summary>
	/// Only the avatars that are actually laid out inline. Single throws if the template has more
	/// than one AvatarGroupPanel.
	/// </summary>
	private static List<Avatar> Inline(AvatarGroup group)
		=> group.GetVisualDescendants().OfType<AvatarGroupPanel>().Single().Children.OfType<Avatar>().ToList();

	[AvaloniaFact]
	public void ItemsPastMaxInlineCount_GoBehindThePlusNButtonIntoThePopup()
	{
		var group = new AvatarGroup { MaxInlineCount = 4 };
		var window = Show(group);
		var button = Part<ToggleButton>(group, "PART_OverflowButton");

		Assert.Equal(new[] { "AL", "GH", "KJ", "MB" }, Inline(group).Select(a => a.Content));
		// Overlap check: the second avatar starts left of the first one's right edge.
		Assert.True(Inline(group)[1].Bounds.Left < Inline(group)[0].Bounds.Right);
		// MaxInlineCount 4 of 6 items leaves 2 overflowed, shown as "+2".
		Assert.Equal(2, group.OverflowedItemCount);
		Assert.True(button.IsEffectivelyVisible);
		Assert.Equal("+2", button.Content);

		// A point 20 px into the button, mapped to window coordinates for the mouse events.
		var point = button.TranslatePoint(new Point(20, 20), window)!.Value;
		window.MouseDown(point, MouseButton.Left);
		window.MouseUp(point, MouseButton.Left);
		Dispatcher.UIThread.RunJobs();

		var popup = Part<Popup>(group, "PART_OverflowPopup");
		var overflow = popup.Child!.GetVisualDescendants().OfType<AvatarGroupOverflowPanel>().Single();
		Assert.True(popup.IsOpen);
		Assert.Equal(new[] { "TC", "RS" }, overflow.Children.OfType<Avatar>().Select(a => a.Content));
		Assert.True(overflow.Children.All(a => a.IsEffectivelyVisible));
	}

	[AvaloniaFact]
	public void OverflowedCount_FollowsTheAvailableWidth()
	{
		// 40 px avatars overlapping by 8 px: one avatar and the "+N" button fit in 100 px
		var group = new AvatarGroup { Width = 100 };
		Show(group);
		Assert.Single(Inline(group));
		// At 100 px only one avatar fits inline, so 6 - 1 = 5 items overflow.
		Assert.Equal(5, group.OverflowedItemCount);
		Assert.Equal("+5", Part<ToggleButton>(group, "PART_OverflowButton").Content);

		group.Width = 180;
		Dispatcher.UIThread.RunJobs();
		// At 180 px four avatars fit inline: 40 + 3 × 32 = 136 px, plus the button. This leaves 2
		// items overflowed.
		Assert.Equal(4, Inline(group).Count);
		Assert.Equal(2, group.OverflowedItemCount);

		// NaN means no fixed width, so the group takes the 600 px window. All six fit, and the
		// overflow button is hidden.
		group.Width = double.NaN;
		Dispatcher.UIThread.RunJobs();
		Assert.Equal(6, Inline(group).Count);
		Assert.False(group.IsOverflowed);
		Assert.False(Part<ToggleButton>(group, "PART_OverflowButton").IsVisible);
	}
}
