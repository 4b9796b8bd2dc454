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
using Avalonia.LogicalTree;
using Avalonia.Metadata;
using QuaneniaSoftware.Properties.Fundamentals;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>Represents a control that groups related settings.</summary>
[TemplatePart("PART_ItemsPresenter", typeof(ItemsPresenter))]
[TemplatePart("PART_HeaderPresenter", typeof(ContentPresenter))]
[DebuggerDisplay("SettingsGroup; Header=[{Header}]")]
[TemplatePart("PART_DescriptionPresenter", typeof(ContentPresenter))]
public class SettingsGroup : ItemsControl {
    
    /// <summary>Identifies the <see cref="Description"/> property.</summary>
    public static readonly StyledProperty<object?> DescriptionProperty = AvaloniaProperty.Register<SettingsGroup, object?>(nameof(Description));
    /// <summary>Identifies the <see cref="DescriptionTemplate"/> property.</summary>
    public static readonly StyledProperty<IDataTemplate?> DescriptionTemplateProperty = AvaloniaProperty.Register<SettingsGroup, IDataTemplate?>(nameof(DescriptionTemplate));
    /// <summary>Identifies the <see cref="Header"/> property.</summary>
    public static readonly StyledProperty<object?> HeaderProperty = AvaloniaProperty.Register<SettingsGroup, object?>(nameof(Header));
    /// <summary>Identifies the <see cref="HeaderTemplate"/> property.</summary>
    public static readonly StyledProperty<IDataTemplate?> HeaderTemplateProperty = AvaloniaProperty.Register<SettingsGroup, IDataTemplate?>(nameof(HeaderTemplate));
    /// <summary>Identifies the <see cref="IsAnimationEnabled"/> property.</summary>
    public static readonly StyledProperty<bool> IsAnimationEnabledProperty = QuaneniaSoftware.UI.Avalonia.Themes.ThemeProperties.IsAnimationEnabledProperty.AddOwner<SettingsGroup>();
    /// <summary>Identifies the <see cref="IsDescriptionVisible"/> property.</summary>
    public static readonly StyledProperty<bool?> IsDescriptionVisibleProperty = AvaloniaProperty.Register<SettingsGroup, bool?>(nameof(IsDescriptionVisible), coerce: (obj, value) => {
        // A null value means automatic: it resolves to whether Description has content, so a null
        // or empty string hides the description. An explicit true or false is returned unchanged
        // and overrides the content check.
        if (obj is SettingsGroup control && !value.HasValue) return HasContent(control.Description);
        return value;
    });
    /// <summary>Identifies the <see cref="IsHeaderVisible"/> property.</summary>
    public static readonly StyledProperty<bool?> IsHeaderVisibleProperty = AvaloniaProperty.Register<SettingsGroup, bool?>(nameof(IsHeaderVisible), coerce: (obj, value) => {
        // This follows the same rule as IsDescriptionVisible, using Header.
        if (obj is SettingsGroup control && !value.HasValue) return HasContent(control.Header);
        return value;
    });
    /// <summary>Identifies the <see cref="IsItemsFooterVisible"/> property.</summary>
    public static readonly StyledProperty<bool?> IsItemsFooterVisibleProperty = AvaloniaProperty.Register<SettingsGroup, bool?>(nameof(IsItemsFooterVisible), coerce: (obj, value) => {
        // This follows the same rule as IsDescriptionVisible, using ItemsFooter.
        if (obj is SettingsGroup control && !value.HasValue) return HasContent(control.ItemsFooter);
        return value;
    });
    /// <summary>Identifies the <see cref="IsItemsHeaderVisible"/> property.</summary>
    public static readonly StyledProperty<bool?> IsItemsHeaderVisibleProperty = AvaloniaProperty.Register<SettingsGroup, bool?>(nameof(IsItemsHeaderVisible), coerce: (obj, value) => {
        // This follows the same rule as IsDescriptionVisible, using ItemsHeader.
        if (obj is SettingsGroup control && !value.HasValue) return HasContent(control.ItemsHeader);
        return value;
    });
    /// <summary>Identifies the <see cref="ItemsFooter"/> property.</summary>
    public static readonly StyledProperty<object?> ItemsFooterProperty = AvaloniaProperty.Register<SettingsGroup, object?>(nameof(ItemsFooter));
    /// <summary>Identifies the <see cref="ItemsFooterTemplate"/> property.</summary>
    public static readonly StyledProperty<IDataTemplate?> ItemsFooterTemplateProperty = AvaloniaProperty.Register<SettingsGroup, IDataTemplate?>(nameof(ItemsFooterTemplate));
    /// <summary>Identifies the <see cref="ItemsHeader"/> property.</summary>
    public static readonly StyledProperty<object?> ItemsHeaderProperty = AvaloniaProperty.Register<SettingsGroup, object?>(nameof(ItemsHeader));
    /// <summary>Identifies the <see cref="ItemsHeaderTemplate"/> property.</summary>
    public static readonly StyledProperty<IDataTemplate?> ItemsHeaderTemplateProperty = AvaloniaProperty.Register<SettingsGroup, IDataTemplate?>(nameof(ItemsHeaderTemplate));
    /// <summary>Identifies the <see cref="Spacing"/> property.</summary>
    public static readonly StyledProperty<double> SpacingProperty = AvaloniaProperty.Register<SettingsGroup, double>(nameof(Spacing), defaultValue: 0.0);

