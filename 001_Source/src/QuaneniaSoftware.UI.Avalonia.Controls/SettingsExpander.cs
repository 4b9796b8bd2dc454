using System;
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
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Metadata;
using Avalonia.Styling;
using QuaneniaSoftware.Properties.Fundamentals;
using QuaneniaSoftware.UI.Avalonia.Themes;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Displays a collapsible setting panel.
/// </summary>
[PseudoClasses(":expanded", ":wrapped")]
[DebuggerDisplay("SettingsExpander; Header=[{Header}]")]
[TemplatePart(Name = "PART_DescriptionPresenter", Type = typeof(ContentPresenter))]
[TemplatePart(Name = "PART_ExpanderIconPresenter", Type = typeof(ContentPresenter))]
[TemplatePart(Name = "PART_HeaderIconPresenter", Type = typeof(ContentPresenter))]
[TemplatePart(Name = "PART_HeaderPresenter", Type = typeof(ContentPresenter))]
[TemplatePart(Name = "PART_ItemsFooterPresenter", Type = typeof(ContentPresenter))]
[TemplatePart(Name = "PART_ItemsHeaderPresenter", Type = typeof(ContentPresenter))]
[TemplatePart(Name = "PART_ItemsPresenter", Type = typeof(ItemsPresenter))]
[TemplatePart(Name = "PART_ContentPresenter", Type = typeof(ContentPresenter))]
public class SettingsExpander : ItemsControl
{
	/// <summary>
	/// Maps each template part name to the presenter found for it. The entry is needed later to
	/// detach the old presenter's child and handler when the template is replaced.
	/// </summary>
	private readonly Dictionary<string, ContentPresenter> _namedPartCache = new();

	/// <summary>
	/// Identifies the <see cref="CanRotateExpanderIcon"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> CanRotateExpanderIconProperty =
		AvaloniaProperty.Register<SettingsExpander, bool>(nameof(CanRotateExpanderIcon), true);

	/// <summary>
	/// Identifies the <see cref="CanToggleExpansion"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> CanToggleExpansionProperty =
		AvaloniaProperty.Register<SettingsExpander, bool>(nameof(CanToggleExpansion), true);

	/// <summary>
	/// Identifies the <see cref="Content"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> ContentProperty =
		AvaloniaProperty.Register<SettingsExpander, object?>(nameof(Content), null);

	/// <summary>
	/// Identifies the <see cref="ContentTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> ContentTemplateProperty =
		AvaloniaProperty.Register<SettingsExpander, IDataTemplate?>(nameof(ContentTemplate), null);

	/// <summary>
	/// Identifies the <see cref="Description"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> DescriptionProperty =
		AvaloniaProperty.Register<SettingsExpander, object?>(nameof(Description), null);

	/// <summary>
	/// Identifies the <see cref="DescriptionTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> DescriptionTemplateProperty =
		AvaloniaProperty.Register<SettingsExpander, IDataTemplate?>(nameof(DescriptionTemplate), null);

	/// <summary>
	/// Identifies the <see cref="ExpanderIcon"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> ExpanderIconProperty =
		AvaloniaProperty.Register<SettingsExpander, object?>(nameof(ExpanderIcon), null);

	/// <summary>
	/// Identifies the <see cref="ExpanderIconTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> ExpanderIconTemplateProperty =
		AvaloniaProperty.Register<SettingsExpander, IDataTemplate?>(nameof(ExpanderIconTemplate), null);

	/// <summary>
	/// An avalonia property with a backing property notifying changes in <see cref="Content"/>
	/// </summary>
	public static readonly DirectProperty<SettingsExpander, bool> HasContentProperty =
		AvaloniaProperty.RegisterDirect<SettingsExpander, bool>(
			nameof(HasContent),
			x => x.HasContent);

	/// <summary>
	/// Identifies the <see cref="Header"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> HeaderProperty =
		AvaloniaProperty.Register<SettingsExpander, object?>(nameof(Header), null);

	/// <summary>
	/// Identifies the <see cref="HeaderIcon"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> HeaderIconProperty =
		AvaloniaProperty.Register<SettingsExpander, object?>(nameof(HeaderIcon), null);

	/// <summary>
	/// Identifies the <see cref="HeaderIconTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> HeaderIconTemplateProperty =
		AvaloniaProperty.Register<SettingsExpander, IDataTemplate?>(nameof(HeaderIconTemplate), null);

