using System;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a button that runs a command, for use in ribbons, tool bars and the Quick Access Toolbar.
/// </summary>
[PseudoClasses(":layout-orientation-vertical")]
[PseudoClasses(":image-only", ":label-only", ":image-and-label")]
[PseudoClasses(":variant-small", ":variant-medium", ":variant-large")]
public class BarButton : Button, IVariantSizeItem, ISupportsCoerceKeyTipText, ISupportsCoerceLabel
{
	#region Static Fields

	/// <summary>
	/// Identifies the <see cref="HasLabel"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> HasLabelProperty =
		BarControlService.HasLabelProperty.AddOwner<BarButton>();

	/// <summary>
	/// Identifies the <see cref="IconResolved"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> IconResolvedProperty =
		BarControlService.IconResolvedProperty.AddOwner<BarButton>();

	/// <summary>
	/// Identifies the <see cref="InputGesture"/> property.
	/// </summary>
	public static readonly StyledProperty<KeyGesture?> InputGestureProperty =
		BarControlService.InputGestureProperty.AddOwner<BarButton>();

	/// <summary>
	/// Identifies the <see cref="IsInputGestureTextVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsInputGestureTextVisibleProperty =
		BarControlService.IsInputGestureTextVisibleProperty.AddOwner<BarButton>();

	/// <summary>
	/// Identifies the <see cref="Key"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> KeyProperty =
		BarControlService.KeyProperty.AddOwner<BarButton>();

	/// <summary>
	/// Identifies the <see cref="KeyTipText"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> KeyTipTextProperty =
		KeyTipService.KeyTipTextProperty.AddOwner<BarButton>();

	/// <summary>
	/// Identifies the <see cref="Label"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> LabelProperty =
		BarControlService.LabelProperty.AddOwner<BarButton>();

	/// <summary>
	/// Identifies the <see cref="LargeIcon"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> LargeIconProperty =
		BarControlService.LargeIconProperty.AddOwner<BarButton>();

	/// <summary>
	/// Identifies the <see cref="SmallIcon"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> SmallIconProperty =
		BarControlService.SmallIconProperty.AddOwner<BarButton>();

	/// <summary>
	/// Identifies the <see cref="VariantSize"/> property.
	/// </summary>
	public static readonly StyledProperty<VariantSize> VariantSizeProperty =
		BarControlService.VariantSizeProperty.AddOwner<BarButton>();

	#endregion

	#region Constructors