    /// <summary>
    /// Coercion only reruns when asked. Without these handlers, an automatic visibility value would
    /// stay fixed at whatever the content was when it was last coerced.
    /// </summary>
    static SettingsGroup() {
          DescriptionProperty.Changed.AddClassHandler<SettingsGroup>(static (control, _) => control.CoerceValue(IsDescriptionVisibleProperty));
          HeaderProperty.Changed.AddClassHandler<SettingsGroup>(static (control, _) => control.CoerceValue(IsHeaderVisibleProperty));
          ItemsFooterProperty.Changed.AddClassHandler<SettingsGroup>(static (control, _) => control.CoerceValue(IsItemsFooterVisibleProperty));
          ItemsHeaderProperty.Changed.AddClassHandler<SettingsGroup>(static (control, _) => control.CoerceValue(IsItemsHeaderVisibleProperty));
    }

    /// <summary>
    /// This is keyed by template part name and holds at most one presenter per name, which lets the
    /// previous one be found and detached.
    /// </summary>
    private readonly Dictionary<string, ContentPresenter> presenterByNameMap = new();
  
    /// <summary>Initializes a new instance of the <see cref="SettingsGroup"/> class.</summary>
    public SettingsGroup() {
          AssemblyInfo.Instance.ValidateLicense(this);
          InitializeCoercions();
    }
  
    private void InitializeCoercions() {
        // This resolves the default null of each visibility property against the current content,
        // so the values are correct before any content property changes.
        CoerceValue(IsDescriptionVisibleProperty);
        CoerceValue(IsHeaderVisibleProperty);
        CoerceValue(IsItemsFooterVisibleProperty);
        CoerceValue(IsItemsHeaderVisibleProperty);
    }

    /// <summary>
    /// A non-string counts as content whenever it is non-null. A string needs at least one
    /// character unless allowEmptyString is set, so "" gives false and " " gives true.
    /// </summary>
    private static bool HasContent(object? value, bool allowEmptyString = false) {
          if (value is not string text) return value is not null;
          if (allowEmptyString) return value is not null;
          return !string.IsNullOrEmpty(text);
    }

    /// <summary>
    /// Templates can be reapplied, so the presenter from the previous template is detached first.
    /// Its child leaves the logical tree and its handler is removed, so it can no longer change
    /// this control's logical children.
    /// </summary>
    private void AttachPresenter(INameScope nameScope, string name) {
        if (presenterByNameMap.TryGetValue(name, out var oldPresenter)) {
            // The old child is removed from the logical tree while the presenter is still known,
            // before the handler that tracks it is detached.
            if (oldPresenter.Child is { } oldChild) LogicalChildren.Remove(oldChild);
            oldPresenter.PropertyChanged -= new EventHandler<AvaloniaPropertyChangedEventArgs>(OnPresenterPropertyChanged);
            presenterByNameMap.Remove(name);
        }
        // If the new template lacks the part, nothing is tracked under this name, and the old
        // presenter has already been detached.
        if (nameScope.Find<ContentPresenter>(name) is not { } presenter) return;
        // PropertyChanged only reports later changes, so a child that already exists has to be
        // added here.
        if (presenter.Child is { } child) LogicalChildren.Add(child);
        presenter.PropertyChanged += new EventHandler<AvaloniaPropertyChangedEventArgs>(OnPresenterPropertyChanged);
        presenterByNameMap[name] = presenter;
    }