	/// <summary>
	/// Identifies the <see cref="HeaderTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> HeaderTemplateProperty =
		AvaloniaProperty.Register<SettingsExpander, IDataTemplate?>(nameof(HeaderTemplate), null);

	/// <summary>
	/// Identifies the <see cref="HorizontalContentAlignment"/> property.
	/// </summary>
	public static readonly StyledProperty<HorizontalAlignment> HorizontalContentAlignmentProperty =
		AvaloniaProperty.Register<SettingsExpander, HorizontalAlignment>(nameof(HorizontalContentAlignment), HorizontalAlignment.Stretch);

	/// <summary>
	/// Identifies the <see cref="IsAnimationEnabled"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsAnimationEnabledProperty = ThemeProperties.IsAnimationEnabledProperty.AddOwner<SettingsExpander>();

	/// <summary>
	/// Identifies the <see cref="IsDescriptionVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsDescriptionVisibleProperty =
		AvaloniaProperty.Register<SettingsExpander, bool?>(
			nameof(IsDescriptionVisible),
			coerce: (sender, value) =>
			{
				// A null value means automatic: the description is shown only when Description has
				// text. An explicit true or false passes through unchanged. The base value stays
				// null, so each later CoerceValue recomputes the result from the current
				// Description.
				if (sender is SettingsExpander settingsExpander && value == null)
					return HasText(settingsExpander.Description);
				return value;
			});

	/// <summary>
	/// Identifies the <see cref="IsExpanded"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsExpandedProperty =
		AvaloniaProperty.Register<SettingsExpander, bool>(nameof(IsExpanded), defaultBindingMode: BindingMode.TwoWay);

	/// <summary>
	/// Identifies the <see cref="IsExpanderIconVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsExpanderIconVisibleProperty =
		AvaloniaProperty.Register<SettingsExpander, bool?>(
			nameof(IsExpanderIconVisible),
			coerce: (sender, value) =>
			{
				// This is the same automatic rule, based on ExpanderIcon. Any non-null, non-string
				// icon object counts as present.
				if (sender is SettingsExpander settingsExpander && value == null)
					return HasText(settingsExpander.ExpanderIcon);
				return value;
			});

	/// <summary>
	/// Identifies the <see cref="IsHeaderIconVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsHeaderIconVisibleProperty =
		AvaloniaProperty.Register<SettingsExpander, bool?>(
			nameof(IsHeaderIconVisible),
			coerce: (sender, value) =>
			{
				// This is the same automatic rule, based on HeaderIcon.
				if (sender is SettingsExpander settingsExpander && value == null)
					return HasText(settingsExpander.HeaderIcon);
				return value;
			});

	/// <summary>
	/// Identifies the <see cref="IsHeaderVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsHeaderVisibleProperty =
		AvaloniaProperty.Register<SettingsExpander, bool?>(
			nameof(IsHeaderVisible),
			coerce: (sender, value) =>
			{
				// This is the same automatic rule, based on Header. An empty string hides the
				// header.
				if (sender is SettingsExpander settingsExpander && value == null)
					return HasText(settingsExpander.Header);
				return value;
			});

	/// <summary>
	/// Identifies the <see cref="IsItemsFooterVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsItemsFooterVisibleProperty =
		AvaloniaProperty.Register<SettingsExpander, bool?>(
			nameof(IsItemsFooterVisible),
			coerce: (sender, value) =>
			{
				// This is the same automatic rule, based on ItemsFooter.
				if (sender is SettingsExpander settingsExpander && value == null)
					return HasText(settingsExpander.ItemsFooter);
				return value;
			});

	/// <summary>
	/// Identifies the <see cref="IsItemsHeaderVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsItemsHeaderVisibleProperty =
		AvaloniaProperty.Register<SettingsExpander, bool?>(
			nameof(IsItemsHeaderVisible),
			coerce: (sender, value) =>
			{
				// This is the same automatic rule, based on ItemsHeader.
				if (sender is SettingsExpander settingsExpander && value == null)
					return HasText(settingsExpander.ItemsHeader);
				return value;
			});

