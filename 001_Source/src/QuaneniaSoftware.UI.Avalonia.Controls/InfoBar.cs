using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Metadata;
using Avalonia.Styling;
using AP = QuaneniaSoftware.Properties.Fundamentals.AssemblyInfo;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Media;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Thm = QuaneniaSoftware.UI.Avalonia.Themes.ThemeProperties;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>Represents a notification message control that implements <see href="https://fluent2.microsoft.design/components/web/react/core/infobar">Fluent 2 styling</see>.</summary>
[PseudoClasses(":information", ":success", ":warning", ":error")]
[TemplatePart(IconPresenterPartName, typeof(ContentPresenter))]
[TemplatePart(ContentPresenterPartName, typeof(ContentPresenter))]
[TemplatePart(MessageElementPartName, typeof(InputElement))]
[TemplatePart(TitleElementPartName, typeof(InputElement))]
[PseudoClasses(":wrapped")]
[TemplatePart(CloseButtonPartName, typeof(Button))]
[TemplatePart(ActionPresenterPartName, typeof(InputElement))]
public class InfoBar : ContentControl {
	/// <summary>Identifies the <see cref="Action"/> avalonia property.</summary>
	public static readonly StyledProperty<object?> ActionProperty = AvaloniaProperty.Register<InfoBar, object?>(nameof(Action));

	/// <summary>Identifies the <see cref="ActionTemplate"/> avalonia property.</summary>
	public static readonly StyledProperty<IDataTemplate?> ActionTemplateProperty = AvaloniaProperty.Register<InfoBar, IDataTemplate?>(nameof(ActionTemplate));

	/// <summary>Identifies the <see cref="CanClose"/> avalonia property.</summary>
	public static readonly StyledProperty<bool> CanCloseProperty = AvaloniaProperty.Register<InfoBar, bool>(nameof(CanClose), true);

	/// <summary>Identifies the <see cref="CloseButtonCommand"/> avalonia property.</summary>
	public static readonly StyledProperty<ICommand?> CloseButtonCommandProperty = AvaloniaProperty.Register<InfoBar, ICommand?>(nameof(CloseButtonCommand));

	/// <summary>Identifies the <see cref="CloseButtonCommandParameter"/> avalonia property.</summary>
	public static readonly StyledProperty<object?> CloseButtonCommandParameterProperty = AvaloniaProperty.Register<InfoBar, object?>(nameof(CloseButtonCommandParameter));

	/// <summary>Identifies the <see cref="CloseButtonTheme"/> avalonia property.</summary>
	public static readonly StyledProperty<ControlTheme?> CloseButtonThemeProperty = AvaloniaProperty.Register<InfoBar, ControlTheme?>(nameof(CloseButtonTheme));

	/// <summary>Identifies the <see cref="HasAction"/> avalonia property.</summary>
	public static readonly DirectProperty<InfoBar, bool> HasActionProperty = AvaloniaProperty.RegisterDirect<InfoBar, bool>(nameof(HasAction), static x => x.HasAction);

	/// <summary>Identifies the <see cref="HasContent"/> avalonia property.</summary>
	public static readonly DirectProperty<InfoBar, bool> HasContentProperty = AvaloniaProperty.RegisterDirect<InfoBar, bool>(nameof(HasContent), static x => x.HasContent);

	/// <summary>Identifies the <see cref="HasMessage"/> avalonia property.</summary>
	public static readonly DirectProperty<InfoBar, bool> HasMessageProperty = AvaloniaProperty.RegisterDirect<InfoBar, bool>(nameof(HasMessage), static x => x.HasMessage);

	/// <summary>Identifies the <see cref="HasTitle"/> avalonia property.</summary>
	public static readonly DirectProperty<InfoBar, bool> HasTitleProperty = AvaloniaProperty.RegisterDirect<InfoBar, bool>(nameof(HasTitle), static x => x.HasTitle);

	/// <summary>Identifies the <see cref="HorizontalSpacing"/> avalonia property.</summary>
	public static readonly StyledProperty<double> HorizontalSpacingProperty = AvaloniaProperty.Register<InfoBar, double>(nameof(HorizontalSpacing), 10d);

	/// <summary>Identifies the <see cref="Icon"/> avalonia property.</summary>
	public static readonly StyledProperty<object?> IconProperty = AvaloniaProperty.Register<InfoBar, object?>(nameof(Icon), coerce: CoerceIcon);

