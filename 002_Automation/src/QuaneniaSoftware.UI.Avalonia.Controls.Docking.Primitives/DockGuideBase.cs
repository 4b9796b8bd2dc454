namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

using System;
using global::Avalonia;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Controls;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

/// <summary>
/// Serves as the base class of the dock guides shown while windows are dragged: dropping on a guide docks the windows
/// on a side of its target, or attaches them to it as tabs.
/// </summary>
public abstract class DockGuideBase : ContentControl
{
	/// <summary>
	/// Identifies the <see cref="IsSelected"/> styled property.
	/// </summary>
	public static readonly StyledProperty<bool> IsSelectedProperty = AvaloniaProperty.Register<DockGuideBase, bool>(nameof(IsSelected));

	/// <summary>
	/// Initializes a new instance of the <see cref="DockGuideBase"/> class.
	/// </summary>
	protected DockGuideBase()
	{
		var side = this.Side;
		this.PseudoClasses.Set(":left", side == Dock.Left);
		this.PseudoClasses.Set(":top", side == Dock.Top);
		this.PseudoClasses.Set(":right", side == Dock.Right);
		this.PseudoClasses.Set(":bottom", side == Dock.Bottom);
		this.PseudoClasses.Set(":center", side == null);
		this.PseudoClasses.Set(":inner", this.IsInner);
	}

	/// <summary>
	/// Gets a value indicating whether the guide docks within its target rather than at its outer edge.
	/// </summary>
	public abstract bool IsInner { get; }

	/// <summary>
	/// Gets or sets a value indicating whether the pointer is over the guide.
	/// </summary>
	public bool IsSelected
	{
		get => this.GetValue(IsSelectedProperty);
		set => this.SetValue(IsSelectedProperty, value);
	}

	/// <summary>
	/// Gets the side the guide docks on, or <c>null</c> for the guide that attaches windows as tabs.
	/// </summary>
	public abstract Dock? Side { get; }

	/// <inheritdoc/>
	protected override Type StyleKeyOverride => typeof(DockGuideBase);

	/// <summary>
	/// Gets or sets the target the guide docks to.
	/// </summary>
	public IDockGuideHost? Target { get; set; }

	/// <summary>
	/// Returns the drop the guide makes at a point.
	/// </summary>
	/// <param name="point">The point, relative to the guide.</param>
	/// <returns>The drop, or <c>null</c> if the point is outside the guide or the guide has no target.</returns>
	internal DockGuideKey? HitTest(Point point)
	{
		if ((this.Target is not { } target) || !new Rect(this.Bounds.Size).Contains(point))
			return null;

		return new DockGuideKey(this, target, this.Side);
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new DockGuideBaseAutomationPeer(this);

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);

		if (change.Property == IsSelectedProperty)
			this.PseudoClasses.Set(":selected", change.GetNewValue<bool>());
	}
}
