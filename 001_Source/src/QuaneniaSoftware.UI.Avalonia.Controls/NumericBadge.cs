using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Media.Immutable;
using Avalonia.Metadata;
using QuaneniaSoftware.Extensions;
using System;
using System.Linq;

namespace QuaneniaSoftware.UI.Avalonia.Controls
{
    /// <summary>
    /// Represents an informational badge overlay that typically displays a numeric value.
    /// </summary>
    public class NumericBadge : Badge
    {
        /// <summary>
        /// Identifies the <see cref="Count"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<int> CountProperty =
                AvaloniaProperty.Register<NumericBadge, int>(nameof(Count), -1);

        /// <summary>
        /// Identifies the <see cref="IsActiveWhenZero"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> IsActiveWhenZeroProperty =
                AvaloniaProperty.Register<NumericBadge, bool>(nameof(IsActiveWhenZero));

        /// <summary>
        /// Identifies the <see cref="OverflowCount"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<int> OverflowCountProperty =
                AvaloniaProperty.Register<NumericBadge, int>(nameof(OverflowCount), 99);

        /// <summary>
        /// Identifies the <see cref="OverflowStringFormat"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<string> OverflowStringFormatProperty =
                AvaloniaProperty.Register<NumericBadge, string>(nameof(OverflowStringFormat), "{0}+");

        /// <summary>
        /// Initializes static members of the <see cref="NumericBadge"/> class.
        /// </summary>
        static NumericBadge()
        {
            // IsActive is derived from Count whatever value was set. It is true when Count is
            // positive, IsActiveWhenZero when Count is zero, and false when negative, including
            // the default of -1. Objects that are not a NumericBadge keep the proposed value.
            IsActiveProperty.OverrideMetadata<NumericBadge>(new StyledPropertyMetadata<bool>(coerce: (obj, c) => (obj as NumericBadge is NumericBadge badge) ? ((badge.Count == 0) ? badge.IsActiveWhenZero : (badge.Count > 0)) : c));
            // Content is replaced by text built from Count. Negative counts give an empty string.
            // A positive OverflowCount that is exceeded gives the overflow format; otherwise the
            // number itself is shown. Example with defaults: Count 150 shows "99+" and Count 99
            // shows "99"; with OverflowCount 0, Count 150 shows "150".
            ContentProperty.OverrideMetadata<NumericBadge>(new StyledPropertyMetadata<object?>(coerce:
                (obj, c) =>
                    (obj as NumericBadge is NumericBadge badge) ?
                        ((badge.Count < 0) ?
                            string.Empty :
                            (((badge.OverflowCount > 0) && (badge.Count > badge.OverflowCount)) ?
                                string.Format(badge.OverflowStringFormat, badge.OverflowCount) :
                                badge.Count.ToString())) :
                        c));

            // Coercion runs only when requested, so each input property re-coerces the values
            // derived from it.
            CountProperty.Changed.AddClassHandler<Badge>((c, e) => c.CoerceValue(ContentProperty));
            CountProperty.Changed.AddClassHandler<Badge>((c, e) => c.CoerceValue(IsActiveProperty));
            IsActiveWhenZeroProperty.Changed.AddClassHandler<Badge>((c, e) => c.CoerceValue(IsActiveProperty));
            OverflowCountProperty.Changed.AddClassHandler<Badge>((c, e) => c.CoerceValue(ContentProperty));
        }

        /// <summary>
        /// Coerces all properties dependent upon another property.
        /// </summary>
        protected override void CoerceAllProperties()
        {
            // Runs after the base, so these derived values are recomputed last from the current
            // inputs.
            base.CoerceAllProperties();

            this.CoerceValue(ContentProperty);
            this.CoerceValue(IsActiveProperty);
        }

        /// <summary>
        /// Gets or sets the numeric value.
        /// </summary>
        /// <value>
        /// An <see cref="Int32"/> value that represents the value displayed in the content area.
        /// The default is -1.
        /// </value>
        public int Count
        {
            get => this.GetValue(CountProperty);
            set => this.SetValue(CountProperty, value);
        }

        /// <summary>
        /// Gets or sets whether the badge is active when <see cref="Count"/> is 0.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if the badge should be active when the <see cref="Count"/> is zero; otherwise, <see langword="false"/>.
        /// The default is <see langword="false"/>.
        /// </value>
        public bool IsActiveWhenZero
        {
            get => this.GetValue(IsActiveWhenZeroProperty);
            set => this.SetValue(IsActiveWhenZeroProperty, value);
        }

        /// <summary>
        /// Returns class-specific <see cref="AutomationPeer"/> instances for the <see cref="NumericBadge"/>.
        /// </summary>
        /// <returns>The class-specific <see cref="AutomationPeer"/> instances for the <see cref="NumericBadge"/>.</returns>
        protected override AutomationPeer OnCreateAutomationPeer() => new Automation.Peers.NumericBadgeAutomationPeer(this);

        /// <summary>
        /// Gets or sets the overflow amount at which to no longer display an exact count of the numeric value.
        /// </summary>
        /// <value>
        /// An <see cref="Int32"/> value that specifies the overflow amount.
        /// If set to a zero or less, the behavior is disabled.
        /// The default is 99.
        /// </value>
        public int OverflowCount
        {
            get => this.GetValue(OverflowCountProperty);
            set => this.SetValue(OverflowCountProperty, value);
        }

        /// <summary>
        /// Gets or sets the surrounding format of a string that has an embedded <see cref="OverflowCount"/> value.
        /// </summary>
        /// <value>
        /// A <see cref="String"/> that specifies the surrounding format.
        /// The default is "{0}+".
        /// </value>
        public string OverflowStringFormat
        {
            get => this.GetValue(OverflowStringFormatProperty);
            set => this.SetValue(OverflowStringFormatProperty, value);
        }

        /// <summary>
        /// Gets the value of the StyleKey that is used to look up the theme style.
        /// </summary>
        protected override Type StyleKeyOverride => typeof(Badge);

        /// <summary>
        /// Returns the string representation of this instance.
        /// </summary>
        /// <returns>The string representation of this instance.</returns>
        public override string ToString() => $"{this.GetType().FullName}[Count='{Count}']";
    }
}