	/// <summary>Identifies the <see cref="IconTemplate"/> avalonia property.</summary>
	public static readonly StyledProperty<IDataTemplate?> IconTemplateProperty = AvaloniaProperty.Register<InfoBar, IDataTemplate?>(nameof(IconTemplate));

	/// <summary>Identifies the <see cref="IsAnimationEnabled"/> avalonia property.</summary>
	public static readonly StyledProperty<bool> IsAnimationEnabledProperty = Thm.IsAnimationEnabledProperty.AddOwner<InfoBar>();

	/// <summary>Identifies the <see cref="IsIconVisible"/> avalonia property.</summary>
	public static readonly StyledProperty<bool?> IsIconVisibleProperty = AvaloniaProperty.Register<InfoBar, bool?>(nameof(IsIconVisible), coerce: CoerceIsIconVisible);

	/// <summary>Identifies the <see cref="IsOpen"/> avalonia property.</summary>
	public static readonly StyledProperty<bool> IsOpenProperty = AvaloniaProperty.Register<InfoBar, bool>(nameof(IsOpen), true, defaultBindingMode: BindingMode.TwoWay, coerce: CoerceIsOpen);

	/// <summary>Identifies the <see cref="IsWrapped"/> avalonia property.</summary>
	public static readonly DirectProperty<InfoBar, bool> IsWrappedProperty = AvaloniaProperty.RegisterDirect<InfoBar, bool>(nameof(IsWrapped), static x => x.IsWrapped);

	/// <summary>Identifies the <see cref="Message"/> avalonia property.</summary>
	public static readonly StyledProperty<string?> MessageProperty = AvaloniaProperty.Register<InfoBar, string?>(nameof(Message));

	/// <summary>Identifies the <see cref="Severity"/> avalonia property.</summary>
	public static readonly StyledProperty<InfoBarSeverity> SeverityProperty = AvaloniaProperty.Register<InfoBar, InfoBarSeverity>(
		nameof(Severity),
		defaultValue: InfoBarSeverity.Information
		);

	/// <summary>Identifies the <see cref="Title"/> avalonia property.</summary>
	public static readonly StyledProperty<string?> TitleProperty = AvaloniaProperty.Register<InfoBar, string?>(nameof(Title));

	/// <summary>Identifies the <see cref="VerticalSpacing"/> avalonia property.</summary>
	public static readonly StyledProperty<double> VerticalSpacingProperty = AvaloniaProperty.Register<InfoBar, double>(
		nameof(VerticalSpacing),
		defaultValue: 10d
		);

	/// <summary>Identifies the <c>PART_ActionPresenter</c> template part name.</summary>
	internal const string ActionPresenterPartName = "PART_ActionPresenter";

	/// <summary>Identifies the <c>PART_CloseButton</c> template part name.</summary>
	internal const string CloseButtonPartName = "PART_CloseButton";

	/// <summary>Identifies the <c>PART_ContentPresenter</c> template part name.</summary>
	internal const string ContentPresenterPartName = "PART_ContentPresenter";

	/// <summary>Identifies the <c>PART_IconPresenter</c> template part name.</summary>
	internal const string IconPresenterPartName = "PART_IconPresenter";

	/// <summary>Identifies the <c>PART_MessageElement</c> template part name.</summary>
	internal const string MessageElementPartName = "PART_MessageElement";

	/// <summary>Identifies the <c>PART_TitleElement</c> template part name.</summary>
	internal const string TitleElementPartName = "PART_TitleElement";

	/// <summary>
	/// Only the close button sets CloseButton. Every path that finishes or cancels a close returns
	/// this to Programmatic.
	/// </summary>
	private InfoBarCloseReason closeReason = InfoBarCloseReason.Programmatic;
	private bool hasAction;
	private bool hasContent;
	private bool hasMessage;
	private bool hasTitle;
	private bool isWrapped;
	private Button? partCloseButton;

	/// <summary>Occurs when the close button is clicked.</summary>
	public event EventHandler<RoutedEventArgs>? CloseButtonClick;

	/// <summary>Occurs when the <see cref="InfoBar"/> has been closed.</summary>
	public event EventHandler<EventArgs>? Closed;

	/// <summary>Occurs when the <see cref="InfoBar"/> is closing.</summary>
	public event EventHandler<InfoBarClosingEventArgs>? Closing;