	/// <summary>
	/// Identifies the <see cref="IsWrapped"/> property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsWrappedProperty =
		AvaloniaProperty.Register<SettingsExpander, bool?>(
			nameof(IsWrapped),
			defaultBindingMode: BindingMode.TwoWay,
			coerce: (sender, value) =>
			{
				// A null IsWrapped means automatic: the control wraps when its width is at most
				// WrapThreshold. With the default of 470, a width of 470 wraps and 471 does not.
				// Before the first layout Bounds.Width is 0, so the automatic value starts as true
				// until OnSizeChanged coerces it again.
				if (sender is SettingsExpander settingsExpander && value == null)
					return settingsExpander.Bounds.Width <= settingsExpander.WrapThreshold;

				return value;
			});

	/// <summary>
	/// Identifies the <see cref="ItemsFooter"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> ItemsFooterProperty =
		AvaloniaProperty.Register<SettingsExpander, object?>(nameof(ItemsFooter), null);

	/// <summary>
	/// Identifies the <see cref="ItemsFooterTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> ItemsFooterTemplateProperty =
		AvaloniaProperty.Register<SettingsExpander, IDataTemplate?>(nameof(ItemsFooterTemplate), null);

	/// <summary>
	/// Identifies the <see cref="ItemsHeader"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> ItemsHeaderProperty =
		AvaloniaProperty.Register<SettingsExpander, object?>(nameof(ItemsHeader), null);

	/// <summary>
	/// Identifies the <see cref="ItemsHeaderTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> ItemsHeaderTemplateProperty =
		AvaloniaProperty.Register<SettingsExpander, IDataTemplate?>(nameof(ItemsHeaderTemplate), null);

	/// <summary>
	/// Identifies the <see cref="VerticalContentAlignment"/> property.
	/// </summary>
	public static readonly StyledProperty<VerticalAlignment> VerticalContentAlignmentProperty =
		AvaloniaProperty.Register<SettingsExpander, VerticalAlignment>(nameof(VerticalContentAlignment),
			VerticalAlignment.Stretch);

	/// <summary>
	/// Identifies the <see cref="WrapThreshold"/> property.
	/// </summary>
	public static readonly StyledProperty<double> WrapThresholdProperty =
		AvaloniaProperty.Register<SettingsExpander, double>(nameof(WrapThreshold), 470);

	/// <summary>
	/// This is the backing field for the HasContent direct property. Write to it only through the
	/// HasContent setter, so that change notifications are raised.
	/// </summary>
	private bool _HasContent;

