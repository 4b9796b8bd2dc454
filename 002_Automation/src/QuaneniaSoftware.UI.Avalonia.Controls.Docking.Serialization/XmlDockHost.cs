namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization
{
	using global::Avalonia;
	using global::Avalonia.Controls;
	using QuaneniaSoftware.UI.Avalonia.Serialization;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
    using System.Linq;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents the XML representation of a <see cref="DockHost"/>.
    /// </summary>
    [XmlType("DockHost")]
	public class XmlDockHost : XmlDockingObject
	{
		/// <summary>
		/// Guid.Empty, the default, stands for no ID here.
		/// </summary>
		private Guid uniqueId;
		private XmlAutoHideContainers autoHideContainers;
		private XmlObjectBase content;
		private Point? floatingWindowLocation;
		private Size floatingWindowSize;
		private WindowState floatingWindowState;

		/// <summary>
		/// Deserializes the object from the expanded, runtime approach.
		/// </summary>
		/// <param name="obj">The object.</param>
		/// <exception cref="ArgumentException"><paramref name="obj"/> is not of the expected type.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="obj"/> is <see langword="null"/>.</exception>
		internal override void Deserialize(AvaloniaObject obj)
		{
			// Validate
			if (obj == null)
				throw new ArgumentNullException(nameof(obj));
			// A non-null object of another type fails here with ArgumentException, so only
			// DockHost instances are accepted.
			var dockHost = obj as DockHost;
			if (dockHost == null)
				throw new ArgumentException("Object must be of type DockHost");

			// Call base implementation
			base.Deserialize(obj);

			// Deserialize
			dockHost.FloatingWindowLocation = this.FloatingWindowLocation;
			dockHost.FloatingWindowSize = this.FloatingWindowSize;
			dockHost.FloatingWindowState = this.FloatingWindowState;
			// An empty ID means the attribute was absent, because ShouldSerializeUniqueId omits it
			// on write. The host then keeps its existing ID instead of being reset to empty.
			if (this.UniqueId != Guid.Empty)
				dockHost.UniqueId = this.UniqueId;
		}
			
		/// <summary>
		/// Serializes the object from the expanded, runtime approach.
		/// </summary>
		/// <param name="obj">The object.</param>
		/// <exception cref="ArgumentException"><paramref name="obj"/> is not of the expected type.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="obj"/> is <see langword="null"/>.</exception>
		internal override void Serialize(AvaloniaObject obj)
		{
			// Validate
			if (obj == null)
				throw new ArgumentNullException(nameof(obj));
			var dockHost = obj as DockHost;
			if (dockHost == null)
				throw new ArgumentException("Object must be of type DockHost");

			// Call base implementation
			base.Serialize(obj);

			// Serialize
			this.FloatingWindowLocation = dockHost.FloatingWindowLocation;
			this.FloatingWindowSize = dockHost.FloatingWindowSize;
			this.FloatingWindowState = dockHost.FloatingWindowState;
			// This is copied even when empty; the empty case is dropped at write time by
			// ShouldSerializeUniqueId.
			this.UniqueId = dockHost.UniqueId;
		}

		/// <summary>
		/// Gets or sets the unique ID.
		/// </summary>
		[XmlAttribute]
		public Guid UniqueId
		{
			get { return this.uniqueId; }
			set { this.uniqueId = value; }
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="UniqueId"/> property should be serialized.
		/// </summary>
		public virtual bool ShouldSerializeUniqueId() => this.UniqueId != Guid.Empty;

		/// <summary>
		/// Gets or sets all the <see cref="XmlAutoHideContainers"/> for the <see cref="DockHost"/>.
		/// </summary>
		[XmlElement("AutoHideContainers")]
		public XmlAutoHideContainers AutoHideContainers
		{
			get { return this.autoHideContainers; }
			set { this.autoHideContainers = value; }
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="AutoHideContainers"/> property should be serialized.
		/// </summary>
		public virtual bool ShouldSerializeAutoHideContainers()
		{
			var autoHideContainers = this.AutoHideContainers;
			if (autoHideContainers == null)
				return false;
			// A container with no children is left out entirely, so an empty AutoHideContainers
			// element is never written.
			return autoHideContainers.Children.Any();
		}

		/// <summary>
		/// Gets or sets the content of the <see cref="DockHost"/>.
		/// </summary>
		[XmlElement("Content")]
		public XmlObjectBase? Content
		{
			get { return this.content; }
			set { this.content = value; }
		}

		/// <summary>
		/// Gets or sets the floating window location.
		/// </summary>
		[XmlIgnore]
		public Point? FloatingWindowLocation
		{
			get { return this.floatingWindowLocation; }
			set { this.floatingWindowLocation = value; }
		}

		/// <summary>
		/// Gets or sets the serialized value of the <see cref="FloatingWindowLocation"/> property.
		/// </summary>
		[XmlAttribute("FloatingWindowLocation"), EditorBrowsable(EditorBrowsableState.Never)]
		public string? FloatingWindowLocationSerializable
		{
			// XmlSerializer reads and writes this string in place of the ignored Point? property,
			// and the conversion runs on every access.
			get { return PointToString(this.FloatingWindowLocation); }
			set { this.FloatingWindowLocation = StringToPoint(value); }
		}

		/// <summary>
		/// Gets or sets the floating window size.
		/// </summary>
		[XmlIgnore]
		public Size FloatingWindowSize
		{
			get { return this.floatingWindowSize; }
			set { this.floatingWindowSize = value; }
		}

		/// <summary>
		/// Gets or sets the serialized value of the <see cref="FloatingWindowSize"/> property.
		/// </summary>
		[XmlAttribute("FloatingWindowSize"), EditorBrowsable(EditorBrowsableState.Never)]
		public string FloatingWindowSizeSerializable
		{
			get { return SizeToString(this.FloatingWindowSize); }
			// StringToSize yields a nullable size. If it yields no value, .Value throws
			// InvalidOperationException, so a FloatingWindowSize attribute that cannot be
			// converted aborts the set.
			set { this.FloatingWindowSize = StringToSize(value).Value; }
		}

		/// <summary>
		/// Gets or sets the floating window state.
		/// </summary>
		[XmlAttribute]
		public WindowState FloatingWindowState
		{
			get { return this.floatingWindowState; }
			set { this.floatingWindowState = value; }
		}

		/// <summary>
		/// Gets all the <see cref="XmlSerializerProperty" /> instances for the class.
		/// </summary>
		public override IEnumerable<IXmlSerializerProperty> GetSerializerProperties()
		{
			// Enumerate base properties first
			foreach (var item in base.GetSerializerProperties())
				yield return item;

			// Add properties
			yield return new XmlSerializerProperty<XmlDockHost, Guid>((obj) => obj.UniqueId, (obj) => obj.ShouldSerializeUniqueId());
			// Only UniqueId and AutoHideContainers carry a should-serialize predicate; the
			// remaining properties are listed without one.
			yield return new XmlSerializerProperty<XmlDockHost, XmlAutoHideContainers?>((obj) => obj.AutoHideContainers, (obj) => obj.ShouldSerializeAutoHideContainers());
			yield return new XmlSerializerProperty<XmlDockHost, XmlObjectBase?>((obj) => obj.Content);
			// Location and size are exposed through their string proxies rather than the typed
			// properties, matching the XML attributes.
			yield return new XmlSerializerProperty<XmlDockHost, string>((obj) => obj.FloatingWindowLocationSerializable);
			yield return new XmlSerializerProperty<XmlDockHost, string>((obj) => obj.FloatingWindowSizeSerializable);
			yield return new XmlSerializerProperty<XmlDockHost, WindowState>((obj) => obj.FloatingWindowState);
		}
	}
}
