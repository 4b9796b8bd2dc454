/*
 * Headless tests for BarMenuGallery and BarSizeSelectionMenuGallery, each shown inside a
 * BarPopupButton that is opened by a click. They cover grouping into categories and filtering by
 * category, previews on hover that go through IPreviewableCommand, and the highlighting of a size
 * grid. PreviewCommand records every call as text, so the assertions check both which method ran
 * and its parameter. WaitFor polls the dispatcher because previews only fire after a delay.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Data;
using QuaneniaSoftware.UI.Avalonia.Input;
using Xunit;
using static QuaneniaSoftware.Tests.Bars.BarsTestHelper;

namespace QuaneniaSoftware.Tests.Bars;

public class BarGalleryTests
{
	private sealed class PreviewCommand : IPreviewableCommand
	{
		public List<string> Calls { get; } = new();
		public event EventHandler? CanExecuteChanged { add { } remove { } }
		public bool CanExecute(object? parameter) => true;
		public void Execute(object? parameter) => this.Calls.Add("Execute " + parameter);
		public void Preview(object? parameter) => this.Calls.Add("Preview " + parameter);
		public void CancelPreview(object? parameter) => this.Calls.Add("CancelPreview " + parameter);
	}

	/// <summary>
	/// Five strings in two groups: "Circle" and "Square" go to "Shapes", and the rest go to
	/// "Colors". Red comes first, so "Colors" is the first group asserted.
	/// </summary>
	private static CollectionView<string> CreateShapes()
		=> new(new[] { "Red", "Green", "Blue", "Circle", "Square" })
		{
			GroupDescriptions = { new GroupDescription<string>(s => s is "Circle" or "Square" ? "Shapes" : "Colors") },
		};

	/// <summary>
	/// Keeps only effectively visible items, so items hidden by a filter are left out.
	/// </summary>
	private static BarGalleryItem[] GalleryItems(BarMenuGallery gallery)
		=> gallery.GetVisualDescendants().OfType<BarGalleryItem>().Where(i => i.IsEffectivelyVisible).ToArray();

	/// <summary>
	/// Checks up to 100 times, sleeping 10 ms and running dispatcher jobs on each try, which is
	/// about one second in all. On timeout it returns without failing, so the assertion after it
	/// reports the problem.
	/// </summary>
	private static void WaitFor(Func<bool> condition)
	{
		for (var i = 0; (i < 100) && !condition(); i++)
		{
			Thread.Sleep(10);
			Dispatcher.UIThread.RunJobs();
		}
	}

	[AvaloniaFact]
	public void MenuGallery_ShowsCategories_FiltersThem_AndIsResizable()
	{
		var gallery = new BarMenuGallery { ItemsSource = CreateShapes(), CanFilter = true, MaxColumnCount = 3 };
		var popup = new BarPopupButton { Label = "Styles", Items = { gallery } };
		Show(new StackPanel { Children = { popup } });

		Click(popup);

		Assert.Equal(new[] { "Colors", "Shapes" }, gallery.GetVisualDescendants().OfType<GroupItem>().Select(g => g.Header));
		Assert.Equal(new[] { "Red", "Green", "Blue", "Circle", "Square" }, GalleryItems(gallery).Select(i => i.Content));
		// The popup's content host resizes the gallery itself when dragged.
		Assert.Same(gallery, gallery.FindAncestorOfType<ResizablePopupContentHost>()!.DragResizableControl);

		var filterButton = Part<BarMenuGalleryFilterButton>(gallery, "PART_FilterButton");
		Assert.True(filterButton.IsEffectivelyVisible);
		filterButton.Open();
		Dispatcher.UIThread.RunJobs();
		// The filter menu lists "All" first, then each category in group order.
		Assert.Equal(new[] { "All", "Colors", "Shapes" }, filterButton.Items.OfType<BarMenuItem>().Select(i => i.Label));

		// Index 2 is "Shapes", after "All" at 0 and "Colors" at 1.
		Click((BarMenuItem)filterButton.Items[2]!);

		Assert.Equal("Shapes", gallery.SelectedFilterCategory);
		// The filter button's label changes to show the chosen category.
		Assert.Equal("Shapes", filterButton.Label);
		Assert.Equal(new[] { "Circle", "Square" }, GalleryItems(gallery).Select(i => i.Content));
	}

	[AvaloniaFact]
	public void GalleryItems_PreviewOnHover_AndExecuteOnClick()
	{
		var command = new PreviewCommand();
		// Both preview delays are set to 1, so WaitFor sees the preview quickly.
		var gallery = new BarMenuGallery { ItemsSource = new[] { "Bold", "Italic" }, Command = command, InitialPreviewDelay = 1, BetweenPreviewDelay = 1 };
		var popup = new BarPopupButton { Label = "Styles", Items = { gallery } };
		var window = Show(new StackPanel { Children = { popup } });
		Click(popup);
		var bold = GalleryItems(gallery)[0];
		var root = (TopLevel)bold.GetVisualRoot()!;

		// Moves the pointer to (3, 3) inside the item, translated into root coordinates, to hover
		// over it.
		root.MouseMove(bold.TranslatePoint(new Avalonia.Point(3, 3), root)!.Value);
		WaitFor(() => command.Calls.Count > 0);
		// Only the preview has run before the click; nothing has been executed yet.
		Assert.Equal(new[] { "Preview Bold" }, command.Calls);

		Click(bold);

		Assert.Equal("Bold", gallery.SelectedItem);
		Assert.Contains("Execute Bold", command.Calls);
		Assert.False(popup.IsOpen);
		// Executing also cancels the preview. Contains checks that the call happened, not the
		// order of the calls.
		Assert.Contains("CancelPreview Bold", command.Calls);
	}

	[AvaloniaFact]
	public void SizeSelectionGallery_HighlightsTheCellsUpToThePointer_AndExecutesTheSize()
	{
		var command = new PreviewCommand();
		// 3 rows by 4 columns gives 12 cells. The format's two placeholders take the hovered size,
		// as in "2 x 2 Table".
		var gallery = new BarSizeSelectionMenuGallery { RowCount = 3, ColumnCount = 4, SizeHeadingTextFormat = "{0} x {1} Table", DefaultHeadingText = "Insert Table", Command = command };
		var popup = new BarPopupButton { Label = "Table", Items = { gallery } };
		Show(new StackPanel { Children = { popup } });
		Click(popup);
		var cells = GalleryItems(gallery);
		Assert.Equal(12, cells.Length);
		// With no cell hovered, the default heading is shown.
		Assert.Equal("Insert Table", gallery.HeadingText);

		// Each cell's Content is a Size giving its column and row count; this finds the 2x2 cell.
		var target = cells.Single(c => c.Content is Avalonia.Size { Width: 2, Height: 2 });
		var root = (TopLevel)target.GetVisualRoot()!;
		root.MouseMove(target.TranslatePoint(new Avalonia.Point(3, 3), root)!.Value);
		Dispatcher.UIThread.RunJobs();

		Assert.Equal("2 x 2 Table", gallery.HeadingText);
		// Hovering the 2x2 cell highlights the block from the corner up to the pointer, 2 x 2 = 4
		// cells.
		Assert.Equal(4, cells.Count(c => c.IsHighlighted));

		Click(target);
		// The parameter is the cell's Size, which turns into the text "2, 2" when joined to the
		// string.
		Assert.Contains("Execute 2, 2", command.Calls);
	}
}
