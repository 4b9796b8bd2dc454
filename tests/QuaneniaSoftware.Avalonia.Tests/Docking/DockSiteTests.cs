/*
 * Drives a dock site through DockingTestSite and checks what the user would see. Each test builds
 * a fresh site with Left, Right and Bottom tool windows around two tabbed documents. It then acts
 * through the public API, commands, mouse or keys, and calls Layout so posted work and layout can
 * run. Finally it asserts on window states, bounds in window coordinates and the events raised.
 * The Jobs region covers user operations such as opening, closing, activating, docking, splitting,
 * tiling and menus. The Rules region checks how per-window permissions are resolved from settings
 * on the site and the MDI host.
 */
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using Xunit;

namespace QuaneniaSoftware.Tests.Docking;

public class DockSiteTests
{
	#region Jobs

	[AvaloniaFact]
	public void Layout_ToolWindowsAreDockedLeftRightAndBottomAroundTheDocuments()
	{
		var site = new DockingTestSite();

		var workspace = site.BoundsOf(site.Workspace);
		var left = site.BoundsOf(site.Left);
		var right = site.BoundsOf(site.Right);
		var bottom = site.BoundsOf(site.Bottom);
		// Each side pane must lie wholly outside the workspace on its side. The size check of more
		// than 50 rules out a pane that collapsed to nothing.
		Assert.True(left.Right <= workspace.Left && left.Width > 50, $"left {left} workspace {workspace}");
		Assert.True(right.Left >= workspace.Right && right.Width > 50, $"right {right} workspace {workspace}");
		Assert.True(bottom.Top >= workspace.Bottom && bottom.Height > 50, $"bottom {bottom} workspace {workspace}");
		Assert.True(workspace.Width > 300 && workspace.Height > 200);

		// Registered, open, titled tabs; the selected document shows
		Assert.Equal(new[] { "Bottom", "Left", "Right" }, site.DockSite.ToolWindows.Select(w => w.Title).Order());
		Assert.Equal(new[] { "Doc 1", "Doc 2" }, site.DockSite.DocumentWindows.Select(w => w.Title).Order());
		Assert.All(site.DockSite.ToolWindows.Concat<DockingWindow>(site.DockSite.DocumentWindows), w => Assert.True(w.IsOpen));
		Assert.Equal("Doc 2", DockingTestSite.TabOf(site.Doc2).Header);
		Assert.True(site.Doc1.IsEffectivelyVisible);
		Assert.Equal(DockingWindowState.Docked, site.Left.State);
		Assert.Equal(DockingWindowState.Document, site.Doc1.State);
		Assert.Equal(MdiKind.Tabbed, site.DockSite.MdiKind);
	}

	[AvaloniaFact]
	public void ItemsSources_CreateAndPlaceTheWindowsOfTheItems()
	{
		var site = new DockingTestSite();
		var tools = new ObservableCollection<string> { "Output" };
		var documents = new ObservableCollection<string> { "Readme.txt" };
		site.DockSite.ToolItemsSource = tools;
		site.DockSite.DocumentItemsSource = documents;
		// The windows for the items are created and registered only after the dispatcher and
		// layout have run.
		site.Layout();

		// A window made for a plain item carries that item as its DataContext. Single fails if no
		// window, or more than one, has that item.
		var tool = site.DockSite.ToolWindows.Single(w => Equals(w.DataContext, "Output"));
		var document = site.DockSite.DocumentWindows.Single(w => Equals(w.DataContext, "Readme.txt"));
		// The title is set so the tab header below has text to show. The check then requires
		// exactly one visible TextBlock, holding "Output".
		tool.Title = "Output";
		tool.Open();
		document.Open();
		site.Layout();
		Assert.True(tool.IsOpen && document.IsOpen);
		Assert.Equal(DockingWindowState.Document, document.State);
		Assert.Contains(document, site.MdiHost.GetDocuments());
		// The item is the tab's context content, shown only through a template: the header shows once
		Assert.Equal(new[] { "Output" }, DockingTestSite.TabOf(tool).GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible).Select(t => t.Text));

