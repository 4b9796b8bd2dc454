using System;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents an item in a <see cref="SegmentedBar"/>.
/// </summary>
[System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1010:Generic interface should also be implemented", Justification = "False alarm")]
[global::Avalonia.Controls.Metadata.PseudoClasses(":selected")]
public class SegmentedBarItem : ContentControl, ISelectable
{
	/// <summary>
	/// Identifies the <see cref="IsSelected"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsSelectedProperty =
		SelectingItemsControl.IsSelectedProperty.AddOwner<SegmentedBarItem>();

	/// <summary>
	/// Press position of a touch or pen pointer. Null means no tap is pending.
	/// </summary>
	private Point? pointerPressedPoint;

	/// <summary>
	/// Initializes static members of the <see cref="SegmentedBarItem"/> class.
	/// </summary>
	static SegmentedBarItem()
	{
		// Segments must be focusable because Space and Enter in the bar select the item that is
		// the key event source.
		FocusableProperty.OverrideDefaultValue<SegmentedBarItem>(true);
		
		// Keeps :selected in step with IsSelected for every instance.
		IsSelectedProperty.Changed.AddClassHandler<SegmentedBarItem>((x, e) => x.UpdatePseudoClasses());
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="SegmentedBarItem"/> class.
	/// </summary>
	public SegmentedBarItem() => this.UpdatePseudoClasses();

	private void UpdatePseudoClasses() => this.PseudoClasses.SetWorkaround(":selected", this.IsSelected);

	/// <summary>
	/// Gets or sets a value indicating whether the item is selected.
	/// </summary>
	public bool IsSelected
	{
		get => this.GetValue(IsSelectedProperty);
		set => this.SetValue(IsSelectedProperty, value);
	}

	/// <summary>
	/// Returns class-specific <see cref="AutomationPeer"/> implementation.
	/// </summary>
	/// <returns>
	/// An instance of the <see cref="AutomationPeer"/> class for this control.
	/// </returns>
	protected override AutomationPeer OnCreateAutomationPeer() => new SegmentedBarItemAutomationPeer(this);

	/// <inheritdoc/>
	protected override void OnPointerPressed(PointerPressedEventArgs e)
	{
		base.OnPointerPressed(e);

		// Cleared on every press, so a press that was already handled cannot leave a stale pending
		// tap.
		this.pointerPressedPoint = null;
		if (e.Handled)
			return;

		var itemsControl = ItemsControl.ItemsControlFromItemContainer(this) as SegmentedBar;
		if (itemsControl is not null)
		{
			var point = e.GetCurrentPoint(this);
			var updateKind = point.Properties.PointerUpdateKind;
			var isButtonPressed =
				updateKind == PointerUpdateKind.LeftButtonPressed ||
				updateKind == PointerUpdateKind.RightButtonPressed;

			if (isButtonPressed)
			{
				// A mouse selects on press. Touch and pen wait for release, so a drag or scroll
				// over a segment does not select it.
				if (point.Pointer.Type == PointerType.Mouse)
					e.Handled = itemsControl.UpdateSelectionFromPointerEvent(this, e);
				else
					this.pointerPressedPoint = point.Position;
			}
		}
	}

	/// <inheritdoc/>
	protected override void OnPointerReleased(PointerReleasedEventArgs e)
	{
		base.OnPointerReleased(e);

		// A touch or pen tap selects when it is released near where it was pressed
		var pressedPoint = this.pointerPressedPoint;
		this.pointerPressedPoint = null;
		if (pressedPoint is null || e.Handled)
			return;

		var delta = e.GetPosition(this) - pressedPoint.Value;
		// The tolerance is 4 units on each axis in item coordinates. A press at (10,10) with
		// release at (13,14) selects; a release at (10,15) does not.
		if (Math.Abs(delta.X) <= 4 && Math.Abs(delta.Y) <= 4 && ItemsControl.ItemsControlFromItemContainer(this) is SegmentedBar itemsControl)
			e.Handled = itemsControl.UpdateSelectionFromPointerEvent(this, e);
	}

	/// <inheritdoc/>
	protected override void OnSizeChanged(SizeChangedEventArgs e)
	{
		base.OnSizeChanged(e);
		
		// Notify ancestor segmented bar that the size has changed
		var segmentedBarHost = this.FindAncestorOfType<SegmentedBar>();
		if (segmentedBarHost is not null)
			segmentedBarHost.NotifySegmentedBarItemSizeChanged();
	}

	/// <inheritdoc/>
	public override string ToString() => this.GetType().FullName ?? "";
	
}
