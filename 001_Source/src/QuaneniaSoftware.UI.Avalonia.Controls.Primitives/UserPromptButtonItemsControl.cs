using System;
using System.ComponentModel;
using Avalonia.Automation.Peers;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents a button group container for the buttons present within a <see cref="UserPromptControl"/> control.
/// </summary>
[ToolboxItem(false)]
public class UserPromptButtonItemsControl : ItemsControl {
	/// <summary>
	/// Clears the specified container of its contents.
	/// </summary>
	/// <param name="c">The container element.</param>
	/// <param name="item">The item.</param>
	private void ClearContainer(Control c, object? item) {
		// Only the SetResultCommand assigned in PrepareContainer is undone. Commands set by the
		// app stay on the button.
		if ((c is Button button) && (this.TemplatedParent is UserPromptControl control) && (button.Command == control.SetResultCommand)) {
			// Clear the button if it is bound to a user prompt result
			button.Command = null;

			object? commandParameter = button.CommandParameter;
			string? commandParameterString = (commandParameter != null) ? commandParameter.ToString() : null;
			// The parameter is cleared only when its text parses to the same MessageBoxResult as
			// the button's result, which is the value PrepareContainer stored. Any other parameter
			// is kept.
			if (Enum.TryParse(commandParameterString, out MessageBoxResult parameter) && (UserPromptControl.GetButtonResult(button) == parameter))
				button.CommandParameter = null;
		}
	}
	
	/// <summary>
	/// Creates a container for an item.
	/// </summary>
	/// <returns>The container.</returns>
	private static Control DeferredLoadContainer() {
		return new Button();
	}

	/// <summary>
	/// Prepares the container for the specified item.
	/// </summary>
	/// <param name="container">The container element.</param>
	/// <param name="item">The item that has been loaded.</param>
	/// <param name="index">The index of the item.</param>
	private void PrepareContainer(Control container, object? item, int index) {
		// The owner's ButtonTheme is applied only to buttons with no explicitly set Theme.
		if ((container is Button themedButton) && (this.TemplatedParent is UserPromptControl owner) && (owner.ButtonTheme is { } buttonTheme) && !themedButton.IsSet(ThemeProperty))
			themedButton.Theme = buttonTheme;

		// Buttons that already have a Command are left entirely as they are.
		if ((container is Button button) && (this.TemplatedParent is UserPromptControl control) && (button.Command == null)) {
			// Store the user prompt result in the button
			if (button.CommandParameter == null)
				button.CommandParameter = UserPromptControl.GetButtonResult(button);
			
			// Automatically bind to the SetResultCommand
			button.Command = control.SetResultCommand;
		}
	}

	/// <inheritdoc/>
	protected override void ClearContainerForItemOverride(Control container) {
		this.ClearContainer(container, container.DataContext);
		base.ClearContainerForItemOverride(container);
	}

	/// <inheritdoc/>
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) {
		return DeferredLoadContainer();
	}

	/// <inheritdoc/>
	protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) {
		// Items that are already Buttons act as their own containers. Only other items get a new
		// Button.
		return NeedsContainer<Button>(item, out recycleKey);
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() {
		return new Automation.Peers.UserPromptButtonItemsControlAutomationPeer(this);
	}

	/// <inheritdoc/>
	protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
		this.PrepareContainer(container, item, index);
		base.PrepareContainerForItemOverride(container, item, index);
	}
}
