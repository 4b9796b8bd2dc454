namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using System.Collections.Generic;
using System.Linq;
using global::Avalonia.Automation;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Automation.Provider;

/// <summary>
/// Represents a <see cref="AutomationPeer" /> for <see cref="BarComboBox"/>.
/// </summary>
public class BarComboBoxAutomationPeer : BarGalleryBaseAutomationPeer, IExpandCollapseProvider, IValueProvider
{
	/// <summary>
	/// Initializes a new instance of the <see cref="BarComboBoxAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The <see cref="AutomationPeer"/> owner.</param>
	public BarComboBoxAutomationPeer(BarComboBox owner)
		: base(owner)
	{
	}

	/// <summary>
	/// Hides all items in a container that support a collapsed and expanded state.
	/// </summary>
	void IExpandCollapseProvider.Collapse()
	{
		// Automation clients may not change a disabled combo box; the exception tells them so
		// instead of silently doing nothing.
		if (!IsEnabled())
			throw new ElementNotEnabledException();

		// Collapse closes the combo box's own popup. If the owner is not a BarComboBox, the call
		// does nothing.
		if (Owner is BarComboBox ownerWebComboBox)
			ownerWebComboBox.IsPopupOpen = false;
	}

	/// <summary>
	/// Displays all child nodes, controls, or content in a container that supports
	/// a collapsed and expanded state.
	/// </summary>
	void IExpandCollapseProvider.Expand()
	{
		if (!IsEnabled())
			throw new ElementNotEnabledException();

		if (Owner is BarComboBox ownerWebComboBox)
			ownerWebComboBox.IsPopupOpen = true;
	}
		
	/// <summary>
	/// Gets the state, expanded or collapsed, of the control.
	/// </summary>
	ExpandCollapseState IExpandCollapseProvider.ExpandCollapseState => (Owner as BarComboBox)?.IsPopupOpen == true
		? ExpandCollapseState.Expanded
		: ExpandCollapseState.Collapsed;

	/// <summary>
	/// Gets a value that indicates whether the element toggles the display of
	/// additional UI such as a popup or dropdown.
	/// </summary>
	bool IExpandCollapseProvider.ShowsMenu => true;

	/// <summary>
	/// Raises a PropertyChanged event to indicate that the
	/// <see cref="AutomationPeer.GetExpandCollapseState"/> value has changed.
	/// </summary>
	/// <param name="isPopupOpen">if set to <c>true</c> [is popup open].</param>
	internal void RaiseExpandCollapseStatePropertyChangedAutomationEvent(bool isPopupOpen)
	{
		// The old value is taken to be the opposite of the new one. For example, isPopupOpen =
		// true reports Collapsed changing to Expanded.
		RaisePropertyChangedEvent(
			ExpandCollapsePatternIdentifiers.ExpandCollapseStateProperty,
			isPopupOpen ? ExpandCollapseState.Collapsed : ExpandCollapseState.Expanded,
			isPopupOpen ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed);
	}

	/// <summary>
	/// Gets the collection of child peers that are associated with this peer.
	/// </summary>
	/// <returns>
	/// The collection of child elements.
	/// </returns>
	protected override IReadOnlyList<AutomationPeer>? GetChildrenCore()
	{
		// ToList makes a mutable copy that the template parts can be appended to. If base returns
		// null, the result stays null unless a visible part is added.
		var children = base.GetChildrenCore()?.ToList();

		if (Owner is BarComboBox ownerWebComboBox)
		{
			var embeddedTextBox = ownerWebComboBox.TextBox;
			// Only visible template parts are exposed, so a hidden text box or button never shows
			// up in the tree.
			if (embeddedTextBox?.IsVisible == true)
			{
				var embeddedTextBoxAutomationPeer = ControlAutomationPeer.CreatePeerForElement(embeddedTextBox);
				if (embeddedTextBoxAutomationPeer != null)
				{
					// A list is created here only when base returned null.
					children ??= [];
					children.Add(embeddedTextBoxAutomationPeer);
				}
			}

			var dropDownButton = ownerWebComboBox.DropDownButton;
			if (dropDownButton?.IsVisible == true)
			{
				var dropDownButtonAutomationPeer = ControlAutomationPeer.CreatePeerForElement(dropDownButton);
				if (dropDownButtonAutomationPeer != null)
				{
					children ??= [];
					children.Add(dropDownButtonAutomationPeer);
				}
			}
		}

		// The order is the base children first, then the text box, then the drop-down button.
		return children;
	}

	/// <summary>
	/// Gets the type of automation control that is reported by the automation peer.
	/// </summary>
	/// <returns>An <see cref="AutomationControlType.ComboBox"/>.</returns>
	protected override AutomationControlType GetAutomationControlTypeCore()
		=> AutomationControlType.ComboBox;

	/// <summary>
	/// Gets a description of the type of control that is supported by the automation peer.
	/// </summary>
	/// <returns>
	/// A String that contains the control type.
	/// </returns>
	protected override string GetLocalizedControlTypeCore()
		=> "bar combobox";

	/// <summary>
	/// Gets a value indicating whether the value of the combo box control is read-only.
	/// </summary>
	public bool IsReadOnly => (Owner as BarComboBox)?.IsReadOnly ?? false;

	/// <summary>
	/// Sets the value of a control.
	/// </summary>
	/// <param name="value">The value to set.</param>
	public void SetValue(string value)
	{
		if (Owner is BarComboBox ownerWebComboBox)
		{
			ownerWebComboBox.Text = value;
			// CommitText runs after Text is assigned, so it acts on the value just set.
			ownerWebComboBox.CommitText();
		}
	}

	/// <summary>
	/// Gets the value of an element.
	/// </summary>
	public string? Value => (Owner as BarComboBox)?.Text;
}