    /// <summary>
    /// This keeps the presenter's current child in this control's logical tree. When the child is
    /// swapped, the old one is removed before the new one is added.
    /// </summary>
    private void OnPresenterPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e) {
        if (e.Property != ContentPresenter.ChildProperty) return;
        if (e.OldValue is ILogical oldChild) LogicalChildren.Remove(oldChild);
        if (e.NewValue is ILogical newChild) LogicalChildren.Add(newChild);
    }
  
    /// <inheritdoc/>
    protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) {
        // Every generated container is a SettingsCard, including for items that are not settings
        // controls.
        return new SettingsCard();
    }

    /// <summary>Gets or sets the description content displayed in the description portion of the <see cref="SettingsGroup"/>.</summary>
    [DependsOn(nameof(DescriptionTemplate))]
    public object? Description {
        get => GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value);
    }

    /// <summary>Gets or sets the template that is used to display the content of the <see cref="Description"/> property for the <see cref="SettingsGroup"/>.</summary>
    public IDataTemplate? DescriptionTemplate {
        get => GetValue(DescriptionTemplateProperty);
        set => SetValue(DescriptionTemplateProperty, value);
    }

    /// <summary>Gets or sets the header for the <see cref="SettingsGroup"/>.</summary>
    [DependsOn(nameof(HeaderTemplate))]
    public object? Header {
        get => GetValue(HeaderProperty);
        set => SetValue(HeaderProperty, value);
    }

    /// <summary>Gets or sets the template that is used to display the content of the <see cref="Header"/> property for the <see cref="SettingsGroup"/>.</summary>
    public IDataTemplate? HeaderTemplate {
        get => GetValue(HeaderTemplateProperty);
        set => SetValue(HeaderTemplateProperty, value);
    }

    /// <summary>Gets or sets a value indicating whether the animations in the <see cref="SettingsGroup"/> are enabled.</summary>
    public bool IsAnimationEnabled {
        get => GetValue(IsAnimationEnabledProperty);
        set => SetValue(IsAnimationEnabledProperty, value);
    }

    /// <summary>Gets or sets a value indicating whether the description for the <see cref="SettingsGroup"/> is visible.</summary>
    public bool? IsDescriptionVisible {
        get => GetValue(IsDescriptionVisibleProperty);
        set => SetValue(IsDescriptionVisibleProperty, value);
    }

    /// <summary>Gets or sets a value indicating whether the header for the <see cref="SettingsGroup"/> is visible.</summary>
    public bool? IsHeaderVisible {
        get => GetValue(IsHeaderVisibleProperty);
        set => SetValue(IsHeaderVisibleProperty, value);
    }

    /// <summary>Gets or sets a value indicating whether the footer for the items in the <see cref="SettingsGroup"/> is visible.</summary>
    public bool? IsItemsFooterVisible {
        get => GetValue(IsItemsFooterVisibleProperty);
        set => SetValue(IsItemsFooterVisibleProperty, value);
    }

    /// <summary>Gets or sets a value indicating whether the header for the items in the <see cref="SettingsGroup"/> is visible.</summary>
    public bool? IsItemsHeaderVisible {
        get => GetValue(IsItemsHeaderVisibleProperty);
        set => SetValue(IsItemsHeaderVisibleProperty, value);
    }

    /// <summary>Gets or sets the footer that appears below the items in the <see cref="SettingsGroup"/>.</summary>
    [DependsOn(nameof(ItemsFooterTemplate))]
    public object? ItemsFooter {
        get => GetValue(ItemsFooterProperty);
        set => SetValue(ItemsFooterProperty, value);
    }

    /// <summary>Gets or sets the template that is used to display the content of the <see cref="ItemsFooter"/> property for the <see cref="SettingsGroup"/>.</summary>
    public IDataTemplate? ItemsFooterTemplate {
        get => GetValue(ItemsFooterTemplateProperty);
        set => SetValue(ItemsFooterTemplateProperty, value);
    }

    /// <summary>Gets or sets the header that appears above the items in the <see cref="SettingsGroup"/>.</summary>
    [DependsOn(nameof(ItemsHeaderTemplate))]
    public object? ItemsHeader {
        get => GetValue(ItemsHeaderProperty);
        set => SetValue(ItemsHeaderProperty, value);
    }

    /// <summary>Gets or sets the template that is used to display the content of the <see cref="ItemsHeader"/> property for the <see cref="SettingsGroup"/>.</summary>
    public IDataTemplate? ItemsHeaderTemplate {
        get => GetValue(ItemsHeaderTemplateProperty);
        set => SetValue(ItemsHeaderTemplateProperty, value);
    }

    /// <summary>Determines if the specified item is (or is eligible to be) its own container.</summary>
    protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) {
        // An item needs a container only if it is neither a SettingsCard nor a SettingsExpander.
        // If the first check returns false, the second is skipped, so recycleKey comes from the
        // first call.
        return NeedsContainer<SettingsCard>(item, out recycleKey) && NeedsContainer<SettingsExpander>(item, out recycleKey);
    }

    /// <inheritdoc/>
    protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
        base.OnApplyTemplate(e);
        // Coercion is rerun here so the visibility values are current when the new template's
        // parts bind to them.
        this.InitializeCoercions();
        // Only the description and header presenters have their children tracked in the logical
        // tree.
        this.AttachPresenter(e.NameScope, "PART_DescriptionPresenter");
        this.AttachPresenter(e.NameScope, "PART_HeaderPresenter");
    }
  
    /// <inheritdoc/>
    protected override AutomationPeer OnCreateAutomationPeer() {
        return new SettingsGroupAutomationPeer(this);
    }

    /// <summary>Gets or sets the spacing (in pixels) used by the <see cref="SettingsGroup"/>.</summary>
    public double Spacing {
        get => GetValue(SpacingProperty);
        set => SetValue(SpacingProperty, value);
    }
}
