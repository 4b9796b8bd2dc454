using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using System.Collections.Generic;
using System.Diagnostics;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Metadata;
using System;
using System.ComponentModel;
using QuaneniaSoftware.Properties.Shared;
using QuaneniaSoftware.Properties.Fundamentals;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// A settings card control that supports an <c>Action</c>.
/// </summary>
/// <seealso cref="Button" />
[DebuggerDisplay("SettingsCard; Header=[{Header}]")]
[TemplatePart(Name = PART_ActionIconPresenter, Type = typeof(ContentPresenter))]
[TemplatePart(Name = PART_ContentPresenter, Type = typeof(ContentPresenter))]
[TemplatePart(Name = PART_DescriptionPresenter, Type = typeof(ContentPresenter))]
[TemplatePart(Name = PART_HeaderIconPresenter, Type = typeof(ContentPresenter))]
[TemplatePart(Name = PART_HeaderPresenter, Type = typeof(ContentPresenter))]
[PseudoClasses(PC_Wrapped)]
public class SettingsCard : Button
{
	/// <summary>
	/// These names must match the x:Name values in the control template. A part that is not found
	/// is skipped rather than reported.
	/// </summary>
	private const string PART_ActionIconPresenter = "PART_ActionIconPresenter";
	private const string PART_HeaderPresenter = "PART_HeaderPresenter";
	private const string PART_HeaderIconPresenter = "PART_HeaderIconPresenter";
	private const string PART_ContentPresenter = "PART_ContentPresenter";
	private const string PART_DescriptionPresenter = "PART_DescriptionPresenter";
	/// <summary>
	/// Must match the name in the PseudoClasses attribute and the selectors used by styles.
	/// </summary>
	private const string PC_Wrapped = ":wrapped";

	/// <summary>
	/// Identifies the <see cref="ActionIcon"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> ActionIconProperty =
		AvaloniaProperty.Register<SettingsCard, object?>(nameof(ActionIcon));

	/// <summary>
	/// Identifies the <see cref="ActionIconTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> ActionIconTemplateProperty =
		AvaloniaProperty.Register<SettingsCard, IDataTemplate?>(nameof(ActionIconTemplate));

	/// <summary>
	/// Identifies the <see cref="Description"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> DescriptionProperty =
		AvaloniaProperty.Register<SettingsCard, object?>(nameof(Description));

	/// <summary>
	/// Identifies the <see cref="DescriptionTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> DescriptionTemplateProperty =
		AvaloniaProperty.Register<SettingsCard, IDataTemplate?>(nameof(DescriptionTemplate));

	/// <summary>
	/// Identifies the <see cref="HasContent"/> property.
	/// </summary>
	public static readonly DirectProperty<SettingsCard, bool> HasContentProperty =
		AvaloniaProperty.RegisterDirect<SettingsCard, bool>(nameof(HasContent), o => o.HasContent);
		
	/// <summary>
	/// Backing field for the direct HasContent property. It changes only through SetAndRaise, so
	/// listeners are notified.
	/// </summary>
	private bool hasContent;

	/// <summary>
	/// Identifies the <see cref="Header"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> HeaderProperty =
		AvaloniaProperty.Register<SettingsCard, object?>(nameof(Header));

	/// <summary>
	/// Identifies the <see cref="HeaderIcon"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> HeaderIconProperty =
		AvaloniaProperty.Register<SettingsCard, object?>(nameof(HeaderIcon));

	/// <summary>
	/// Identifies the <see cref="HeaderIconTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> HeaderIconTemplateProperty =
		AvaloniaProperty.Register<SettingsCard, IDataTemplate?>(nameof(HeaderIconTemplate));

	/// <summary>
	/// Identifies the <see cref="HeaderTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> HeaderTemplateProperty =
		AvaloniaProperty.Register<SettingsCard, IDataTemplate?>(nameof(HeaderTemplate));

	/// <summary>
	/// Identifies the <see cref="IsActionIconVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsActionIconVisibleProperty =
		AvaloniaProperty.Register<SettingsCard, bool?>(
			nameof(IsActionIconVisible),
			coerce: (c, e) => e is null && c is SettingsCard control ? IsObjectSet(control.ActionIcon) : e);
			
