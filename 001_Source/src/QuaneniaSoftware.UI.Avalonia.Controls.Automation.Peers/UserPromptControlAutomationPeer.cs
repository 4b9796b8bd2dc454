using System;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// An automation peer abstraction for <see cref="UserPromptControl"/>.
/// </summary>
public class UserPromptControlAutomationPeer : ControlAutomationPeer, IExpandCollapseProvider, IToggleProvider
{	
	/// <summary>
	/// Initializes a new instance of the <see cref="UserPromptControlAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The owner of the instance.</param>
	public UserPromptControlAutomationPeer(UserPromptControl owner) : base(owner)
	{
	}
	
	/// <summary>
	/// Hides all nodes, controls, or content that are descendants of the control.
	/// </summary>
	public void Collapse()
	{
		// Throws when the owner is disabled, before the state is touched.
		if (!IsEnabled()) throw new ElementNotEnabledException();

		if (Owner is not UserPromptControl owner) return;

		// CanExpand is not checked here. The pattern is hidden in GetProviderCore when expansion
		// is not possible.
		owner.IsExpanded = false;
	}

	/// <summary>
	/// Displays all child nodes, controls, or content of the control.
	/// </summary>
	public void Expand()
	{
		if (!IsEnabled()) throw new ElementNotEnabledException();

		if (Owner is not UserPromptControl owner) return;
		
		owner.IsExpanded = true;
	}

	/// <summary>
	/// Gets a value that indicates the state, expanded or collapsed, of the control.
	/// </summary>
	public ExpandCollapseState ExpandCollapseState
	{
		get
		{
			if (Owner is not UserPromptControl owner) return ExpandCollapseState.Collapsed;
			return owner.IsExpanded ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed;
		}
	}

	/// <summary>
	/// Gets a value that indicates whether the element has a menu item (such as a submenu) attached.
	/// </summary>
	bool IExpandCollapseProvider.ShowsMenu => false;

	/// <summary>
	/// Toggles the control between <see cref="ToggleState.On"/> and <see cref="ToggleState.Off"/>.
	/// </summary>
	public void Toggle()
	{
		// Throws when the owner is disabled, before IsChecked is flipped.
		if (!IsEnabled()) throw new ElementNotEnabledException();

		if (Owner is not UserPromptControl owner) return;
		
		// Flips between On and Off only. The bool state never produces Indeterminate here.
		owner.IsChecked = !owner.IsChecked;
	}

	/// <summary>
	/// Gets a value that indicates the toggle state of the control.
	/// </summary>
	public ToggleState ToggleState
	{
		get
		{
			// Indeterminate is reported only when the owner is not a UserPromptControl.
			if (Owner is not UserPromptControl owner) return ToggleState.Indeterminate;
			return owner.IsChecked ? ToggleState.On : ToggleState.Off;
		}
	}
	
	/// <summary>
	/// Gets the control type used by the <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// The control type.
	/// </returns>
	protected override AutomationControlType GetAutomationControlTypeCore()
	{
		// Reported as a pane, because it is a container for the prompt's content.
		return AutomationControlType.Pane;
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
	/// Gets the string that describes the type used by the <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// The control's localized name.
	/// </returns>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
	protected override string GetLocalizedControlTypeCore()
	{
		// A fixed string, returned the same for every culture.
		return "user prompt control";
	}

	/// <summary>
	/// Returns an implementation of the specified pattern interface if the specified pattern interface is supported; otherwise returns <c>null</c>.
	/// </summary>
	/// <param name="providerType">The automation provider type.</param>
	/// <returns>
	/// An instance of the specified provider if the provider is available; otherwise, <c>null</c>.
	/// </returns>
	protected override object? GetProviderCore(Type providerType)
	{
		// An owner of another type gets the base behaviour with no pattern filtering.
		if (Owner is not UserPromptControl owner) return base.GetProviderCore(providerType);

		if (providerType == typeof(IExpandCollapseProvider))
		{
			// Hides the expand/collapse pattern when the prompt cannot expand, so clients do not
			// offer that action.
			if (!owner.CanExpand) return null;
		}
			
		if (providerType == typeof(IToggleProvider))
		{
			// Hides the toggle pattern unless the prompt shows check box content.
			if (!owner.HasCheckBoxContent) return null;
		}
		// Any other provider type, or an allowed one, is resolved by the base.
		return base.GetProviderCore(providerType);
	}
}
