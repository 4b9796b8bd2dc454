using Avalonia;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Provides extension methods for the <see cref="ControlAutomationPeer"/> class.
/// </summary>
internal static class AutomationPeerExtensions {
	/// <summary>
	/// Gets the specified string property value.
	/// </summary>
	/// <param name="elementPeer">The element peer.</param>
	/// <param name="property">The property.</param>
	/// <returns>The string property value.</returns>
	public static string? GetStringPropertyValue(this ControlAutomationPeer? elementPeer, AvaloniaProperty property) {
		// An empty string counts as unset and gives null, so callers can fall back to another
		// source.
		if (elementPeer?.Owner!.GetValue(property) is string value && !string.IsNullOrEmpty(value))
			return value;
		return null;
	}

	/// <summary>
	/// Resolves the automation ID based on the owner, key/default key, and (optionally) a default automation ID.
	/// </summary>
	/// <param name="elementPeer">The element peer.</param>
	/// <param name="defaultFunc">A function callback that returns a default ID.</param>
	public static string ResolveAutomationId(this ControlAutomationPeer elementPeer, Func<string?>? defaultFunc) {
		string? id = null;

		if (elementPeer?.Owner is Control owner) {
			// AutomationProperties.AutomationId
			id = AutomationProperties.GetAutomationId(owner);

			if (string.IsNullOrEmpty(id)) {
				// Name
				id = owner.Name;

				// Key/DefaultKey
				if (string.IsNullOrEmpty(id)) {
					id = BarControlService.GetKey(owner);
					// A key equal to the default key is treated as unset, so the caller's default
					// ID is used instead.
					if (!string.IsNullOrEmpty(id))
						if (id == BarControlService.GetDefaultKey(owner))
							id = null;

					// Custom Default ID
					if (string.IsNullOrEmpty(id))
						id = defaultFunc?.Invoke();
				}
			}
		}

		// Never returns null. With no owner, or an owner that is not a Control, the result is an
		// empty string.
		return id ?? string.Empty;
	}

	/// <summary>
	/// Resolves the name based on the owner, label, and (optionally) a default name.
	/// </summary>
	/// <param name="elementPeer">The element peer.</param>
	/// <param name="defaultFunc">A function callback that returns a default name.</param>
	public static string? ResolveName(this ControlAutomationPeer elementPeer, Func<string?>? defaultFunc) {
		string? name = null;

		if (elementPeer?.Owner is Control owner) {
			// AutomationProperties.Name
			name = AutomationProperties.GetName(owner);

			// Label
			if (string.IsNullOrEmpty(name)) {
				name = BarControlService.GetLabel(owner);

				// Default Name
				if (string.IsNullOrEmpty(name))
					name = defaultFunc?.Invoke();
			}
		}

		// Unlike ResolveAutomationId, this returns null when no source gives a name.
		return name;
	}
}
