/*
 * Headless tests for BarComboBox and BarTextBox: typed text being completed, Enter committing it,
 * picking from the drop-down gallery, and Escape reverting text. Each test focuses the embedded
 * text box or the control, types with KeyTextInput and presses keys with PressKey, then checks
 * Text, SelectedItem and what the command or event recorded. The shared Fonts list holds two items
 * that start with "Ca", so completion has to take them in list order.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using Xunit;
using static QuaneniaSoftware.Tests.Bars.BarsTestHelper;

namespace QuaneniaSoftware.Tests.Bars;

public class BarComboBoxTests
{
	/// <summary>
	/// Order matters: "Calibri" comes before "Cambria", so "Ca" completes to "Calibri".
	/// </summary>
	private static readonly string[] Fonts = { "Arial", "Calibri", "Cambria", "Courier New" };

	[AvaloniaFact]
	public void EditableComboBox_CompletesTypedText_AndEnterSelectsTheItem()
	{
		var selected = new List<object?>();
		var comboBox = new BarComboBox { IsEditable = true, ItemsSource = Fonts, Command = new DelegateCommand<object?>(p => selected.Add(p)) };
		var window = Show(new StackPanel { Children = { comboBox } });
		// The embedded text box of an editable combo box. When IsEditable is not set it is hidden,
		// as the gallery test checks.
		var textBox = Part<BarComboBoxEmbeddedTextBox>(comboBox, "PART_TextBox");
		Assert.True(textBox.IsEffectivelyVisible);

		textBox.Focus();
		window.KeyTextInput("Ca");
		// Runs the queued jobs so completion is applied before Text is read.
		Dispatcher.UIThread.RunJobs();

		Assert.Equal("Calibri", comboBox.Text);
		// The typed "Ca" stays and the completed rest, "libri", is selected.
		Assert.Equal("libri", textBox.SelectedText);

		// Enter commits the completed text. It selects the matching item and runs the command with
		// that item as the parameter.
		PressKey(window, Key.Enter);

		Assert.Equal("Calibri", comboBox.SelectedItem);
		Assert.Equal(new object?[] { "Calibri" }, selected);
	}

	[AvaloniaFact]
	public void EditableComboBox_WithoutACommand_RaisesTextCommittedOnce_ForTextThatMatchedAnItem()
	{
		var comboBox = new BarComboBox { IsEditable = true, ItemsSource = Fonts };
		var committed = new List<string?>();
		comboBox.TextCommitted += (_, _) => committed.Add(comboBox.Text);
		var window = Show(new StackPanel { Children = { comboBox } });
		Part<BarComboBoxEmbeddedTextBox>(comboBox, "PART_TextBox").Focus();

		// Lower-case "cal" still completes to "Calibri", so matching ignores case.
		window.KeyTextInput("cal");
		Dispatcher.UIThread.RunJobs();
		PressKey(window, Key.Enter);

		Assert.Equal("Calibri", comboBox.SelectedItem);
		// Exactly one entry, holding the completed text, shows TextCommitted was raised once per
		// Enter.
		Assert.Equal(new[] { "Calibri" }, committed);
	}

	[AvaloniaFact]
	public void ComboBox_DropDownGalleryPicksAnItem()
	{
		var comboBox = new BarComboBox { ItemsSource = Fonts };
		Show(new StackPanel { Children = { comboBox } });
		Assert.False(Part<BarComboBoxEmbeddedTextBox>(comboBox, "PART_TextBox").IsVisible);

		Click(Part<BarComboBoxDropDownButton>(comboBox, "PART_DropDownButton"));
		Assert.True(comboBox.IsPopupOpen);
		// The gallery sits in the drop-down button's Items. Single also asserts that there is only
		// one BarMenuGallery there.
		var gallery = (BarMenuGallery)Part<BarComboBoxDropDownButton>(comboBox, "PART_DropDownButton").Items.Single(i => i is BarMenuGallery)!;
		// Gallery items are made from ItemsSource, so the test finds the one for "Cambria" by its
		// Content among the visual descendants.
		var cambria = gallery.GetVisualDescendants().OfType<BarGalleryItem>().Single(i => Equals(i.Content, "Cambria"));

		Click(cambria);

		Assert.Equal("Cambria", comboBox.SelectedItem);
		Assert.Equal("Cambria", comboBox.Text);
		// When not editable, PART_Text shows the selection in place of the text box.
		Assert.Equal("Cambria", Part<TextBlock>(comboBox, "PART_Text").Text);
		Assert.False(comboBox.IsPopupOpen);
	}

	[AvaloniaFact]
	public void TextBox_EnterRunsTheCommand_EscapeRevertsTheText()
	{
		var runs = new List<string?>();
		// PlaceholderText is shown as the Watermark, and no inner right content is created for it.
		var textBox = new BarTextBox { Text = "10", PlaceholderText = "Size" };
		// The command reads Text when it runs, so runs records the text at commit time.
		textBox.Command = new DelegateCommand<object?>(_ => runs.Add(textBox.Text));
		var window = Show(new StackPanel { Children = { textBox } });
		Assert.Equal("Size", textBox.Watermark);
		Assert.Null(textBox.InnerRightContent);

		textBox.Focus();
		// Selects all the text so the typed characters replace "10".
		textBox.SelectAll();
		window.KeyTextInput("12");
		PressKey(window, Key.Enter);
		Assert.Equal(new[] { "12" }, runs);

		textBox.Focus();
		textBox.SelectAll();
		window.KeyTextInput("99");
		PressKey(window, Key.Escape);
		// Escape goes back to the last committed "12", not to the initial "10", and runs no
		// command.
		Assert.Equal("12", textBox.Text);
		Assert.Single(runs);
	}
}
