using Avalonia;
using Avalonia.Headless;
using Avalonia.Themes.Fluent;

[assembly: AvaloniaTestApplication(typeof(QuaneniaSoftware.Tests.TestApp))]

namespace QuaneniaSoftware.Tests {

	/// <summary>
	/// The application the headless tests run in, themed as the example app is.
	/// </summary>
	public class TestApp : Application {

		/// <summary>
		/// Skia does the drawing in place of the headless stub, so text and layout are measured as
		/// in a real run.
		/// </summary>
		public static AppBuilder BuildAvaloniaApp()
			=> AppBuilder.Configure<TestApp>()
				.UseSkia()
				.UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });

		public override void Initialize() {
			this.Styles.Add(new FluentTheme());
			// Added after Fluent so its styles win wherever both set the same property.
			this.Styles.Add(new QuaneniaSoftware.UI.Avalonia.Themes.ModernTheme());
		}

	}

}
