/*
 * Exercises the recent-documents list under the headless Avalonia test runner. Each test builds
 * RecentDocumentItem entries with Document, shows a RecentDocumentControl, and reads the rendered
 * group headers and document names back from the visual tree through Groups and Names. Together
 * the tests check grouping by date with pinned documents first, and a flat list when grouping is
 * off. They also check the open command, run by a click or from the context menu, and pinning that
 * regroups the list.
 */
using Avalonia.Controls;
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

public class RecentDocumentTests
{
	/// <summary>
	/// The location is a file URI under /docs, so the name shown by default is the last path
	/// segment, for example "old.txt".
	/// </summary>
	private static RecentDocumentItem Document(string name, DateTime lastOpened, bool isPinned = false)
		=> new() { Location = new Uri("file:///docs/" + name), LastOpenedDateTime = lastOpened, IsPinned = isPinned };

	/// <summary>
	/// Reads the headers of the GroupItem containers in visual order. The cast requires every
	/// header to be a string.
	/// </summary>
	private static string[] Groups(RecentDocumentControl control)
		=> control.GetVisualDescendants().OfType<GroupItem>().Select(g => (string)g.Header!).ToArray();

	private static string[] Names(RecentDocumentControl control)
		=> control.GetVisualDescendants().OfType<RecentDocumentItem>().Select(d => d.DocumentName).ToArray();

	[AvaloniaFact]
	public void Documents_AreSortedAndGroupedByDate_PinnedFirst()
	{
		// Every date is an offset from this one captured time, so "today" and "yesterday" agree
		// within the test.
		var now = DateTime.Now;
		var control = new RecentDocumentControl();
		control.Items.Add(Document("old.txt", now.AddDays(-10)));
		control.Items.Add(Document("today.txt", now));
		control.Items.Add(Document("pinned.txt", now.AddDays(-30), isPinned: true));
		control.Items.Add(Document("yesterday.txt", now.AddDays(-1)));
		Show(control);

		// The items were added out of order. The pinned document leads although it is 30 days old,
		// and the rest run newest first, so the 10-day-old file lands in Older after Yesterday.
		Assert.Equal(new[] { "Pinned", "Today", "Yesterday", "Older" }, Groups(control));
		Assert.Equal(new[] { "pinned.txt", "today.txt", "yesterday.txt", "old.txt" }, Names(control));

		// Without grouping the list is flat, and its documents open too
		var opened = new List<object?>();
		var older = Document("older.txt", now.AddDays(-3));
		var flat = new RecentDocumentControl { AllowGrouping = false, OpenCommand = new DelegateCommand<object?>(p => opened.Add(p)), Items = { older, Document("new.txt", now) } };
		Show(flat);
		Assert.Empty(Groups(flat));
		// With AllowGrouping off there is no GroupItem, but the order is still newest first:
		// new.txt comes before older.txt although older.txt was added first.
		Assert.Equal(new[] { "new.txt", "older.txt" }, Names(flat));
		Click(older);
		// The command receives the clicked item itself as its parameter.
		Assert.Same(older, Assert.Single(opened));

		// The name follows the location, unless one is given
		older.Location = new Uri("file:///docs/renamed.txt");
		Assert.Equal("renamed.txt", older.DocumentName);
		// An explicit DocumentName wins over the name taken from the location.
		Assert.Equal("Budget", new RecentDocumentItem { DocumentName = "Budget", Location = new Uri("file:///docs/budget.xlsx") }.DocumentName);
	}

	[AvaloniaFact]
	public void ItemsSource_IsGrouped_AndPinningMovesADocument()
	{
		var now = DateTime.Now;
		var documents = new[] { Document("a.txt", now), Document("b.txt", now.AddDays(-2)) };
		var control = new RecentDocumentControl { ItemsSource = documents };
		Show(control);
		Assert.Equal(new[] { "Today", "Older" }, Groups(control));

		// The pin button is the template part named PART_PinButton inside the second document.
		var pin = Part<Button>(documents[1], "PART_PinButton");
		Click(pin);

		Assert.True(documents[1].IsPinned);
		// Once b.txt is pinned, no document is left in Older, so that group is no longer shown.
		Assert.Equal(new[] { "Pinned", "Today" }, Groups(control));
		Assert.Equal(new[] { "b.txt", "a.txt" }, Names(control));

		// Without an open command, the regrouped documents stay enabled
		Assert.All(documents, d => Assert.True(d.IsEffectivelyEnabled));

		// TogglePin unpins from code. RunJobs drains pending dispatcher work so the regrouped list
		// is in place before the groups are read.
		documents[1].TogglePin();
		Dispatcher.UIThread.RunJobs();
		Assert.Equal(new[] { "Today", "Older" }, Groups(control));
	}

	[AvaloniaFact]
	public void OpenCommand_RunsOnClick_AndTheContextMenuOpensAndPins()
	{
		var opened = new List<object?>();
		var document = Document("report.docx", DateTime.Now);
		var control = new RecentDocumentControl { OpenCommand = new DelegateCommand<object?>(p => opened.Add(p)), Items = { document } };
		Show(control);

		Click(document);
		Assert.Same(document, Assert.Single(opened));

		// The right-click opens a flyout whose presenter is found under the top level, not under
		// the control. Its first two entries are Open and Pin to list.
		Click(document, MouseButton.Right);
		var menuItems = TopLevel.GetTopLevel(control)!.GetVisualDescendants().OfType<BarMenuFlyoutPresenter>().Single().Items.OfType<BarMenuItem>().ToArray();
		Assert.Equal(new[] { "Open", "Pin to list" }, menuItems.Select(i => i.Label));

		Click(menuItems[1]);
		Assert.True(document.IsPinned);

		// The regrouped document still opens, and takes a new open command
		Click(document);
		// Pinning moved the document to another group, yet a click still reaches the same command,
		// giving two recorded opens.
		Assert.Equal(2, opened.Count);
		var reopened = 0;
		control.OpenCommand = new DelegateCommand<object?>(_ => reopened++);
		Click(document);
		// Replacing OpenCommand takes effect for the item already shown: the old list stays at 2
		// and the new counter reaches 1.
		Assert.Equal((2, 1), (opened.Count, reopened));
	}
}
