using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Layout;
using Avalonia.Threading;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;
using Xunit;

namespace QuaneniaSoftware.Tests.Docking;

/// <summary>
/// Saving a dock site's layout to XML and restoring it, as an app does with <see cref="DockSiteLayoutSerializer"/>.
/// </summary>
public class LayoutSerializerTests
{
	/// <summary>Tool windows left and bottom around two documents in tabbed MDI.</summary>
	private sealed class Site
	{
		public Site()
		{
			this.Left = new ToolWindow { Name = "left", Title = "Left", Content = new TextBox() };
			this.Bottom = new ToolWindow { Name = "bottom", Title = "Bottom", Content = new TextBox() };
			this.Doc1 = new DocumentWindow { Name = "doc1", Title = "Doc 1", Content = new TextBox() };
			this.Doc2 = new DocumentWindow { Name = "doc2", Title = "Doc 2", Content = new TextBox() };

			var workspace = new Workspace { Content = new TabbedMdiHost { Child = new TabbedMdiContainer { Windows = { this.Doc1, this.Doc2 } } } };
			var center = new SplitContainer { Orientation = Orientation.Vertical, Children = { workspace, new ToolWindowContainer { Windows = { this.Bottom } } } };
			this.DockSite = new DockSite { UseHostedFloatingWindows = true, UseHostedPopups = true, Child = new SplitContainer { Children = { new ToolWindowContainer { Windows = { this.Left } }, center } } };
			this.Window = new Window { Width = 1000, Height = 700, Content = this.DockSite };
			this.Window.Show();
			this.Layout();
		}

		public ToolWindow Left { get; }
		public ToolWindow Bottom { get; }
		public DocumentWindow Doc1 { get; }
		public DocumentWindow Doc2 { get; }
		public DockSite DockSite { get; }
		public Window Window { get; }

		public void Layout()
		{
			for (var i = 0; i < 3; i++)
			{
				Dispatcher.UIThread.RunJobs();
				this.Window.UpdateLayout();
			}
		}

		public string Save(DockSiteLayoutSerializer? serializer = null) => (serializer ?? new DockSiteLayoutSerializer()).SaveToString(this.DockSite);

		public void Restore(string xml, DockSiteLayoutSerializer? serializer = null)
		{
			(serializer ?? new DockSiteLayoutSerializer()).LoadFromString(xml, this.DockSite);
			this.Layout();
		}
	}

	[AvaloniaFact]
	public void RestoreLayout_BringsBackEveryWindowWhereItWas_AfterTheUserChangedTheLayout()
	{
		var site = new Site();
		var layout = site.DockSite.ToHierarchyString();
		var xml = site.Save();

		site.Bottom.AutoHide();
		site.Left.Close();
		site.Doc2.Float();
		site.Layout();
		Assert.NotEqual(layout, site.DockSite.ToHierarchyString());

		site.Restore(xml);
		Assert.Equal(layout, site.DockSite.ToHierarchyString());
		Assert.All(new DockingWindow[] { site.Left, site.Bottom, site.Doc1, site.Doc2 }, w => Assert.True(w.IsOpen, w.Title));
		Assert.False(site.Left.IsFloating);
	}

	/// <summary>Saves the layout of a site that also has an "Output" tool window beside Bottom.</summary>
	private static string SaveWithOutputWindow()
	{
		var site = new Site();
		var output = new ToolWindow { Name = "output", Title = "Output" };
		site.Bottom.ParentContainer!.Windows.Add(output);
		site.Layout();
		return site.Save();
	}

	[AvaloniaTheory]
	[InlineData(DockingWindowDeserializationBehavior.Discard)]
	[InlineData(DockingWindowDeserializationBehavior.AutoCreate)]
	[InlineData(DockingWindowDeserializationBehavior.LazyLoad)]
	public void ToolWindowDeserializationBehavior_DecidesWhatBecomesOfAWindowTheSiteDoesNotHave(DockingWindowDeserializationBehavior behavior)
	{
		var xml = SaveWithOutputWindow();
		var site = new Site();

		site.Restore(xml, new DockSiteLayoutSerializer { ToolWindowDeserializationBehavior = behavior });
		var output = site.DockSite.ToolWindows.FirstOrDefault(w => w.Name == "output");
		if (behavior == DockingWindowDeserializationBehavior.AutoCreate)
		{
			Assert.Equal("Output", output!.Title);
			Assert.Same(site.Bottom.ParentContainer, output.ParentContainer);
			return;
		}

		Assert.Null(output);
		output = new ToolWindow { Name = "output", Title = "Output" };
		site.DockSite.ToolWindows.Add(output);
		output.Open();
		site.Layout();
		if (behavior == DockingWindowDeserializationBehavior.LazyLoad)
			Assert.Same(site.Bottom.ParentContainer, output.ParentContainer);
		else
			Assert.NotSame(site.Bottom.ParentContainer, output.ParentContainer);
	}

	[AvaloniaFact]
	public void DockingWindowDeserializing_LetsTheAppSupplyAWindow()
	{
		var xml = SaveWithOutputWindow();
		var site = new Site();
		var serializer = new DockSiteLayoutSerializer();
		serializer.DockingWindowDeserializing += (_, e) => e.Window ??= (e.Node.Name == "output") ? new ToolWindow { Title = "Supplied" } : null;

		site.Restore(xml, serializer);

		var supplied = site.DockSite.ToolWindows.Single(w => w.Title == "Supplied");
		Assert.True(supplied.IsOpen);
		Assert.Same(site.Bottom.ParentContainer, supplied.ParentContainer);
	}

	[AvaloniaFact]
	public void WindowsOnly_RestoresTheToolWindows_AndKeepsTheCurrentDocuments()
	{
		var site = new Site();
		var xml = site.Save(new DockSiteLayoutSerializer { SerializationBehavior = DockSiteSerializationBehavior.WindowsOnly });
		site.Left.Close();
		site.Doc2.MoveToNewVerticalContainerCommand.Execute(null);
		site.Layout();

		site.Restore(xml, new DockSiteLayoutSerializer { SerializationBehavior = DockSiteSerializationBehavior.WindowsOnly });

		Assert.True(site.Left.IsOpen);
		Assert.NotSame(site.Doc1.ParentContainer, site.Doc2.ParentContainer);
		Assert.True(site.Doc1.IsOpen && site.Doc2.IsOpen);
	}

	[AvaloniaFact]
	public void CanKeepExistingDocumentWindowsOpen_KeepsDocumentsTheLayoutDoesNotName()
	{
		var site = new Site();
		var xml = site.Save();
		var doc3 = new DocumentWindow { Name = "doc3", Title = "Doc 3" };
		site.DockSite.DocumentWindows.Add(doc3);
		doc3.Open();
		site.Layout();

		site.Restore(xml, new DockSiteLayoutSerializer { CanKeepExistingDocumentWindowsOpen = true });
		Assert.True(doc3.IsOpen);

		site.Restore(xml);
		Assert.False(doc3.IsOpen);
	}
}