	/// <summary>
	/// Initializes static members of the <see cref="BarButton"/> class.
	/// </summary>
	static BarButton()
	{
		BarControlService.CanCloneToRibbonQuickAccessToolBarProperty.OverrideDefaultValue<BarButton>(true);
		BarControlService.CanResolveIconsProperty.OverrideMetadata<BarButton>(new StyledPropertyMetadata<bool>(true));
		BarControlService.IsVerticalLayoutOrientationSupportedProperty.OverrideDefaultValue<BarButton>(true);
		IsVisibleProperty.OverrideMetadata<BarButton>(new StyledPropertyMetadata<bool>(true, coerce: static (b, c) => (((BarButton)b).VariantSize != VariantSize.Collapsed) && c));

		HasLabelProperty.Changed.AddClassHandler<BarButton>(static (x, _) => x.UpdatePseudoClasses());
		IconResolvedProperty.Changed.AddClassHandler<BarButton>(static (x, _) => x.UpdatePseudoClasses());
		VariantSizeProperty.Changed.AddClassHandler<BarButton>(static (x, _) => x.UpdatePseudoClasses());
		BarControlService.ItemLayoutOrientationProperty.Changed.AddClassHandler<BarButton>(static (x, _) => x.UpdatePseudoClasses());
		Ribbon.LayoutModeProperty.Changed.AddClassHandler<BarButton>(static (x, _) => BarControlService.RequestCoerceIconResolvedPropertyValue(x, false));

		KeyTipService.KeyTipInvokedEvent.AddClassHandler<BarButton>(static (x, e) => x.OnKeyTipInvoked(e));
		KeyTipService.KeyTipOpeningEvent.AddClassHandler<BarButton>(static (x, e) => x.OnKeyTipOpening(e));

		ScreenTipService.ConfigureScreenTipProperties<BarButton>();
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="BarButton"/> class.
	/// </summary>
	public BarButton()
	{
		AssemblyInfo.Instance.ValidateLicense(this);

		this.CoerceValue(KeyProperty);
		this.UpdatePseudoClasses();
	}

	#endregion

	#region Public Properties

	/// <summary>
	/// Gets whether the button has a label.
	/// </summary>
	public bool HasLabel => this.GetValue(HasLabelProperty);

	/// <summary>
	/// Gets the icon to display: the icon of the current variant size, another available icon, or a placeholder.
	/// </summary>
	public object? IconResolved => this.GetValue(IconResolvedProperty);

	/// <summary>
	/// Gets or sets the <see cref="KeyGesture"/> that invokes the button's command, shown in its screen tip.
	/// </summary>
	public KeyGesture? InputGesture
	{
		get => this.GetValue(InputGestureProperty);
		set => this.SetValue(InputGestureProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the input gesture text is shown.
	/// </summary>
	public bool IsInputGestureTextVisible
	{
		get => this.GetValue(IsInputGestureTextVisibleProperty);
		set => this.SetValue(IsInputGestureTextVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets the locator that identifies the button (used by variants, the Quick Access Toolbar and serialization).
	/// </summary>
	public string? Key
	{
		get => this.GetValue(KeyProperty);
		set => this.SetValue(KeyProperty, value);
	}

	/// <summary>
	/// Gets or sets the key tip text.
	/// </summary>
	public string? KeyTipText
	{
		get => this.GetValue(KeyTipTextProperty);
		set => this.SetValue(KeyTipTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the label.
	/// </summary>
	public string? Label
	{
		get => this.GetValue(LabelProperty);
		set => this.SetValue(LabelProperty, value);
	}

	/// <summary>
	/// Gets or sets the large (32x32) icon.
	/// </summary>
	public object? LargeIcon
	{
		get => this.GetValue(LargeIconProperty);
		set => this.SetValue(LargeIconProperty, value);
	}

	/// <summary>
	/// Gets or sets the small (16x16) icon.
	/// </summary>
	public object? SmallIcon
	{
		get => this.GetValue(SmallIconProperty);
		set => this.SetValue(SmallIconProperty, value);
	}

	/// <summary>
	/// Gets or sets the size variant of the button.
	/// </summary>
	public VariantSize VariantSize
	{
		get => this.GetValue(VariantSizeProperty);
		set => this.SetValue(VariantSizeProperty, value);
	}

	#endregion

	#region Internal Properties

	/// <summary>
	/// Gets or sets whether the button's popup (flyout) was opened with the keyboard.
	/// </summary>
	internal bool WasPopupOpenedWithKeyboard { get; set; }

	#endregion

	#region IVariantSizeItem

	int IVariantSizeItem.GetVariantStepCount(VariantSize variantSize) => 1;

	bool IVariantSizeItem.IsVariantSizeSupported(IVariantSizeItemContainer? container, VariantSize variantSize)
	{
		if ((container is AvaloniaObject containerObject) && (Ribbon.GetLayoutMode(containerObject) == RibbonLayoutMode.Simplified))
			return BarControlService.IsToolBarVariantSizeSupportedByBehavior(this.GetValue(BarControlService.ToolBarItemCollapseBehaviorProperty), this.GetValue(BarControlService.ToolBarItemVariantBehaviorProperty), variantSize);
		return true;
	}

	Size IVariantSizeItem.MeasureDesiredSize(IVariantSizeItemContainer container, Size availableSize)
	{
		if (container is null)
			throw new ArgumentNullException(nameof(container));

		this.Measure(container.CreateSize(double.PositiveInfinity, container.GetSizeAscent(availableSize)));
		return this.DesiredSize;
	}

	int IVariantSizeItem.VariantStepIndex
	{
		get => 0;
		set { }
	}

	#endregion

	#region Protected Methods

	/// <summary>
	/// Runs the command, then moves the focus as <see cref="BarControlService.InvocationFocusBehaviorProperty"/> specifies (unless the click opened
	/// the button's flyout, which keeps it).
	/// </summary>
	protected override void OnClick()
	{
		base.OnClick();

		if (this.Flyout?.IsOpen == true)
			return;

		switch (BarControlService.GetInvocationFocusBehavior(this))
		{
			case InvocationFocusBehavior.Default:
				BarsFocusManager.RestoreFocusToMainFocusScope(this);
				break;
			case InvocationFocusBehavior.Self:
				this.Focus();
				break;
		}
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		// Coerce after the template is applied so that a missing label is detected
		if ((this.IconResolved is null) || !this.HasLabel)
			BarControlService.RequestCoerceIconResolvedPropertyValue(this, false);
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new BarButtonAutomationPeer(this);

	/// <inheritdoc/>
	protected override void OnFlyoutClosed()
	{
		base.OnFlyoutClosed();
		this.WasPopupOpenedWithKeyboard = false;
	}

	/// <summary>
	/// Called when a key tip is invoked for the button, which clicks it; a flyout it opens gets the next key tips.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e)
	{
		if (e.Source == this)
		{
			this.OnClick();
			if ((this.Flyout is Flyout { IsOpen: true } flyout) && (flyout.Content is InputElement scope))
			{
				e.TargetScope = scope;
				e.PopScopeAction = () =>
				{
					flyout.Hide();
					this.Focus();
				};
			}
			e.Handled = true;
		}
	}

	/// <summary>
	/// Called when the key tip of the button is opening.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected virtual void OnKeyTipOpening(KeyTipOpeningEventArgs e)
	{
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// Updates the pseudo-classes and whether the label is shown.
	/// </summary>
	private void UpdatePseudoClasses()
	{
		var variantSize = this.VariantSize;
		this.PseudoClasses.SetWorkaround(":variant-small", variantSize == VariantSize.Small);
		this.PseudoClasses.SetWorkaround(":variant-medium", variantSize == VariantSize.Medium);
		this.PseudoClasses.SetWorkaround(":variant-large", variantSize == VariantSize.Large);

		var iconResolved = this.IconResolved;
		var isLabelShown = this.HasLabel && ((iconResolved is null) || (variantSize != VariantSize.Small));
		this.PseudoClasses.SetWorkaround(":image-and-label", (iconResolved is not null) && isLabelShown);
		this.PseudoClasses.SetWorkaround(":image-only", !isLabelShown);
		this.PseudoClasses.SetWorkaround(":label-only", (iconResolved is null) && isLabelShown);
		this.PseudoClasses.SetWorkaround(":layout-orientation-vertical", BarControlService.GetItemLayoutOrientation(this) == Orientation.Vertical);

		// A screen tip that only repeats a shown label is not displayed
		this.SetCurrentValue(BarControlService.IsLabelVisibleProperty, isLabelShown);
	}

	#endregion
}
