using System;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {

	/// <summary>
	/// <para>Represents a button with an attached popup that can be used in a <see cref="BarManager" />.
	/// </para>
	/// </summary>
	/// <remarks>
	/// A PopupButton control provides popup button behavior.  After a click interaction, a popup displays its content.
	/// </remarks>
	[PseudoClasses(":layout-orientation-vertical")]
	[PseudoClasses(":image-only", ":label-only", ":image-and-label")]
	[PseudoClasses(":variant-small", ":variant-medium", ":variant-large")]
	public class BarPopupButton : BarPopupButtonBase, IVariantSizeItem, ISupportsCoerceKeyTipText, ISupportsCoerceLabel {

		/// <summary>
		/// Identifies the <see cref="CanCloneToRibbonQuickAccessToolBar" /> dependency property.
		/// </summary>
		public static readonly StyledProperty<bool> CanCloneToRibbonQuickAccessToolBarProperty = BarControlService.CanCloneToRibbonQuickAccessToolBarProperty.AddOwner<BarPopupButton>(new StyledPropertyMetadata<bool>(true));

		/// <summary>
		/// Identifies the <see cref="IconResolved" /> dependency property.
		/// </summary>
		public static readonly StyledProperty<object?> IconResolvedProperty = BarControlService.IconResolvedProperty.AddOwner<BarPopupButton>();

		/// <summary>
		/// Identifies the <see cref="InputGesture" /> avalonia property.
		/// </summary>
		public static readonly StyledProperty<KeyGesture?> InputGestureProperty = BarControlService.InputGestureProperty.AddOwner<BarPopupButton>();

		/// <summary>
		/// Identifies the <see cref="InvocationFocusBehavior" /> dependency property.
		/// </summary>
		public static readonly StyledProperty<InvocationFocusBehavior> InvocationFocusBehaviorProperty = BarControlService.InvocationFocusBehaviorProperty.AddOwner<BarPopupButton>();

		/// <summary>
		/// Identifies the <see cref="IsInputGestureTextVisible" /> dependency property.
		/// </summary>
		public static readonly StyledProperty<bool> IsInputGestureTextVisibleProperty = BarControlService.IsInputGestureTextVisibleProperty.AddOwner<BarPopupButton>();

		/// <summary>
		/// Identifies the <see cref="Key" /> avalonia property.
		/// </summary>
		public static readonly StyledProperty<string?> KeyProperty = BarControlService.KeyProperty.AddOwner<BarPopupButton>();

		/// <summary>
		/// Identifies the <see cref="LargeIcon" /> dependency property.
		/// </summary>
		public static readonly StyledProperty<object?> LargeIconProperty = BarControlService.LargeIconProperty.AddOwner<BarPopupButton>();

		/// <summary>
		/// Identifies the <see cref="MediumIcon" /> dependency property.
		/// </summary>
		public static readonly StyledProperty<object?> MediumIconProperty = BarControlService.MediumIconProperty.AddOwner<BarPopupButton>();

		/// <summary>
		/// Identifies the <see cref="ScreenTipFooter" /> dependency property.
		/// </summary>
		public static readonly StyledProperty<object?> ScreenTipFooterProperty = ScreenTipService.ScreenTipFooterProperty.AddOwner<BarPopupButton>();

		/// <summary>
		/// Identifies the <see cref="ScreenTipHeader" /> dependency property.
		/// </summary>
		public static readonly StyledProperty<object?> ScreenTipHeaderProperty = ScreenTipService.ScreenTipHeaderProperty.AddOwner<BarPopupButton>();

		/// <summary>
		/// Identifies the <see cref="SmallIcon" /> dependency property.
		/// </summary>
		public static readonly StyledProperty<object?> SmallIconProperty = BarControlService.SmallIconProperty.AddOwner<BarPopupButton>();

		/// <summary>
		/// Identifies the <see cref="Title" /> avalonia property.
		/// </summary>
		public static readonly StyledProperty<string?> TitleProperty = BarControlService.TitleProperty.AddOwner<BarPopupButton>();

		/// <summary>
		/// Identifies the <see cref="ToolBarItemCollapseBehavior" /> dependency property.
		/// </summary>
		public static readonly StyledProperty<ItemCollapseBehavior> ToolBarItemCollapseBehaviorProperty = BarControlService.ToolBarItemCollapseBehaviorProperty.AddOwner<BarPopupButton>();

		/// <summary>
		/// Identifies the <see cref="ToolBarItemVariantBehavior" /> dependency property.
		/// </summary>
		public static readonly StyledProperty<ItemVariantBehavior> ToolBarItemVariantBehaviorProperty = BarControlService.ToolBarItemVariantBehaviorProperty.AddOwner<BarPopupButton>();

		/// <summary>
		/// Identifies the <see cref="VariantSize" /> avalonia property.
		/// </summary>
		public static readonly StyledProperty<VariantSize> VariantSizeProperty = BarControlService.VariantSizeProperty.AddOwner<BarPopupButton>();

		static BarPopupButton() {
			// Icon resolution is enabled by default for this type, so IconResolved can be filled
			// from the small, medium or large icon.
			BarControlService.CanResolveIconsProperty.OverrideMetadata<BarPopupButton>(new StyledPropertyMetadata<bool>(true));
			// This type opts in to vertical item layout, which drives the
			// :layout-orientation-vertical class.
			BarControlService.IsVerticalLayoutOrientationSupportedProperty.OverrideDefaultValue<BarPopupButton>(true);
			// Requests to show the button are honored only while VariantSize is not Collapsed. A
			// Collapsed button stays hidden even when IsVisible is set to true.
			IsVisibleProperty.OverrideMetadata<BarPopupButton>(new StyledPropertyMetadata<bool>(true, coerce: static (b, c) => ((BarPopupButton) b).VariantSize != VariantSize.Collapsed && c));

			// Add class handlers
			HasLabelProperty.Changed.AddClassHandler<BarPopupButton>(static (x, e) => x.UpdatePseudoClasses());
			// HasLabel, IconResolved, VariantSize and item orientation are all inputs to
			// UpdatePseudoClasses. Each needs a handler, or the styles will go stale when it
			// changes.
			IconResolvedProperty.Changed.AddClassHandler<BarPopupButton>(static (x, e) => x.UpdatePseudoClasses());
			VariantSizeProperty.Changed.AddClassHandler<BarPopupButton>(static (x, e) => x.UpdatePseudoClasses());

			BarControlService.ItemLayoutOrientationProperty.Changed.AddClassHandler<BarPopupButton>(static (x, e) => x.UpdatePseudoClasses());
			// Icon resolution is requested again whenever the ribbon layout mode changes. The
			// false argument is passed the same way as in OnApplyTemplate.
			Ribbon.LayoutModeProperty.Changed.AddClassHandler<BarPopupButton>(static (x, e) => BarControlService.RequestCoerceIconResolvedPropertyValue(x, false));

			// Registers the screen tip behavior for this type. The header and footer properties
			// above take part in it.
			ScreenTipService.ConfigureScreenTipProperties<BarPopupButton>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BarPopupButton" /> class.
		/// </summary>
		public BarPopupButton() {
			// Coerces Key once up front, so any coercion registered for it applies even when Key
			// is never assigned.
			this.CoerceValue(KeyProperty);
			// The class handlers fire only on property changes, so the pseudo classes for the
			// default state have to be set here.
			UpdatePseudoClasses();
		}

		/// <summary>
		/// Each variant size has a single layout step, which matches VariantStepIndex always being
		/// 0.
		/// </summary>
		int IVariantSizeItem.GetVariantStepCount(VariantSize variantSize) => 1;

		bool IVariantSizeItem.IsVariantSizeSupported(IVariantSizeItemContainer container, VariantSize variantSize) {
			var avaloniaObject = container as AvaloniaObject;
			// A container that is not an AvaloniaObject cannot carry a layout mode, so it falls
			// through to the classic rule below.
			if ((avaloniaObject is not null) && (Ribbon.GetLayoutMode(avaloniaObject) == RibbonLayoutMode.Simplified))
				return BarControlService.IsToolBarVariantSizeSupportedByBehavior(ToolBarItemCollapseBehavior, ToolBarItemVariantBehavior, variantSize);
			// Outside the simplified layout, Small is never offered, so the button appears only at
			// Medium, Large or Collapsed. This relies on Medium and Large comparing greater than
			// Small. Collapsed is matched by equality, so its place in the enum order does not
			// matter here.
			return (variantSize > VariantSize.Small) || (variantSize == VariantSize.Collapsed);
		}

		Size IVariantSizeItem.MeasureDesiredSize(IVariantSizeItemContainer container, Size availableSize) {
			// Rejecting a null container here keeps the failure out of the CreateSize and
			// GetSizeAscent calls below.
			if (container == null)
				throw new ArgumentNullException(nameof(container));

			// The first dimension is unbounded, so the button reports its natural extent there.
			// Only the ascent taken from availableSize constrains the measure.
			Measure(container.CreateSize(Double.PositiveInfinity, container.GetSizeAscent(availableSize)));
			// DesiredSize is read only after Measure has run with the constraint built above.
			return DesiredSize;
		}

		/// <summary>
		/// There is only one step, so the index always reads 0 and any assigned value is discarded.
		/// </summary>
		int IVariantSizeItem.VariantStepIndex {
			get => 0;
			set { }
		}
		/// <summary>
		/// Gets or sets a value indicating whether to support cloning within the <see cref="Ribbon" /> Quick Access Toolbar.
		/// </summary>
		/// <value>
		///   <c>true</c> to support cloning within the <see cref="Ribbon" /> Quick Access Toolbar; otherwise, <c>false</c>.
		/// </value>
		public bool CanCloneToRibbonQuickAccessToolBar {
			get => GetValue(CanCloneToRibbonQuickAccessToolBarProperty);
			set => SetValue(CanCloneToRibbonQuickAccessToolBarProperty, value);
		}

		/// <summary>
		/// Gets the value set as the icon which may possibly be coerced or fallen back to another available icon.
		/// </summary>
		/// <remarks>
		/// The value of this property will always be non-<c>null</c> if at least one icon has been resolved.
		/// </remarks>
		public object? IconResolved {
			get => GetValue(IconResolvedProperty);
			private set => SetValue(IconResolvedProperty, value);
		}

		/// <summary>
		/// Gets or sets the <see cref="KeyGesture" /> associated with the control.
		/// </summary>
		/// <value>
		/// The <see cref="KeyGesture" />. The default is <c>null</c>.
		/// </value>
		public KeyGesture? InputGesture {
			get => GetValue(InputGestureProperty);
			set => SetValue(InputGestureProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating how focus should be handled when the command is invoked.
		/// </summary>
		/// <value>
		/// The focus behavior occurs when the command is invoked.
		/// </value>
		public InvocationFocusBehavior InvocationFocusBehavior {
			get => GetValue(InvocationFocusBehaviorProperty);
			set => SetValue(InvocationFocusBehaviorProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the gesture input text is visible.
		/// </summary>
		/// <value>
		///   <c>true</c> if the input gesture text is to be visible; otherwise, <c>false</c>.
		/// </value>
		public bool IsInputGestureTextVisible {
			get => GetValue(IsInputGestureTextVisibleProperty);
			set => SetValue(IsInputGestureTextVisibleProperty, value);
		}

		/// <summary>
		/// Gets or sets a locator that identifies the item.
		/// </summary>
		/// <value>
		/// A locator that identifies the item.
		/// The default is <c>null</c>.
		/// </value>
		public string? Key {
			get => GetValue(KeyProperty);
			set => SetValue(KeyProperty, value);
		}

		/// <summary>
		/// Gets or sets the object that specifies the large icon.
		/// </summary>
		/// <value>
		/// The object that specifies the large (32x32 @ 96 DPI) icon.
		/// </value>
		public object? LargeIcon {
			get => GetValue(LargeIconProperty);
			set => SetValue(LargeIconProperty, value);
		}

		/// <summary>
		/// Gets or sets the object that specifies the medium icon.
		/// </summary>
		/// <value>
		/// The object that specifies the medium (24x24 @ 96 DPI) icon.
		/// </value>
		public object? MediumIcon {
			get => GetValue(MediumIconProperty);
			set => SetValue(MediumIconProperty, value);
		}

		/// <inheritdoc />
		protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
			base.OnApplyTemplate(e);

			// We have to do the coercion after the template is applied so that we can properly detect label removal
			if ((IconResolved == null) || !HasLabel)
				BarControlService.RequestCoerceIconResolvedPropertyValue(this, false);
		}

		/// <inheritdoc />
		protected override AutomationPeer? OnCreateAutomationPeer() => new Automation.Peers.BarPopupButtonAutomationPeer(this);

		/// <summary>
		/// Gets or sets the footer of the screen tip shown for the control.
		/// </summary>
		/// <value>
		/// The footer of the screen tip shown for the control.
		/// </value>
		public object? ScreenTipFooter {
			get => GetValue(ScreenTipFooterProperty);
			set => SetValue(ScreenTipFooterProperty, value);
		}

		/// <summary>
		/// Gets or sets the header of the screen tip shown for the control.
		/// </summary>
		/// <value>
		/// The header of the screen tip shown for the control.
		/// </value>
		public object? ScreenTipHeader {
			get => GetValue(ScreenTipHeaderProperty);
			set => SetValue(ScreenTipHeaderProperty, value);
		}

		/// <summary>
		/// Gets or sets the object that specifies the small icon.
		/// </summary>
		/// <value>
		/// The object that specifies the small (16x16 @ 96 DPI) icon.
		/// </value>
		public object? SmallIcon {
			get => GetValue(SmallIconProperty);
			set => SetValue(SmallIconProperty, value);
		}

		/// <summary>
		/// Gets or sets the title of the command.
		/// </summary>
		/// <value>
		/// The title of the command.
		/// </value>
		public string? Title {
			get => GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}

		/// <summary>
		/// Gets or sets the <see cref="ItemCollapseBehavior" />.
		/// </summary>
		/// <value>
		/// The <see cref="ItemCollapseBehavior" />.
		/// </value>
		public ItemCollapseBehavior ToolBarItemCollapseBehavior {
			get => GetValue(ToolBarItemCollapseBehaviorProperty);
			set => SetValue(ToolBarItemCollapseBehaviorProperty, value);
		}

		/// <summary>
		/// Gets or sets the <see cref="ItemVariantBehavior" />.
		/// </summary>
		/// <value>
		/// The <see cref="ItemVariantBehavior" />.
		/// </value>
		public ItemVariantBehavior ToolBarItemVariantBehavior {
			get => GetValue(ToolBarItemVariantBehaviorProperty);
			set => SetValue(ToolBarItemVariantBehaviorProperty, value);
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString() => GetType().FullName + "[Label='" + Label + "']";

		/// <summary>
		/// Updates the pseudo classes
		/// </summary>
		private void UpdatePseudoClasses() {
			var variantSize = VariantSize;
			// When VariantSize is Collapsed, none of the three variant classes is set.
			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":variant-small", variantSize == VariantSize.Small);
			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":variant-medium", variantSize == VariantSize.Medium);
			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":variant-large", variantSize == VariantSize.Large);

			// The label is dropped only when an icon is resolved and the size is Small. Without an
			// icon the label is kept at every size. For example, HasLabel true with an icon at
			// Small gives image-only, and the same at Medium gives image-and-label.
			var hasLabel = HasLabel && ((IconResolved == null) || (variantSize != VariantSize.Small));
			// Between them, these three flags always set exactly one class. Icon with label gives
			// image-and-label, no icon with label gives label-only, and anything without a label
			// gives image-only, even when no icon is resolved.
			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":image-and-label", (IconResolved != null) && hasLabel);
			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":image-only", !hasLabel);
			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":label-only", (IconResolved == null) && hasLabel);
			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":layout-orientation-vertical", BarControlService.GetItemLayoutOrientation(this) == Orientation.Vertical);
		}

		/// <summary>
		/// Gets or sets the size variant of the control.
		/// </summary>
		/// <value>
		/// The size variant of the control.
		/// </value>
		public VariantSize VariantSize {
			get => GetValue(VariantSizeProperty);
			set => SetValue(VariantSizeProperty, value);
		}
	}
}
