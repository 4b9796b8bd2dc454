using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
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
		private int documentCount;

		/// <summary>
		/// Initializes the window.
		/// </summary>
		public MainWindow() {
			this.InitializeComponent();
		}

		private async void OnMessageBox(object? sender, RoutedEventArgs e)
			=> await MessageBox.Show(this, "Save the changes?", "Example",
				MessageBoxButtons.Yes | MessageBoxButtons.No | MessageBoxButtons.Cancel, MessageBoxImage.Question, MessageBoxResult.Yes);

		private void OnPromptDialog(object? sender, RoutedEventArgs e) => this.ShowPrompt(UserPromptDisplayMode.Dialog);

		private void OnPromptOverlay(object? sender, RoutedEventArgs e) => this.ShowPrompt(UserPromptDisplayMode.Overlay);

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
				.Show();

		private async void OnException(object? sender, RoutedEventArgs e) {
			try {
				throw new InvalidOperationException("Something failed.");
			}
			catch (Exception ex) {
				await UserPromptBuilder.Configure().WithOwner(this).ForException(ex).Show();
			}
		}

		private void OnWindowControl(object? sender, RoutedEventArgs e) {
			var host = new WindowControlOverlayHost { Content = new TextBlock { Text = "An in-app window: drag it by its title bar, resize it by its edges.", Margin = new Thickness(24) } };
			host.AddHandler(WindowControl.ClosedEvent, (_, _) => WindowOverlayManager.Hide(this, host));
			WindowOverlayManager.Show(this, host);
		}

		private void OnSaveLayout(object? sender, RoutedEventArgs e)
			=> this.savedLayout = new DockSiteLayoutSerializer().SaveToString(this.dockSite);

		private void OnRestoreLayout(object? sender, RoutedEventArgs e) {
			if (this.savedLayout != null)
				new DockSiteLayoutSerializer().LoadFromString(this.savedLayout, this.dockSite);
		}

		private void OnSaveRibbon(object? sender, RoutedEventArgs e)
			=> this.savedRibbon = new RibbonSerializer().Serialize(this.ribbon);

		private void OnRestoreRibbon(object? sender, RoutedEventArgs e) {
			if (this.savedRibbon != null)
				new RibbonSerializer().Deserialize(this.ribbon, this.savedRibbon);
		}

		private void OnFloat(object? sender, RoutedEventArgs e) => this.dockSite.ActiveWindow?.Float();

		private void OnAutoHide(object? sender, RoutedEventArgs e) => (this.dockSite.ActiveWindow as ToolWindow)?.AutoHide();

		private void OnDock(object? sender, RoutedEventArgs e) => (this.dockSite.ActiveWindow as ToolWindow)?.Dock();

		private void OnNewDocument(object? sender, RoutedEventArgs e) {
			var document = new DocumentWindow { Title = $"Document {++this.documentCount}", Content = new TextBox { AcceptsReturn = true }, DockSite = this.dockSite };
			document.Activate();
		}

		private void OnToggleMdiKind(object? sender, RoutedEventArgs e)
			=> this.dockSite.MdiKind = this.dockSite.MdiKind == MdiKind.Standard ? MdiKind.Tabbed : MdiKind.Standard;

		private void OnNewTabRequested(object? sender, EventArgs e) {
			var tabControl = (AdvancedTabControl)sender!;
			var tab = new AdvancedTabItem { Header = $"Page {tabControl.Items.Count}", CanClose = true, Content = new TextBox { Margin = new Thickness(12), AcceptsReturn = true } };
			tabControl.Items.Add(tab);
			tabControl.SelectedItem = tab;
		}

	}

}