	/// <summary>
	/// Identifies the <see cref="IsClickEnabled"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsClickEnabledProperty =
		AvaloniaProperty.Register<SettingsCard, bool>(
			nameof(IsClickEnabled),
			coerce: (c, e) => c is SettingsCard control && control.Command is not null ? true : e);

	/// <summary>
	/// Identifies the <see cref="IsDescriptionVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsDescriptionVisibleProperty =
		AvaloniaProperty.Register<SettingsCard, bool?>(
			nameof(IsDescriptionVisible),
			coerce: (c, e) => e is null && c is SettingsCard control ? IsObjectSet(control.Description) : e);

	/// <summary>
	/// Identifies the <see cref="IsHeaderIconVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsHeaderIconVisibleProperty =
		AvaloniaProperty.Register<SettingsCard, bool?>(
			nameof(IsHeaderIconVisible),
			coerce: (c, e) => e is null && c is SettingsCard control ? IsObjectSet(control.HeaderIcon) : e);

	/// <summary>
	/// Identifies the <see cref="IsHeaderVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsHeaderVisibleProperty =
		AvaloniaProperty.Register<SettingsCard, bool?>(
			nameof(IsHeaderVisible),
			coerce: (c, e) => e is null && c is SettingsCard control ? IsObjectSet(control.Header) : e);

	/// <summary>
	/// Identifies the <see cref="IsWrapped"/> property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsWrappedProperty =
		AvaloniaProperty.Register<SettingsCard, bool?>(
			nameof(IsWrapped),
			defaultBindingMode: BindingMode.TwoWay,
			coerce: (c, e) => e is null && c is SettingsCard control ? control.Bounds.Width <= control.WrapThreshold : e);

	/// <summary>
	/// Identifies the <see cref="WrapThreshold"/> property.
	/// </summary>
	public static readonly StyledProperty<double> WrapThresholdProperty =
		AvaloniaProperty.Register<SettingsCard, double>(nameof(WrapThreshold), 470d);

	/// <summary>
	/// Initializes static members of the <see cref="SettingsCard"/> class.
	/// </summary>
	static SettingsCard()
	{
		// Disable focus by default
		FocusableProperty.OverrideDefaultValue<SettingsCard>(false);

		// Add property change handlers
		ActionIconProperty.Changed.AddClassHandler<SettingsCard>(
			(control, c) => control.CoerceValue(IsActionIconVisibleProperty));
		// IsClickEnabled is coerced to true whenever Command is non-null, so it has to be
		// re-coerced each time Command changes. Setting IsClickEnabled to false has no effect
		// while a command is assigned.
		CommandProperty.Changed.AddClassHandler<SettingsCard>(
			(control, c) => control.CoerceValue(IsClickEnabledProperty));
		// HasContent only tests for null, so an empty string counts as content here. The
		// visibility flags differ, because IsObjectSet treats an empty string as unset.
		ContentProperty.Changed.AddClassHandler<SettingsCard>(
			(control, args) => control.HasContent = args.NewValue is not null);
		DescriptionProperty.Changed.AddClassHandler<SettingsCard>(
			(control, c) => control.CoerceValue(IsDescriptionVisibleProperty));
		HeaderIconProperty.Changed.AddClassHandler<SettingsCard>(
			(control, c) => control.CoerceValue(IsHeaderIconVisibleProperty));
		HeaderProperty.Changed.AddClassHandler<SettingsCard>(
			(control, c) => control.CoerceValue(IsHeaderVisibleProperty));
		// Keeps the :wrapped pseudo class in step with every change to IsWrapped, whether it was
		// set explicitly or coerced from the width.
		IsWrappedProperty.Changed.AddClassHandler<SettingsCard>(
			(control, c) => control.UpdatePseudoClasses());
		// The wrap state depends on WrapThreshold as well as width, so a new threshold must re-run
		// the IsWrapped coercion without waiting for a resize.
		WrapThresholdProperty.Changed.AddClassHandler<SettingsCard>(
			(control, c) => control.CoerceValue(IsWrappedProperty));
	}

	/// <summary>
	/// Keyed by part name so that applying a new template can find and detach the presenter from
	/// the previous one.
	/// </summary>
	private readonly Dictionary<string, ContentPresenter> templateParts = new();

