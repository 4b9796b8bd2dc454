/*
 * Saves a dock site's layout to an XML string with DockSiteLayoutSerializer and loads it back,
 * usually into a fresh DockingTestSite. Helper sites build layouts holding a window the restoring
 * site lacks: an Output tool window or a Doc 3 document. The theories then check what each
 * deserialization behavior does with that unknown window, either when restoring or when the app
 * later adds a window by the same name. Other tests cover a handler that supplies windows,
 * restoring tool windows only, and keeping documents the layout does not name. Windows are matched
 * by Name across sites, so those names must agree.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;
using Xunit;

namespace QuaneniaSoftware.Tests.Docking;

/// <summary>
/// Saving a dock site's layout to XML and restoring it, as an app does with <see cref="DockSiteLayoutSerializer"/>.
/// </summary>
public class LayoutSerializerTests
{
	/// <summary>
	/// Without a serializer argument, a default DockSiteLayoutSerializer is used.
	/// </summary>
	private static string Save(DockingTestSite site, DockSiteLayoutSerializer? serializer = null)
		=> (serializer ?? new DockSiteLayoutSerializer()).SaveToString(site.DockSite);

	/// <summary>
	/// Layout runs after loading so the restored tree has settled before it is asserted on.
	/// </summary>
	private static void Restore(DockingTestSite site, string xml, DockSiteLayoutSerializer? serializer = null)
	{
		(serializer ?? new DockSiteLayoutSerializer()).LoadFromString(xml, site.DockSite);
		site.Layout();
	}

	[AvaloniaFact]
	public void RestoreLayout_BringsBackEveryWindowWhereItWas_AfterTheUserChangedTheLayout()
	{
		var site = new DockingTestSite();
		// The hierarchy string is taken before any change and serves as the picture of the
		// original layout.
		var layout = site.DockSite.ToHierarchyString();
		var xml = Save(site);

		site.Bottom.AutoHide();
		site.Left.Close();
		site.Doc2.Float();
		site.Layout();
		Assert.NotEqual(layout, site.DockSite.ToHierarchyString());

		// Restoring undoes the auto-hide, the close and the float: the tree matches the saved one
		// and every window is open again.
		Restore(site, xml);
		Assert.Equal(layout, site.DockSite.ToHierarchyString());
		Assert.All(new DockingWindow[] { site.Left, site.Bottom, site.Doc1, site.Doc2 }, w => Assert.True(w.IsOpen, w.Title));
		Assert.False(site.Left.IsFloating);
	}

	/// <summary>Saves the layout of a site that also has an "Output" tool window beside Bottom.</summary>
	private static string SaveWithOutputWindow()
	{
		// The Output window is added straight to Bottom's container, so the saved layout places it
		// there. It has no content.
		var site = new DockingTestSite();
		var output = new ToolWindow { Name = "output", Title = "Output" };
		site.Bottom.ParentContainer!.Windows.Add(output);
		site.Layout();
		return Save(site);
	}

	[AvaloniaTheory]
	[InlineData(DockingWindowDeserializationBehavior.Discard)]
	[InlineData(DockingWindowDeserializationBehavior.AutoCreate)]
	[InlineData(DockingWindowDeserializationBehavior.LazyLoad)]
	public void ToolWindowDeserializationBehavior_DecidesWhatBecomesOfAWindowTheSiteDoesNotHave(DockingWindowDeserializationBehavior behavior)
	{
		// The XML comes from another site instance, so the restoring site knows no window named
		// output.
		var xml = SaveWithOutputWindow();
		var site = new DockingTestSite();

		Restore(site, xml, new DockSiteLayoutSerializer { ToolWindowDeserializationBehavior = behavior });
		var output = site.DockSite.ToolWindows.FirstOrDefault(w => w.Name == "output");
		if (behavior == DockingWindowDeserializationBehavior.AutoCreate)
		{
			Assert.Equal("Output", output!.Title);
			Assert.Same(site.Bottom.ParentContainer, output.ParentContainer);
			return;
		}

		// Except under AutoCreate, no window exists after the restore, so the test registers one
		// and opens it itself.
		Assert.Null(output);
		output = new ToolWindow { Name = "output", Title = "Output" };
		site.DockSite.ToolWindows.Add(output);
		output.Open();
		site.Layout();
		// Only LazyLoad remembers the saved place for a window that arrives later; under Discard
		// the window goes elsewhere.
		if (behavior == DockingWindowDeserializationBehavior.LazyLoad)
			Assert.Same(site.Bottom.ParentContainer, output.ParentContainer);
		else
			Assert.NotSame(site.Bottom.ParentContainer, output.ParentContainer);
	}

	/// <summary>Saves the layout of a site that also has a "Doc 3" document beside Doc 2, in a tab group of their own.</summary>
	private static string SaveWithThirdDocument()
	{
		var site = new DockingTestSite();
		// Doc2 moves into a tab group of its own, and Doc 3 joins that group.
		site.Doc2.MoveToNewVerticalContainerCommand.Execute(null);
		site.Layout();
		site.Doc2.ParentContainer!.Windows.Add(new DocumentWindow { Name = "doc3", Title = "Doc 3" });
		site.Layout();
		return Save(site);
	}

	[AvaloniaTheory]
	[InlineData(DockingWindowDeserializationBehavior.Discard)]
	[InlineData(DockingWindowDeserializationBehavior.AutoCreate)]
	[InlineData(DockingWindowDeserializationBehavior.LazyLoad)]
	public void DocumentWindowDeserializationBehavior_DecidesWhatBecomesOfADocumentTheSiteDoesNotHave(DockingWindowDeserializationBehavior behavior)
	{
		var xml = SaveWithThirdDocument();
		var site = new DockingTestSite();

		Restore(site, xml, new DockSiteLayoutSerializer { DocumentWindowDeserializationBehavior = behavior });
		var doc3 = site.DockSite.DocumentWindows.FirstOrDefault(w => w.Name == "doc3");
		if (behavior == DockingWindowDeserializationBehavior.AutoCreate)
		{
			Assert.Equal("Doc 3", doc3!.Title);
			Assert.Same(site.Doc2.ParentContainer, doc3.ParentContainer);
			Assert.NotSame(site.Doc1.ParentContainer, doc3.ParentContainer);
			return;
		}

		Assert.Null(doc3);
		// Activating Doc1 gives a later document that has no remembered place a known target:
		// Doc1's group.
		site.Doc1.Activate();
		doc3 = new DocumentWindow { Name = "doc3", Title = "Doc 3" };
		site.DockSite.DocumentWindows.Add(doc3);
		doc3.Open();
		site.Layout();
		// Under LazyLoad, Doc 3 returns to Doc2's saved group; under Discard it opens beside the
		// active Doc1.
		Assert.Same((behavior == DockingWindowDeserializationBehavior.LazyLoad) ? site.Doc2.ParentContainer : site.Doc1.ParentContainer, doc3.ParentContainer);
	}

	[AvaloniaFact]
	public void DockingWindowDeserializing_LetsTheAppSupplyAWindow()
	{
		var xml = SaveWithOutputWindow();
		var site = new DockingTestSite();
		var serializer = new DockSiteLayoutSerializer();
		// ??= keeps any window already set on the event. Only the node named output gets a
		// supplied window, and the restore places it beside Bottom.
		serializer.DockingWindowDeserializing += (_, e) => e.Window ??= (e.Node.Name == "output") ? new ToolWindow { Title = "Supplied" } : null;

		Restore(site, xml, serializer);

		var supplied = site.DockSite.ToolWindows.Single(w => w.Title == "Supplied");
		Assert.True(supplied.IsOpen);
		Assert.Same(site.Bottom.ParentContainer, supplied.ParentContainer);
	}

	[AvaloniaFact]
	public void WindowsOnly_RestoresTheToolWindows_AndKeepsTheCurrentDocuments()
	{
		var site = new DockingTestSite();
		// Both the save and the restore use WindowsOnly, so the document split made afterwards is
		// not undone.
		var xml = Save(site, new DockSiteLayoutSerializer { SerializationBehavior = DockSiteSerializationBehavior.WindowsOnly });
		site.Left.Close();
		site.Doc2.MoveToNewVerticalContainerCommand.Execute(null);
		site.Layout();

		Restore(site, xml, new DockSiteLayoutSerializer { SerializationBehavior = DockSiteSerializationBehavior.WindowsOnly });

		Assert.True(site.Left.IsOpen);
		Assert.NotSame(site.Doc1.ParentContainer, site.Doc2.ParentContainer);
		Assert.True(site.Doc1.IsOpen && site.Doc2.IsOpen);
	}

	[AvaloniaFact]
	public void CanKeepExistingDocumentWindowsOpen_KeepsDocumentsTheLayoutDoesNotName()
	{
		var site = new DockingTestSite();
		var xml = Save(site);
		var doc3 = new DocumentWindow { Name = "doc3", Title = "Doc 3" };
		site.DockSite.DocumentWindows.Add(doc3);
		doc3.Open();
		site.Layout();

		// With CanKeepExistingDocumentWindowsOpen, a document missing from the layout stays open;
		// the default restore below closes it.
		Restore(site, xml, new DockSiteLayoutSerializer { CanKeepExistingDocumentWindowsOpen = true });
		Assert.True(doc3.IsOpen);

		Restore(site, xml);
		Assert.False(doc3.IsOpen);
	}
}
