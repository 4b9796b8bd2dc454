namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Input;
using global::Avalonia.Controls.Primitives;


using QuaneniaSoftware.Internal;

partial class ChromedWindow
{
	/// <summary>
	/// Positions the window and its content.
	/// </summary>
	/// <param name="finalRect">The final area for the window.</param>
	protected override void ArrangeCore(Rect finalRect)
	{
		// Assigning the current position back after arranging pushes it to the platform again.
		// Windows not in the Normal state and those at X 0 are skipped.
		base.ArrangeCore(finalRect);

		// On Linux, reapply the position of a normal window that is away from the left edge
		if (OperatingSystem.IsLinux() && (this.WindowState == WindowState.Normal) && (this.Position.X != 0))
			this.Position = this.Position;
	}

	/// <summary>
	/// Provides Win32 message handling.
	/// </summary>
	/// <param name="hWnd">The window handle.</param>
	/// <param name="msg">The message.</param>
	/// <param name="wParam">The message's wParam value.</param>
	/// <param name="lParam">The message's lParam value.</param>
	/// <param name="handled">Whether the message was handled.</param>
	/// <returns>The result of the message processing.</returns>
	protected virtual IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam, ref bool handled)
	{
		// By default no message is handled and the result is zero. Overrides set handled to claim
		// a message.
		handled = false;
		return IntPtr.Zero;
	}
}
