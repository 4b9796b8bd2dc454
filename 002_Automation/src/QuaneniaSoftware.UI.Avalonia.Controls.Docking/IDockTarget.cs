namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

using global::Avalonia.Controls;

/// <summary>
/// Represents an element windows can be docked to.
/// </summary>
public interface IDockTarget
{
	/// <summary>
	/// Gets the <see cref="Docking.DockHost"/> that contains the target.
	/// </summary>
	DockHost? DockHost { get; }

	/// <summary>
	/// Gets the <see cref="Docking.DockSite"/> that contains the target.
	/// </summary>
	DockSite? DockSite { get; }

	/// <summary>
	/// Gets the state a window takes when it is docked to the target at the specified side.
	/// </summary>
	/// <param name="side">The side, or <c>null</c> to attach as a tab.</param>
	/// <returns>The resulting <see cref="DockingWindowState"/>.</returns>
	DockingWindowState GetState(Dock? side);
}

/// <summary>
/// Represents a dock target that shows dock guides while windows are dragged over it.
/// </summary>
public interface IDockGuideHost : IDockTarget
{
	/// <summary>
	/// Gets a value indicating whether the target shows dock guides.
	/// </summary>
	bool HasDockGuides { get; }

	/// <summary>
	/// Gets a value indicating whether windows dropped on the target are inserted in reverse order.
	/// </summary>
	bool RequiresReverseOrderInsertion { get; }

	/// <summary>
	/// Returns whether the windows of the dragged dock host can attach to the target as tabs.
	/// </summary>
	/// <param name="draggedDockHost">The dragged dock host.</param>
	/// <returns><c>true</c> if they can attach; otherwise, <c>false</c>.</returns>
	bool SupportsAttach(DockHost? draggedDockHost);

	/// <summary>
	/// Returns whether the windows of the dragged dock host can dock to an inner side of the target.
	/// </summary>
	/// <param name="draggedDockHost">The dragged dock host.</param>
	/// <returns><c>true</c> if they can dock; otherwise, <c>false</c>.</returns>
	bool SupportsInnerSideDock(DockHost? draggedDockHost);

	/// <summary>
	/// Returns whether the windows of the dragged dock host can dock to an outer side of the target.
	/// </summary>
	/// <param name="draggedDockHost">The dragged dock host.</param>
	/// <returns><c>true</c> if they can dock; otherwise, <c>false</c>.</returns>
	bool SupportsOuterSideDock(DockHost? draggedDockHost);
}
