using System;
using System.Linq;
using System.Windows.Input;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a menu item of a bar menu, showing a label and an icon, that runs a command or opens a submenu.
/// </summary>
public class BarMenuItem : MenuItem, ISupportsCoerceKeyTipText, ISupportsCoerceLabel
{
	#region Static Fields

	/// <summary>
	/// Identifies the <see cref="CanEffectivelyExecute"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> CanEffectivelyExecuteProperty =
		AvaloniaProperty.Register<BarMenuItem, bool>(nameof(CanEffectivelyExecute), true);

	/// <summary>
	/// Identifies the <see cref="CanEffectivelyOpenPopup"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> CanEffectivelyOpenPopupProperty =
		AvaloniaProperty.Register<BarMenuItem, bool>(nameof(CanEffectivelyOpenPopup));

	/// <summary>
	/// Identifies the <see cref="IconResolved"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> IconResolvedProperty =
		BarControlService.IconResolvedProperty.AddOwner<BarMenuItem>();

	/// <summary>
	/// Identifies the <see cref="IsInputGestureTextVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsInputGestureTextVisibleProperty =
		BarControlService.IsInputGestureTextVisibleProperty.AddOwner<BarMenuItem>();

	/// <summary>
	/// Identifies the <see cref="Key"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> KeyProperty =
		BarControlService.KeyProperty.AddOwner<BarMenuItem>();

	/// <summary>
	/// Identifies the <see cref="KeyTipText"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> KeyTipTextProperty =
		KeyTipService.KeyTipTextProperty.AddOwner<BarMenuItem>();

	/// <summary>
	/// Identifies the <see cref="Label"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> LabelProperty =
		BarControlService.LabelProperty.AddOwner<BarMenuItem>();

	/// <summary>
	/// Identifies the <see cref="PopupOpeningCommand"/> property.
	/// </summary>
	public static readonly StyledProperty<ICommand?> PopupOpeningCommandProperty =
		AvaloniaProperty.Register<BarMenuItem, ICommand?>(nameof(PopupOpeningCommand));

	#endregion

	#region Constructors

