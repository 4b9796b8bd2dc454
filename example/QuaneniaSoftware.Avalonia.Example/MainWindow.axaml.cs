using Avalonia.Controls;

namespace QuaneniaSoftware.Example {

	/// <summary>
	/// The example's one window.
	/// </summary>
	public partial class MainWindow : Window {

		/// <summary>
		/// Initializes the window.
		/// </summary>
		public MainWindow() {
			this.InitializeComponent();
		}

	}

}
