/*
 * Tests that drive a DockingTestSite through standard MDI: switching the MDI kind, arranging the
 * document windows, and restoring and activating them. Each test builds a fresh site and then
 * changes a property or executes a dock site command. It calls Layout before asserting, because
 * the host, the bounds and the ZIndex values are only read after a layout pass. WindowControlOf
 * gets from a DockingWindow to the WindowControl that frames it inside the StandardMdiHost, and
 * most assertions read positions from those frames.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using Xunit;

namespace QuaneniaSoftware.Tests.Docking;

/// <summary>
/// Switching between tabbed and standard MDI, and the document windows of standard MDI.
/// </summary>
public class StandardMdiTests
{
	/// <summary>
	/// Walks up the visual ancestors. First throws when there is no WindowControl above the window,
	/// so call it only while standard MDI is the kind in use.
	/// </summary>
	private static WindowControl WindowControlOf(DockingWindow window)
		=> window.GetVisualAncestors().OfType<WindowControl>().First();

	[AvaloniaFact]
	public void SetMdiKindCommand_MovesTheOpenDocumentsToTheNewKindOfHost()
	{
		var site = new DockingTestSite();

		site.DockSite.SetMdiKindCommand.Execute(MdiKind.Standard);
		site.Layout();
		Assert.Equal(MdiKind.Standard, site.DockSite.MdiKind);
		var host = site.Find<StandardMdiHost>();
		// The host lists the documents in the order the site opened them: Doc1, then Doc2.
		Assert.Equal(new DockingWindow[] { site.Doc1, site.Doc2 }, host.Windows);
		Assert.Equal("Doc 1", WindowControlOf(site.Doc1).Title);

		site.DockSite.SetMdiKindCommand.Execute(MdiKind.Tabbed);
		site.Layout();
		Assert.Null(site.FindOrNull<StandardMdiHost>());
		// Going back to tabbed puts both documents into one shared TabbedMdiContainer, and both
		// stay open.
		Assert.Same(site.Doc1.ParentContainer, site.Doc2.ParentContainer);
		Assert.IsType<TabbedMdiContainer>(site.Doc1.ParentContainer);
		Assert.True(site.Doc1.IsOpen && site.Doc2.IsOpen);

		// Without an MDI host the documents close
		site.DockSite.SetMdiKindCommand.Execute(MdiKind.None);
		site.Layout();
		Assert.False(site.Doc1.IsOpen || site.Doc2.IsOpen);
	}

	[AvaloniaFact]
	public void StandardMdi_CascadesTilesAndMaximizesTheDocumentWindows()
	{
		var site = new DockingTestSite();
		site.DockSite.MdiKind = MdiKind.Standard;
		site.Layout();
		var host = site.Find<StandardMdiHost>();
		var doc1 = WindowControlOf(site.Doc1);
		var doc2 = WindowControlOf(site.Doc2);

		// New documents cascade
		Assert.Equal(doc1.Left + 24, doc2.Left);
		Assert.Equal(doc1.Top + 24, doc2.Top);

		site.DockSite.TileDocumentsHorizontallyCommand.Execute(null);
		site.Layout();
		// With two windows, horizontal tiling gives each half the host width. The last argument is
		// xUnit's decimal precision, so fractional pixels still compare equal.
		Assert.Equal(host.Bounds.Width / 2, doc1.Bounds.Width, 1);
		Assert.Equal(doc1.Bounds.Right, doc2.Bounds.Left, 1);

		site.DockSite.TileDocumentsVerticallyCommand.Execute(null);
		site.Layout();
		Assert.Equal(host.Bounds.Height / 2, doc1.Bounds.Height, 1);

		host.AreWindowsMaximized = true;
		site.Layout();
		// A maximized window fills the whole host, whatever its earlier cascaded or tiled size.
		Assert.Equal(host.Bounds.Size, doc2.Bounds.Size);

		site.DockSite.CascadeDocumentsCommand.Execute(null);
		site.Layout();
		// Cascading also clears maximization, and the windows get distinct positions again.
		Assert.False(host.AreWindowsMaximized);
		Assert.NotEqual(doc1.Left, doc2.Left);

		// Without auto-cascade a new document opens at the origin
		host.IsAutoCascadeEnabled = false;
		var doc3 = new DocumentWindow { Title = "Doc 3" };
		site.DockSite.DocumentWindows.Add(doc3);
		doc3.Open();
		site.Layout();
		// A new document placed without cascading starts at the host's top-left corner.
		Assert.Equal(new Point(0, 0), WindowControlOf(doc3).Bounds.Position);
	}

	[AvaloniaFact]
	public void RestoringMaximizedWindows_PutsThemBack_AndActivatingOrCascadingBringsTheActiveOneToTheFront()
	{
		var site = new DockingTestSite();
		site.DockSite.MdiKind = MdiKind.Standard;
		site.Layout();
		var doc1 = WindowControlOf(site.Doc1);
		var doc2 = WindowControlOf(site.Doc2);

		doc2.WindowState = WindowState.Maximized;
		site.Layout();
		doc2.WindowState = WindowState.Normal;
		site.Layout();
		// Restoring puts doc2 back at its cascaded place, one 24 px step from doc1 at the origin.
		Assert.Equal(new Point(24, 24), doc2.Bounds.Position);

		site.Doc1.Activate();
		site.Layout();
		// Activating a window raises its ZIndex above the others.
		Assert.True(doc1.ZIndex > doc2.ZIndex);

		site.DockSite.CascadeDocumentsCommand.Execute(null);
		site.Layout();
		// After cascading, the active doc1 comes last in the cascade: it is offset furthest and
		// stays on top.
		Assert.True(doc1.Bounds.X > doc2.Bounds.X);
		Assert.True(doc1.ZIndex > doc2.ZIndex);
	}
}