	/// <summary>Initializes static members of the <see cref="InfoBar"/> class.</summary>
	static InfoBar() {
		// Class handlers run for every instance and keep the computed Has* values, logical
		// children, icon coercion and pseudo-classes in step with their source properties.
		ActionProperty.Changed.AddClassHandler<InfoBar>((x, e) => x.OnActionChanged(e));
		// ContentProperty is inherited from ContentControl, and this handler keeps HasContent in
		// step with it.
		ContentProperty.Changed.AddClassHandler<InfoBar>((x, e) => x.OnContentChanged(e));
		MessageProperty.Changed.AddClassHandler<InfoBar>((x, e) => x.OnMessageChanged(e));
		TitleProperty.Changed.AddClassHandler<InfoBar>((x, e) => x.OnTitleChanged(e));
		IconProperty.Changed.AddClassHandler<InfoBar>((x, e) => x.OnIconChanged(e));
		IsOpenProperty.Changed.AddClassHandler<InfoBar>((x, e) => x.OnIsOpenChanged(e));
		IsWrappedProperty.Changed.AddClassHandler<InfoBar>((x, e) => x.OnIsWrappedChanged(e));
		SeverityProperty.Changed.AddClassHandler<InfoBar>((x, e) => x.OnSeverityChanged(e));
	}

	/// <summary>Initializes a new instance of the <see cref="InfoBar"/> class.</summary>
	public InfoBar() {
		AP.Instance.ValidateLicense(this);

		// Coercing at construction gives Icon its severity default and IsIconVisible its derived
		// value before any template is applied.
		UpdateIconVisibilityState();
		// Sets the initial pseudo-classes, so the default Information severity is styled from the
		// start.
		UpdatePseudoClasses();
	}

	private Button? CloseButtonPart {
		[SuppressMessage("CodeQuality", "IDE0052:Remove unread private members", Justification = "Coding convention.")]
		get => partCloseButton;
		set {
			// The handler is detached from the previous button first, so a re-applied template
			// never leaves two buttons, or one button twice, wired to this control.
			if (partCloseButton is not null) {
				partCloseButton.Click -= OnCloseButtonClick;
			}

			partCloseButton = value;

			if (partCloseButton is not null) {
				partCloseButton.Click += OnCloseButtonClick;
			}
		}
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);

		// Coercion is repeated once the template exists so Icon and IsIconVisible reflect the
		// current severity and icon.
		UpdateIconVisibilityState();

		// Assigning through the property moves the Click subscription to the new template's
		// button, or drops it when the part is absent.
		CloseButtonPart = e.NameScope.Find<Button>(CloseButtonPartName);
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new InfoBarAutomationPeer(this);

	/// <inheritdoc/>
	protected override bool RegisterContentPresenter(ContentPresenter presenter) {
		// The icon and action presenters are reported as registered without reaching the base.
		// Only the remaining presenters, such as PART_ContentPresenter, are offered to the base as
		// the control's content presenter.
		bool returnValue = true;
		switch (presenter.Name) {
			case IconPresenterPartName:
			case ActionPresenterPartName:
				returnValue = true;
				break;
			default:
				returnValue = base.RegisterContentPresenter(presenter);
				break;
		}
		return returnValue;
	}

	/// <summary>
	/// Coerces <see cref="IconProperty"/> and updates the pseudo-classes when <see cref="SeverityProperty"/> is changed.
	/// </summary>
	private void OnSeverityChanged(AvaloniaPropertyChangedEventArgs e) {
		// Re-coercing lets a default icon follow the new severity. For example, Warning to Error
		// swaps the warning image for the error image.
		CoerceValue(IconProperty);
		UpdatePseudoClasses();
	}

	/// <inheritdoc />
	public override string? ToString() => $"{GetType().FullName}[Title='{Title}']";

	/// <summary>
	/// Coerces the <see cref="IconProperty"/> value to a default image for the current severity when no icon is set.
	/// </summary>
	/// <param name="obj">The <see cref="AvaloniaObject" /> instance the property has been set on.</param>
	/// <param name="value">The value to coerce.</param>
	[return: NotNullIfNotNull(nameof(value))]
	private static object? CoerceIcon(AvaloniaObject obj, object? value) {
		// Only a null icon is replaced. An explicit icon passes through unchanged, so a severity
		// change never overrides it. A severity outside the four known values yields null.
		if (obj is not InfoBar infoBar || value is not null)
			return value;