	/// <summary>
	/// Initializes static members of the <see cref="BarMenuItem"/> class.
	/// </summary>
	static BarMenuItem()
	{
		BarControlService.CanResolveIconsProperty.OverrideMetadata<BarMenuItem>(new StyledPropertyMetadata<bool>(true));
		BarControlService.IsLabelVisibleProperty.OverrideDefaultValue<BarMenuItem>(true);
		BarControlService.IsMenuControlProperty.OverrideDefaultValue<BarMenuItem>(true);
		BarControlService.IsMenuItemHostProperty.OverrideDefaultValue<BarMenuItem>(true);
		IsSubMenuOpenProperty.OverrideMetadata<BarMenuItem>(new StyledPropertyMetadata<bool>(coerce: static (x, value) => ((BarMenuItem)x).CoerceIsSubMenuOpen(value)));

		CanEffectivelyExecuteProperty.Changed.AddClassHandler<BarMenuItem>(static (x, _) => x.UpdateIsEffectivelyEnabled());
		CanEffectivelyOpenPopupProperty.Changed.AddClassHandler<BarMenuItem>(static (x, _) => x.UpdateIsEffectivelyEnabled());

		KeyTipService.KeyTipInvokedEvent.AddClassHandler<BarMenuItem>(static (x, e) => x.OnKeyTipInvoked(e));

		ScreenTipService.ConfigureScreenTipProperties<BarMenuItem>();
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="BarMenuItem"/> class.
	/// </summary>
	public BarMenuItem()
	{
		AssemblyInfo.Instance.ValidateLicense(this);

		// The header shows the label, so that any menu item theme displays it
		this.Bind(HeaderProperty, this.GetObservable(LabelProperty));

		this.CoerceValue(KeyProperty);
		this.UpdateEnabledProperties();
	}

	#endregion

	#region Public Properties

	/// <summary>
	/// Gets whether the command can currently run.
	/// </summary>
	public bool CanEffectivelyExecute
	{
		get => this.GetValue(CanEffectivelyExecuteProperty);
		protected set => this.SetValue(CanEffectivelyExecuteProperty, value);
	}

	/// <summary>
	/// Gets whether the submenu can currently open.
	/// </summary>
	public bool CanEffectivelyOpenPopup
	{
		get => this.GetValue(CanEffectivelyOpenPopupProperty);
		protected set => this.SetValue(CanEffectivelyOpenPopupProperty, value);
	}

	/// <summary>
	/// Gets the icon to display (the small icon, or another available icon).
	/// </summary>
	public object? IconResolved => this.GetValue(IconResolvedProperty);

	/// <summary>
	/// Gets whether the menu item can be checked.
	/// </summary>
	public bool IsCheckable => this.ToggleType != MenuItemToggleType.None;

	/// <summary>
	/// Gets or sets whether the input gesture text is shown.
	/// </summary>
	public bool IsInputGestureTextVisible
	{
		get => this.GetValue(IsInputGestureTextVisibleProperty);
		set => this.SetValue(IsInputGestureTextVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets the locator that identifies the menu item.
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
	/// Gets or sets the command to run before the submenu opens; the submenu cannot open when it cannot run.
	/// </summary>
	public ICommand? PopupOpeningCommand
	{
		get => this.GetValue(PopupOpeningCommandProperty);
		set => this.SetValue(PopupOpeningCommandProperty, value);
	}

	#endregion

	#region Internal Properties

	/// <summary>
	/// Gets the popup that shows the submenu (the template part <c>PART_Popup</c>).
	/// </summary>
	internal Popup? Popup { get; private set; }

	#endregion

	#region Protected Properties

	/// <summary>
	/// Gets whether a click toggles the menu item here, which the menu does itself for items without a submenu.
	/// </summary>
	protected virtual bool CanExplicitlyToggleOnClick => false;

	/// <inheritdoc/>
	protected override bool IsEnabledCore => this.IsEnabled && (this.CanEffectivelyExecute || this.CanEffectivelyOpenPopup);

	#endregion

	#region Protected Methods

	/// <inheritdoc/>
	protected override void ClearContainerForItemOverride(Control container)
	{
		BarsHelper.ClearCommonParentElementPropertyBindings(container);

		base.ClearContainerForItemOverride(container);
	}

	/// <inheritdoc/>
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey)
	{
		var selector = BarControlService.GetItemContainerTemplateSelector(this);
		return BarMenuControlWrapper.WrapContainer(selector is not null ? BarsHelper.CreateItemsControlContainer(selector, this, item) : null)
			?? BarMenuControlWrapper.WrapItem(item)
			?? new BarMenuItem();
	}

	/// <inheritdoc/>
	protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey)
	{
		if (!base.NeedsContainerOverride(item, index, out _) || ((item is AvaloniaObject avaloniaObject) && BarControlService.GetIsMenuControl(avaloniaObject)))
		{
			recycleKey = null;
			return false;
		}

		recycleKey = DefaultRecycleKey;
		return true;
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);
		this.Popup = e.NameScope.Find<Popup>("PART_Popup");
	}

	/// <inheritdoc/>
	protected override void OnAttachedToLogicalTree(LogicalTreeAttachmentEventArgs e)
	{
		base.OnAttachedToLogicalTree(e);

		if (this.PopupOpeningCommand is not null)
			this.PopupOpeningCommand.CanExecuteChanged += this.OnCommandCanExecuteChanged;
		if (this.Command is not null)
			this.Command.CanExecuteChanged += this.OnCommandCanExecuteChanged;
		this.UpdateEnabledProperties();
	}

