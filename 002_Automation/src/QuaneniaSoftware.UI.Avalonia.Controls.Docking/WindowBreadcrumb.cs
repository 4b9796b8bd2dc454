namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

using System;
using System.Collections.Generic;
using System.Threading;
using global::Avalonia;
using QuaneniaSoftware.Internal;

/// <summary>
/// Marks the place a window left in a container, so that the window can come back to it.
/// </summary>
internal class WindowBreadcrumb : AvaloniaObject, IDockSiteCore
{
	private static int lastFlashIndex;

	/// <summary>
	/// Initializes a new instance of the <see cref="WindowBreadcrumb"/> class.
	/// </summary>
	public WindowBreadcrumb()
	{
		this.FlashIndex = Interlocked.Increment(ref lastFlashIndex);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="WindowBreadcrumb"/> class that copies another breadcrumb.
	/// </summary>
	/// <param name="breadcrumb">The breadcrumb to copy.</param>
	public WindowBreadcrumb(WindowBreadcrumb breadcrumb)
	{
		ArgumentNullException.ThrowIfNull(breadcrumb);

		this.ContainerDockedSize = breadcrumb.ContainerDockedSize;
		this.FlashIndex = breadcrumb.FlashIndex;
		this.UniqueId = breadcrumb.UniqueId;
	}

	/// <summary>
	/// Gets or sets the docked size of the container the window left.
	/// </summary>
	public Size ContainerDockedSize { get; set; }

	/// <summary>
	/// Gets the creation order of the breadcrumb; newer breadcrumbs have higher values and are used first.
	/// </summary>
	public int FlashIndex { get; }

	/// <summary>
	/// Gets or sets the unique ID of the window the breadcrumb stands for.
	/// </summary>
	public Guid UniqueId { get; set; }

	/// <inheritdoc/>
	IEnumerable<IDockSiteCore> IDockSiteCore.ChildNodes => Array.Empty<IDockSiteCore>();
}