		var provider = ImageProvider.Default;
		return infoBar.Severity switch {
			InfoBarSeverity.Success => provider.GetImageSource("QuaneniaSharedImageSourceInfoBarSuccess"),
			InfoBarSeverity.Information => provider.GetImageSource("QuaneniaSharedImageSourceInfoBarInformation"),
			InfoBarSeverity.Warning => provider.GetImageSource("QuaneniaSharedImageSourceInfoBarWarning"),
			InfoBarSeverity.Error => provider.GetImageSource("QuaneniaSharedImageSourceInfoBarError"),
			_ => null,
		};
	}

	/// <summary>
	/// Coerces the <see cref="IsIconVisibleProperty"/> value from its effective default value.
	/// </summary>
	/// <param name="obj">The <see cref="AvaloniaObject" /> instance the property has been set on.</param>
	/// <param name="value">The value to coerce.</param>
	private static bool? CoerceIsIconVisible(AvaloniaObject obj, bool? value) {
		// Null means "derive from Icon", so it becomes true when Icon holds a value. An explicit
		// true or false is kept as set.
		if (obj is InfoBar infoBar && !value.HasValue)
			return ComputeHasValue(infoBar.Icon);

		return value;
	}

	/// <summary>Coerces the <see cref="IsOpenProperty"/> value, raising the <see cref="Closing"/> event and keeping the control open when closing is cancelled.</summary>
	/// <param name="obj">The <see cref="AvaloniaObject" /> instance the property has been set on.</param>
	/// <param name="value">The value of the <see cref="IsOpenProperty"/> property.</param>
	private static bool CoerceIsOpen(AvaloniaObject obj, bool value) {
		// Closing is raised from coercion, before the new value is stored, so a handler can still
		// veto. A cancelled close returns true and the bar stays open. The reason is reset so the
		// next close is reported as programmatic unless the close button sets it again.
		if (!value && obj is InfoBar infoBar) {
			infoBar.OnClosing(out var cancelled);
			if (cancelled) {
				infoBar.closeReason = InfoBarCloseReason.Programmatic;
				return true;
			}
		}
		return value;
	}

	#region Computed Property Methods

	/// <summary>Computes if the specified value has a valid value.</summary>
	/// <param name="o">The value.</param>
	/// <param name="emptyStringIsValue">If <c>true</c>, empty strings will resolve to a valid value.</param>
	private static bool ComputeHasValue(object? o, bool emptyStringIsValue = false) {
		// Non-string values count when non-null. Strings must be non-empty unless
		// emptyStringIsValue is true. For example, null gives false, "" gives false, "x" gives
		// true and 0 gives true.
		var s = o as string;
		if (s is null || emptyStringIsValue)
			return o is not null;

		return !string.IsNullOrEmpty(s);
	}

	#endregion Computed Property Methods

	#region Property Member Changed Handlers

	/// <summary>Called when a logical child should be attached to or removed from this <see cref="InfoBar"/>.</summary>
	/// <param name="e">The event arguments.</param>
	private void OnActionChanged(AvaloniaPropertyChangedEventArgs e) {
		// Any non-null action counts, whether or not it is a logical element.
		HasAction = e.NewValue is not null;

		if (e.OldValue is ILogical oldLogical)
			LogicalChildren.Remove(oldLogical);

		if (e.NewValue is ILogical newLogical)
			LogicalChildren.Add(newLogical);
	}

	/// <summary>Called when raising property <see cref="ContentProperty"/> changed event.</summary>
	/// <param name="e">The event arguments that describes the property changed.</param>
	private void OnContentChanged(AvaloniaPropertyChangedEventArgs e) {
		// Unlike Message and Title, any non-null content counts, including an empty string.
		HasContent = e.NewValue is not null;
	}

	/// <summary>Called when raising property <see cref="MessageProperty"/> changed event.</summary>
	/// <param name="e">The event arguments that describes the property changed.</param>
	private void OnMessageChanged(AvaloniaPropertyChangedEventArgs e) {
		HasMessage = ComputeHasValue(e.NewValue);
	}

	/// <summary>Called when raising property <see cref="TitleProperty"/> changed event.</summary>
	/// <param name="e">The event arguments that describes the property changed.</param>
	private void OnTitleChanged(AvaloniaPropertyChangedEventArgs e) {
		HasTitle = ComputeHasValue(e.NewValue);
	}