	/// <summary>
	/// Initializes the <see cref="SettingsExpander"/> class.
	/// </summary>
	static SettingsExpander()
	{
		ContentProperty.Changed.AddClassHandler<SettingsExpander>(static (control, args) =>
		{
			// Unlike the visibility rules, this counts an empty string as content, since only null
			// makes HasContent false.
			control.HasContent = args.NewValue != null;
		});
		// Each content property re-coerces its matching visibility property, so a null (automatic)
		// visibility follows later changes to the source value.
		DescriptionProperty.Changed.AddClassHandler<SettingsExpander>(
			(control, args) => control.CoerceValue(IsDescriptionVisibleProperty));
		ExpanderIconProperty.Changed.AddClassHandler<SettingsExpander>((control, args) =>
			control.CoerceValue(IsExpanderIconVisibleProperty));
		HeaderIconProperty.Changed.AddClassHandler<SettingsExpander>(
			(control, args) => control.CoerceValue(IsHeaderIconVisibleProperty));
		HeaderProperty.Changed.AddClassHandler<SettingsExpander>((control, args) =>
			control.CoerceValue(IsHeaderVisibleProperty));
		ItemsFooterProperty.Changed.AddClassHandler<SettingsExpander>((control, args) =>
			control.CoerceValue(IsItemsFooterVisibleProperty));
		ItemsHeaderProperty.Changed.AddClassHandler<SettingsExpander>((control, args) =>
			control.CoerceValue(IsItemsHeaderVisibleProperty));
		// IsExpanded and IsWrapped drive the :expanded and :wrapped pseudo-classes, so the
		// template styles react to every change.
		IsExpandedProperty.Changed.AddClassHandler<SettingsExpander>((control, args) => control.UpdatePseudoClasses());
		IsWrappedProperty.Changed.AddClassHandler<SettingsExpander>((control, args) => control.UpdatePseudoClasses());
		// Changing the threshold re-evaluates an automatic IsWrapped without waiting for a size
		// change.
		WrapThresholdProperty.Changed.AddClassHandler<SettingsExpander>(static (control, args) => control.CoerceValue(IsWrappedProperty));
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="SettingsExpander" /> class.
	/// </summary>
	public SettingsExpander()
	{
		AssemblyInfo.Instance.ValidateLicense(this);

		// Class handlers run only when a source property changes. These calls resolve the
		// automatic values for a control whose Header, Description and so on are never set.
		CoerceValue(IsDescriptionVisibleProperty);
		CoerceValue(IsExpanderIconVisibleProperty);
		CoerceValue(IsHeaderIconVisibleProperty);
		CoerceValue(IsHeaderVisibleProperty);
		CoerceValue(IsItemsFooterVisibleProperty);
		CoerceValue(IsItemsHeaderVisibleProperty);
		CoerceValue(IsWrappedProperty);
		// The pseudo-classes are set once here, because the IsExpanded and IsWrapped handlers do
		// not fire for default values.
		UpdatePseudoClasses();
	}

	/// <summary>
	/// Gets or sets a value indicating if the <see cref="ExpanderIcon"/> is allowed to rotate.
	/// </summary>
	/// <value><c>true</c> if the <see cref="ExpanderIcon"/> is allowed to rotate; otherwise, <c>false</c>.</value>
	public bool CanRotateExpanderIcon
	{
		get => GetValue(CanRotateExpanderIconProperty);
		set => SetValue(CanRotateExpanderIconProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether <see cref="IsExpanded"/> can be toggled with a click.
	/// </summary>
	public bool CanToggleExpansion
	{
		get { return GetValue(CanToggleExpansionProperty); }
		set { SetValue(CanToggleExpansionProperty, value); }
	}

	/// <inheritdoc />
	protected override void ClearContainerForItemOverride(Control container)
	{
		// These clear the three bindings set in PrepareContainerForItemOverride, so a recycled
		// card stops following this expander's values.
		if (container is SettingsCard card)
		{
			card.ClearValue(SettingsCard.WrapThresholdProperty);
			card.ClearValue(TemplatedControl.BorderBrushProperty);
			card.ClearValue(StyledElement.ThemeProperty);
		}

		base.ClearContainerForItemOverride(container);
	}

	/// <gallery name="SettingsExpander/SettingsExpander - Properties" />
	/// <summary>
	/// Gets or sets the contents of the <see cref="ContentPresenter" />.
	/// </summary>
	[DependsOn(nameof(ContentTemplate))]
	public object? Content
	{
		get { return GetValue(ContentProperty); }
		set { SetValue(ContentProperty, value); }
	}

	/// <summary>
	/// Gets or sets the data template used to display the hosted <see cref="Content"/>.
	/// </summary>
	public IDataTemplate? ContentTemplate
	{
		get { return GetValue(ContentTemplateProperty); }
		set { SetValue(ContentTemplateProperty, value); }
	}

	/// <summary>
	/// Creates a <see cref="SettingsCard"/> container.
	/// </summary>
	/// <returns>A new <see cref="SettingsCard"/> container.</returns>
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) => new SettingsCard();

	/// <summary>
	/// Gets or sets the <see cref="SettingsExpander" />'s description.
	/// </summary>
	[DependsOn(nameof(DescriptionTemplate))]
	public object? Description
	{
		get { return GetValue(DescriptionProperty); }
		set { SetValue(DescriptionProperty, value); }
	}

	/// <summary>
	/// Gets or sets the data template used to display <see cref="Description"/>.
	/// </summary>
	public IDataTemplate? DescriptionTemplate
	{
		get { return GetValue(DescriptionTemplateProperty); }
		set { SetValue(DescriptionTemplateProperty, value); }
	}

	/// <summary>
	/// Gets or sets the <see cref="SettingsExpander" />'s expander icon.
	/// </summary>
	[DependsOn(nameof(ExpanderIconTemplate))]
	public object? ExpanderIcon
	{
		get { return GetValue(ExpanderIconProperty); }
		set { SetValue(ExpanderIconProperty, value); }
	}

	/// <summary>
	/// Gets or sets the data template used to display <see cref="ExpanderIcon"/>.
	/// </summary>
	public IDataTemplate? ExpanderIconTemplate
	{
		get { return GetValue(ExpanderIconTemplateProperty); }
		set { SetValue(ExpanderIconTemplateProperty, value); }
	}

	internal bool HasContent
	{
		get { return _HasContent; }
		private set
		{
			// SetAndRaise raises a change notification for HasContentProperty only when the value
			// actually differs.
			SetAndRaise(HasContentProperty, ref _HasContent, value);
		}
	}

	/// <summary>
	/// Gets or sets the <see cref="SettingsExpander" />'s header.
	/// </summary>
	[DependsOn(nameof(HeaderTemplate))]
	public object? Header
	{
		get { return GetValue(HeaderProperty); }
		set { SetValue(HeaderProperty, value); }
	}

	/// <summary>
	/// Gets or sets the <see cref="SettingsExpander" />'s header icon.
	/// </summary>
	[DependsOn(nameof(HeaderIconTemplate))]
	public object? HeaderIcon
	{
		get { return GetValue(HeaderIconProperty); }
		set { SetValue(HeaderIconProperty, value); }
	}

	/// <summary>
	/// Gets or sets the data template used to display <see cref="HeaderIcon"/>.
	/// </summary>
	public IDataTemplate? HeaderIconTemplate
	{
		get { return GetValue(HeaderIconTemplateProperty); }
		set { SetValue(HeaderIconTemplateProperty, value); }
	}

	/// <summary>
	/// Gets or sets the data template used to display <see cref="Header"/>.
	/// </summary>
	public IDataTemplate? HeaderTemplate
	{
		get { return GetValue(HeaderTemplateProperty); }
		set { SetValue(HeaderTemplateProperty, value); }
	}

	/// <summary>
	/// Gets or sets the horizontal alignment of the <see cref="SettingsExpander" /> content.
	/// </summary>
	public HorizontalAlignment HorizontalContentAlignment
	{
		get { return GetValue(HorizontalContentAlignmentProperty); }
		set { SetValue(HorizontalContentAlignmentProperty, value); }
	}

	/// <gallery name="SettingsExpander/SettingsExpander - Properties" />
	/// <summary>
	/// Gets or sets a value indicating whether animations are enabled.
	/// </summary>
	public bool IsAnimationEnabled
	{
		get => GetValue(IsAnimationEnabledProperty);
		set => SetValue(IsAnimationEnabledProperty, value);
	}

	/// <gallery name="SettingsExpander/SettingsExpander - Properties" />
	/// <summary>
	/// Gets or sets a value indicating whether the <see cref="Description"/> is visible.
	/// </summary>
	public bool? IsDescriptionVisible
	{
		get => GetValue(IsDescriptionVisibleProperty);
		set => SetValue(IsDescriptionVisibleProperty, value);
	}

	/// <gallery name="SettingsExpander/SettingsExpander - Properties" />
	/// <summary>
	/// Gets or sets a value indicating whether the <see cref="SettingsExpander" />'s <see cref="Content" />
	/// is displayed.
	/// </summary>
	public bool IsExpanded
	{
		get { return GetValue(IsExpandedProperty); }
		set { SetValue(IsExpandedProperty, value); }
	}

	/// <gallery name="SettingsExpander/SettingsExpander - Properties" />
	/// <summary>
	/// Gets or sets a value indicating whether the <see cref="ExpanderIcon"/> is visible.
	/// </summary>
	public bool? IsExpanderIconVisible
	{
		get => GetValue(IsExpanderIconVisibleProperty);
		set => SetValue(IsExpanderIconVisibleProperty, value);
	}

	/// <gallery name="SettingsExpander/SettingsExpander - Properties" />
	/// <summary>
	/// Gets or sets a value indicating whether the <see cref="HeaderIcon"/> is visible.
	/// </summary>
	public bool? IsHeaderIconVisible
	{
		get => GetValue(IsHeaderIconVisibleProperty);
		set => SetValue(IsHeaderIconVisibleProperty, value);
	}

	/// <gallery name="SettingsExpander/SettingsExpander - Properties" />
	/// <summary>
	/// Gets or sets a value indicating whether the <see cref="Header"/> is visible.
	/// </summary>
	public bool? IsHeaderVisible
	{
		get => GetValue(IsHeaderVisibleProperty);
		set => SetValue(IsHeaderVisibleProperty, value);
	}

	/// <gallery name="SettingsExpander/SettingsExpander - Properties" />
	/// <summary>
	/// Gets or sets a value indicating whether the <see cref="ItemsFooter"/> is visible.
	/// </summary>
	public bool? IsItemsFooterVisible
	{
		get => GetValue(IsItemsFooterVisibleProperty);
		set => SetValue(IsItemsFooterVisibleProperty, value);
	}

	/// <gallery name="SettingsExpander/SettingsExpander - Properties" />
	/// <summary>
	/// Gets or sets a value indicating whether the <see cref="ItemsHeader"/> is visible.
	/// </summary>
	public bool? IsItemsHeaderVisible
	{
		get => GetValue(IsItemsHeaderVisibleProperty);
		set => SetValue(IsItemsHeaderVisibleProperty, value);
	}

	/// <gallery name="SettingsExpander/SettingsExpander - Properties" />
	/// <summary>
	/// Gets or sets a value indicating whether the <see cref="SettingsExpander"/> is wrapped.
	/// </summary>
	public bool? IsWrapped
	{
		get => GetValue(IsWrappedProperty);
		set => SetValue(IsWrappedProperty, value);
	}

	/// <gallery name="SettingsExpander/SettingsExpander - Templates" />
	/// <summary>
	/// Gets or sets the <see cref="SettingsExpander" />'s footer.
	/// </summary>
	[DependsOn(nameof(ItemsFooterTemplate))]
	public object? ItemsFooter
	{
		get { return GetValue(ItemsFooterProperty); }
		set { SetValue(ItemsFooterProperty, value); }
	}

	/// <summary>
	/// Gets or sets the data template used to display <see cref="ItemsFooter"/>.
	/// </summary>
	public IDataTemplate? ItemsFooterTemplate
	{
		get { return GetValue(ItemsFooterTemplateProperty); }
		set { SetValue(ItemsFooterTemplateProperty, value); }
	}

	/// <gallery name="SettingsExpander/SettingsExpander - Templates" />
	/// <summary>
	/// Gets or sets the <see cref="SettingsExpander" />'s items header.
	/// </summary>
	[DependsOn(nameof(ItemsHeaderTemplate))]
	public object? ItemsHeader
	{
		get { return GetValue(ItemsHeaderProperty); }
		set { SetValue(ItemsHeaderProperty, value); }
	}

	/// <summary>
	/// Gets or sets the data template used to display <see cref="ItemsHeader"/>.
	/// </summary>
	public IDataTemplate? ItemsHeaderTemplate
	{
		get { return GetValue(ItemsHeaderTemplateProperty); }
		set { SetValue(ItemsHeaderTemplateProperty, value); }
	}

	/// <inheritdoc />
	/// <returns>True if the item is (or is eligible to be) its own container, otherwise false.</returns>
	protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) => NeedsContainer<SettingsCard>(item, out recycleKey);

	/// <summary>
	/// Invoked when the ControlTemplate of this control is applied.
	/// </summary>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		// The automatic visibility and wrap values are resolved again after the template is
		// applied. IsWrapped reads Bounds, which may differ from its value at construction.
		base.OnApplyTemplate(e);

		CoerceValue(IsDescriptionVisibleProperty);
		CoerceValue(IsExpanderIconVisibleProperty);
		CoerceValue(IsHeaderIconVisibleProperty);
		CoerceValue(IsHeaderVisibleProperty);
		CoerceValue(IsItemsFooterVisibleProperty);
		CoerceValue(IsItemsHeaderVisibleProperty);
		CoerceValue(IsWrappedProperty);

		// Each listed part's child is kept in this control's logical tree. A part the template
		// lacks is skipped and is not cached.
		OnTemplateApplied(e.NameScope, "PART_ContentPresenter");
		OnTemplateApplied(e.NameScope, "PART_DescriptionPresenter");
		OnTemplateApplied(e.NameScope, "PART_ExpanderIconPresenter");
		OnTemplateApplied(e.NameScope, "PART_HeaderPresenter");
		OnTemplateApplied(e.NameScope, "PART_HeaderIconPresenter");
		OnTemplateApplied(e.NameScope, "PART_ItemsFooterPresenter");
		OnTemplateApplied(e.NameScope, "PART_ItemsHeaderPresenter");
	}

	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer()
	{
		return new SettingsExpanderAutomationPeer(this);
	}

