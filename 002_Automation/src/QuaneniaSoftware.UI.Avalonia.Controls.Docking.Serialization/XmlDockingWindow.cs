namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;

using System;
using System.ComponentModel;
using System.Xml.Serialization;
using global::Avalonia;

/// <summary>
/// Serves as the base class of the XML representation of a <see cref="DockingWindow"/>.
/// </summary>
public abstract class XmlDockingWindow : XmlDockingObject
{
	/// <summary>
	/// Gets or sets the size of the window's container when docked.
	/// </summary>
	[XmlIgnore]
	public Size ContainerDockedSize { get; set; }

	/// <summary>
	/// Gets or sets the serialized value of the <see cref="ContainerDockedSize"/> property.
	/// </summary>
	[XmlAttribute("ContainerDockedSize"), EditorBrowsable(EditorBrowsableState.Never)]
	public string ContainerDockedSizeSerializable
	{
		get => SizeToString(this.ContainerDockedSize);
		set => this.ContainerDockedSize = StringToSize(value) ?? default;
	}

	/// <summary>
	/// Gets or sets a value indicating whether the window was open.
	/// </summary>
	[XmlAttribute]
	public bool IsOpen { get; set; }

	/// <summary>
	/// Gets or sets the date and time the window was last active.
	/// </summary>
	[XmlAttribute]
	public DateTime LastActiveDateTime { get; set; }

	/// <summary>
	/// Gets or sets the name of the window.
	/// </summary>
	[XmlAttribute]
	public string? Name { get; set; }

	/// <summary>
	/// Gets or sets the identifier that matches the window with its serialized data.
	/// </summary>
	[XmlAttribute]
	public string? SerializationId { get; set; }

	/// <summary>
	/// Gets or sets the state of the window.
	/// </summary>
	[XmlAttribute]
	public DockingWindowState State { get; set; }

	/// <summary>
	/// Gets or sets the title of the window.
	/// </summary>
	[XmlAttribute]
	public string? Title { get; set; }

	/// <summary>
	/// Gets or sets the unique ID of the window.
	/// </summary>
	[XmlAttribute]
	public Guid UniqueId { get; set; }

	/// <summary>
	/// Creates a window for the serialized data when no registered window matches it.
	/// </summary>
	/// <returns>The new <see cref="DockingWindow"/>.</returns>
	internal DockingWindow? CreateDockingWindow()
	{
		var window = this.CreateWindow();
		window.Name = this.Name;
		window.SerializationId = this.SerializationId;
		window.Title = this.Title;
		return window;
	}

	/// <summary>
	/// Creates an empty window of the serialized kind.
	/// </summary>
	/// <returns>The new <see cref="DockingWindow"/>.</returns>
	private protected abstract DockingWindow CreateWindow();

	/// <inheritdoc/>
	internal override void Deserialize(AvaloniaObject obj)
	{
		if (obj is not DockingWindow window)
			throw new ArgumentException("Object must be of type DockingWindow");
		base.Deserialize(obj);

		if (this.UniqueId != Guid.Empty)
			window.UniqueId = this.UniqueId;
		window.State = this.State;
		window.ContainerDockedSize = this.ContainerDockedSize;
		window.LastActiveDateTime = this.LastActiveDateTime;
	}

	/// <inheritdoc/>
	internal override void Serialize(AvaloniaObject obj)
	{
		if (obj is not DockingWindow window)
			throw new ArgumentException("Object must be of type DockingWindow");
		base.Serialize(obj);

		this.UniqueId = window.UniqueId;
		this.SerializationId = window.SerializationId;
		this.Name = window.Name;
		this.Title = window.Title;
		this.IsOpen = window.IsOpen;
		this.State = window.State;
		this.ContainerDockedSize = window.ContainerDockedSize;
		this.LastActiveDateTime = window.LastActiveDateTime;
	}
}
