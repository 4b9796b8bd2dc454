using Avalonia;

namespace QuaneniaSoftware.Example {

	/// <summary>
	/// The example application's entry point.
	/// </summary>
	internal static class Program {

		[STAThread]
		public static void Main(string[] args)
			=> BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

		/// <summary>
		/// Configures the application (also used by the designer).
		/// </summary>
		public static AppBuilder BuildAvaloniaApp()
			=> AppBuilder.Configure<App>()
				.UsePlatformDetect()
				.LogToTrace();

	}

}
