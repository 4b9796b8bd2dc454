using System;

namespace QuaneniaSoftware;

/// <summary>
/// Provides a base class for objects that release resources when disposed.
/// </summary>
internal abstract class DisposableObjectBase : IDisposable
{
	private bool isDisposed;

	/// <summary>
	/// Releases the resources of the object.
	/// </summary>
	public void Dispose()
	{
		if (this.isDisposed)
			return;

		this.Dispose(true);
		this.isDisposed = true;
	}

	/// <summary>
	/// Releases the resources of the object.
	/// </summary>
	/// <param name="disposing"><c>true</c> if called from <see cref="Dispose()"/>.</param>
	protected virtual void Dispose(bool disposing)
	{
	}
}