	/// <inheritdoc />
	protected override void OnSizeChanged(SizeChangedEventArgs e)
	{
		base.OnSizeChanged(e);

		// A width change can cross WrapThreshold, so an automatic IsWrapped is recomputed here.
		CoerceValue(IsWrappedProperty);
	}

	/// <summary>
	/// Prepares the specified element to display the specified item.
	/// </summary>
	/// <param name="container">The element that is used to display the given item.</param>
	/// <param name="item">The item to display.</param>
	/// <param name="index">The index of the item to display.</param>
	protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
	{
		// Each card follows this expander's WrapThreshold, BorderBrush and ItemContainerTheme
		// through one-way bindings, so the cards wrap at the same width.
		// ClearContainerForItemOverride clears these same three properties; the two lists must
		// stay in step.
		if (container is SettingsCard card)
		{
			card.BindToProperty(SettingsCard.WrapThresholdProperty, this, WrapThresholdProperty, BindingMode.OneWay);
			card.BindToProperty(TemplatedControl.BorderBrushProperty, this, TemplatedControl.BorderBrushProperty, BindingMode.OneWay);
			card.BindToProperty(StyledElement.ThemeProperty, this, ItemContainerThemeProperty, BindingMode.OneWay);
		}

		// The card's bindings are set before the base class prepares the container with its item.
		base.PrepareContainerForItemOverride(container, item, index);
	}

