/*
 * Loads the application's XAML, then opens a MainWindow as the main window, but only under a
 * classic desktop lifetime, before the base completion step runs.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;

namespace QuaneniaSoftware.Example {

	/// <summary>
	/// The example application.
	/// </summary>
	public partial class App : Application {

		/// <inheritdoc/>
		public override void Initialize()
			=> AvaloniaXamlLoader.Load(this);

		/// <inheritdoc/>
		public override void OnFrameworkInitializationCompleted() {
			// Other lifetimes get no window from this code.
			if (this.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
				desktop.MainWindow = new MainWindow();

			base.OnFrameworkInitializationCompleted();
		}

	}

}
