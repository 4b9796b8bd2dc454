namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization
{
	using global::Avalonia;
	using System;

	/// <summary>
	/// Serves as an abstract base class for XML representations of an <see cref="AvaloniaObject"/> that is part of the docking framework.
	/// </summary>
	public abstract class XmlDockingObject : QuaneniaSoftware.UI.Avalonia.Serialization.XmlObjectBase
	{
		/// <summary>
		/// Deserializes the object from the expanded, runtime approach.
		/// </summary>
		/// <param name="obj">The object.</param>
		/// <exception cref="ArgumentException"><paramref name="obj"/> is not of the expected type.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="obj"/> is <see langword="null"/>.</exception>
		internal virtual void Deserialize(AvaloniaObject obj)
		{
			// The base only rejects null. Overrides add their own type check and call this before
			// mapping their properties.
			if (obj == null)
				throw new ArgumentNullException(nameof(obj));
		}

		/// <summary>
		/// Serializes the object from the expanded, runtime approach.
		/// </summary>
		/// <param name="obj">The object.</param>
		/// <exception cref="ArgumentException"><paramref name="obj"/> is not of the expected type.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="obj"/> is <see langword="null"/>.</exception>
		internal virtual void Serialize(AvaloniaObject obj)
		{
			// This mirrors Deserialize: derived classes copy their state after calling this, so
			// anything added here runs before their mapping.
			if (obj == null)
				throw new ArgumentNullException(nameof(obj));
		}
	}
}
