namespace QuaneniaSoftware.Internal;

using System.Collections.Generic;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Holds the windows of a drop, to report them once the drop is done.
/// </summary>
internal class DropContext
{
	/// <summary>
	/// Gets or sets the dock site the windows were dropped on.
	/// </summary>
	public DockSite? Site { get; set; }

	/// <summary>
	/// Gets or sets the dropped windows.
	/// </summary>
	public IEnumerable<DockingWindow>? Windows { get; set; }

	/// <summary>
	/// Raises the <see cref="DockSite.WindowsDragged"/> event for the dropped windows.
	/// </summary>
	public void ApplyWindows()
	{
		if ((this.Site != null) && (this.Windows != null))
			this.Site.RaiseWindowsDragged(this.Windows);
	}
}
