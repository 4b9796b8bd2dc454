/*
 * Provides a separator for menus that reports itself as a menu control by default and supplies its
 * own automation peer for accessibility.
 */
using System.ComponentModel;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
	/// <summary>
	/// Represents a separator between menu controls.
	/// </summary>
	[ToolboxItem(false)]
	public class BarMenuSeparator : Separator {

		/// <inheritdoc />
		protected override AutomationPeer? OnCreateAutomationPeer() => new Automation.Peers.BarMenuSeparatorAutomationPeer(this);

		// IsMenuControlProperty
		static BarMenuSeparator() {
			// Overriding the default for this type means each separator counts as a menu control
			// unless a value is set on the instance.
			BarControlService.IsMenuControlProperty.OverrideDefaultValue(typeof(BarMenuSeparator), true);
		}
	}
}
