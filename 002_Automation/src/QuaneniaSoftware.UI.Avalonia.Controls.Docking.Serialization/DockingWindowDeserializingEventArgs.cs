namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;

using System;

/// <summary>
/// Provides data for the <see cref="DockSiteLayoutSerializer.DockingWindowDeserializing"/> event.
/// </summary>
public class DockingWindowDeserializingEventArgs : EventArgs
{
	/// <summary>
	/// Initializes a new instance of the <see cref="DockingWindowDeserializingEventArgs"/> class.
	/// </summary>
	/// <param name="window">The window the data is applied to, if any.</param>
	/// <param name="node">The serialized window.</param>
	public DockingWindowDeserializingEventArgs(DockingWindow? window, XmlDockingWindow node)
	{
		this.Window = window;
		this.Node = node ?? throw new ArgumentNullException(nameof(node));
	}

	/// <summary>
	/// Gets the serialized window.
	/// </summary>
	public XmlDockingWindow Node { get; }

	/// <summary>
	/// Gets or sets the window the data is applied to; <c>null</c> skips it.
	/// </summary>
	public DockingWindow? Window { get; set; }
}
