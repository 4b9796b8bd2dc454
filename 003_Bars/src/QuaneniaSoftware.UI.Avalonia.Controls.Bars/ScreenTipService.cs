using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using System.Linq;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Primitives.PopupPositioning;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System.Xml.Linq;
using Avalonia.Controls.Diagnostics;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
	/// <summary>
    /// Manages the screentips available to a <see cref="TopLevel"/>.
    /// </summary>
    public class ScreenTipService {

		// Holds the top-level window that handles keys
		private TopLevel keyHandlerTopLevel;

		// Holds the current static instance
		[ThreadStatic]
		private static ScreenTipService instance;
		
		/// <summary>
		/// Identifies the ScreenTipFooter avalonia property.
		/// </summary>
		public static readonly AttachedProperty<object> ScreenTipFooterProperty = AvaloniaProperty.RegisterAttached<Visual, object>("ScreenTipFooter", typeof(ScreenTipService), null, defaultBindingMode: BindingMode.OneWay);
		
		/// <summary>
		/// Identifies the ScreenTipHeader avalonia property.
		/// </summary>
		public static readonly AttachedProperty<object> ScreenTipHeaderProperty = AvaloniaProperty.RegisterAttached<Visual, object>("ScreenTipHeader", typeof(ScreenTipService), null, defaultBindingMode: BindingMode.OneWay);
		
		/// <summary>
		/// Occurs before a <see cref="ScreenTip"/> is opened.
		/// </summary>
		public event EventHandler<CancelRoutedEventArgs> ScreenTipOpening;
		
        /// <summary>
        /// A static constructor that sets up the <see cref="Type"/>.
        /// </summary>
        static ScreenTipService() {
			// Clear references on a new app domain
			instance = null;

			// Handle tooltips since they're so similar
			ToolTip.ToolTipOpeningEvent.AddClassHandler<Control>((s, e) => ScreenTipService.Current.OnTooltipOpening(e));

			// Listen for changes to ScreenTipHeaderProperty and ScreenTipFooterProperty so that they cause the control's tooltip property to be re-evaluated
			ScreenTipHeaderProperty.Changed.AddClassHandler<Visual>((b, e) => RequestCoerceToolTipPropertyValue(b));
			// Header and footer changes re-coerce the Tip property, so the screentip is rebuilt
			// from the new content without the Tip value itself changing.
			ScreenTipFooterProperty.Changed.AddClassHandler<Visual>((b, e) => RequestCoerceToolTipPropertyValue(b));
		}

		/// <summary>
        /// Gets the <see cref="ScreenTipProvider"/> associated with the service.
        /// </summary>
        internal ScreenTipProvider ScreenTipProvider {
			// The provider is created lazily; assigning null makes the next read create a fresh
			// default provider.
			get { return scrTipPrvdr ?? (scrTipPrvdr = new ScreenTipProvider()); }
			set { scrTipPrvdr = value; }
		}
		private ScreenTipProvider scrTipPrvdr;

		/// <summary>
		/// Updates the current screentip and the top-level that handles keys.
		/// </summary>
		internal void UpdateCurrentScreenTip(ScreenTip screenTip = null, Control targetControl = null) {
			// A null target gives a null top-level, so calling with no arguments unhooks the key
			// handler and clears the current screentip.
			var topLevel = TopLevel.GetTopLevel(targetControl);
			SetKeyHandlerTopLevel(topLevel);
			CurrentScreenTip = screenTip;
		}
		
		/// <summary>
		/// Gets the <see cref="ScreenTipService"/> instance of the current thread.
		/// </summary>
		public static ScreenTipService Current {
			// The field is ThreadStatic, so each UI thread gets its own service, key handler and
			// current screentip. The static constructor's reset only touches the thread that runs
			// it.
			get { return instance ?? (instance = new ScreenTipService()); }
		}

		/// <summary>
		/// Gets the current <see cref="ScreenTip"/> (or <c>null</c> if there is none).
		/// </summary>
		/// <returns>The current screentip</returns>
		public ScreenTip CurrentScreenTip {
			get { return currentScreenTip; }
			private set { currentScreenTip = value; }
		}
		private ScreenTip currentScreenTip = default(ScreenTip);
		
		/// <summary>
		/// Places a screentip relative to a target.
		/// </summary>
		/// <param name="placement">A <see cref="CustomPopupPlacement"/> used to position the screentip.</param>
		public static void PlaceScreenTip(CustomPopupPlacement placement) {
			var target = placement.Target as MenuItem;
			if (target != null) {
				// A menu item with a submenu gets its tip on its left side, growing down-left; any
				// other menu item gets it on the right. FlipX lets the positioner switch sides
				// when the tip does not fit.
				bool showOnLeft = target.HasSubMenu;

				placement.Anchor = showOnLeft ? PopupAnchor.TopLeft : PopupAnchor.TopRight;
				placement.Gravity = showOnLeft ? PopupGravity.BottomLeft : PopupGravity.BottomRight;
				placement.ConstraintAdjustment = PopupPositionerConstraintAdjustment.FlipX;
				placement.Offset = new Point((showOnLeft ? -1 : 1) * LayoutSettings.Instance.ScaleDouble(0.5), 0);
				return;
			}

			placement.Anchor = PopupAnchor.BottomLeft;
			placement.ConstraintAdjustment = PopupPositionerConstraintAdjustment.FlipY;
			placement.Gravity = PopupGravity.BottomRight;

			Visual visual = GetPlacementVisual(placement.Target);
			if (visual != null) {
				var toplevel = TopLevel.GetTopLevel(visual);
				if (toplevel != null) {
					var localToVisualTransform = visual.TransformToVisual(toplevel);
					if (localToVisualTransform != null) {
						// This is the placement visual's bounds in top-level coordinates, merged
						// with the target's anchor rectangle.
						var childBounds = new Rect(visual.Bounds.Size).TransformToAABB(localToVisualTransform.Value);
						var unionOfBounds = placement.AnchorRectangle.Union(childBounds);

						// A vertical bar widens the anchor across the bar and opens the tip to its
						// right. Otherwise the anchor is stretched to the bar's height, so the tip
						// opens below the whole bar rather than below the item.
						if (visual is IOrientedElement orientedElement && (orientedElement.Orientation == Orientation.Vertical)) {
							placement.AnchorRectangle = new Rect(unionOfBounds.X, placement.AnchorRectangle.Y, unionOfBounds.Width, placement.AnchorRectangle.Height);
							placement.Anchor = PopupAnchor.TopRight;
							placement.ConstraintAdjustment = PopupPositionerConstraintAdjustment.FlipX;
						} else {
							placement.AnchorRectangle = new Rect(placement.AnchorRectangle.X, unionOfBounds.Y, placement.AnchorRectangle.Width, unionOfBounds.Height);
						}
					}
				}
			}

			const int desiredOffsetFromVisual = 4;
			// The tip is shifted left by the left thickness of its shadow.
			var shadowThickness = ShadowChrome.GetShadowThickness(270, desiredOffsetFromVisual);
			placement.Offset = new Point(-shadowThickness.Left, LayoutSettings.Instance.ScaleDouble(0.5));
		}

		/// <summary>
		/// Gets the visual whose bounds a screentip is placed against, if any.
		/// </summary>
		/// <param name="visual">The target of the screentip.</param>
		/// <returns>The visual to place the screentip against, or <c>null</c>.</returns>
		private static Visual GetPlacementVisual(Visual visual) {
			// Returning null keeps the anchor at the target itself. This happens for Quick Access
			// Toolbar items, for Ribbon items outside a tab, for gallery items and for controls
			// outside any bar.
			if (BarControlService.GetIsInRibbonQuickAccessToolBar(visual)) {
				return null;
			}

			var rootBarControl = BarsHelper.GetRootBarControlVisualAncestor(visual);
			if (rootBarControl != null) {
				if ((rootBarControl is Ribbon) && (visual.FindAncestorOfType<RibbonTabItem>() is null)) {
					return null;
				}
				return rootBarControl as Visual;
			}

			if ((visual is BarGalleryItem) || (BarControlService.GetRootBarControl(visual) is null)) {
				return null;
			}

			return visual.FindAncestorOfType<ShadowChrome>();
		}
		
		/// <summary>
		/// Gets the screen tip footer content from the specified element.
		/// </summary>
		/// <param name="obj">The object to read the value from.</param>
		/// <returns>The attached property value.</returns>
		public static object GetScreenTipFooter(AvaloniaObject obj) {
			return obj.GetValue<object>(ScreenTipFooterProperty);
		}
		
		/// <summary>
		/// Sets the screen tip footer content.
		/// </summary>
		/// <param name="obj">The control whose screen tip footer is to be set.</param>
		/// <param name="value">The value of the attached property.</param>
		public static void SetScreenTipFooter(AvaloniaObject obj, object value) {
			obj.SetValue<object>(ScreenTipFooterProperty, value);
		}

		/// <summary>
		/// Gets the screen tip header content from the specified element.
		/// </summary>
		/// <param name="obj">The object to read the value from.</param>
		/// <returns>The attached property value.</returns>
		public static object GetScreenTipHeader(AvaloniaObject obj) {
			return obj.GetValue<object>(ScreenTipHeaderProperty);
		}
		
		/// <summary>
		/// Sets the screen tip header content.
		/// </summary>
		/// <param name="obj">The control whose screen tip header is to be set.</param>
		/// <param name="value">The value of the attached property.</param>
		public static void SetScreenTipHeader(AvaloniaObject obj, object value) {
			obj.SetValue<object>(ScreenTipHeaderProperty, value);
		}
		
		internal static void ConfigureScreenTipProperties<T>() where T : Control {
			bool isMenuItem = typeof(MenuItem).IsAssignableFrom(typeof(T));

			// Delays are in milliseconds: menu items wait 2000 before a tip shows, other controls
			// 900, and 1000 applies between tips.
			ToolTip.BetweenShowDelayProperty.OverrideMetadata<T>(new StyledPropertyMetadata<int>(1000));
			ToolTip.ShowDelayProperty.OverrideMetadata<T>(new StyledPropertyMetadata<int>(isMenuItem ? 2000 : 900));
			ToolTip.ShowOnDisabledProperty.OverrideMetadata<T>(new StyledPropertyMetadata<bool>(true));

			// Every Tip value set on T now passes through CoerceToolTipPropertyValue.
			ToolTip.TipProperty.OverrideMetadata<T>(new StyledPropertyMetadata<object>(coerce: CoerceToolTipPropertyValue));

			ToolTip.CustomPopupPlacementCallbackProperty.OverrideDefaultValue<T>(PlaceScreenTip);

			ToolTip.PlacementProperty.OverrideDefaultValue<T>(PlacementMode.Custom);

			// We need to coerce the Tip property again once all properties are known (e.g., once the Footer and Header properties are known):
			TemplatedControl.TemplateAppliedEvent.AddClassHandler<T>((s, e) => RequestCoerceToolTipPropertyValue(s));
		}
		
		internal static object CoerceToolTipPropertyValue(AvaloniaObject obj, object value) {
			// An existing ToolTip passes through unchanged. Other content is wrapped in a
			// ScreenTip when the provider can build one; otherwise the raw value is kept.
			if (value is not ToolTip) {
				var screenTip = Current.ScreenTipProvider.CreateScreenTipUsingContent(obj, value);

				if (screenTip != null) {
					value = screenTip;
				}
			}

			// Returning null when tips are disabled stops any tip from showing.
			return Current.ScreenTipProvider.IsToolTipEnabled(obj, value) ? value : null;
		}
		
		internal static void RequestCoerceToolTipPropertyValue(AvaloniaObject obj) {
			obj.CoerceValue(ToolTip.TipProperty);
		}

		private void OnTooltipOpening(CancelRoutedEventArgs e) {
			var control = e.Source as Control;
			if (control == null) return;
			// Plain tooltips do not raise ScreenTipOpening; only ScreenTip values do.
			if (ToolTip.GetTip(control) is not ScreenTip) {
				return;
			}

			// Process opening
			ScreenTipOpening?.Invoke(control, e);
		}

		/// <summary>
		/// https://stackoverflow.com/questions/25528161/is-it-possible-to-receive-keydown-events-for-whole-wpf-application
		/// https://github.com/AvaloniaUI/Avalonia/discussions/13801
		/// Note esp the notion of using ThreadStatic for maintaining the current ScreenTip....
		/// </summary>
		private void SetKeyHandlerTopLevel(TopLevel topLevel) {
			// At most one top-level holds the handler. The old one is unhooked before the new one
			// is stored, so a previous window keeps no subscription.
			if (topLevel != keyHandlerTopLevel) {
				if (keyHandlerTopLevel is not null) {
					keyHandlerTopLevel.RemoveHandler(InputElement.KeyDownEvent, OnPreviewKeyDown);
				}
				keyHandlerTopLevel = topLevel;
				if (keyHandlerTopLevel is not null) {
					// Tunnel routing lets the top-level see the key before the focused control
					// does.
					keyHandlerTopLevel.AddHandler(InputElement.KeyDownEvent, OnPreviewKeyDown, RoutingStrategies.Tunnel, handledEventsToo: false);
				}
			}
		}
		/// <summary>
		/// See https://stackoverflow.com/questions/25528161/is-it-possible-to-receive-keydown-events-for-whole-wpf-application
		/// </summary>
		private void OnPreviewKeyDown(object sender, KeyEventArgs e) {
			// Any key press hides the popup of the current screentip. CurrentScreenTip itself is
			// left set.
			IPopupHostProvider popupHostProvider = CurrentScreenTip;
			if (popupHostProvider is null) {
				return;
			}
			var popupHost = popupHostProvider.PopupHost;
			if (popupHost is null) {
				return;
			}
			popupHost.Hide();
		}
	}
}