	/// <summary>
	/// Toggles the menu item when it handles toggling itself, then runs the command.
	/// </summary>
	/// <param name="e">The event data (the click, or the pointer or key event of a split menu item's header).</param>
	protected override void OnClick(RoutedEventArgs e)
	{
		// Clicks of submenu items bubble here
		if ((e.RoutedEvent == ClickEvent) && (e.Source != this))
			return;

		if (this.IsCheckable && this.CanExplicitlyToggleOnClick)
			this.SetCurrentValue(IsCheckedProperty, (this.ToggleType == MenuItemToggleType.Radio) || !this.IsChecked);

		if (this.CanEffectivelyExecute)
			CommandHelper.Invoke(this.Command, this.CommandParameter, CommandOperation.Execute);

		e.Handled = true;
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new BarMenuItemAutomationPeer(this);

	/// <inheritdoc/>
	protected override void OnDetachedFromLogicalTree(LogicalTreeAttachmentEventArgs e)
	{
		base.OnDetachedFromLogicalTree(e);

		if (this.PopupOpeningCommand is not null)
			this.PopupOpeningCommand.CanExecuteChanged -= this.OnCommandCanExecuteChanged;
		if (this.Command is not null)
			this.Command.CanExecuteChanged -= this.OnCommandCanExecuteChanged;
	}

	/// <summary>
	/// Called when a key tip is invoked for the menu item: opens its submenu (whose items show key tips next), or clicks it.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e)
	{
		if (e.Source != this)
			return;

		e.Handled = true;
		if (this.HasSubMenu)
		{
			this.Open();
			if (this.IsSubMenuOpen)
			{
				e.TargetScope = this.Popup?.Child as InputElement;
				e.PopScopeAction = () =>
				{
					this.Close();
					this.Focus();
				};
			}
		}
		else
		{
			if (this.ToggleType == MenuItemToggleType.CheckBox)
				this.SetCurrentValue(IsCheckedProperty, !this.IsChecked);
			else if (this.ToggleType == MenuItemToggleType.Radio)
				this.SetCurrentValue(IsCheckedProperty, true);

			this.RaiseEvent(new RoutedEventArgs(ClickEvent, this));
			if (!this.StaysOpenOnClick)
				(this.FindLogicalAncestorOfType<MenuBase>() ?? this.GetLogicalAncestors().OfType<MenuBase>().LastOrDefault())?.Close();
		}
	}

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);

		if ((change.Property == CommandProperty) || (change.Property == PopupOpeningCommandProperty))
		{
			if (((ILogical)this).IsAttachedToLogicalTree)
			{
				if (change.OldValue is ICommand oldCommand)
					oldCommand.CanExecuteChanged -= this.OnCommandCanExecuteChanged;
				if (change.NewValue is ICommand newCommand)
					newCommand.CanExecuteChanged += this.OnCommandCanExecuteChanged;
			}
			this.UpdateEnabledProperties();
		}
		else if ((change.Property == CommandParameterProperty) || (change.Property == ItemCountProperty))
		{
			this.UpdateEnabledProperties();
		}
	}

	/// <inheritdoc/>
	protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
	{
		BarsHelper.ValidateContainerForMenuContext(container);

		BarsHelper.BindToCommonPropertiesFromParentElement(container, this);

		base.PrepareContainerForItemOverride(container, item, index);
	}

	/// <summary>
	/// Updates <see cref="CanEffectivelyExecute"/> and <see cref="CanEffectivelyOpenPopup"/> from the commands and the submenu.
	/// </summary>
	protected virtual void UpdateEnabledProperties()
	{
		this.CanEffectivelyExecute = (this.Command is null) || CommandHelper.CanExecute(this.Command, this.CommandParameter);
		this.CanEffectivelyOpenPopup = this.HasSubMenu && ((this.PopupOpeningCommand is null) || CommandHelper.CanExecute(this.PopupOpeningCommand, this.CommandParameter));
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// Lets the submenu open only when it can, after running <see cref="PopupOpeningCommand"/> and letting the root bar
	/// control's <c>MenuOpening</c> event change or cancel it.
	/// </summary>
	/// <param name="value">The requested value.</param>
	/// <returns>The value to use.</returns>
	private bool CoerceIsSubMenuOpen(bool value)
	{
		if (!value || this.IsSubMenuOpen)
			return value;

		if (!this.CanEffectivelyOpenPopup)
			return false;

		CommandHelper.Invoke(this.PopupOpeningCommand, this.CommandParameter, CommandOperation.Execute);

		var rootBarControl = BarControlService.GetRootBarControl(this);
		if ((rootBarControl is not null) && !rootBarControl.NotifyMenuOpening(this))
			return false;

		return this.ItemCount > 0;
	}

	/// <summary>
	/// Called when whether a command can run changes.
	/// </summary>
	private void OnCommandCanExecuteChanged(object? sender, EventArgs e) => this.UpdateEnabledProperties();

	#endregion
}
