namespace QuaneniaSoftware.UI.Avalonia.Controls
{
	using global::Avalonia.Interactivity;

	/// <summary>
	/// Provides event data for a routed prompt response event.
	/// </summary>
	public class UserPromptResponseEventArgs : CancelRoutedEventArgs
	{
		/// <summary>
		/// Gets or sets the response.
		/// </summary>
		public object? Response { get; set; }
	}
}