	/// <summary>
	/// Initializes a new instance of the <see cref="SettingsCard"/> class.
	/// </summary>
	public SettingsCard()
	{
		AssemblyInfo.Instance.ValidateLicense(this);

		// Resolves every nullable flag that is still null when the card is created. Header,
		// Description and both icons are still null, so their visibility flags come out false.
		// Bounds is still empty, so a width of 0 against the default threshold of 470 makes
		// IsWrapped true until the first size change.
		this.CoerceAllProperties();
		// Sets :wrapped from the coerced value even if coercion raised no change. A null IsWrapped
		// counts as false here.
		this.UpdatePseudoClasses();
	}

	/// <summary>
	/// Coerces the properties after one or more values have changed.
	/// </summary>
	private void CoerceAllProperties()
	{
		// Each flag is coerced independently of the others, so the order of these calls does not
		// matter. Any flag whose own value is null takes the computed value; an explicit true or
		// false passes through unchanged, except that IsClickEnabled is forced to true while
		// Command is set.
		this.CoerceValue(IsActionIconVisibleProperty);
		this.CoerceValue(IsClickEnabledProperty);
		this.CoerceValue(IsDescriptionVisibleProperty);
		this.CoerceValue(IsHeaderIconVisibleProperty);
		this.CoerceValue(IsHeaderVisibleProperty);
		// Compares the current Bounds width with WrapThreshold, inclusive of the threshold itself.
		this.CoerceValue(IsWrappedProperty);
	}

	/// <summary>
	/// Finds the named content presenter in the template and tracks its child as a logical child.
	/// </summary>
	/// <param name="nameScope">The name scope of the template.</param>
	/// <param name="name">The name of the template part.</param>
	private void FindTemplatePart(INameScope nameScope, string name)
	{
		// Detach the previous presenter
		if (this.templateParts.TryGetValue(name, out var oldPresenter))
		{
			// The old presenter's child is removed from LogicalChildren before the presenter is
			// dropped. Otherwise it would remain a logical child of the card after the template is
			// replaced.
			var oldChild = oldPresenter.Child;
			if (oldChild is not null)
				this.LogicalChildren.Remove(oldChild);

			// Unsubscribes first, so later child changes in a discarded presenter can no longer
			// add to or remove from this card's logical children.
			oldPresenter.PropertyChanged -= this.OnContentPresenterPropertyChanged;
			this.templateParts.Remove(name);
		}

		// Attach the new presenter
		var presenter = nameScope.Find<ContentPresenter>(name);
		// A template without this part is allowed. Nothing is tracked for it and its content is
		// not made a logical child.
		if (presenter is not null)
		{
			var child = presenter.Child;
			if (child is not null)
				this.LogicalChildren.Add(child);

			// Keeps LogicalChildren in step when the presenter swaps its child after the template
			// has been applied.
			presenter.PropertyChanged += this.OnContentPresenterPropertyChanged;
			this.templateParts[name] = presenter;
		}
	}

	/// <summary>
	/// Returns if the specified object is set.
	/// </summary>
	/// <param name="value">
	/// The object to evaluate.
	/// </param>
	/// <param name="ignoreStringEmptyCheck">
	/// Determines if a string value is only checked for <c>null</c> instead of also being checked for <see cref="string.Empty"/>.
	/// </param>
	/// <returns>
	/// <c>true</c> if the object is set; otherwise, <c>false</c>.
	/// </returns>
	private static bool IsObjectSet(object? value, bool ignoreStringEmptyCheck = false)
	{
		// If it's a string
		if (value is string valueAsString && !ignoreStringEmptyCheck)
		{
			// use the string check
			return !string.IsNullOrEmpty(valueAsString);
		}

		// Not null
		return value is not null;
	}

