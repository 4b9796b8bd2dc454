using System;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using QuaneniaSoftware.Properties.Fundamentals;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls
{
    /// <summary>
    /// Represents a badge control.
    /// </summary>
    [PseudoClasses(":dot")]
    [PseudoClasses(":hide", ":show")]
    [TemplatePart(Name = "PART_RootContent", Type = typeof(Visual))]
    public class Badge : ContentControl
    {
        /// <summary>
        /// A null value means the adorned element's visibility is unknown; the IsVisible coercion
        /// treats null as visible.
        /// </summary>
        private bool? isAdornedElementVisible;
        private Visual? rootContent;

        /// <summary>
        /// Identifies the <see cref="DotLength"/> avalonia property.
        /// </summary>
        public static readonly StyledProperty<double> DotLengthProperty =
            AvaloniaProperty.Register<Badge, double>(
                nameof(DotLength),
                defaultValue: 8d);

        /// <summary>
        /// Identifies the <see cref="IsActive"/> avalonia property.
        /// </summary>
        public static readonly StyledProperty<bool> IsActiveProperty =
            AvaloniaProperty.Register<Badge, bool>(
                nameof(IsActive),
                defaultValue: true);

        /// <summary>
        /// Identifies the <see cref="IsAnimationEnabled"/> avalonia property.
        /// </summary>
        public static readonly StyledProperty<bool> IsAnimationEnabledProperty =
            ThemeProperties.IsAnimationEnabledProperty.AddOwner<Badge>();

        /// <summary>
        /// Identifies the <see cref="Kind"/> avalonia property.
        /// </summary>
        public static readonly StyledProperty<BadgeKind> KindProperty =
            AvaloniaProperty.Register<Badge, BadgeKind>(
                nameof(Kind),
                defaultValue: BadgeKind.Default);

        /// <summary>
        /// Initializes static members of the <see cref="Badge"/> class.
        /// </summary>
        static Badge()
        {
            // Override Visual.IsVisibleProperty to incooperate adorned element visibility
            Visual.IsVisibleProperty.OverrideMetadata(typeof(Badge), new(coerce: (c, e) =>
            {
                // The badge is visible only when the adorned element is visible or unknown, the
                // requested IsVisible is true, and IsActive is true. For example, IsVisible true
                // with IsActive false coerces to false.
                if (c is Badge badge)
                    return (badge.IsAdornedElementVisible ?? true) && e && badge.IsActive;
                return e;
            }));

            // Subscribe to handlers
            KindProperty.Changed.AddClassHandler<Badge>(ctl_KindPropertyChanged);
            // In the Default kind, the :dot state depends on Content and ContentTemplate, so both
            // must refresh the pseudo classes.
            ContentProperty.Changed.AddClassHandler<Badge>(ctl_ContentPropertyChanged);
            ContentTemplateProperty.Changed.AddClassHandler<Badge>(ctl_ContentTemplatePropertyChanged);
            IsActiveProperty.Changed.AddClassHandler<Badge>((c, e) =>
            {
                if (c is Badge o)
                {
                    // Reactivating re-runs the IsVisible coercion so a badge hidden by IsActive
                    // can show again; only after that is :show applied.
                    if (e.GetNewValue<bool>())
                    {
                        o.CoerceValue(Visual.IsVisibleProperty);
                        o.IndicateActive();
                    }
                    else
                        o.ApplyInactive();
                }
            });
        }

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="Badge"/> class.
        /// </summary>
        public Badge()
        {
            AssemblyInfo.Instance.ValidateLicense(this);
            // Sets :dot from the start. With the default Kind and no content, the badge begins as
            // a dot.
            IndicatePseudoClasses();
        }
        #endregion Construction

        #region Public Properties
        internal bool? IsAdornedElementVisible
        {
            get => isAdornedElementVisible;
            set
            {
                // Coerces only on a real change, which avoids repeated coercion when the same
                // value is assigned.
                if (isAdornedElementVisible != value)
                {
                    isAdornedElementVisible = value;
                    CoerceValue(Visual.IsVisibleProperty);
                }
            }
        }
        #endregion Public Properties
        #region Private Members

        /// <summary>
        /// Gets or sets the root content visual, whose visibility changes are tracked.
        /// </summary>
        private Visual? RootContent
        {
            get => rootContent;
            set
            {
                // The handler is detached from the previous visual before the new one is attached.
                // This prevents duplicate subscriptions when the template is applied again.
                if (rootContent is not null)
                    rootContent.PropertyChanged -= OnRootContentPropertyChanged;
                rootContent = value;
                if (rootContent is not null)
                    rootContent.PropertyChanged += OnRootContentPropertyChanged;
            }
        }

        /// <summary>
        /// Called when the <see cref="Kind"/> property changes.
        /// </summary>
        /// <param name="d">The object on which the property changed.</param>
        /// <param name="e">The <see cref="AvaloniaPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void ctl_KindPropertyChanged(AvaloniaObject d, AvaloniaPropertyChangedEventArgs e)
        {
            if (d is Badge badge)
                badge.IndicatePseudoClasses();
        }

        /// <summary>
        /// Called when the <see cref="ContentControl.Content"/> property changes.
        /// </summary>
        /// <param name="d">The object on which the property changed.</param>
        /// <param name="e">The <see cref="AvaloniaPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void ctl_ContentPropertyChanged(AvaloniaObject d, AvaloniaPropertyChangedEventArgs e)
        {
            if (d is Badge badge)
                badge.IndicatePseudoClasses();
        }

        /// <summary>
        /// Called when the <see cref="ContentControl.ContentTemplate"/> property changes.
        /// </summary>
        /// <param name="d">The object on which the property changed.</param>
        /// <param name="e">The <see cref="AvaloniaPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void ctl_ContentTemplatePropertyChanged(AvaloniaObject d, AvaloniaPropertyChangedEventArgs e)
        {
            if (d is Badge badge)
                badge.IndicatePseudoClasses();
        }

        private void OnRootContentPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs c)
        {
            // Only IsVisible changes on the root content trigger re-coercion; other property
            // changes are ignored.
            if (c.Property == Visual.IsVisibleProperty)
                CoerceValue(Visual.IsVisibleProperty);
        }

        /// <summary>
        /// Coerce all properties.
        /// </summary>
        protected virtual void CoerceAllProperties()
        {
            CoerceValue(Visual.IsVisibleProperty);
        }

        /// <summary>
        /// Ensures the state is correct when visibility or active state have changed.
        /// </summary>
        private void IndicateActive()
        {
            // :show and :hide are always set as an opposing pair, so styles never see both at
            // once.
            PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":show", true);
            PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":hide", false);
        }

        /// <summary>
        /// Ensures the state is correct when visibility or active state have changed.
        /// </summary>
        private void ApplyInactive()
        {
            PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":hide", true);
            PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":show", false);
        }

        /// <summary>
        /// If needed, indicates pseudo class state has changed.
        /// </summary>
        private void IndicatePseudoClasses()
        {
            // Dot and Content fix the state outright. Any other kind shows a dot only when neither
            // Content nor ContentTemplate is set.
            PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":dot",
                Kind switch
                {
                    BadgeKind.Dot => true,
                    BadgeKind.Content => false,
                    _ => Content is null && ContentTemplate is null
                });
        }
        #endregion Private Members
        #region Public Properties

        /// <summary>
        /// Gets or sets the dot length.
        /// </summary>
        public double DotLength
        {
            get => GetValue<double>(DotLengthProperty);
            set => SetValue(DotLengthProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the badge is active.
        /// </summary>
        public bool IsActive
        {
            get => GetValue<bool>(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        /// <summary>
        /// Gets or sets is animation enabled.
        /// </summary>
        public bool IsAnimationEnabled
        {
            get => GetValue<bool>(IsAnimationEnabledProperty);
            set => SetValue(IsAnimationEnabledProperty, value);
        }

        /// <summary>
        /// Gets or sets the badge kind.
        /// </summary>
        public BadgeKind Kind
        {
            get => GetValue<BadgeKind>(KindProperty);
            set => SetValue(KindProperty, value);
        }
        #endregion Public Properties

        #region Overrides

        /// <inheritdoc />
        protected override Size MeasureOverride(Size availableSize)
        {
            var size = base.MeasureOverride(availableSize);
            // A badge that is not a dot is at least as wide as it is tall. For example, a measured
            // size of 12 by 20 becomes 20 by 20.
            if (!PseudoClasses.Contains(":dot"))
            {
                if (size.Width < size.Height)
                    return size.WithWidth(size.Height);
            }
            return size;
        }

        /// <inheritdoc />
        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);
            // Coercion and pseudo classes are refreshed before the root content is looked up. Get
            // throws if the template lacks PART_RootContent.
            CoerceAllProperties();
            IndicatePseudoClasses();
            RootContent = e.NameScope.Get<Visual>("PART_RootContent");
        }

        /// <inheritdoc />
        protected override AutomationPeer OnCreateAutomationPeer()
            => new BadgeAutomationPeer(this);

        /// <inheritdoc />
        public override string ToString()
            => $"{GetType().FullName}[Kind='{Kind}']";
        #endregion Overrides
    }
}