	/// <gallery name="SettingsExpander/SettingsExpander - Properties" />
	/// <summary>
	/// Gets or sets the vertical alignment of the <see cref="SettingsExpander" /> content.
	/// </summary>
	public VerticalAlignment VerticalContentAlignment
	{
		get { return GetValue(VerticalContentAlignmentProperty); }
		set { SetValue(VerticalContentAlignmentProperty, value); }
	}

	/// <gallery name="SettingsExpander/SettingsExpander - Properties" />
	/// <summary>
	/// Gets or sets the width threshold for wrapping.
	/// </summary>
	public double WrapThreshold
	{
		get => GetValue(WrapThresholdProperty);
		set => SetValue(WrapThresholdProperty, value);
	}

	/// <summary>
	/// Tracks the named content presenter part so that its child is kept in the logical tree.
	/// </summary>
	/// <param name="nameScope">The name scope where searching will occur.</param>
	/// <param name="partName">The name of the part to search for.</param>
	private void OnTemplateApplied(INameScope nameScope, string partName)
	{
		// When the template is applied again, the old part is detached first. Its child leaves the
		// logical tree and its handler is removed, so a discarded presenter no longer adds or
		// removes children of this control.
		if (_namedPartCache.TryGetValue(partName, out var previousPart)){
			if (previousPart.Child is { } logicalChild)
				LogicalChildren.Remove(logicalChild);

			previousPart.PropertyChanged -= OnPartPropertyChanged;

			_namedPartCache.Remove(partName);
		}

		// Find returns null when the template has no part of this name. The part is then not
		// tracked, and any earlier entry has already been removed above.
		var newPart = nameScope.Find<ContentPresenter>(partName);
		if (newPart == null)
			return;
		// A child the presenter already holds when the part is found is added here, because
		// OnPartPropertyChanged only sees later changes to Child.
		if (newPart.Child is { } newLogicalChild)
			LogicalChildren.Add(newLogicalChild);
		newPart.PropertyChanged += OnPartPropertyChanged;
		_namedPartCache[partName] = newPart;
	}

