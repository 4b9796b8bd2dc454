using System;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls
{
    /// <summary>
    /// Represents a group of <see cref="Avatar"/> controls.
    /// </summary>
    [TemplatePart("PART_OverflowPanel", typeof(Panel))]
    [TemplatePart("PART_OverflowButton", typeof(Button))]
    public class AvatarGroup : ItemsControl, IOverflowingItemsControl
    {
        #region Private Fields
        /// <summary>
        /// Backing field for IsOverflowed. Only the private IsOverflowed setter writes it, and that
        /// setter is called only from UpdateIsOverflowed.
        /// </summary>
        private bool isOverflowed;
        #endregion Private Fields

        #region Registrations

        /// <summary>
        /// Identifies the <see cref="IsOverflowed"/> avalonia property.
        /// </summary>
        public static readonly DirectProperty<AvatarGroup, bool> IsOverflowedProperty =
            AvaloniaProperty.RegisterDirect<AvatarGroup, bool>(
                nameof(IsOverflowed),
                o => o.IsOverflowed,
                unsetValue: false);

        /// <summary>
        /// Identifies the <see cref="ItemLength"/> avalonia property.
        /// </summary>
        public static readonly StyledProperty<double> ItemLengthProperty =
            AvaloniaProperty.Register<AvatarGroup, double>(
                nameof(ItemLength),
                defaultValue: 40d);

        /// <summary>
        /// Identifies the <see cref="MaxInlineCount"/> avalonia property.
        /// </summary>
        public static readonly StyledProperty<int> MaxInlineCountProperty =
            AvaloniaProperty.Register<AvatarGroup, int>(
                nameof(MaxInlineCount),
                defaultValue: Int32.MaxValue);

        /// <summary>
        /// Identifies the <see cref="Orientation"/> avalonia property.
        /// </summary>
        public static readonly StyledProperty<Orientation> OrientationProperty =
            AvaloniaProperty.Register<AvatarGroup, Orientation>(
                nameof(Orientation),
                defaultValue: Orientation.Horizontal);

        /// <summary>
        /// Identifies the <see cref="OverflowedItemCount"/> avalonia property.
        /// </summary>
        public static readonly StyledProperty<int> OverflowedItemCountProperty =
            OverflowingItemsControlPanelBase.OverflowedItemCountProperty.AddOwner<AvatarGroup>();

        /// <summary>
        /// Identifies the <see cref="OverflowKind"/> avalonia property.
        /// </summary>
        public static readonly StyledProperty<AvatarGroupOverflowKind> OverflowKindProperty =
            AvaloniaProperty.Register<AvatarGroup, AvatarGroupOverflowKind>(
                nameof(OverflowKind),
                defaultValue: AvatarGroupOverflowKind.Popup);

        /// <summary>
        /// Identifies the <see cref="OverflowOrientation"/> avalonia property.
        /// </summary>
        public static readonly StyledProperty<Orientation> OverflowOrientationProperty =
            AvaloniaProperty.Register<AvatarGroup, Orientation>(
                nameof(OverflowOrientation),
                defaultValue: Orientation.Horizontal);

        /// <summary>
        /// Identifies the <see cref="OverflowStringFormat"/> avalonia property.
        /// </summary>
        public static readonly StyledProperty<string> OverflowStringFormatProperty =
            AvaloniaProperty.Register<AvatarGroup, string>(
                nameof(OverflowStringFormat),
                defaultValue: "+{0}");

        /// <summary>
        /// Identifies the <see cref="OverlapPercentage"/> avalonia property.
        /// </summary>
        public static readonly StyledProperty<double> OverlapPercentageProperty =
            AvaloniaProperty.Register<AvatarGroup, double>(
                nameof(OverlapPercentage),
                defaultValue: 0.2);

        /// <summary>
        /// Initializes static members of the <see cref="AvatarGroup"/> class.
        /// </summary>
        static AvatarGroup()
        {
            // Subscribe to handlers
            ItemLengthProperty.Changed.AddClassHandler<AvatarGroup>((x, e) => x.OnItemLengthPropertyChanged(e));
            // Every property that changes how items lay out does nothing but invalidate measure;
            // the layout pass then recounts the overflow. OverflowOrientation and
            // OverflowStringFormat have no handler, so changing them never triggers a remeasure.
            MaxInlineCountProperty.Changed.AddClassHandler<AvatarGroup>((x, e) => x.OnMaxInlineCountPropertyChanged(e));
            OrientationProperty.Changed.AddClassHandler<AvatarGroup>((x, e) => x.OnOrientationPropertyChanged(e));
            // OverflowedItemCount is the same property as OverflowingItemsControlPanelBase's,
            // shared through AddOwner. When it changes, IsOverflowed is derived again, so the two
            // stay consistent.
            OverflowedItemCountProperty.Changed.AddClassHandler<AvatarGroup>((x, e) => x.OnOverflowedItemCountPropertyChanged(e));
            // Changing OverflowKind both remeasures and re-derives IsOverflowed. Switching to None
            // clears IsOverflowed at once, even before the next layout pass.
            OverflowKindProperty.Changed.AddClassHandler<AvatarGroup>((x, e) => x.OnOverflowKindPropertyChanged(e));
            OverlapPercentageProperty.Changed.AddClassHandler<AvatarGroup>((x, e) => x.OnOverlapPercentagePropertyChanged(e));
        }
        #endregion Registrations

        #region Explicit Interface Properties

        /// <summary>
        /// Gets a value indicating whether the underlying control logic can dynamically overflow its items into the <see cref="OverflowPanel" />.
        /// </summary>
        /// <returns>
        /// <see langword="true" /> if the underlying control logic can dynamically overflow its items; otherwise, <see langword="false" />.
        /// </returns>
        bool IOverflowingItemsControl.CanOverflow => CanOverflow;

        /// <summary>
        /// Gets the panel used to host the control's items.
        /// </summary>
        /// <value>The panel used to host the control's items.</value>
        Panel IOverflowingItemsControl.ItemsHostPanel => ItemsPanelRoot;

        /// <summary>
        /// Gets the panel, if any, used to host overflowed items (if <see cref="IOverflowingItemsControl.CanOverflow" /> is <see langword="true" />).
        /// </summary>
        Panel IOverflowingItemsControl.OverflowPanel => OverflowPanel;
        #endregion Explicit Interface Properties

        #region Private Properties

        /// <summary>
        /// Gets a value indicating whether overflow is allowed.
        /// </summary>
        /// <value>
        /// <see langword="true" /> if overflow is allowed; otherwise, <see langword="false" />.
        /// </value>
        private bool CanOverflow => (OverflowKind != AvatarGroupOverflowKind.None);

        /// <summary>
        /// Gets or sets the panel used for the overflow content.
        /// </summary>
        /// <value>
        /// The panel used for the overflow content.
        /// </value>
        private Panel? OverflowPanel
        {
            // Stays null until OnApplyTemplate runs, so callers must handle a missing overflow
            // panel.
            get => overflowPanel;
            set => overflowPanel = value;
        }

        /// <summary>
        /// Handles when the overflow mode changes.
        /// </summary>
        private void _handleOverflowKindChanged()
        {
            // Invalidating measure only queues a layout pass, so the next call still sees the old
            // OverflowedItemCount. When the pass later changes the count,
            // OnOverflowedItemCountPropertyChanged runs and corrects IsOverflowed.
            this.UpdateOverflowCondition();
            this.UpdateIsOverflowed();
        }
        #endregion Private Properties

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="AvatarGroup"/> has items overflowed.
        /// </summary>
        public bool IsOverflowed
        {
            get => this.isOverflowed;
            // SetAndRaise raises a change notification only when the value differs. Setting the
            // same value again is therefore silent.
            private set => this.SetAndRaise(AvatarGroup.IsOverflowedProperty, ref this.isOverflowed, value);
        }

        /// <summary>
        /// Gets or sets the item length.
        /// </summary>
        /// <remarks>
        /// <para>The value of the <see cref="ItemLength"/> property will not be used if the corresponding <see cref="Avatar.Width"/> and <see cref="Avatar.Height"/> properties are set.</para>
        /// <para>To specify different lengths for each item, set the <see cref="Avatar.Width"/> and  <see cref="Avatar.Height"/> properties of each item.</para>
        /// </remarks>
        public double ItemLength
        {
            get => this.GetValue<double>(AvatarGroup.ItemLengthProperty);
            set => this.SetValue(AvatarGroup.ItemLengthProperty, value);
        }

        /// <summary>
        /// Gets or sets the maximum number of avatars to display inline when overlapping.
        /// </summary>
        public int MaxInlineCount
        {
            get => this.GetValue<int>(AvatarGroup.MaxInlineCountProperty);
            set => this.SetValue(AvatarGroup.MaxInlineCountProperty, value);
        }

        /// <inheritdoc />
        protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey)
            => NeedsContainer<Avatar>(item, out recycleKey);

        /// <inheritdoc />
        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);
            // Get requires the template to contain PART_OverflowPanel and throws if it is missing;
            // it also requires the part to be a Panel.
            this.OverflowPanel = e.NameScope.Get<Panel>("PART_OverflowPanel");
        }

        /// <inheritdoc />
        protected override AutomationPeer OnCreateAutomationPeer()
            => new AvatarGroupAutomationPeer(this);

        /// <summary>
        /// Gets or sets the panel orientation.
        /// </summary>
        public Orientation Orientation
        {
            get => this.GetValue<Orientation>(AvatarGroup.OrientationProperty);
            set => this.SetValue(AvatarGroup.OrientationProperty, value);
        }

        /// <summary>
        /// Gets a value indicating the number of items that have been overflowed.
        /// </summary>
        public int OverflowedItemCount
        {
            // The setter is private. Outside code can only read the count, or change it through
            // the shared property.
            get => this.GetValue<int>(AvatarGroup.OverflowedItemCountProperty);
            private set => this.SetValue(AvatarGroup.OverflowedItemCountProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating how the content should be overflowed.
        /// </summary>
        public AvatarGroupOverflowKind OverflowKind
        {
            get => this.GetValue<AvatarGroupOverflowKind>(AvatarGroup.OverflowKindProperty);
            set => this.SetValue(AvatarGroup.OverflowKindProperty, value);
        }

        /// <summary>
        /// Gets or sets the overflow popup orientation.
        /// </summary>
        /// <value>The overflow popup orientation.</value>
        public Orientation OverflowOrientation
        {
            get => this.GetValue<Orientation>(AvatarGroup.OverflowOrientationProperty);
            set => this.SetValue(AvatarGroup.OverflowOrientationProperty, value);
        }

        /// <summary>
        /// Gets or sets the string format to use in the overflow button.
        /// </summary>
        public string OverflowStringFormat
        {
            // The value is a composite format string. With the default "+{0}", formatting the
            // number 3 gives "+3".
            get => this.GetValue<string>(AvatarGroup.OverflowStringFormatProperty);
            set => this.SetValue(AvatarGroup.OverflowStringFormatProperty, value);
        }

        /// <summary>
        /// Gets or sets the percentage of overlap between item lengths.
        /// </summary>
        /// <value>The percentage, as double, of overlap between item lengths expressed from 0.0 to 1.0.</value>
        public double OverlapPercentage
        {
            get => this.GetValue<double>(AvatarGroup.OverlapPercentageProperty);
            set => this.SetValue(AvatarGroup.OverlapPercentageProperty, value);
        }

        /// <inheritdoc />
        protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
        {
            if (container is Avatar avatar)
            {
                // Width and Height are both bound one-way to ItemLength, so a generated item is
                // square. For example, the default ItemLength of 40 gives 40 by 40.
                avatar.BindToProperty(Layoutable.WidthProperty, this, ItemLengthProperty, BindingMode.OneWay);
                avatar.BindToProperty(Layoutable.HeightProperty, this, ItemLengthProperty, BindingMode.OneWay);
            }
            // The sizes are bound before the base preparation runs.
            base.PrepareContainerForItemOverride(container, item, index);
        }
        #endregion Public Properties

        #region Protected Methods

        /// <inheritdoc />
        protected override void ClearContainerForItemOverride(Control container)
        {
            if (container is Avatar avatar)
            {
                // Clearing Width and Height undoes the sizing applied in
                // PrepareContainerForItemOverride. Without this, a reused container would keep the
                // old sizes.
                avatar.ClearValue(Layoutable.WidthProperty);
                avatar.ClearValue(Layoutable.HeightProperty);
            }
            base.ClearContainerForItemOverride(container);
        }

        /// <inheritdoc />
        protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey)
            => new Avatar();
        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Backing field for OverflowPanel, assigned only in OnApplyTemplate.
        /// </summary>
        private Panel? overflowPanel;

        /// <summary>
        /// Recalculates and updates the overflow condition.
        /// </summary>
        private void UpdateOverflowCondition()
        {
            // The items host panel takes precedence. The overflow panel is invalidated only when
            // ItemsPanelRoot does not exist yet. If neither exists, nothing happens, and the first
            // layout measures anyway.
            if (ItemsPanelRoot is not null)
                ItemsPanelRoot.InvalidateMeasure();
            else if (OverflowPanel is not null)
                OverflowPanel.InvalidateMeasure();
        }

        /// <summary>
        /// Updates the <see cref="IsOverflowed"/> property from the overflow state.
        /// </summary>
        private void UpdateIsOverflowed()
            => this.IsOverflowed = (this.CanOverflow && this.OverflowedItemCount > 0);

        /// <summary>
        /// Called when the overflow kind property changes.
        /// </summary>
        /// <param name="e">An instance of <see cref="AvaloniaPropertyChangedEventArgs" /> that contains the event data.</param>
        private void OnOverflowKindPropertyChanged(AvaloniaPropertyChangedEventArgs e)
            => this._handleOverflowKindChanged();

        /// <summary>
        /// Called when the item length property changes.
        /// </summary>
        /// <param name="e">An instance of <see cref="AvaloniaPropertyChangedEventArgs" /> that contains the event data.</param>
        private void OnItemLengthPropertyChanged(AvaloniaPropertyChangedEventArgs e)
            => this.UpdateOverflowCondition();

        /// <summary>
        /// Called when the max inline count changes.
        /// </summary>
        /// <param name="e">An instance of <see cref="AvaloniaPropertyChangedEventArgs" /> that contains the event data.</param>
        private void OnMaxInlineCountPropertyChanged(AvaloniaPropertyChangedEventArgs e)
            => this.UpdateOverflowCondition();

        /// <summary>
        /// Called when the orientation property changes.
        /// </summary>
        /// <param name="e">An instance of <see cref="AvaloniaPropertyChangedEventArgs" /> that contains the event data.</param>
        private void OnOrientationPropertyChanged(AvaloniaPropertyChangedEventArgs e)
            => this.UpdateOverflowCondition();

        /// <summary>
        /// Called when the overflowed item count property changes.
        /// </summary>
        /// <param name="e">An instance of <see cref="AvaloniaPropertyChangedEventArgs" /> that contains the event data.</param>
        private void OnOverflowedItemCountPropertyChanged(AvaloniaPropertyChangedEventArgs e)
            => this.UpdateIsOverflowed();

        /// <summary>
        /// Called when the overlap percentage changes.
        /// </summary>
        /// <param name="e">An instance of <see cref="AvaloniaPropertyChangedEventArgs" /> that contains the event data.</param>
        private void OnOverlapPercentagePropertyChanged(AvaloniaPropertyChangedEventArgs e)
            => this.UpdateOverflowCondition();
        #endregion Private Methods
    }
}
