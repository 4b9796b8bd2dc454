using System;
using Avalonia;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace QuaneniaSoftware.Internal
{
	/// <summary>
	/// Encapsulates data for docking drag operations.
	/// </summary>
	internal class PointerSourceEventArgs : RoutedEventArgs
	{
		/// <summary>
		/// Offset and source args are fixed once the object is constructed.
		/// </summary>
		private readonly Vector offset;
		/// <summary>
		/// Only the screen point is mutable: SetScreenPoint may replace it after construction, and
		/// it may be null.
		/// </summary>
		private PixelPoint? screenPoint;
		private readonly PointerPressedEventArgs sourceEventArgs;

		/// <summary>
		/// Initializes a new instance of the PointerSourceEventArgs class.
		/// </summary>
		/// <param name="offset">The window offset.</param>
		/// <param name="sourceEventArgs">The source event args.</param>
		/// <param name="screenPoint">The pointer origin relative to the screen.</param>
		public PointerSourceEventArgs(Vector offset, PointerPressedEventArgs sourceEventArgs, PixelPoint? screenPoint)
		{
			// This check runs before any field is set, so GetSourceEventArgs never returns null.
			if (sourceEventArgs == null) throw new ArgumentNullException(nameof(sourceEventArgs));

			this.offset = offset;
			this.sourceEventArgs = sourceEventArgs;
			// Goes through the setter, so construction and later updates store the screen point
			// the same way.
			this.SetScreenPoint(screenPoint);
		}

		/// <summary>
		/// Gets the offset of the floating window.
		/// </summary>
		/// <returns>The offset of the floating window.</returns>
		public Vector GetOffset() => offset;

		/// <summary>
		/// Gets the pointer origin relative to the screen.
		/// </summary>
		/// <returns>The pointer origin relative to the screen.</returns>
		public PixelPoint? GetScreenPoint() => screenPoint;

		/// <summary>
		/// Sets the pointer origin relative to the screen.
		/// </summary>
		public void SetScreenPoint(PixelPoint? value) => screenPoint = value;

		/// <summary>
		/// Gets the source event args.
		/// </summary>
		/// <returns>The source event args.</returns>
		public PointerPressedEventArgs GetSourceEventArgs() => sourceEventArgs;
	}
}
