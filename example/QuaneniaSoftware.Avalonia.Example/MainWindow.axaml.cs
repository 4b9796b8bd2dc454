/*
 * Drives the example's main window. Its internal methods are the command targets of the bar
 * buttons: they show a message box, prompts or an in-app window, change the dock site, or save and
 * restore the dock layout and ribbon. Prompt results are appended to the output window's text box.
 * Saved state lives only in two string fields, so a restore does nothing until the matching save
 * has run.
 */
using Avalonia;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.Example {

	/// <summary>
	/// The example's one window.
	/// </summary>
	public partial class MainWindow : RibbonWindow {

		private string? savedLayout;
		private string? savedRibbon;
		/// <summary>
		/// Incremented before use, so the first new document is named "Document 1".
		/// </summary>
		private int documentCount;

		/// <summary>
		/// Initializes the window.
		/// </summary>
		public MainWindow() {
			this.InitializeComponent();

			// The bar buttons bind their commands to the methods below: a Quick Access Toolbar copy of a button copies its command
			this.DataContext = this;

			// The drop-down and more-button menus show a gallery of the ItemsSource items
			string[] fonts = ["Arial", "Calibri", "Consolas"];
			// Both font boxes share the same array instance.
			this.ribbonFontBox.ItemsSource = fonts;
			this.toolBarFontBox.ItemsSource = fonts;
			this.stylesGallery.ItemsSource = new[] { "Normal", "Title", "Subtitle", "Heading 1", "Heading 2", "Heading 3", "Quote", "Emphasis", "Strong", "Caption" };
		}

		/// <summary>
		/// Being async void, this returns to the caller at the await; the chosen result is written
		/// to the output once the box closes.
		/// </summary>
		internal async void ShowMessageBox()
			=> this.WriteOutput("Message box: " + await MessageBox.Show(this, "Save the changes?", "Example",
				MessageBoxButtons.Yes | MessageBoxButtons.No | MessageBoxButtons.Cancel, MessageBoxImage.Question, MessageBoxResult.Yes));

		internal void ShowPromptDialog() => this.ShowPrompt(UserPromptDisplayMode.Dialog);

		internal void ShowPromptOverlay() => this.ShowPrompt(UserPromptDisplayMode.Overlay);

		/// <summary>
		/// The AfterShow callback reports both the result and the state of the check box.
		/// </summary>
		private async void ShowPrompt(UserPromptDisplayMode mode)
			=> await UserPromptBuilder.Configure()
				.WithOwner(this)
				.WithDisplayMode(mode)
				.WithTitle("Example")
				.WithHeaderContent("Delete 3 files?")
				.WithContent("They go to the recycle bin.")
				.WithStatusIcon(MessageBoxImage.Warning)
				.WithCheckBox("Do not ask again")
				.WithExpandedInformation("Show files", "Hide files", "a.txt\nb.txt\nc.txt")
				.WithButton(b => b.WithResult(MessageBoxResult.Yes).WithContent("_Delete").UseAsDefaultResult())
				.WithButton(b => b.WithResult(MessageBoxResult.Cancel).UseAsCloseResult())
				.AfterShow((prompt, result) => this.WriteOutput($"Prompt: {result}, do not ask again: {prompt.Instance!.IsChecked}"))
				.Show();

		internal async void ShowException() {
			try {
				// Thrown and caught at once so that the prompt gets a real exception, with a stack
				// trace set by the throw.
				throw new InvalidOperationException("Something failed.");
			}
			catch (Exception ex) {
				this.WriteOutput("Exception: " + await UserPromptBuilder.Configure().WithOwner(this).ForException(ex).Show());
			}
		}

		private void WriteOutput(string line) {
			// Requires the output window's content to be a TextBox; otherwise the cast throws.
			var output = (TextBox)this.outputWindow.Content!;
			// Each line is preceded by a newline, not followed by one.
			output.Text += Environment.NewLine + line;
		}

		internal void ShowWindowControl() {
			var host = new WindowControlOverlayHost { Content = new TextBlock { Text = "An in-app window: drag it by its title bar, resize it by its edges.", Margin = new Thickness(24) } };
			// When the WindowControl raises Closed, the host is removed from this window's
			// overlay.
			host.AddHandler(WindowControl.ClosedEvent, (_, _) => WindowOverlayManager.Hide(this, host));
			WindowOverlayManager.Show(this, host);
		}

		internal void SaveLayout()
			=> this.savedLayout = new DockSiteLayoutSerializer().SaveToString(this.dockSite);

		internal void RestoreLayout() {
			// Null means nothing was saved yet, so the restore is skipped.
			if (this.savedLayout != null)
				new DockSiteLayoutSerializer().LoadFromString(this.savedLayout, this.dockSite);
		}

		internal void SaveRibbon()
			=> this.savedRibbon = new RibbonSerializer().Serialize(this.ribbon);

		internal void RestoreRibbon() {
			if (this.savedRibbon != null)
				new RibbonSerializer().Deserialize(this.ribbon, this.savedRibbon);
		}

		/// <summary>
		/// With no active window, the null-conditional call does nothing.
		/// </summary>
		internal void Float() => this.dockSite.ActiveWindow?.Float();

		/// <summary>
		/// Only tool windows can auto-hide or dock here; for a document window the cast yields null
		/// and nothing happens.
		/// </summary>
		internal void AutoHide() => (this.dockSite.ActiveWindow as ToolWindow)?.AutoHide();

		internal void Dock() => (this.dockSite.ActiveWindow as ToolWindow)?.Dock();

		/// <summary>
		/// The counter is incremented before use: with documentCount 1, the title is "Document 2".
		/// </summary>
		internal void NewDocument() => this.OpenDocument($"Document {++this.documentCount}");

		internal void OpenDocument(object? recentDocument) {
			this.backstage.IsOpen = false;
			// A RecentDocumentItem gives its DocumentName; any other argument, such as the string
			// from NewDocument, gives its ToString().
			var document = new DocumentWindow { Title = (recentDocument as RecentDocumentItem)?.DocumentName ?? recentDocument?.ToString(), Content = new TextBox { AcceptsReturn = true }, DockSite = this.dockSite };
			document.Activate();
		}

		/// <summary>
		/// Standard becomes Tabbed; any other kind becomes Standard.
		/// </summary>
		internal void ToggleMdiKind()
			=> this.dockSite.MdiKind = this.dockSite.MdiKind == MdiKind.Standard ? MdiKind.Tabbed : MdiKind.Standard;

		private void OnNewTabRequested(object? sender, EventArgs e) {
			var tabControl = (AdvancedTabControl)sender!;
			// The count is read before the add, so with 2 items the new tab is "Page 2".
			var tab = new AdvancedTabItem { Header = $"Page {tabControl.Items.Count}", CanClose = true, Content = new TextBox { Margin = new Thickness(12), AcceptsReturn = true } };
			tabControl.Items.Add(tab);
			tabControl.SelectedItem = tab;
		}

	}

}
