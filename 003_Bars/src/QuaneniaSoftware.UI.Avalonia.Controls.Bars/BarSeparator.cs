/*
 * Keeps exactly one of the :horizontal or :vertical pseudo classes set to match the item layout
 * orientation, refreshing them at construction and on every orientation change.
 */
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
	/// <summary>
	/// Represents a separator that can be used in a <see cref="BarManager" />.
	/// </summary>
	[PseudoClasses(":horizontal", ":vertical")]
	public class BarSeparator : Separator {

		/// <inheritdoc />
		protected override AutomationPeer? OnCreateAutomationPeer() => new Automation.Peers.BarSeparatorAutomationPeer(this);

		/// <summary>
		/// Updates the pseudo classes.
		/// </summary>
		private void UpdatePseudoClasses() {
			// Any orientation other than Horizontal counts as vertical, so the two classes never
			// both apply.
			var isHorizontal = BarControlService.GetItemLayoutOrientation(this) == Orientation.Horizontal;
			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":horizontal", isHorizontal);
			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":vertical", !isHorizontal);
		}

		static BarSeparator() {
			// Changes the default for this type only, so separators support vertical layout unless
			// set otherwise.
			BarControlService.IsVerticalLayoutOrientationSupportedProperty.OverrideDefaultValue<BarSeparator>(true);
			// One static handler serves every instance.
			BarControlService.ItemLayoutOrientationProperty.Changed.AddClassHandler<BarSeparator>(static (x, e) => x.UpdatePseudoClasses());
		}

		public BarSeparator() {
			// Sets the starting classes, because no change fires while the property keeps its
			// default.
			UpdatePseudoClasses();
		}
	}
}