		// Removing the item from the source unregisters its window and closes it.
		documents.Remove("Readme.txt");
		site.Layout();
		Assert.DoesNotContain(document, site.DockSite.DocumentWindows);
		Assert.False(document.IsCurrentlyOpen);
	}

	[AvaloniaFact]
	public void ItemsSources_OfWindows_UseTheWindowsThemselves_ThroughCloseAndOpen()
	{
		var site = new DockingTestSite();
		// These sources hold windows rather than plain items, so the site uses each window as it
		// is. The TextBox content checks below show that no wrapper replaced it.
		var tools = new ObservableCollection<ToolWindow>();
		var documents = new ObservableCollection<DocumentWindow>();
		site.DockSite.ToolItemsSource = tools;
		site.DockSite.DocumentItemsSource = documents;
		var tool = new ToolWindow { Title = "Tool A", Content = new TextBox() };
		var document = new DocumentWindow { Title = "Doc A", Content = new TextBox() };
		tools.Add(tool);
		documents.Add(document);
		tool.Open();
		document.Open();
		site.Layout();
		Assert.True(tool.IsOpen && document.IsOpen);
		Assert.IsType<TextBox>(tool.Content);
		Assert.IsType<TextBox>(document.Content);

		tool.Close();
		document.Close();
		site.Layout();
		Assert.False(tool.IsOpen || document.IsOpen);

		// A closed document is destroyed: put back in the source, it opens again
		documents.Remove(document);
		documents.Add(document);

		tool.Open();
		document.Open();
		site.Layout();
		Assert.True(tool.IsOpen && document.IsOpen);
		// After reopening, the content is back in the visual tree and visible, not merely marked
		// open.
		Assert.True(document.Content is TextBox { IsEffectivelyVisible: true });
	}

	[AvaloniaFact]
	public void CloseAndOpen_RaiseTheEvents_AndTheWindowComesBackToItsPlace()
	{
		var site = new DockingTestSite();
		var events = new List<string>();
		site.DockSite.WindowsClosing += (_, e) => events.Add("closing " + string.Join(",", e.Windows.Select(w => w.Title)));
		site.DockSite.WindowsClosed += (_, e) => events.Add("closed " + string.Join(",", e.Windows.Select(w => w.Title)));
		site.DockSite.WindowsOpening += (_, e) => events.Add("opening " + string.Join(",", e.Windows.Select(w => w.Title)));
		site.DockSite.WindowsOpened += (_, e) => events.Add("opened " + string.Join(",", e.Windows.Select(w => w.Title)));
		// These bounds are captured before closing, so the width after reopening can be compared
		// with them.
		var leftBounds = site.BoundsOf(site.Left);

		site.Left.Close();
		site.Layout();
		Assert.False(site.Left.IsOpen);
		// A closed tool window is removed from the visual tree, so it has no visual root.
		Assert.Null(site.Left.GetVisualRoot());
		// The workspace takes over the freed width and ends wider than the old left pane plus 300.
		Assert.True(site.Workspace.Bounds.Width > leftBounds.Width + 300);

		site.Left.Open();
		site.Layout();
		Assert.True(site.Left.IsOpen);
		// Reopening puts the window back into the same container instance it left, not into a new
		// one.
		Assert.Same(site.LeftContainer, site.Left.ParentContainer);
		// The last argument, 0, makes xUnit compare the widths rounded to whole units.
		Assert.Equal(leftBounds.Width, site.BoundsOf(site.Left).Width, 0);
		// One close and one open produce exactly these four events, in this order, each listing
		// only Left.
		Assert.Equal(new[] { "closing Left", "closed Left", "opening Left", "opened Left" }, events);
	}

	[AvaloniaFact]
	public void TitleBarCloseButton_AndTabCloseButton_CloseThroughTheDockSite_WhichCanCancel()
	{
		var site = new DockingTestSite();
		// The handler captures this variable, so setting it to false later changes how the handler
		// answers the next close.
		var cancel = true;
		site.DockSite.WindowsClosing += (_, e) => e.Cancel = cancel;

		site.Click(DockingTestSite.Part<Button>(site.LeftContainer, "PART_CloseButton"));
		Assert.True(site.Left.IsOpen);
		// A cancelled close leaves the window both open and currently open.
		Assert.True(site.Left.IsCurrentlyOpen);

		cancel = false;
		site.Click(DockingTestSite.Part<Button>(site.LeftContainer, "PART_CloseButton"));
		Assert.False(site.Left.IsOpen);

		// The close command of a document tab closes the document, which is destroyed
		DockingTestSite.TabOf(site.Doc1).CloseCommand.Execute(null);
		site.Layout();
		Assert.False(site.Doc1.IsCurrentlyOpen);
		Assert.DoesNotContain(site.Doc1, site.DockSite.DocumentWindows);
		Assert.Equal(new[] { site.Doc2 }, site.MdiHost.GetDocuments());
	}

	[AvaloniaFact]
	public void Activate_MakesTheWindowActive_SelectsItsTab_AndRaisesTheEvents()
	{
		var site = new DockingTestSite();
		var activated = new List<string?>();
		// e.Window can be null, so the list holds nullable titles.
		site.DockSite.WindowActivated += (_, e) => activated.Add(e.Window?.Title);

		site.Doc1.Activate();
		site.Layout();
		Assert.Same(site.Doc1, site.DockSite.ActiveWindow);
		Assert.Same(site.Doc1, site.DockSite.PrimaryDocument);
		Assert.True(site.Doc1.IsSelected && !site.Doc2.IsSelected);
		// Only the selected tab's content is in the visual tree; the unselected Doc2 has no visual
		// root.
		Assert.True(site.Doc1.IsEffectivelyVisible && (site.Doc2.GetVisualRoot() == null));

		site.Left.ActivateCommand.Execute(null);
		site.Layout();
		Assert.Same(site.Left, site.DockSite.ActiveWindow);
		Assert.True(site.LeftContainer.IsActive);
		// Each activation raises WindowActivated once, giving exactly Doc 1 and then Left.
		Assert.Equal(new[] { "Doc 1", "Left" }, activated);
	}

	[AvaloniaFact]
	public void OpenNewToolWindow_GoesToItsDefaultSide_ToTheRequestedSide_OrToItsGroup()
	{
		var site = new DockingTestSite();
		// Assigning DockSite registers the window with the site, so Open can place it there. With
		// DefaultDockSide Top it lands above the workspace, allowing 1 unit for rounding.
		var top = new ToolWindow { Title = "Top", DefaultDockSide = Dock.Top, Content = new TextBox(), DockSite = site.DockSite };
		top.Open();
		site.Layout();
		Assert.True(site.BoundsOf(top).Bottom <= site.BoundsOf(site.Workspace).Top + 1, $"{site.BoundsOf(top)}");

		// This handler runs only for windows opened after it is attached. It changes only the
		// window titled Moved, sending it to the bottom instead of its default left.
		site.DockSite.WindowDefaultLocationRequested += (_, e) =>
		{
			if (e.Window.Title == "Moved")
				e.Side = Dock.Bottom;
		};
		var moved = new ToolWindow { Title = "Moved", DefaultDockSide = Dock.Left, Content = new TextBox(), DockSite = site.DockSite };
		moved.Open();
		site.Layout();
		Assert.True(site.BoundsOf(moved).Top >= site.BoundsOf(site.Workspace).Bottom, $"{site.BoundsOf(moved)}");

		// A window opened with the same WindowGroupName as an open window joins that window's
		// container.
		site.Right.WindowGroupName = "group";
		var grouped = new ToolWindow { Title = "Grouped", WindowGroupName = "group", Content = new TextBox(), DockSite = site.DockSite };
		grouped.Open();
		site.Layout();
		Assert.Same(site.Right.ParentContainer, grouped.ParentContainer);
	}

	[AvaloniaFact]
	public void DockAndMoveToMdi_MoveAToolWindowIntoTheDocumentsAndBack()
	{
		var site = new DockingTestSite();

		// Docking Left below Right moves it to the right of the workspace and under Right.
		site.Left.Dock(site.Right, Dock.Bottom);
		site.Layout();
		Assert.True(site.BoundsOf(site.Left).Left >= site.BoundsOf(site.Workspace).Right);
		Assert.True(site.BoundsOf(site.Left).Top >= site.BoundsOf(site.Right).Bottom);

		site.Left.MoveToMdiCommand.Execute(null);
		site.Layout();
		Assert.Equal(DockingWindowState.Document, site.Left.State);
		Assert.Contains(site.Left, site.MdiHost.GetDocuments());
		// Hierarchy lines carry a " - WxH" size suffix. This check makes sure no empty, zero-size
		// tool window container was left behind when Left became a document.
		Assert.DoesNotContain("ToolWindowContainer - 0x0", site.DockSite.ToHierarchyString());

		// DockCommand returns the window to docked state. The bounds check shows it goes back to
		// the right side, where it was last docked.
		site.Left.DockCommand.Execute(null);
		site.Layout();
		Assert.Equal(DockingWindowState.Docked, site.Left.State);
		Assert.True(site.BoundsOf(site.Left).Left >= site.BoundsOf(site.Workspace).Right);
		Assert.DoesNotContain(site.Left, site.MdiHost.GetDocuments());
	}

	[AvaloniaFact]
	public void MoveToNewContainers_SplitTheDocumentsIntoTabGroups_AndBack()
	{
		var site = new DockingTestSite();

		Assert.True(site.Doc2.CanMoveToNewVerticalContainer);
		// A new vertical container puts Doc2 in its own tab group beside Doc1, so Doc2 starts at
		// or right of Doc1's right edge.
		site.Doc2.MoveToNewVerticalContainerCommand.Execute(null);
		site.Layout();
		Assert.NotSame(site.Doc1.ParentContainer, site.Doc2.ParentContainer);
		Assert.True(site.BoundsOf(site.Doc2).Left >= site.BoundsOf(site.Doc1).Right);
		Assert.True(site.Doc2.CanMoveToPreviousContainer);

		site.Doc2.MoveToPreviousContainerCommand.Execute(null);
		site.Layout();
		Assert.Same(site.Doc1.ParentContainer, site.Doc2.ParentContainer);
		// Once both documents are back in one group, the host's child is again a single
		// TabbedMdiContainer rather than a split.
		Assert.IsType<TabbedMdiContainer>(site.MdiHost.Child);
	}

	[AvaloniaFact]
	public void DraggingASplitter_ResizesTheNeighbouringPanes()
	{
		var site = new DockingTestSite();
		var before = site.BoundsOf(site.LeftContainer);
		// Splitters are visual siblings of the panes in their split. ElementBefore picks the
		// splitter that follows LeftContainer.
		var splitter = site.LeftContainer.GetVisualParent()!.GetVisualChildren().OfType<SplitContainerSplitter>()
			.First(s => s.ElementBefore == site.LeftContainer);

		var from = site.Center(splitter);
		// Press, move 60 units right with the button held, and release. The pane before the
		// splitter should grow by exactly those 60 units.
		site.Window.MouseDown(from, MouseButton.Left);
		site.Window.MouseMove(from + new Vector(60, 0), RawInputModifiers.LeftMouseButton);
		site.Window.MouseUp(from + new Vector(60, 0), MouseButton.Left);
		site.Layout();

		Assert.Equal(before.Width + 60, site.BoundsOf(site.LeftContainer).Width, 0);
		// The new width is also stored on the window as its docked size, not just applied to the
		// control.
		Assert.Equal(before.Width + 60, site.Left.ContainerDockedSize.Width, 0);
	}

	[AvaloniaFact]
	public void TileAndCascade_ArrangeTheDocumentsInTabGroups()
	{
		var site = new DockingTestSite();
		var doc3 = new DocumentWindow { Title = "Doc 3", Content = new TextBox(), DockSite = site.DockSite };
		doc3.Open();
		var doc4 = new DocumentWindow { Title = "Doc 4", Content = new TextBox(), DockSite = site.DockSite };
		doc4.Open();
		site.Layout();

		// Tiling gives each of the four documents its own container, and a SplitContainer holds
		// those containers.
		site.DockSite.TileDocumentsHorizontallyCommand.Execute(null);
		site.Layout();
		var containers = site.MdiHost.GetDocuments().Select(d => d.ParentContainer).Distinct().ToList();
		Assert.Equal(4, containers.Count);
		Assert.IsType<SplitContainer>(site.MdiHost.Child);

		// Cascading gathers all four documents back into one tab group and drops none of them.
		site.DockSite.CascadeDocumentsCommand.Execute(null);
		site.Layout();
		Assert.Single(site.MdiHost.GetDocuments().Select(d => d.ParentContainer).Distinct());
		Assert.Equal(4, site.MdiHost.GetDocuments().Count);
	}

	[AvaloniaFact]
	public void Keyboard_NextDocument_AndCloseDocument()
	{
		var site = new DockingTestSite();
		site.Doc1.Activate();
		site.Layout();

		// Ctrl+F6 moves activation from Doc1 to the next document, Doc2.
		site.Window.KeyPress(Key.F6, RawInputModifiers.Control, PhysicalKey.F6, null);
		site.Layout();
		Assert.Same(site.Doc2, site.DockSite.ActiveWindow);

		// Ctrl+F4 closes the active document, Doc2, and Doc1 becomes the primary document.
		site.Window.KeyPress(Key.F4, RawInputModifiers.Control, PhysicalKey.F4, null);
		site.Layout();
		Assert.False(site.Doc2.IsCurrentlyOpen);
		Assert.Same(site.Doc1, site.DockSite.PrimaryDocument);
	}

	[AvaloniaFact]
	public void TabContextMenu_RaisesMenuOpening_AndItsCommandsWork()
	{
		var site = new DockingTestSite();
		DockingMenuEventArgs? args = null;
		site.DockSite.MenuOpening += (_, e) => args = e;

		// A right click on a tab raises MenuOpening with the TabContext kind and that tab's
		// window.
		site.Click(DockingTestSite.TabOf(site.Doc1), MouseButton.Right);
		Assert.NotNull(args);
		Assert.Equal(DockingMenuKind.TabContext, args!.Kind);
		Assert.Same(site.Doc1, args.Window);
		// Menu items are found by Name and run with their own CommandParameter, as a click on the
		// item would.
		var closeOthers = args.Menu.Items.OfType<MenuItem>().First(i => i.Name == "CloseOthersDockingMenuItem");
		closeOthers.Command!.Execute(closeOthers.CommandParameter);
		// The menu is hidden so the next step does not run with the popup still open.
		args.Menu.Hide();
		site.Layout();
		Assert.Equal(new[] { site.Doc1 }, site.MdiHost.GetDocuments());

		args = null;
		// The options button part is looked up only after these buttons are turned on.
		site.DockSite.ToolWindowsHaveOptionsButtons = true;
		site.Layout();
		site.Click(DockingTestSite.Part<Button>(site.LeftContainer, "PART_OptionsButton"));
		Assert.Equal(DockingMenuKind.Options, args!.Kind);
		// The item named MakeDocumentWindowDockingMenuItem turns the tool window into a document,
		// as the assertion below checks.
		var float_ = args.Menu.Items.OfType<MenuItem>().First(i => i.Name == "MakeDocumentWindowDockingMenuItem");
		float_.Command!.Execute(float_.CommandParameter);
		site.Layout();
		Assert.Equal(DockingWindowState.Document, site.Left.State);
	}

	[AvaloniaFact]
	public void TitleBarRightClick_OpensTheToolWindowMenu_WhoseCommandsWork()
	{
		var site = new DockingTestSite();
		DockingMenuEventArgs? args = null;
		site.DockSite.MenuOpening += (_, e) => args = e;

		site.Click(DockingTestSite.Part<Control>(site.LeftContainer, "PART_TitleBar"), MouseButton.Right);
		Assert.NotNull(args);
		Assert.Equal(DockingMenuKind.TitleBarContext, args!.Kind);
		Assert.Same(site.Left, args.Window);
		Assert.True(args.Menu.IsOpen);
		var items = args.Menu.Items.OfType<MenuItem>().ToArray();
		// The title bar menu must hold exactly these five items, in this order.
		Assert.Equal(new[] { "MakeFloatingWindowDockingMenuItem", "MakeDockedWindowDockingMenuItem", "MakeDocumentWindowDockingMenuItem", "ToggleWindowAutoHideStateDockingMenuItem", "CloseWindowDockingMenuItem" }, items.Select(i => i.Name));

		var autoHide = items.First(i => i.Name == "ToggleWindowAutoHideStateDockingMenuItem");
		autoHide.Command!.Execute(autoHide.CommandParameter);
		args.Menu.Hide();
		site.Layout();
		Assert.Equal(DockingWindowState.AutoHide, site.Left.State);
	}

	[AvaloniaFact]
	public void ToHierarchyString_DescribesTheTree()
	{
		var site = new DockingTestSite();
		var text = site.DockSite.ToHierarchyString().Replace("\r", "");
		// The regex strips each " - WxH" size suffix, so "ToolWindowContainer - 200x650" becomes
		// "ToolWindowContainer" and the check does not depend on pixel sizes.
		var lines = text.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => System.Text.RegularExpressions.Regex.Replace(l, @" - [\d.]+x[\d.]+", "")).ToArray();
		// Leading tabs give each node's depth. The root split runs horizontally: the left pane, a
		// vertical split of the workspace over the bottom pane, and then the right pane.
		Assert.Equal(new[]
		{
			"DockSite",
			"\tDockHost (primary)",
			"\t\tSplitContainer (horizontal)",
			"\t\t\tToolWindowContainer",
			"\t\t\t\tToolWindow (Left)",
			"\t\t\tSplitContainer (vertical)",
			"\t\t\t\tWorkspace",
			"\t\t\t\t\tTabbedMdiHost",
			"\t\t\t\t\t\tTabbedMdiContainer",
			"\t\t\t\t\t\t\tDocumentWindow (Doc 1)",
			"\t\t\t\t\t\t\tDocumentWindow (Doc 2)",
			"\t\t\t\tToolWindowContainer",
			"\t\t\t\t\tToolWindow (Bottom)",
			"\t\t\tToolWindowContainer",
			"\t\t\t\tToolWindow (Right)",
		}, lines);
	}

	#endregion

	#region Rules

	[AvaloniaFact]
	public void ResolvedPermissions_FollowTheDockSiteAndTheMdiHost()
	{
		var site = new DockingTestSite();
		// Turning off closing for tool windows on the site blocks Left and disables its
		// CloseCommand, but documents can still close.
		site.DockSite.CanToolWindowsClose = false;
		Assert.False(site.Left.CanCloseResolved);
		Assert.False(site.Left.CloseCommand.CanExecute(null));
		Assert.True(site.Doc1.CanCloseResolved);

		// The float setting for documents leaves tool windows able to float.
		site.DockSite.CanDocumentWindowsFloat = false;
		Assert.False(site.Doc1.CanFloatResolved);
		Assert.True(site.Left.CanFloatResolved);

		// The attach setting on the MDI host affects documents only.
		site.MdiHost.CanDocumentsAttach = false;
		Assert.False(site.Doc1.CanAttachResolved);
		Assert.True(site.Left.CanAttachResolved);

		// With no MDI kind there is nothing to host documents, so a tool window can no longer
		// become one.
		site.DockSite.MdiKind = MdiKind.None;
		Assert.False(site.Left.CanBecomeDocumentResolved);
	}

	#endregion
}