	/// <summary>Called when raising property <see cref="IconProperty"/> changed event.</summary>
	/// <param name="e">The event arguments that describes the property changed.</param>
	private void OnIconChanged(AvaloniaPropertyChangedEventArgs e) {
		// Visibility is recomputed from the new icon, which only affects a null IsIconVisible.
		CoerceValue(IsIconVisibleProperty);

		// An icon or action that is a logical element is re-parented in the logical tree. The old
		// one is detached before the new one is attached.
		if (e.OldValue is ILogical oldLogical)
			LogicalChildren.Remove(oldLogical);

		if (e.NewValue is ILogical newLogical)
			LogicalChildren.Add(newLogical);
	}

	/// <summary>Called when raising property <see cref="IsOpenProperty"/> changed event.</summary>
	/// <param name="e">The event arguments that describes the property changed.</param>
	private void OnIsOpenChanged(AvaloniaPropertyChangedEventArgs e) {
		// Closed is raised only on a change to false, after the value has been stored. Opening
		// raises nothing.
		if (e.GetNewValue<bool>())
			return;

		OnClosed();
		// The reason is reset after Closed has run, so a later close by code is not reported as a
		// close-button close.
		closeReason = InfoBarCloseReason.Programmatic;
	}

	/// <summary>Called when raising property <see cref="IsWrappedProperty"/> changed event.</summary>
	/// <param name="e">The event arguments that describes the property changed.</param>
	private void OnIsWrappedChanged(AvaloniaPropertyChangedEventArgs e) {
		UpdatePseudoClasses();
	}

	#endregion Property Member Changed Handlers

	/// <summary>Called when the close button is clicked.</summary>
	private void OnCloseButtonClick(object? sender, RoutedEventArgs e) {
		if (e.Handled)
			return;
		// The reason is set before any handler runs, so the Closing event raised by the IsOpen
		// change below receives CloseButton.
		closeReason = InfoBarCloseReason.CloseButton;

		// The delegate is copied to a local so the null check and the call use the same subscriber
		// list.
		var handler = CloseButtonClick;
		if (handler is not null) {
			handler(this, e);
			// A CloseButtonClick subscriber that marks the event handled stops the close entirely.
			if (e.Handled)
				return;   // handled by outside code
		}

		// When a command is set, closing is left to it, and IsOpen is not changed here.
		if (CloseButtonCommand is not null)
			return;

		IsOpen = false;
	}

	/// <summary>Called when raising event <see cref="Closed"/>.</summary>
	private void OnClosed() => Closed?.Invoke(this, EventArgs.Empty);

	/// <summary>Called when raising event <see cref="Closing"/>.</summary>
	/// <param name="cancelled">Returns <c>true</c> if has been cancelled; otherwise, returns <c>false</c>.</param>
	private void OnClosing(out bool cancelled) {
		cancelled = false;
		// The arguments carry the reason captured at this moment. With no subscriber, Cancel keeps
		// its initial value and the close proceeds.
		var args = new InfoBarClosingEventArgs(closeReason);
		Closing?.Invoke(this, args);

		cancelled = args.Cancel;
	}

	/// <summary>Coerces the <see cref="IsIconVisibleProperty"/> and <see cref="IconProperty"/> values.</summary>
	private void UpdateIconVisibilityState() {
		CoerceValue(IsIconVisibleProperty);
		CoerceValue(IconProperty);
	}