	/// <summary>
	/// Checks if the object is not null and, if it's a string, that it's not empty.
	/// </summary>
	/// <param name="value">The object to check.</param>
	/// <param name="allowEmpty">Whether an empty string counts as text.</param>
	private static bool HasText(object? value, bool allowEmpty = false)
	{
		// With allowEmpty false, an empty string counts as no text. Examples: null gives false, ""
		// gives false, "a" gives true, and any non-string object, such as a boxed 0 or an icon
		// control, gives true. With allowEmpty true, "" gives true.
		if (value is string str)
		{
			if (!allowEmpty)
				return !string.IsNullOrEmpty(str);
		}
		return value != null;
	}

	private void OnPartPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
	{
		// Only a change of the presenter's Child affects the logical tree; other property changes
		// are ignored.
		if (e.Property != ContentPresenter.ChildProperty)
			return;

		// The old child is removed before the new one is added, so the logical children match
		// exactly what the tracked presenters hold.
		if (e.OldValue is ILogical oldLogical)
			LogicalChildren.Remove(oldLogical);

		if (e.NewValue is ILogical newLogical)
			LogicalChildren.Add(newLogical);
	}

	private void UpdatePseudoClasses()
	{
		// A null IsWrapped is treated as not wrapped for styling.
		PseudoClasses.SetWorkaround(":expanded", IsExpanded);
		PseudoClasses.SetWorkaround(":wrapped", IsWrapped ?? false);
	}
}
