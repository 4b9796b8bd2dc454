using System.ComponentModel;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using PopupPositioning = Avalonia.Controls.Primitives.PopupPositioning;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents the expanded <see cref="RibbonGallery"/> More button.
/// </summary>
[ToolboxItem(false)]
public class RibbonGalleryMoreButton : BarPopupButtonBase {
	/// <summary>
	/// Gets the owner. 
	/// </summary>
	internal RibbonGallery? Owner => TemplatedParent as RibbonGallery;

	/// <summary>
	/// Gets the reference control.
	/// </summary>
	private Control? ReferenceControl => Owner?.ExpandedElement ?? Owner;

	/// <summary>
	/// Creates an <see cref="AutomationPeer"/> for this control.
	/// </summary>
	/// <returns>An <see cref="AutomationPeer"/> for this control.</returns>
	protected override AutomationPeer OnCreateAutomationPeer() {
#pragma warning disable IDE0022
		return new RibbonGalleryMoreButtonAutomationPeer(this);
#pragma warning restore IDE0022
	}

	/// <summary>
	/// Updates the placement of the popup.
	/// </summary>
	protected override void UpdatePopupPlacement() {
		// Get the reference control
		var referenceControl = ReferenceControl;
		// Without an owning gallery there is nothing to anchor the popup to, so its placement is
		// left unchanged.
		if (referenceControl is null)
			return;

		var popup = Popup;
		if (popup is not null) {
			// The offsets are reset first so a value from an earlier call does not remain when the
			// popup child has no ShadowChrome.
			popup.HorizontalOffset = 0;
			popup.PlacementTarget = referenceControl;
			popup.Placement = PlacementMode.AnchorAndGravity;
			popup.PlacementAnchor = PopupPositioning.PopupAnchor.TopLeft;
			popup.PlacementGravity = PopupPositioning.PopupGravity.BottomRight;
			popup.VerticalOffset = 0;
			// This shifts the popup back by the shadow margin so the visible chrome, not the
			// shadow, lines up with the control's top-left corner. For example, a margin of 8,4
			// gives offsets of -8,-4.
			if (popup.Child is Decorator decorator) {
				if (decorator.Child is ShadowChrome shadowChrome) {
					var margin = shadowChrome.Margin;
					popup.HorizontalOffset = -margin.Left;
					popup.VerticalOffset = -margin.Top;
				}
			}
			// The reference control's current width is passed on as ParentGalleryMinWidth every
			// time placement is updated.
			if (referenceControl?.Bounds.Width is {} parentGalleryMinWidth) {
				ParentGalleryMinWidth = parentGalleryMinWidth;
			}
		}
	}

	/// <summary>
	/// Initializes static members of the <see cref="RibbonGalleryMoreButton"/> class.
	/// </summary>
	/// <remarks>For more information see the <a href="https://csharp.net-informations.com/statements/static-constructor.htm">Static Constructor (C#)</a> documentation.</remarks>
	static RibbonGalleryMoreButton() {
		ScreenTipService.ConfigureScreenTipProperties<RibbonGalleryMoreButton>();
	}
}