	/// <summary>Updates the wrapped and severity pseudo-classes.</summary>
	private void UpdatePseudoClasses() {
		// IsWrapped is only stored here, so whatever sets it decides when ":wrapped" applies.
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":wrapped", IsWrapped);
		// At most one severity pseudo-class is on at a time. An unknown severity clears all four.
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":information", Severity == InfoBarSeverity.Information);
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":success", Severity == InfoBarSeverity.Success);
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":warning", Severity == InfoBarSeverity.Warning);
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":error", Severity == InfoBarSeverity.Error);
	}

	/// <summary>Gets the computed values for the <see cref="HasAction"/> property.</summary>
	public bool HasAction {
		get => hasAction;
		private set => SetAndRaise(HasActionProperty, ref hasAction, value);
	}

	/// <summary>Gets the computed values for the <see cref="HasContent"/> property.</summary>
	public bool HasContent {
		get => hasContent;
		private set => SetAndRaise(HasContentProperty, ref hasContent, value);
	}

	/// <summary>Gets the computed values for the <see cref="HasMessage"/> property.</summary>
	public bool HasMessage {
		get => hasMessage;
		private set => SetAndRaise(HasMessageProperty, ref hasMessage, value);
	}

	/// <summary>Gets the computed values for the <see cref="HasTitle"/> property.</summary>
	public bool HasTitle {
		get => hasTitle;
		private set => SetAndRaise(HasTitleProperty, ref hasTitle, value);
	}

	/// <summary>
	/// Gets whether the panel is wrapped pseudoclass.
	/// </summary>
	public bool IsWrapped {
		get => isWrapped;
		// The setter is public, unlike the other computed flags, so code outside the control can
		// drive the wrapped state.
		set => SetAndRaise(IsWrappedProperty, ref isWrapped, value);
	}

	/// <summary>Gets or sets the horizontal spacing between elements.</summary>
	public double HorizontalSpacing {
		get => GetValue(HorizontalSpacingProperty);
		set => SetValue(HorizontalSpacingProperty, value);
	}

	/// <summary>Gets or sets the message to display in the notification.</summary>
	public string? Message {
		get => GetValue(MessageProperty);
		set => SetValue(MessageProperty, value);
	}

	/// <summary>Gets or sets the severeity of the message.</summary>
	public InfoBarSeverity Severity {
		get => GetValue(SeverityProperty);
		set => SetValue(SeverityProperty, value);
	}

	/// <summary>Gets or sets the title to display in the notification.</summary>
	public string? Title {
		get => GetValue(TitleProperty);
		set => SetValue(TitleProperty, value);
	}

	/// <summary>Gets or sets the vertical spacing between elements.</summary>
	public double VerticalSpacing {
		get => GetValue(VerticalSpacingProperty);
		set => SetValue(VerticalSpacingProperty, value);
	}

	/// <summary>Gets or sets the command for the close button.</summary>
	public ICommand? CloseButtonCommand {
		get => GetValue(CloseButtonCommandProperty);
		set => SetValue(CloseButtonCommandProperty, value);
	}

	/// <summary>Gets or sets a parameter for the <see cref="CloseButtonCommand"/>.</summary>
	public object? CloseButtonCommandParameter {
		get => GetValue(CloseButtonCommandParameterProperty);
		set => SetValue(CloseButtonCommandParameterProperty, value);
	}

	/// <summary>Gets or sets the <see cref="ControlTheme"/> for the close button.</summary>
	public ControlTheme? CloseButtonTheme {
		get => GetValue(CloseButtonThemeProperty);
		set => SetValue(CloseButtonThemeProperty, value);
	}

	/// <summary>Gets or sets if the control can be closed by the user.</summary>
	public bool CanClose {
		get => GetValue(CanCloseProperty);
		set => SetValue(CanCloseProperty, value);
	}

	/// <summary>Gets or sets if the icon is visible.</summary>
	public bool? IsIconVisible {
		get => GetValue(IsIconVisibleProperty);
		set => SetValue(IsIconVisibleProperty, value);
	}

	/// <summary>Gets or sets the button for visually represents actions that allow commands to be invoked with mouse, stylus, and keyboard.</summary>
	[DependsOn(nameof(ActionTemplate))]
	public object? Action {
		get => GetValue(ActionProperty);
		set => SetValue(ActionProperty, value);
	}

	/// <summary>Gets or sets a value indicating whether animations are enabled.</summary>
	public bool IsAnimationEnabled {
		get => GetValue(IsAnimationEnabledProperty);
		set => SetValue(IsAnimationEnabledProperty, value);
	}

	/// <summary>Gets or sets the data template used to display the action.</summary>
	public IDataTemplate? ActionTemplate {
		get => GetValue(ActionTemplateProperty);
		set => SetValue(ActionTemplateProperty, value);
	}

	/// <summary>Gets or sets the data template used to display the icon content of this <see cref="InfoBar"/>.</summary>
	public IDataTemplate? IconTemplate {
		get => GetValue(IconTemplateProperty);
		set => SetValue(IconTemplateProperty, value);
	}

	/// <summary>Gets or sets the icon of the notification.</summary>
	[DependsOn(nameof(IconTemplate))]
	public object? Icon {
		get => GetValue(IconProperty);
		set => SetValue(IconProperty, value);
	}

	/// <summary>Gets or sets a value indicating whether this <see cref="InfoBar"/> is open.</summary>
	public bool IsOpen {
		// Defaults to true and binds two-way, so a close by button or code flows back to a bound
		// source.
		get => GetValue(IsOpenProperty);
		set => SetValue(IsOpenProperty, value);
	}
}
