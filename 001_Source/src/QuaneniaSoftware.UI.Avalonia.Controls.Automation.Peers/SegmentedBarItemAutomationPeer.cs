using System;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// An automation peer abstraction for <see cref="SegmentedBarItem"/>.
/// </summary>
public class SegmentedBarItemAutomationPeer : ContentControlAutomationPeer, ISelectionItemProvider
{
	/// <summary>
	/// Initializes a new instance of the <see cref="SegmentedBarItemAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The owner of the instance.</param>
	public SegmentedBarItemAutomationPeer(SegmentedBarItem owner) : base(owner)
	{
	}

	/// <summary>
	/// Gets a value indicating whether the <see cref="Owner"/> is currently selected.
	/// </summary>
	public bool IsSelected => Owner.GetValue<bool>(SegmentedBarItem.IsSelectedProperty);

	/// <summary>
	/// Gets the UI Automation provider that implements <see cref="ISelectionProvider"/> and acts as the container for this object in the UI Automation tree.
	/// </summary>
	ISelectionProvider? ISelectionItemProvider.SelectionContainer
	{
		get
		{
			// Only the direct parent is checked. The result is null if the parent is not a Control
			// or its peer has no selection provider.
			if (Owner.Parent is Control parent)
				return GetOrCreate(parent).GetProvider<ISelectionProvider>();

			return null;
		}
	}

	/// <summary>
	/// Adds the item to the collection of selected items, without removing anything that was already selected..
	/// </summary>
	void ISelectionItemProvider.AddToSelection()
	{
		// Only one item can be selected, so adding is allowed only when this item is already
		// selected. Otherwise it throws.
		if (IsSelected) return;

		throw new InvalidOperationException();
	}

	/// <summary>
	/// Removes the item from the collection of selected items.
	/// </summary>
	void ISelectionItemProvider.RemoveFromSelection()
	{
		// A selected item cannot be deselected on its own. When the item is not selected, nothing
		// happens.
		if (IsSelected) throw new InvalidOperationException();
	}

	/// <summary>
	/// Acts as if the item was selected.
	/// </summary>
	void ISelectionItemProvider.Select()
	{
		// Throws when the owner is disabled, before any selection change.
		EnsureEnabled();

		// Does nothing when the parent is not a SelectingItemsControl.
		if (Owner.Parent is not SelectingItemsControl selectingItemsControl) return;

		int itemIndex = selectingItemsControl.IndexFromContainer(Owner);
		// -1 means the owner is not a container of that control, so nothing is selected.
		if (itemIndex == -1) return;

		// Setting SelectedIndex replaces any previous selection in the parent.
		selectingItemsControl.SelectedIndex = itemIndex;
	}

	/// <summary>
	/// Gets the control type of the control that is associated with the object that derives from <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// The control type.
	/// </returns>
	protected override AutomationControlType GetAutomationControlTypeCore()
	{
		return AutomationControlType.ListItem;
	}

	/// <summary>
	/// Gets the class name for this <see cref="AutomationPeer"/> instance.
	/// </summary>
	/// <returns>
	/// The value returned by <see cref="Type.Name"/>.
	/// </returns>
	protected override string? GetClassNameCore()
	{
		// Uses the runtime type, so a subclass reports its own name.
		return Owner.GetType().Name;
	}

	/// <summary>
	/// Gets the string that describes the control that is associated with the object that derives from <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// A string that contains the name of the control.
	/// </returns>
	protected override string GetLocalizedControlTypeCore()
	{
		return "segmented bar item";
	}

	/// <summary>
	/// Gets a value indicating whether the object that is associated with the automation peer is a content element.
	/// </summary>
	/// <returns>
	/// <c>true</c> if the object is a content element; otherwise, <c>false</c>.
	/// </returns>
	protected override bool IsContentElementCore()
	{
		// Both content and control element, so the item appears in both automation tree views.
		return true;
	}

	/// <summary>
	/// Gets a value indicating whether the object that is associated with the automation peer is a control element.
	/// </summary>
	/// <returns>
	/// <c>true</c> if the object is a control element; otherwise, <c>false</c>.
	/// </returns>
	protected override bool IsControlElementCore()
	{
		return true;
	}
}