	/// <summary>
	/// Handles content presenter property change events.
	/// </summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="c">The <see cref="AvaloniaPropertyChangedEventArgs"/> instance containing the event data.</param>
	private void OnContentPresenterPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs c)
	{
		// Was the presenter's content change?
		if (c.Property == ContentPresenter.ChildProperty)
		{
			// Detach the old content
			if (c.OldValue is ILogical oldContent)
				this.LogicalChildren.Remove(oldContent);

			// Attach the new content
			if (c.NewValue is ILogical newContent)
				this.LogicalChildren.Add(newContent);
		}
	}

	/// <summary>
	/// Updates the pseudo classes.
	/// </summary>
	private void UpdatePseudoClasses()
	{
		// A null IsWrapped maps to false, so :wrapped is removed rather than left as it was.
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, PC_Wrapped, this.IsWrapped.GetValueOrDefault());
	}

	/// <summary>
	/// Gets or sets the <see cref="SettingsCard"/> icon displayed at the right side of the control.
	/// </summary>
	/// <value>The <see cref="SettingsCard"/> icon displayed at the right side of the control.</value>
	[DependsOn(nameof(ActionIconTemplate))]
	public object? ActionIcon
	{
		get => this.GetValue<object?>(ActionIconProperty);
		set => this.SetValue<object?>(ActionIconProperty, value);
	}

	/// <summary>
	/// Gets or sets the data template for the <see cref="ActionIcon"/> property.
	/// </summary>
	/// <value>The data template for the <see cref="ActionIcon"/> property.</value>
	public IDataTemplate? ActionIconTemplate
	{
		get => this.GetValue<IDataTemplate>(ActionIconTemplateProperty);
		set => this.SetValue<IDataTemplate>(ActionIconTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets the <see cref="SettingsCard"/> description, which appears below the header.
	/// </summary>
	/// <value>The <see cref="SettingsCard"/> description, which appears below the header.</value>
	[DependsOn(nameof(DescriptionTemplate))]
	public object? Description
	{
		get => this.GetValue<object?>(DescriptionProperty);
		set => this.SetValue<object?>(DescriptionProperty, value);
	}

	/// <summary>
	/// Gets or sets the <see cref="DescriptionTemplate" /> for the <see cref="Description" /> property.
	/// </summary>
	/// <value>The data template for the <see cref="Description" /> property.</value>
	public IDataTemplate? DescriptionTemplate
	{
		get => this.GetValue<IDataTemplate>(DescriptionTemplateProperty);
		set => this.SetValue<IDataTemplate>(DescriptionTemplateProperty, value);
	}

	/// <summary>
	/// Gets a value that indicates if the control has content.
	/// </summary>
	/// <value>A value that indicates if the control has content.</value>
	internal bool HasContent
	{
		get => this.hasContent;
		private set => this.SetAndRaise(HasContentProperty, ref this.hasContent, value);
	}

	/// <summary>
	/// Gets or sets the <see cref="SettingsCard"/> header, which appears above the control.
	/// </summary>
	/// <value>The <see cref="SettingsCard"/> header, which appears above the control.</value>
	[DependsOn(nameof(HeaderTemplate))]
	public object? Header
	{
		get => this.GetValue<object?>(HeaderProperty);
		set => this.SetValue<object?>(HeaderProperty, value);
	}

	/// <summary>
	/// Gets or sets the <see cref="SettingsCard"/> header icon, which appears to the left of the header and description.
	/// </summary>
	/// <value>The <see cref="SettingsCard"/> header icon, which appears to the left of the header and description.</value>
	[DependsOn(nameof(HeaderIconTemplate))]
	public object? HeaderIcon
	{
		get => this.GetValue<object?>(HeaderIconProperty);
		set => this.SetValue<object?>(HeaderIconProperty, value);
	}

	/// <summary>
	/// Gets or sets the data template for the <see cref="HeaderIcon"/> property.
	/// </summary>
	/// <value>The data template for the <see cref="HeaderIcon"/> property.</value>
	public IDataTemplate? HeaderIconTemplate
	{
		get => this.GetValue<IDataTemplate>(HeaderIconTemplateProperty);
		set => this.SetValue<IDataTemplate>(HeaderIconTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets the <see cref="HeaderTemplate" /> for the <see cref="Header" /> property.
	/// </summary>
	/// <value>The data template for the <see cref="Header" /> property.</value>
	public IDataTemplate? HeaderTemplate
	{
		get => this.GetValue<IDataTemplate>(HeaderTemplateProperty);
		set => this.SetValue<IDataTemplate>(HeaderTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets a value that indicates if the action icon is visible.
	/// </summary>
	/// <value>A value that indicates if the action icon is visible.</value>
	public bool? IsActionIconVisible
	{
		get => this.GetValue<bool?>(IsActionIconVisibleProperty);
		set => this.SetValue<bool?>(IsActionIconVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets a value that indicates if the control responds to clicks.
	/// </summary>
	/// <value>A value that indicates if the control responds to clicks.</value>
	public bool IsClickEnabled
	{
		get => this.GetValue<bool>(IsClickEnabledProperty);
		set => this.SetValue<bool>(IsClickEnabledProperty, value);
	}

	/// <summary>
	/// Gets or sets a value that indicates if the description is visible.
	/// </summary>
	/// <value>A value that indicates if the description is visible.</value>
	public bool? IsDescriptionVisible
	{
		get => this.GetValue<bool?>(IsDescriptionVisibleProperty);
		set => this.SetValue<bool?>(IsDescriptionVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets a value that indicates if the header icon is visible.
	/// </summary>
	/// <value>A value that indicates if the header icon is visible.</value>
	public bool? IsHeaderIconVisible
	{
		get => this.GetValue<bool?>(IsHeaderIconVisibleProperty);
		set => this.SetValue<bool?>(IsHeaderIconVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets a value that indicates if the header is visible.
	/// </summary>
	/// <value>A value that indicates if the header is visible.</value>
	public bool? IsHeaderVisible
	{
		get => this.GetValue<bool?>(IsHeaderVisibleProperty);
		set => this.SetValue<bool?>(IsHeaderVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets a value that indicates if the control should be in a wrapped state.
	/// </summary>
	/// <value>A value that indicates if the control should be in a wrapped state.</value>
	public bool? IsWrapped
	{
		get => this.GetValue<bool?>(IsWrappedProperty);
		set => this.SetValue<bool?>(IsWrappedProperty, value);
	}

	/// <summary>
	/// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="TemplatedControl.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application.
	/// </summary>
	/// <param name="e">Event data for the event.</param>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		// Let the base class do its work
		base.OnApplyTemplate(e);

		// Runs again after the base template is applied, so null visibility and wrap values are
		// recomputed from the current Header, Description, icons, Command and Bounds.
		this.CoerceAllProperties();

		// Find the named parts
		this.FindTemplatePart(e.NameScope, PART_ActionIconPresenter);
		this.FindTemplatePart(e.NameScope, PART_DescriptionPresenter);
		this.FindTemplatePart(e.NameScope, PART_HeaderPresenter);
		this.FindTemplatePart(e.NameScope, PART_HeaderIconPresenter);
	}

	/// <summary>
	/// Called when <see cref="Button.Click"/> is called.
	/// </summary>
	protected override void OnClick()
	{
		// Clicks, and so Command execution, are dropped unless IsClickEnabled is true.
		if (this.IsClickEnabled)
			base.OnClick();
	}

	/// <summary>
	/// Returns class-specific <see cref="AutomationPeer"/> implementations for the automation infrastructure.
	/// </summary>
	/// <returns>The class-specific <see cref="AutomationPeer"/> subclass to return.</returns>
	protected override AutomationPeer OnCreateAutomationPeer()
	{
		return new SettingsCardAutomationPeer(this);
	}

	/// <summary>
	/// Called before the <see cref="InputElement.KeyDown"/> event occurs.
	/// </summary>
	/// <param name="args">The event data.</param>
	protected override void OnKeyDown(KeyEventArgs args)
	{
		// Key presses reach Button's handling only while the card has focus. Because Focusable
		// defaults to false, keyboard activation needs Focusable to be enabled.
		if (this.IsFocused)
			base.OnKeyDown(args);
	}

	/// <summary>
	/// Called before the <see cref="InputElement.KeyUp"/> event occurs.
	/// </summary>
	/// <param name="args">The event data.</param>
	protected override void OnKeyUp(KeyEventArgs args)
	{
		// Mirrors OnKeyDown, so a key release without focus cannot complete a button press.
		if (!this.IsFocused)
			return;

		base.OnKeyUp(args);
	}

	/// <summary>
	/// Called when the <see cref="Control.SizeChanged"/> event occurs.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected override void OnSizeChanged(SizeChangedEventArgs e)
	{
		base.OnSizeChanged(e);

		// Re-evaluates IsWrapped against the new width. With the default threshold of 470, a width
		// of 470 wraps and 471 does not. This only changes the result while IsWrapped's own value
		// is null; an explicit true or false is kept whatever the width.
		this.CoerceValue(IsWrappedProperty);
	}

	/// <summary>
	/// Gets or sets the threshold in pixels when the control should be wrapped.
	/// </summary>
	/// <value>The threshold in pixels when the control should be wrapped.</value>
	public double WrapThreshold
	{
		get => this.GetValue<double>(WrapThresholdProperty);
		set => this.SetValue<double>(WrapThresholdProperty, value);
	}
}
