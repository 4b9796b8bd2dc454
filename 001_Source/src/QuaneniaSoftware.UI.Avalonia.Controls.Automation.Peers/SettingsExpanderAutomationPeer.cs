using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// An automation peer abstraction for <see cref="SettingsExpander"/>.
/// </summary>
public class SettingsExpanderAutomationPeer : ItemsControlAutomationPeer, IExpandCollapseProvider
{
	/// <summary>
	/// Initializes a new instance of the <see cref="SettingsExpanderAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The owner of the instance.</param>
	public SettingsExpanderAutomationPeer(SettingsExpander owner) : base(owner)
	{
	}

	/// <summary>
	/// Hides all nodes, controls, or content that are descendants of the control.
	/// </summary>
	public void Collapse()
	{
		// A disabled owner throws before the state is checked, even if the expander could not
		// toggle anyway.
		if (!IsEnabled()) throw new ElementNotEnabledException();

		// A non-SettingsExpander owner makes this a no-op.
		if (Owner is not SettingsExpander owner) return;
		// When toggling is not allowed, the request is ignored without an exception and IsExpanded
		// stays unchanged.
		if (!owner.CanToggleExpansion) return;

		owner.IsExpanded = false;
	}

	/// <summary>
	/// Displays all child nodes, controls, or content of the control.
	/// </summary>
	public void Expand()
	{
		// Follows the same rules as Collapse: throws when disabled, otherwise a no-op when
		// toggling is not allowed.
		if (!IsEnabled()) throw new ElementNotEnabledException();

		if (Owner is not SettingsExpander owner) return;
		if (!owner.CanToggleExpansion) return;

		owner.IsExpanded = true;
	}

	/// <summary>
	/// Gets a value that indicates the state, expanded or collapsed, of the control.
	/// </summary>
	public ExpandCollapseState ExpandCollapseState
	{
		get
		{
			// Falls back to Collapsed when the owner is not a SettingsExpander.
			if (Owner is not SettingsExpander owner) return ExpandCollapseState.Collapsed;
			return owner.IsExpanded ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed;
		}
	}

	/// <summary>
	/// Gets a value that indicates whether the element has a menu item (such as a submenu) attached.
	/// </summary>
	bool IExpandCollapseProvider.ShowsMenu => false;

	/// <summary>
	/// Gets the control type used by the <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// The control type.
	/// </returns>
	protected override AutomationControlType GetAutomationControlTypeCore()
	{
		// Reported as a group, so the expander's items read as members of one block.
		return AutomationControlType.Group;
	}

	/// <summary>
	/// Gets the string that describes the type used by the <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// The control's localized name.
	/// </returns>
	protected override string GetLocalizedControlTypeCore()
	{
		return "settings expander";
	}
}
