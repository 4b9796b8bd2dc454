namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

using global::Avalonia.Controls;

/// <summary>
/// Represents the dock guide that docks windows on the outer left edge of a dock host, or the left of the MDI area.
/// </summary>
public class DockGuideOuterLeft : DockGuideBase
{
	/// <inheritdoc/>
	public override bool IsInner => false;

	/// <inheritdoc/>
	public override Dock? Side => Dock.Left;
}

/// <summary>
/// Represents the dock guide that docks windows on the outer top edge of a dock host, or the top of the MDI area.
/// </summary>
public class DockGuideOuterTop : DockGuideBase
{
	/// <inheritdoc/>
	public override bool IsInner => false;

	/// <inheritdoc/>
	public override Dock? Side => Dock.Top;
}

/// <summary>
/// Represents the dock guide that docks windows on the outer right edge of a dock host, or the right of the MDI area.
/// </summary>
public class DockGuideOuterRight : DockGuideBase
{
	/// <inheritdoc/>
	public override bool IsInner => false;

	/// <inheritdoc/>
	public override Dock? Side => Dock.Right;
}

/// <summary>
/// Represents the dock guide that docks windows on the outer bottom edge of a dock host, or the bottom of the MDI area.
/// </summary>
public class DockGuideOuterBottom : DockGuideBase
{
	/// <inheritdoc/>
	public override bool IsInner => false;

	/// <inheritdoc/>
	public override Dock? Side => Dock.Bottom;
}

/// <summary>
/// Represents the dock guide that docks windows on the left side within the target under the pointer.
/// </summary>
public class DockGuideInnerLeft : DockGuideBase
{
	/// <inheritdoc/>
	public override bool IsInner => true;

	/// <inheritdoc/>
	public override Dock? Side => Dock.Left;
}

/// <summary>
/// Represents the dock guide that docks windows on the top side within the target under the pointer.
/// </summary>
public class DockGuideInnerTop : DockGuideBase
{
	/// <inheritdoc/>
	public override bool IsInner => true;

	/// <inheritdoc/>
	public override Dock? Side => Dock.Top;
}

/// <summary>
/// Represents the dock guide that docks windows on the right side within the target under the pointer.
/// </summary>
public class DockGuideInnerRight : DockGuideBase
{
	/// <inheritdoc/>
	public override bool IsInner => true;

	/// <inheritdoc/>
	public override Dock? Side => Dock.Right;
}

/// <summary>
/// Represents the dock guide that docks windows on the bottom side within the target under the pointer.
/// </summary>
public class DockGuideInnerBottom : DockGuideBase
{
	/// <inheritdoc/>
	public override bool IsInner => true;

	/// <inheritdoc/>
	public override Dock? Side => Dock.Bottom;
}

/// <summary>
/// Represents the dock guide that attaches windows to the target under the pointer as tabs.
/// </summary>
public class DockGuideCenter : DockGuideBase
{
	/// <inheritdoc/>
	public override bool IsInner => true;

	/// <inheritdoc/>
	public override Dock? Side => null;
}
