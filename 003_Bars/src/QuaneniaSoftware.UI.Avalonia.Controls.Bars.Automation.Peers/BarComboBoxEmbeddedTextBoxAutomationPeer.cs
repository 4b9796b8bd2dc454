namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using global::Avalonia.Automation;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Automation.Provider;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents a <see cref="AutomationPeer" /> for <see cref="BarComboBoxEmbeddedTextBox" />.
/// </summary>
public class BarComboBoxEmbeddedTextBoxAutomationPeer : TextBoxAutomationPeer, IExpandCollapseProvider
{
	/// <summary>
	/// Initializes a new instance of the <see cref="BarComboBoxEmbeddedTextBoxAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The <see cref="AutomationPeer"/> owner.</param>
	public BarComboBoxEmbeddedTextBoxAutomationPeer(BarComboBoxEmbeddedTextBox owner) : base(owner)
	{
	}

	/// <summary>
	/// Hides all items in a container that support a collapsed and expanded state.
	/// </summary>
	void IExpandCollapseProvider.Collapse()
	{
		// A disabled owner rejects expand and collapse requests from automation clients.
		if (!IsEnabled())
			throw new ElementNotEnabledException();

		// The combo box is found through TemplatedParent. A text box used outside a BarComboBox
		// template leaves the popup unchanged.
		var ownerWebComboBox = OwnerWebComboBox;
		if (ownerWebComboBox != null)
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

		var ownerWebComboBox = OwnerWebComboBox;
		if (ownerWebComboBox != null)
			ownerWebComboBox.IsPopupOpen = true;
	}
		
	/// <summary>
	/// Gets the state, expanded or collapsed, of the control.
	/// </summary>
	ExpandCollapseState IExpandCollapseProvider.ExpandCollapseState => OwnerWebComboBox?.IsPopupOpen == true
		? ExpandCollapseState.Expanded
		: ExpandCollapseState.Collapsed;

	/// <summary>
	/// Gets a value that indicates whether the element toggles the display of
	/// additional UI such as a popup or dropdown.
	/// </summary>
	bool IExpandCollapseProvider.ShowsMenu => true;

	/// <summary>
	/// Gets the owner combo box.
	/// </summary>
	/// <returns>The owner.</returns>
	private BarComboBox? OwnerWebComboBox => (Owner as BarComboBoxEmbeddedTextBox)?.TemplatedParent as BarComboBox;

	/// <summary>
	/// Gets the owner's primary automation peer.
	/// </summary>
	/// <returns>The owner's primary automation peer.</returns>
	private AutomationPeer? OwnerPrimaryAutomationPeer
		=> OwnerWebComboBox == null ? null : ControlAutomationPeer.FromElement(OwnerWebComboBox);

	/// <summary>
	/// Gets the type of automation control that is reported by the automation peer.
	/// </summary>
	/// <returns>An <see cref="AutomationControlType.ComboBox"/>.</returns>
	protected override AutomationControlType GetAutomationControlTypeCore()
		=> AutomationControlType.ComboBox;

	/// <summary>
	/// The help text prefers the combo box's primary peer, so the text box and the combo box report
	/// the same help. The text box's own help is used only when that peer gives none.
	/// </summary>
	protected override string? GetHelpTextCore() => OwnerPrimaryAutomationPeer?.GetHelpText() ?? base.GetHelpTextCore();

	/// <summary>
	/// The name comes from the combo box's primary peer when there is one, so the text box is
	/// announced under the combo box's name.
	/// </summary>
	protected override string? GetNameCore() => OwnerPrimaryAutomationPeer?.GetName() ?? base.GetHelpTextCore();

	/// <summary>
	/// Gets a description of the type of control that is supported by the automation peer.
	/// </summary>
	/// <returns>
	/// A String that contains the control type.
	/// </returns>
	protected override string GetLocalizedControlTypeCore()
		=> "bar combobox";
}
