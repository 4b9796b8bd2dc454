/*
 * Checks the settings group, card and expander. Cards show a header, a description and content,
 * and the expander's header toggles its nested cards unless toggling is turned off. A card also
 * moves its content below its header when it becomes too narrow. Show hosts a control in a window
 * of the given width, Click presses near a control's left edge, and Part finds a template part by
 * name.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using Xunit;

namespace QuaneniaSoftware.Tests.Fundamentals;

public class SettingsTests
{
	private static Window Show(Control content, double width = 700)
	{
		var window = new Window { Width = width, Height = 500, Content = content };
		window.Show();
		Dispatcher.UIThread.RunJobs();
		return window;
	}

	private static void Click(Window window, Control control)
	{
		// Pressing 10 px from the left, halfway down, hits the header side of a card or expander
		// rather than any content placed to its right.
		var point = control.TranslatePoint(new Point(10, control.Bounds.Height / 2), window)!.Value;
		window.MouseDown(point, MouseButton.Left);
		window.MouseUp(point, MouseButton.Left);
		Dispatcher.UIThread.RunJobs();
	}

	private static T Part<T>(Control control, string name) where T : Control
		=> control.GetVisualDescendants().OfType<T>().First(c => c.Name == name);

	[AvaloniaFact]
	public void SettingsGroup_ShowsCards_AndTheExpanderTogglesItsCards()
	{
		var theme = new SettingsCard { Header = "Theme", Description = "Light or dark", Content = new ComboBox() };
		var expander = new SettingsExpander { Header = "Advanced", Description = "More options" };
		expander.Items.Add(new SettingsCard { Header = "Hardware acceleration", Content = new CheckBox() });
		// A plain string item gets a SettingsCard container with the string as its Content, as
		// checked after expanding.
		expander.Items.Add("Diagnostics");
		var group = new SettingsGroup { Header = "Appearance", Items = { theme, expander } };
		var window = Show(group);

		Assert.True(theme.IsEffectivelyVisible);
		Assert.False(expander.IsExpanded);
		var expanderIcon = Part<ContentPresenter>(expander, "PART_ExpanderIconPresenter");
		Assert.True(expanderIcon.IsEffectivelyVisible && expanderIcon.Child is not null);

		var header = Part<SettingsExpanderToggleButton>(expander, "PART_ToggleButton");
		Click(window, header);
		Assert.True(expander.IsExpanded);
		Assert.Contains(":expanded", expander.Classes);
		// Going up from the first nested card to its items presenter and back down collects every
		// nested card, two here.
		var cards = expander.ContainerFromIndex(0)!.GetVisualAncestors().OfType<ItemsPresenter>().First().GetVisualDescendants().OfType<SettingsCard>().ToList();
		Assert.Equal(2, cards.Count);
		Assert.All(cards, c => Assert.True(c.IsEffectivelyVisible));
		Assert.Equal("Diagnostics", ((SettingsCard)expander.ContainerFromIndex(1)!).Content);

		Click(window, header);
		Assert.False(expander.IsExpanded);
		Assert.All(cards, c => Assert.False(c.IsEffectivelyVisible));

		// With CanToggleExpansion off, a header click leaves the expander collapsed.
		expander.CanToggleExpansion = false;
		Click(window, header);
		Assert.False(expander.IsExpanded);
	}

	[AvaloniaFact]
	public void SettingsCard_WrapsItsContentBelowTheHeaderUnderTheThreshold()
	{
		var card = new SettingsCard { Header = "Name", Content = new TextBox { Width = 120 } };
		var window = Show(card, 700);
		var header = Part<ContentPresenter>(card, "PART_HeaderPresenter");
		var content = Part<ContentPresenter>(card, "PART_ContentPresenter");

		Assert.False(card.IsWrapped);
		// At 700 wide the card is not wrapped, and its content sits to the right of its header.
		Assert.True(content.Bounds.Left > header.Bounds.Right);

		// Narrowing the window to 400 takes the card under its wrap threshold, so after layout the
		// content's top lies at or below the header's bottom.
		window.Width = 400;
		Dispatcher.UIThread.RunJobs();

		Assert.True(card.IsWrapped);
		Assert.Contains(":wrapped", card.Classes);
		Assert.True(content.TranslatePoint(default, card)!.Value.Y >= header.TranslatePoint(new Point(0, header.Bounds.Height), card)!.Value.Y);
	}
}
