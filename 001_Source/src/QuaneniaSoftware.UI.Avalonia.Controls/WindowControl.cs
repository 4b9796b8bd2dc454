using System;
using System.Threading.Tasks;
using System.Windows.Input;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.Properties.Fundamentals;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Metadata;
using Avalonia.Styling;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
///     Represents a window control.
/// </summary>
[TemplatePart("PART_TitleBar", typeof(ChromedTitleBar))]
[PseudoClasses(":active")]
[PseudoClasses(":maximized", ":minimized", ":normal")]
public class WindowControl : ContentControl
{
    #region Private Fields

    /// <summary>
    /// Holds the popup that currently keeps the window active through focus, or null when there is
    /// none.
    /// </summary>
    private Popup? popup;
    private IPointer? pointer;
    private Point startCursorPoint;
    private Point startTopLeft;
    private Size startSize;
    private ChromedTitleBar titleBar;
    private DelegateCommand<object>? closeCommand;
    /// <summary>
    /// None whenever no resize drag is in progress.
    /// </summary>
    private ResizeOperation resizeOperation = ResizeOperation.None;
    private readonly WindowControlTemplateSettings templateSettings = new WindowControlTemplateSettings();

    #endregion

    #region Public Properties

    /// <summary>
    ///     Identifies the <see cref="CanClose" /> styled property.
    /// </summary>
    public static readonly StyledProperty<bool> CanCloseProperty =
        AvaloniaProperty.Register<WindowControl, bool>(nameof(CanClose), defaultValue: true);

    /// <summary>
    ///     Identifies the <see cref="CanResize" /> styled property.
    /// </summary>
    public static readonly StyledProperty<bool> CanResizeProperty =
        AvaloniaProperty.Register<WindowControl, bool>(nameof(CanResize), defaultValue: true);

    /// <summary>
    ///     Identifies the <see cref="CloseCommand" /> direct property.
    /// </summary>
    public static readonly DirectProperty<WindowControl, ICommand> CloseCommandProperty =
        AvaloniaProperty.RegisterDirect<WindowControl, ICommand>(nameof(CloseCommand), wnd => wnd.CloseCommand);

    /// <summary>
    ///     Identifies the <see cref="Elevation" /> styled property.
    /// </summary>
    public static readonly StyledProperty<int> ElevationProperty = ShadowChrome.ElevationProperty.AddOwner<WindowControl>(new StyledPropertyMetadata<int>(8));

    /// <summary>
    ///     Identifies the <see cref="HasTitleBar" /> styled property.
    /// </summary>
    public static readonly StyledProperty<bool> HasTitleBarProperty =
        AvaloniaProperty.Register<WindowControl, bool>(nameof(HasTitleBar), defaultValue: true);

    /// <summary>
    ///     Identifies the <see cref="Icon" /> styled property.
    /// </summary>
    public static readonly StyledProperty<object> IconProperty =
        AvaloniaProperty.Register<WindowControl, object>(nameof(Icon));

    /// <summary>
    ///     Identifies the <see cref="IconTemplate" /> styled property.
    /// </summary>
    public static readonly StyledProperty<IDataTemplate> IconTemplateProperty =
        AvaloniaProperty.Register<WindowControl, IDataTemplate>(nameof(IconTemplate));

    /// <summary>
    ///     Identifies the <see cref="InnerBorderBrush" /> styled property.
    /// </summary>
    public static readonly StyledProperty<IBrush> InnerBorderBrushProperty =
        AvaloniaProperty.Register<WindowControl, IBrush>(nameof(InnerBorderBrush));

    /// <summary>
    ///     Identifies the <see cref="IsActive" /> styled property.
    /// </summary>
    public static readonly StyledProperty<bool> IsActiveProperty =
        ThemeProperties.IsActiveProperty.AddOwner<WindowControl>();

    /// <summary>
    ///     Identifies the <see cref="IsCloseButtonAllowed" /> styled property.
    /// </summary>
    public static readonly StyledProperty<bool> IsCloseButtonAllowedProperty =
        AvaloniaProperty.Register<WindowControl, bool>(nameof(IsCloseButtonAllowed), defaultValue: true);

    /// <summary>
    ///     Identifies the <see cref="IsIconVisible" /> styled property.
    /// </summary>
    public static readonly StyledProperty<bool?> IsIconVisibleProperty =
        AvaloniaProperty.Register<WindowControl, bool?>(nameof(IsIconVisible));

    /// <summary>
    ///     Identifies the <see cref="IsMaximizeButtonAllowed" /> styled property.
    /// </summary>
    public static readonly StyledProperty<bool> IsMaximizeButtonAllowedProperty =
        AvaloniaProperty.Register<WindowControl, bool>(nameof(IsMaximizeButtonAllowed), defaultValue: true);

    /// <summary>
    ///     Identifies the <see cref="IsMaximizedFrameVisible" /> styled property.
    /// </summary>
    public static readonly StyledProperty<bool> IsMaximizedFrameVisibleProperty =
        AvaloniaProperty.Register<WindowControl, bool>(nameof(IsMaximizedFrameVisible), defaultValue: true);

    /// <summary>
    ///     Identifies the <see cref="IsMinimizeButtonAllowed" /> styled property.
    /// </summary>
    public static readonly StyledProperty<bool> IsMinimizeButtonAllowedProperty =
        AvaloniaProperty.Register<WindowControl, bool>(nameof(IsMinimizeButtonAllowed), defaultValue: true);

    /// <summary>
    ///     Identifies the <see cref="IsRestoreButtonAllowed" /> styled property.
    /// </summary>
    public static readonly StyledProperty<bool> IsRestoreButtonAllowedProperty =
        AvaloniaProperty.Register<WindowControl, bool>(nameof(IsRestoreButtonAllowed), defaultValue: true);

    /// <summary>
    ///     Identifies the <see cref="IsShadowEnabled" /> styled property.
    /// </summary>
    public static readonly StyledProperty<bool> IsShadowEnabledProperty = ShadowChrome.IsShadowEnabledProperty.AddOwner<WindowControl>();

    /// <summary>
    ///     Identifies the <see cref="Left" /> styled property.
    /// </summary>
    public static readonly StyledProperty<double> LeftProperty =
        AvaloniaProperty.Register<WindowControl, double>(nameof(Left));

    /// <summary>
    ///     Identifies the <see cref="MaximizeCommand" /> direct property.
    /// </summary>
    public static readonly DirectProperty<WindowControl, ICommand> MaximizeCommandProperty =
        AvaloniaProperty.RegisterDirect<WindowControl, ICommand>(nameof(MaximizeCommand), wnd => wnd.MaximizeCommand);

    /// <summary>
    ///     Identifies the <see cref="MinimizeCommand" /> direct property.
    /// </summary>
    public static readonly DirectProperty<WindowControl, ICommand> MinimizeCommandProperty =
        AvaloniaProperty.RegisterDirect<WindowControl, ICommand>(nameof(MinimizeCommand), wnd => wnd.MinimizeCommand);

    /// <summary>
    ///     Identifies the <see cref="RestoreCommand" /> direct property.
    /// </summary>
    public static readonly DirectProperty<WindowControl, ICommand> RestoreCommandProperty =
        AvaloniaProperty.RegisterDirect<WindowControl, ICommand>(nameof(RestoreCommand), wnd => wnd.RestoreCommand);

    /// <summary>
    ///     Identifies the <see cref="RestoredBounds" /> styled property.
    /// </summary>
    public static readonly StyledProperty<Rect> RestoredBoundsProperty =
        AvaloniaProperty.Register<WindowControl, Rect>(nameof(RestoredBounds), new Rect(0, 0, 300, 200));

    /// <summary>
    ///     Identifies the <see cref="ShadowColor" /> styled property.
    /// </summary>
    public static readonly StyledProperty<Color> ShadowColorProperty = ShadowChrome.ShadowColorProperty.AddOwner<WindowControl>();

    /// <summary>
    ///     Identifies the <see cref="ShadowOpacity" /> styled property.
    /// </summary>
    public static readonly StyledProperty<double> ShadowOpacityProperty = ShadowChrome.ShadowOpacityProperty.AddOwner<WindowControl>();

    /// <summary>
    ///     Identifies the <see cref="TitleBarTheme" /> styled property.
    /// </summary>
    public static readonly StyledProperty<ControlTheme> TitleBarThemeProperty =
        AvaloniaProperty.Register<WindowControl, ControlTheme>(nameof(TitleBarTheme));

    /// <summary>
    ///     Identifies the <see cref="Title" /> styled property.
    /// </summary>
    public static readonly StyledProperty<string> TitleProperty =
        AvaloniaProperty.Register<WindowControl, string>(nameof(Title));

    /// <summary>
    ///     Identifies the <see cref="Top" /> styled property.
    /// </summary>
    public static readonly StyledProperty<double> TopProperty =
        AvaloniaProperty.Register<WindowControl, double>(nameof(Top));

    /// <summary>
    ///     Identifies the <see cref="WindowState" /> styled property.
    /// </summary>
    public static readonly StyledProperty<WindowState> WindowStateProperty =
        AvaloniaProperty.Register<WindowControl, WindowState>(nameof(WindowState));

    #endregion

    #region Protected Properties

    /// <summary>
    ///     Gets a value indicating whether the window state bounds change logic is handled externally instead of in the window
    ///     itself.
    /// </summary>
    /// <returns>
    ///     <see langword="true"/> if external logic is handling window state bounds change logic; otherwise,
    ///     <see langword="false"/>.
    /// </returns>
    protected virtual bool AreWindowStateBoundsChangedWithExternalLogic => false;

    /// <summary>
    ///     Gets or sets an object source used to generate the icon of the control.
    /// </summary>
    [DependsOn(nameof(IconTemplate))]
    public object Icon
    {
        get => GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    /// <summary>
    ///     Gets or sets a data template used to display the <see cref="Icon" /> content.
    /// </summary>
    /// <returns>
    ///     The template used to display the icon of the control.
    /// </returns>
    public IDataTemplate IconTemplate
    {
        get => GetValue(IconTemplateProperty);
        set => SetValue(IconTemplateProperty, value);
    }

    /// <summary>
    ///     Gets or sets the inner border brush.
    /// </summary>
    public IBrush InnerBorderBrush
    {
        get => GetValue(InnerBorderBrushProperty);
        set => SetValue(InnerBorderBrushProperty, value);
    }

    /// <summary>
    ///     Gets or sets the drop shadow color.
    /// </summary>
    public Color ShadowColor
    {
        get => GetValue(ShadowColorProperty);
        set => SetValue(ShadowColorProperty, value);
    }

    /// <summary>
    ///     Gets or sets the drop shadow opacity.
    /// </summary>
    public double ShadowOpacity
    {
        get => GetValue(ShadowOpacityProperty);
        set => SetValue(ShadowOpacityProperty, value);
    }

    #endregion

    #region Private Properties

    private bool IsDragMoving { get; set; }

    private bool IsDragResizing { get; set; }

    private ChromedTitleBar TitleBar
    {
        get => titleBar;
        set
        {
            // Handlers are removed from the old title bar before being added to the new one. A
            // template applied again therefore never leaves duplicate subscriptions or a stale
            // binding on the old part.
            if (titleBar != value)
            {
                if (titleBar is not null)
                {
                    titleBar.DoubleTapped -= OnTitleBarDoubleTappedHandler;
                    titleBar.MenuOpening -= OnTitleBarMenuOpeningProxyHandler;
                    titleBar.PointerPressed -= OnTitleBarPointerPressedHandler;
                    titleBar.ClearValue(ChromedTitleBar.CloseCommandProperty);
                }

                titleBar = value;
                if (titleBar is not null)
                {
                    titleBar.DoubleTapped += OnTitleBarDoubleTappedHandler;
                    titleBar.MenuOpening += OnTitleBarMenuOpeningProxyHandler;
                    titleBar.PointerPressed += OnTitleBarPointerPressedHandler;
                    // The title bar's CloseCommand follows this window's CloseCommand, so its
                    // close button obeys CanClose.
                    titleBar.BindToProperty(ChromedTitleBar.CloseCommandProperty, this, CloseCommandProperty, BindingMode.OneWay);
                }
            }
        }
    }

    /// <summary>
    ///     Gets or sets the width of the control in its minimized state.
    /// </summary>
    public static double MinimizedWidth { get; set; } = 200;

    #endregion

    #region Public Events

    /// <summary>
    ///     Occurs whenever the window is activated.
    /// </summary>
    public event EventHandler<RoutedEventArgs>? Activated
    {
        add => AddHandler(ActivatedEvent, value);
        remove => RemoveHandler(ActivatedEvent, value);
    }

    /// <summary>
    ///     Occurs after the window has been closed.
    /// </summary>
    public event EventHandler<RoutedEventArgs>? Closed
    {
        add => AddHandler(ClosedEvent, value);
        remove => RemoveHandler(ClosedEvent, value);
    }

    /// <summary>
    ///     Occurs when the window is closing.
    /// </summary>
    public event EventHandler<CancelRoutedEventArgs>? Closing
    {
        add => AddHandler(ClosingEvent, value);
        remove => RemoveHandler(ClosingEvent, value);
    }

    /// <summary>
    ///     Occurs whenever the window is deactivated.
    /// </summary>
    public event EventHandler<RoutedEventArgs>? Deactivated
    {
        add => AddHandler(DeactivatedEvent, value);
        remove => RemoveHandler(DeactivatedEvent, value);
    }

    /// <summary>
    ///     Occurs after the user has moved the window.
    /// </summary>
    public event EventHandler<RoutedEventArgs>? DragMoved
    {
        add => AddHandler(DragMovedEvent, value);
        remove => RemoveHandler(DragMovedEvent, value);
    }

    /// <summary>
    ///     Occurs when the user starts moving the window.
    /// </summary>
    public event EventHandler<CancelRoutedEventArgs>? DragMoving
    {
        add => AddHandler(DragMovingEvent, value);
        remove => RemoveHandler(DragMovingEvent, value);
    }

    /// <summary>
    ///     Occurs after the user has resized the window.
    /// </summary>
    public event EventHandler<RoutedEventArgs>? DragResized
    {
        add => AddHandler(DragResizedEvent, value);
        remove => RemoveHandler(DragResizedEvent, value);
    }

    /// <summary>
    ///     Occurs when the user starts resizing the window.
    /// </summary>
    public event EventHandler<CancelRoutedEventArgs>? DragResizing
    {
        add => AddHandler(DragResizingEvent, value);
        remove => RemoveHandler(DragResizingEvent, value);
    }

    /// <summary>
    ///     Occurs whenever the window moves.
    /// </summary>
    public event EventHandler<RoutedEventArgs>? LocationChanged
    {
        add => AddHandler(LocationChangedEvent, value);
        remove => RemoveHandler(LocationChangedEvent, value);
    }

    /// <summary>
    ///     Occurs while the window is opening.
    /// </summary>
    public event EventHandler<RoutedEventArgs>? Opened
    {
        add => AddHandler(OpenedEvent, value);
        remove => RemoveHandler(OpenedEvent, value);
    }

    /// <summary>
    ///     Occurs when the state of the window changes (normal, minimized, or maximized).
    /// </summary>
    public event EventHandler<RoutedEventArgs>? StateChanged
    {
        add => AddHandler(StateChangedEvent, value);
        remove => RemoveHandler(StateChangedEvent, value);
    }

    /// <summary>
    ///     Occurs after the title bar has been double tapped.
    /// </summary>
    public event EventHandler<RoutedEventArgs>? TitleBarDoubleTapped
    {
        add => AddHandler(TitleBarDoubleTappedEvent, value);
        remove => RemoveHandler(TitleBarDoubleTappedEvent, value);
    }

    /// <summary>
    ///     Occurs while the title bar is opening a menu.
    /// </summary>
    public event EventHandler<MenuEventArgs>? TitleBarMenuOpening
    {
        add => AddHandler(TitleBarMenuOpeningEvent, value);
        remove => RemoveHandler(TitleBarMenuOpeningEvent, value);
    }

    #endregion

    #region Public Routed Events

    /// <summary>
    ///     Identifies the <see cref="Activated" /> event.
    /// </summary>
    public static readonly RoutedEvent<RoutedEventArgs> ActivatedEvent = RoutedEvent.Register<WindowControl, RoutedEventArgs>(nameof(Activated), RoutingStrategies.Bubble);

    /// <summary>
    ///     Identifies the <see cref="Closed" /> event.
    /// </summary>
    public static readonly RoutedEvent<RoutedEventArgs> ClosedEvent = RoutedEvent.Register<WindowControl, RoutedEventArgs>(nameof(Closed), RoutingStrategies.Bubble);

    /// <summary>
    ///     Identifies the <see cref="Closing" /> event.
    /// </summary>
    public static readonly RoutedEvent<CancelRoutedEventArgs> ClosingEvent =
        RoutedEvent.Register<WindowControl, CancelRoutedEventArgs>(nameof(Closing), RoutingStrategies.Bubble);

    /// <summary>
    ///     Identifies the <see cref="Deactivated" /> event.
    /// </summary>
    public static readonly RoutedEvent<RoutedEventArgs> DeactivatedEvent = RoutedEvent.Register<WindowControl, RoutedEventArgs>(nameof(Deactivated), RoutingStrategies.Bubble);

    /// <summary>
    ///     Identifies the <see cref="DragMoved" /> event.
    /// </summary>
    public static readonly RoutedEvent<RoutedEventArgs> DragMovedEvent = RoutedEvent.Register<WindowControl, RoutedEventArgs>(nameof(DragMoved), RoutingStrategies.Bubble);

    /// <summary>
    ///     Identifies the <see cref="DragMoving" /> event.
    /// </summary>
    public static readonly RoutedEvent<CancelRoutedEventArgs> DragMovingEvent =
        RoutedEvent.Register<WindowControl, CancelRoutedEventArgs>(nameof(DragMoving), RoutingStrategies.Bubble);

    /// <summary>
    ///     Identifies the <see cref="DragResized" /> event.
    /// </summary>
    public static readonly RoutedEvent<RoutedEventArgs> DragResizedEvent = RoutedEvent.Register<WindowControl, RoutedEventArgs>(nameof(DragResized), RoutingStrategies.Bubble);

    /// <summary>
    ///     Identifies the <see cref="DragResizing" /> event.
    /// </summary>
    public static readonly RoutedEvent<CancelRoutedEventArgs> DragResizingEvent =
        RoutedEvent.Register<WindowControl, CancelRoutedEventArgs>(nameof(DragResizing), RoutingStrategies.Bubble);

    /// <summary>
    ///     Identifies the <see cref="LocationChanged" /> event.
    /// </summary>
    public static readonly RoutedEvent<RoutedEventArgs> LocationChangedEvent =
        RoutedEvent.Register<WindowControl, RoutedEventArgs>(nameof(LocationChanged), RoutingStrategies.Bubble);

    /// <summary>
    ///     Identifies the <see cref="Opened" /> event.
    /// </summary>
    public static readonly RoutedEvent<RoutedEventArgs> OpenedEvent =
        RoutedEvent.Register<WindowControl, RoutedEventArgs>(nameof(Opened), RoutingStrategies.Bubble);

    /// <summary>
    ///     Identifies the <see cref="StateChanged" /> event.
    /// </summary>
    public static readonly RoutedEvent<RoutedEventArgs> StateChangedEvent =
        RoutedEvent.Register<WindowControl, RoutedEventArgs>(nameof(StateChanged), RoutingStrategies.Bubble);

    /// <summary>
    ///     Identifies the <see cref="TitleBarDoubleTapped" /> event.
    /// </summary>
    public static readonly RoutedEvent<RoutedEventArgs> TitleBarDoubleTappedEvent =
        RoutedEvent.Register<WindowControl, RoutedEventArgs>(nameof(TitleBarDoubleTapped), RoutingStrategies.Bubble);

    /// <summary>
    ///     Identifies the <see cref="TitleBarMenuOpening" /> event.
    /// </summary>
    public static readonly RoutedEvent<MenuEventArgs> TitleBarMenuOpeningEvent =
        RoutedEvent.Register<WindowControl, MenuEventArgs>(nameof(TitleBarMenuOpening), RoutingStrategies.Bubble);

    #endregion

    #region Private Constructors

    /// <summary>
    ///     Initializes static members of the <see cref="WindowControl" /> class.
    /// </summary>
    static WindowControl()
    {
        BorderThicknessProperty.Changed.AddClassHandler<WindowControl>((wnd, _) => wnd.UpdateInnerCornerRadius());
        // The close command caches CanClose through CanExecute, so a CanClose change must raise
        // CanExecuteChanged for bound buttons to update.
        CanCloseProperty.Changed.AddClassHandler<WindowControl>((wnd, _) => wnd.RaiseCanExecuteChangedCloseCommand());
        CornerRadiusProperty.Changed.AddClassHandler<WindowControl>((wnd, _) => wnd.UpdateInnerCornerRadius());
        IsActiveProperty.Changed.AddClassHandler<WindowControl>((wnd, _) => wnd.OnIsActiveChanged());
        // Left and Top each raise LocationChanged, so a change to both, for example through
        // LayoutBounds, raises the event twice.
        LeftProperty.Changed.AddClassHandler<WindowControl>((wnd, _) => wnd.OnLocationChangedCore());
        // A new RestoredBounds is applied immediately while the window is in the Normal state.
        RestoredBoundsProperty.Changed.AddClassHandler<WindowControl>((wnd, _) => wnd.UpdateWindowStateBounds());
        TopProperty.Changed.AddClassHandler<WindowControl>((wnd, _) => wnd.OnLocationChangedCore());
        WindowStateProperty.Changed.AddClassHandler<WindowControl>((wnd, e) => wnd.OnWindowStateChanged(e));
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="WindowControl" /> class.
    /// </summary>
    public WindowControl()
    {
        AssemblyInfo.Instance.ValidateLicense(this);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Keeps the window active while keyboard focus is in an open Popup in this window's logical
    /// tree. The popup is stored and its Closed event is subscribed so activity is checked again
    /// when it closes. Returns false when focus is elsewhere or the focus query is cancelled.
    /// </summary>
    private async Task<bool> ShowAsPopupInternalAsync()
    {
        try
        {
            var focusableElement = await TopLevel.GetTopLevel(this)!.GetFocusedElementAsync() as ILogical;
            // The popup must be open and a logical descendant of this window. Focus in a popup
            // owned by some other control deactivates the window.
            if (focusableElement is not null && focusableElement.FindLogicalAncestorOfType<Popup>() is { } popup && popup.IsOpen && this.IsLogicalAncestorOf(popup))
            {
                this.popup = popup;
                this.popup.Closed += OnPopupClosed;
                return true;
            }
        }
        catch (TaskCanceledException)
        {
        }

        return false;
    }

    private Point GetCursorPointInParent(PointerEventArgs sourceEventArgs, bool isResizing)
    {
        if (sourceEventArgs is null)
            throw new ArgumentNullException(nameof(sourceEventArgs));

        var parent = GetParentElementForRelativePointerLocation();
        // With no Panel ancestor the method returns (0,0) for both the start and the current
        // point. The offsets are then zero and a drag leaves the window where it is.
        if (parent is null)
            return default;

        var point = sourceEventArgs.GetPosition(parent);
        // The bounds start at the origin because GetPosition already returns coordinates relative
        // to the parent.
        var parentBounds = new Rect(default(Point), parent.Bounds.Size);

        // Exclude the scroll bar area from the region the pointer is kept within
        if (parent is ScrollViewer scrollViewer)
        {
            // Resizing always reserves a fixed 3 units. Moving reserves the theme's scroll bar
            // thickness, or nothing when that resource is missing or is not a double. For example,
            // an 800x600 ScrollViewer with both scroll bars enabled gives resize bounds of
            // 797x597.
            var scrollBarSize = 3.0;
            if (!isResizing)
            {
                scrollBarSize = 0.0;
                if (this.TryFindResource(ThemeResourceKind.ScrollBarThickness.ToResourceKey(), out var resource) && resource is double resourceSize)
                    scrollBarSize = resourceSize;
            }

            if (scrollViewer.HorizontalScrollBarVisibility != ScrollBarVisibility.Disabled)
                parentBounds = parentBounds.WithWidth(parentBounds.Width - scrollBarSize);
            if (scrollViewer.VerticalScrollBarVisibility != ScrollBarVisibility.Disabled)
                parentBounds = parentBounds.WithHeight(parentBounds.Height - scrollBarSize);
        }

        // Keeps the pointer inside the parent so the window cannot be dragged or resized past its
        // edges. Right and bottom are half-open, so a point on or beyond them is clamped to Right
        // - 1 or Bottom - 1. For example, in an 800-wide parent, an X of 900 becomes 799.
        if (point.X >= parentBounds.Right)
            point = point.WithX(parentBounds.Right - 1);
        if (point.X < parentBounds.Left)
            point = point.WithX(parentBounds.Left);
        if (point.Y >= parentBounds.Bottom)
            point = point.WithY(parentBounds.Bottom - 1);
        if (point.Y < parentBounds.Top)
            point = point.WithY(parentBounds.Top);

        return point;
    }

    /// <summary>
    ///     Activates the window, bringing it to the front and focusing it.
    /// </summary>
    /// <returns>
    ///     <see langword="true"/> if the window was activated; otherwise, <see langword="false"/>.
    /// </returns>
    public virtual bool Activate()
    {
        var focusableElement = this.GetFirstFocusableVisualDescendant() ?? this;
        // Focus() can return false when focus is already inside the window. Focus within the
        // window then still counts as activated.
        if (focusableElement.Focus())
            return true;
        return focusableElement.IsKeyboardFocusWithin;
    }

    /// <summary>
    ///     Gets or sets a value indicating whether the window can be closed by the user.
    /// </summary>
    /// <returns>
    ///     <c>true</c> if the window can be closed by the user; otherwise, <c>false</c>.
    /// </returns>
    public bool CanClose
    {
        get => GetValue(CanCloseProperty);
        set => SetValue(CanCloseProperty, value);
    }

    /// <summary>
    ///     Gets or sets a value indicating whether the window can be resized by the user.
    /// </summary>
    /// <returns>
    ///     <c>true</c> if the window can be resized by the user; otherwise, <c>false</c>.
    /// </returns>
    public bool CanResize
    {
        get => GetValue(CanResizeProperty);
        set => SetValue(CanResizeProperty, value);
    }

    /// <summary>
    ///     Closes the window.
    /// </summary>
    public void Close()
    {
        // A hidden window is never closed again, so Closing and Closed are raised at most once per
        // Show.
        if (!IsVisible)
            return;

        // The Closing override and its handlers can cancel. In that case the window stays visible
        // and Closed is not raised.
        if (!OnClosingCore())
        {
            IsVisible = false;
            OnClosedCore();
        }
    }

    /// <summary>
    ///     Gets the command that closes the window.
    /// </summary>
    public ICommand CloseCommand => closeCommand ??= new DelegateCommand<object>(CloseViaCloseCommand, CanExecuteCloseCommand);

    /// <summary>
    ///     Starts to drag (move) the window when the pointer is pressed.
    /// </summary>
    /// <param name="e">The <see cref="PointerPressedEventArgs" />.</param>
    public void DragMove(PointerPressedEventArgs e) => StartDragMove(e);

    private void RaiseCanExecuteChangedCloseCommand() => closeCommand?.RaiseCanExecuteChanged();

    private void OnActivatedCore()
    {
        // Raise the normal event and call the override
        var args = new RoutedEventArgs { RoutedEvent = ActivatedEvent, Source = this };
        OnActivated(args);
        RaiseEvent(args);
    }

    private void OnClosedCore()
    {
        // Raise the normal event and call the override
        var args = new RoutedEventArgs { RoutedEvent = ClosedEvent, Source = this };
        OnClosed(args);
        RaiseEvent(args);
    }

    private bool OnClosingCore()
    {
        // Raise the normal event and call the override
        var args = new CancelRoutedEventArgs { RoutedEvent = ClosingEvent, Source = this };
        // The virtual override runs before routed handlers, so handlers see, and can overturn, a
        // cancel set by a subclass. The same order holds for the other Core methods.
        OnClosing(args);
        RaiseEvent(args);
        return args.Cancel;
    }

    private void OnDeactivatedCore()
    {
        // Raise the normal event and call the override
        var args = new RoutedEventArgs { RoutedEvent = DeactivatedEvent, Source = this };
        OnDeactivated(args);
        RaiseEvent(args);
    }

    private void OnDragMovedCore()
    {
        // Raise the normal event and call the override
        var args = new RoutedEventArgs { RoutedEvent = DragMovedEvent, Source = this };
        OnDragMoved(args);
        RaiseEvent(args);
    }

    private bool OnDragMovingCore()
    {
        // Raise the normal event and call the override
        var args = new CancelRoutedEventArgs { RoutedEvent = DragMovingEvent, Source = this };
        OnDragMoving(args);
        RaiseEvent(args);
        return args.Cancel;
    }

    private void OnDragResizedCore()
    {
        // Raise the normal event and call the override
        var args = new RoutedEventArgs { RoutedEvent = DragResizedEvent, Source = this };
        OnDragResized(args);
        RaiseEvent(args);
    }

    private bool OnDragResizingCore()
    {
        // Raise the normal event and call the override
        var args = new CancelRoutedEventArgs { RoutedEvent = DragResizingEvent, Source = this };
        OnDragResizing(args);
        RaiseEvent(args);
        return args.Cancel;
    }

    private void OnLocationChangedCore()
    {
        // Raise the normal event and call the override
        var args = new RoutedEventArgs { RoutedEvent = LocationChangedEvent, Source = this };
        OnLocationChanged(args);
        RaiseEvent(args);
    }

    private void OnOpenedCore()
    {
        // Raise the normal event and call the override
        var args = new RoutedEventArgs { RoutedEvent = OpenedEvent, Source = this };
        OnOpened(args);
        RaiseEvent(args);
    }

    private void OnStateChangedCore()
    {
        // Raise the normal event and call the override
        var args = new RoutedEventArgs { RoutedEvent = StateChangedEvent, Source = this };
        OnStateChanged(args);
        RaiseEvent(args);
    }

    private void OnTitleBarDoubleTappedCore()
    {
        // Raise the normal event and call the override
        var args = new RoutedEventArgs { RoutedEvent = TitleBarDoubleTappedEvent, Source = this };
        OnTitleBarDoubleTapped(args);
        RaiseEvent(args);
    }

    private void OnTitleBarMenuOpeningCore(MenuEventArgs e)
    {
        // RoutedEvent and Source are filled only when the caller left them unset.
        if (e.RoutedEvent is null)
            e.RoutedEvent = TitleBarMenuOpeningEvent;

        if (e.Source is null)
            e.Source = this;

        // Raise the normal event and call the override
        OnTitleBarMenuOpening(e);
        RaiseEvent(e);
    }

    /// <summary>
    ///     Gets or sets the custom window elevation.
    /// </summary>
    /// <returns>
    ///     The custom window elevation.
    /// </returns>
    public int Elevation
    {
        get => GetValue(ElevationProperty);
        set => SetValue(ElevationProperty, value);
    }

    /// <summary>
    ///     Returns window bounds after applying adjustments for any defined sizing limitations such as
    ///     <see cref="WindowControl.MinimizedWidth" /> that should be applied before the bounds is used to position and size
    ///     the window.
    /// </summary>
    /// <param name="bounds">The bounds of the window that are being adjusted.</param>
    /// <param name="resizeOperation">The <see cref="ResizeOperation" /> that caused the bounds to be re-calculated.</param>
    /// <returns>The adjusted bounds after all adjustments are applied.</returns>
    public virtual Rect GetAdjustedBounds(Rect bounds, ResizeOperation resizeOperation) => bounds;

    /// <summary>
    ///     Gets the <see cref="Visual" /> that should represent the parent element for relative pointer location calculation.
    /// </summary>
    /// <remarks>
    ///     This class looks for an ancestor <see cref="Panel" /> of the <see cref="TemplatedParent" />, or of the window itself
    ///     when there is no templated parent.
    /// </remarks>
    /// <returns>
    ///     The <see cref="Visual" /> that should represent the parent element for relative pointer location calculation.
    /// </returns>
    protected virtual Visual? GetParentElementForRelativePointerLocation()
        => global::Avalonia.VisualTree.VisualExtensions.FindAncestorOfType<Panel>(TemplatedParent as Visual ?? this);

    /// <summary>
    ///     Gets or sets a value indicating whether the window has a title bar.
    /// </summary>
    /// <returns>
    ///     <c>true</c> if the window has a title bar; otherwise, <c>false</c>.
    /// </returns>
    public bool HasTitleBar
    {
        get => GetValue(HasTitleBarProperty);
        set => SetValue(HasTitleBarProperty, value);
    }

    /// <summary>
    ///     Performs a hit test given a window-relative <see cref="Point" />.
    /// </summary>
    /// <param name="point">A point relative to the parent window.</param>
    /// <returns>The hit-tested <see cref="ResizeOperation" />.</returns>
    public ResizeOperation HitTestResizeOperation(Point point)
    {
        // Only a resizable window in the Normal state gets resize zones. Minimized and maximized
        // windows always return None, which also keeps the arrow cursor over them.
        if (!CanResize || WindowState != WindowState.Normal)
            return ResizeOperation.None;

        var bounds = new Rect(0, 0, Bounds.Width, Bounds.Height);
        // ContainsExclusive excludes the right and bottom edges, so a point exactly on
        // Bounds.Width or Bounds.Height is not a resize hit.
        if (!bounds.ContainsExclusive(point))
            return ResizeOperation.None;

        (double left, double top, double right, double bottom) = BorderThickness;
        // Each resize border is at least 5 units wide, so a thin or zero BorderThickness still
        // gives a grabbable edge.
        var borderThickness = new Thickness(Math.Max(5, left), Math.Max(5, top), Math.Max(5, right), Math.Max(5, bottom));

        // The corner zones reach 4 units past the border along each edge. For example, on a
        // 300x200 window with a 1-unit border (treated as 5), the point (2, 7) is TopLeft because
        // 7 < 5 + 4, while (2, 100) is Left.
        const double cornerSize = 4.0;
        // The left and right strips are tested before the top and bottom strips, so a point that
        // lies in both is resolved by the vertical-edge branch.
        if (point.X < bounds.Left + borderThickness.Left)
        {
            if (point.Y < bounds.Top + borderThickness.Top + cornerSize)
                return ResizeOperation.TopLeft;
            if (point.Y >= bounds.Bottom - borderThickness.Bottom - cornerSize)
                return ResizeOperation.BottomLeft;
            return ResizeOperation.Left;
        }

        if (point.X >= bounds.Right - borderThickness.Right)
        {
            if (point.Y < bounds.Top + borderThickness.Top + cornerSize)
                return ResizeOperation.TopRight;
            if (point.Y >= bounds.Bottom - borderThickness.Bottom - cornerSize)
                return ResizeOperation.BottomRight;
            return ResizeOperation.Right;
        }

        if (point.Y < bounds.Top + borderThickness.Top)
        {
            if (point.X < bounds.Left + borderThickness.Left + cornerSize)
                return ResizeOperation.TopLeft;
            if (point.X >= bounds.Right - borderThickness.Right - cornerSize)
                return ResizeOperation.TopRight;
            return ResizeOperation.Top;
        }

        if (point.Y >= bounds.Bottom - borderThickness.Bottom)
        {
            if (point.X < bounds.Left + borderThickness.Left + cornerSize)
                return ResizeOperation.BottomLeft;
            if (point.X >= bounds.Right - borderThickness.Right - cornerSize)
                return ResizeOperation.BottomRight;
            return ResizeOperation.Bottom;
        }

        return ResizeOperation.None;
    }

    /// <summary>
    ///     Gets a value indicating whether the window is active.
    /// </summary>
    /// <returns>
    ///     <c>true</c> if the window is active; otherwise, <c>false</c>.
    /// </returns>
    public bool IsActive
    {
        get => GetValue(IsActiveProperty);
        protected set => SetValue(IsActiveProperty, value);
    }

    /// <summary>
    ///     Gets or sets a value indicating whether the close button is allowed by the user.
    /// </summary>
    /// <returns>
    ///     <c>true</c> if the close button is allowed by the user; otherwise, <c>false</c>.
    /// </returns>
    public bool IsCloseButtonAllowed
    {
        get => GetValue(IsCloseButtonAllowedProperty);
        set => SetValue(IsCloseButtonAllowedProperty, value);
    }

    /// <summary>
    ///     Gets or sets a value indicating whether the icon is visible.
    /// </summary>
    /// <returns>
    ///     <see langword="true"/> if the icon is visible; otherwise, <see langword="false"/>.
    /// </returns>
    public bool? IsIconVisible
    {
        get => GetValue(IsIconVisibleProperty);
        set => SetValue(IsIconVisibleProperty, value);
    }

    /// <summary>
    ///     Gets or sets a value indicating whether to allow the Window to be maximized.
    /// </summary>
    /// <returns>
    ///     <c>true</c> if the Window may be maximized; otherwise, <c>false</c>.
    /// </returns>
    public bool IsMaximizeButtonAllowed
    {
        get => GetValue(IsMaximizeButtonAllowedProperty);
        set => SetValue(IsMaximizeButtonAllowedProperty, value);
    }

    /// <summary>
    ///     Gets or sets a value indicating whether the window frame will be visible when maximized.
    /// </summary>
    /// <returns>
    ///     <c>true</c> if the window frame is visible when maximized; otherwise, <c>false</c>.
    /// </returns>
    public bool IsMaximizedFrameVisible
    {
        get => GetValue(IsMaximizedFrameVisibleProperty);
        set => SetValue(IsMaximizedFrameVisibleProperty, value);
    }

    /// <summary>
    ///     Gets or sets a value indicating whether to allow the minimize button to be displayed.
    /// </summary>
    /// <returns>
    ///     <c>true</c> if the minimize window button may be displayed; otherwise, <c>false</c>.
    /// </returns>
    public bool IsMinimizeButtonAllowed
    {
        get => GetValue(IsMinimizeButtonAllowedProperty);
        set => SetValue(IsMinimizeButtonAllowedProperty, value);
    }

    /// <summary>
    ///     Gets or sets a value indicating whether to allow the restore button to be displayed.
    /// </summary>
    /// <returns>
    ///     <c>true</c> if the restore window button may be displayed; otherwise, <c>false</c>.
    /// </returns>
    public bool IsRestoreButtonAllowed
    {
        get => GetValue(IsRestoreButtonAllowedProperty);
        set => SetValue(IsRestoreButtonAllowedProperty, value);
    }

    /// <summary>
    ///     Gets or sets a value indicating whether the window should have a drop shadow.
    /// </summary>
    public bool IsShadowEnabled
    {
        get => GetValue(IsShadowEnabledProperty);
        set => SetValue(IsShadowEnabledProperty, value);
    }

    /// <summary>
    ///     Gets or sets the window location and size.
    /// </summary>
    public Rect LayoutBounds
    {
        get
        {
            var left = Left;
            var top = Top;
            // A NaN Width or Height, meaning the window is sized by content, is reported as the
            // measured Bounds size.
            var width = !double.IsNaN(Width) ? Width : Bounds.Width;
            var height = !double.IsNaN(Height) ? Height : Bounds.Height;
            return new Rect(left, top, width, height);
        }
        set
        {
            // Each property is written only when it differs, which avoids extra change
            // notifications and LocationChanged events.
            if (Left != value.X)
                Left = value.X;
            if (Top != value.Y)
                Top = value.Y;
            if (Width != value.Width)
                Width = value.Width;
            if (Height != value.Height)
                Height = value.Height;
        }
    }

    /// <summary>
    ///     Gets or sets the left edge of the window in the screen's coordinate space.
    /// </summary>
    /// <returns>
    ///     The left edge of the window in the screen's coordinate space.
    /// </returns>
    public double Left
    {
        get => GetValue(LeftProperty);
        set => SetValue(LeftProperty, value);
    }

    /// <summary>
    ///     Maximizes the window.
    /// </summary>
    public ICommand? MaximizeCommand => TitleBar?.MaximizeCommand;

    /// <summary>
    ///     Minimizes the window.
    /// </summary>
    public ICommand? MinimizeCommand => TitleBar?.MinimizeCommand;

    /// <summary>
    ///     Called when <see cref="Avalonia.Controls.TemplatedControl.ApplyTemplate" /> is called in the derived class. Allows
    ///     any template parts to be used.
    /// </summary>
    /// <param name="e">Provides information on template application completion.</param>
    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);

        // Find returns null when the template has no PART_TitleBar. The setter then only detaches
        // the previous title bar, and MaximizeCommand, MinimizeCommand and RestoreCommand become
        // null.
        TitleBar = e.NameScope.Find<ChromedTitleBar>("PART_TitleBar");
    }

    /// <summary>
    ///     Handles creating an automation peer to provide automation for the <see cref="ContentControl" />.
    /// </summary>
    /// <returns>
    ///     The <see cref="AutomationPeer" /> for the <see cref="ContentControl" />.
    /// </returns>
    protected override AutomationPeer OnCreateAutomationPeer() => new WindowControlAutomationPeer(this);

    /// <summary>
    ///     Invoked whenever an unhandled <see cref="InputElement.GotFocus" /> event reaches this class in its route.
    ///     Implement this method to add class handling for this event.
    /// </summary>
    /// <param name="e">
    ///     The <see cref="GotFocusEventArgs" /> that contains the event data.
    /// </param>
    protected override void OnGotFocus(GotFocusEventArgs e)
    {
        base.OnGotFocus(e);

        // IsActive mirrors whether keyboard focus is within the window. The change handler
        // registered in the static constructor raises Activated or Deactivated.
        IsActive = IsKeyboardFocusWithin;
    }

    /// <summary>
    ///     Invoked whenever an unhandled <see cref="InputElement.LostFocus" /> routed event reaches this element in its route.
    /// </summary>
    /// <param name="e">The routed event arguments for the routed event.</param>
    protected override async void OnLostFocus(RoutedEventArgs e)
    {
        base.OnLostFocus(e);

        if (!IsKeyboardFocusWithin)
        {
            // Focus that leaves the window may have moved into one of its own popups. In that case
            // IsActive is left as it is.
            try
            {
                // Remain active while focus is within an open child popup
                if (await ShowAsPopupInternalAsync())
                    return;
            }
            catch (TaskCanceledException)
            {
            }
        }

        IsActive = IsKeyboardFocusWithin;
    }

    /// <summary>
    ///     Invoked when an unhandled <see cref="Input.InputElement.PointerMoved"/> attached event
    ///     reaches this element in its route. Implement this method to add class handling for this event.
    /// </summary>
    protected override void OnPointerMoved(PointerEventArgs e)
    {
        var point = e.GetPosition(this);
        var operation = HitTestResizeOperation(point);

        var cursor = StandardCursorType.Arrow;

        // Set the cursor shape to match the resize direction
        switch (operation)
        {
            case ResizeOperation.Left:
            case ResizeOperation.Right:
                cursor = StandardCursorType.SizeWestEast;
                break;

            case ResizeOperation.Top:
            case ResizeOperation.Bottom:
                cursor = StandardCursorType.SizeNorthSouth;
                break;

            case ResizeOperation.TopLeft:
                cursor = StandardCursorType.TopLeftCorner;
                break;

            case ResizeOperation.TopRight:
                cursor = StandardCursorType.TopRightCorner;
                break;

            case ResizeOperation.BottomLeft:
                cursor = StandardCursorType.BottomLeftCorner;
                break;

            case ResizeOperation.BottomRight:
                cursor = StandardCursorType.BottomRightCorner;
                break;
        }

        Cursor = new Cursor(cursor);

        // A move and a resize are never both in progress. The cursor shape above is still
        // recomputed on every move, including during a drag.
        if (IsDragMoving)
            OnDragMove(e);
        else if (resizeOperation != ResizeOperation.None)
            OnDragResize(e);

        base.OnPointerMoved(e);
    }

    /// <summary>
    ///     Invoked when an unhandled <see cref="InputElement.PointerPressed"/> attached event
    ///     reaches an element in its route. Implement this method to add class handling for this event.
    /// </summary>
    /// <param name="e">Information about the pointer event.</param>
    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        var x = e.GetPosition(this);

        var operation = HitTestResizeOperation(x);

        if (operation != ResizeOperation.None)
            StartDragResize(e, operation);
        else
        {
            // Only activate when not already active, so focus isn't moved within an active window
            if (!IsActive)
                Activate();
        }

        // The press is always marked handled, including presses that only activate the window.
        e.Handled = true;

        base.OnPointerPressed(e);
    }

    /// <summary>
    ///     Invoked when an unhandled <see cref="Avalonia.Input.InputElement.PointerReleased" /> attached event reaches an
    ///     element in its route.
    /// </summary>
    /// <param name="e">Information about the pointer event.</param>
    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        EndDragOperation();

        base.OnPointerReleased(e);
    }

    /// <summary>
    ///     Restores the window from the minimized or maximized state.
    /// </summary>
    public ICommand? RestoreCommand => TitleBar?.RestoreCommand;

    /// <summary>
    ///     Gets or sets the restored/original window coordinates and size.
    /// </summary>
    /// <returns>
    ///     The restored/original window coordinates and size.
    /// </returns>
    public Rect RestoredBounds
    {
        get => GetValue(RestoredBoundsProperty);
        set => SetValue(RestoredBoundsProperty, value);
    }

    /// <summary>
    ///     Returns a value indicating whether the start of drag move should be handled externally instead of in the window
    ///     itself.
    /// </summary>
    /// <param name="e">The <see cref="PointerPressedEventArgs"/> that is trying to start the drag move operation.</param>
    /// <returns>
    ///     <see langword="true"/> if the mouse down should not have drag Move logic applied by this base class; otherwise,
    ///     <see langword="false"/>.
    /// </returns>
    protected virtual bool ShouldDragMoveWithExternalLogic(PointerPressedEventArgs e) => false;

    /// <summary>
    ///     Shows the window.
    /// </summary>
    public void Show()
    {
        // Opened is raised only on the transition from hidden to visible.
        if (IsVisible)
            return;

        IsVisible = true;
        OnOpenedCore();
    }

    /// <summary>
    ///     Gets the template settings.
    /// </summary>
    public WindowControlTemplateSettings TemplateSettings => templateSettings;

    /// <summary>
    ///     Gets or sets the window title.
    /// </summary>
    /// <returns>
    ///     The window title.
    /// </returns>
    public string Title
    {
        get => GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    /// <summary>
    ///     Gets or sets the title bar control theme.
    /// </summary>
    public ControlTheme TitleBarTheme
    {
        get => GetValue(TitleBarThemeProperty);
        set => SetValue(TitleBarThemeProperty, value);
    }

    /// <summary>
    ///     Toggles the window state between the normal and maximized.
    /// </summary>
    public void ToggleWindowState()
    {
        var windowState = WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal;
        // The title bar commands are preferred so that their own handling runs. Without a title
        // bar, the state is set directly. Any state other than Normal, including Minimized,
        // toggles to Normal.
        if (windowState == WindowState.Maximized && MaximizeCommand is { } maximizeCommand)
        {
            maximizeCommand.Execute(null);
            return;
        }

        if (windowState == WindowState.Normal && RestoreCommand is { } restoreCommand)
        {
            restoreCommand.Execute(null);
            return;
        }

        // SetCurrentValue changes the value without replacing a binding on WindowState.
        SetCurrentValue(WindowStateProperty, windowState);
    }

    /// <summary>
    ///     Gets or sets the top edge of the window.
    /// </summary>
    /// <returns>
    ///     The top edge of the window in the screen's coordinate space.
    /// </returns>
    public double Top
    {
        get => GetValue(TopProperty);
        set => SetValue(TopProperty, value);
    }

    /// <summary>
    ///     Gets or sets the window state.
    /// </summary>
    /// <returns>
    ///     The <see cref="WindowState" />.  The default value is <see cref="WindowState.Normal" />.
    /// </returns>
    public WindowState WindowState
    {
        get => GetValue(WindowStateProperty);
        set => SetValue(WindowStateProperty, value);
    }

    /// <summary>
    ///     Starts to drag (move) a window when the mouse cursor is pressed.
    /// </summary>
    /// <param name="sourceEventArgs">The <see cref="PointerPressedEventArgs" />.</param>
    internal void StartDragMove(PointerPressedEventArgs sourceEventArgs)
    {
        if (sourceEventArgs is null)
            throw new ArgumentNullException(nameof(sourceEventArgs));

        if (ShouldDragMoveWithExternalLogic(sourceEventArgs))
            return;

        // When DragMoving is cancelled, the pointer is not captured and the press stays unhandled.
        if (OnDragMovingCore())
            return;

        sourceEventArgs.Handled = true;
        pointer = sourceEventArgs.Pointer;
        // Capture keeps pointer moves coming to this window when the cursor leaves it during the
        // drag. EndDragOperation releases it.
        pointer.Capture(this);

        startTopLeft = new Point(Left, Top);
        startCursorPoint = GetCursorPointInParent(sourceEventArgs, false);

        // A NaN Width or Height falls back to the measured Bounds size, so the offsets always work
        // from real numbers.
        startSize = new Size(
            double.IsNaN(Width) ? Bounds.Width : Width,
            double.IsNaN(Height) ? Bounds.Height : Height);

        IsDragMoving = true;
    }

    /// <summary>
    ///     Starts to resize a window when the mouse cursor is pressed.
    /// </summary>
    /// <param name="sourceEventArgs">The <see cref="PointerPressedEventArgs" />.</param>
    /// <param name="operation">The <see cref="ResizeOperation" />.</param>
    internal void StartDragResize(PointerPressedEventArgs sourceEventArgs, ResizeOperation operation)
    {
        if (sourceEventArgs is null)
            throw new ArgumentNullException(nameof(sourceEventArgs));

        // When DragResizing is cancelled, no capture is taken and no resize state is set.
        if (OnDragResizingCore())
            return;

        sourceEventArgs.Handled = true;
        pointer = sourceEventArgs.Pointer;
        pointer.Capture(this);

        startCursorPoint = GetCursorPointInParent(sourceEventArgs, true);

        startSize = new Size(
            double.IsNaN(Width) ? Bounds.Width : Width,
            double.IsNaN(Height) ? Bounds.Height : Height);

        IsDragResizing = true;

        // A resizeOperation other than None is what makes OnPointerMoved route moves to
        // OnDragResize.
        resizeOperation = operation;
    }

    /// <summary>
    ///     Ends any drag move or resize operation that is in progress.
    /// </summary>
    private void EndDragOperation()
    {
        // The guard tests resizeOperation rather than IsDragResizing. Both are set together in
        // StartDragResize and cleared together below.
        if (!IsDragMoving && resizeOperation == ResizeOperation.None)
            return;

        // RestoredBounds is updated only in the Normal state, so dragging a minimized window does
        // not replace the saved normal bounds. Writing it triggers UpdateWindowStateBounds, which
        // writes back values equal to the current ones; the LayoutBounds setter then skips each
        // property.
        if (WindowState == WindowState.Normal)
            RestoredBounds = LayoutBounds.WithWidth(Width).WithHeight(Height);

        // The completion events are raised before the flags are cleared and the capture is
        // released.
        if (IsDragMoving)
            OnDragMovedCore();

        if (IsDragResizing)
            OnDragResizedCore();

        IsDragMoving = false;
        IsDragResizing = false;

        resizeOperation = ResizeOperation.None;

        // The pointer must be released since it is always captured when a drag starts
        var ptr = pointer;
        ptr?.Capture(null);
        pointer = null;
    }

    private async void OnPopupClosed(object? sender, EventArgs e)
    {
        // The handler is removed before the recheck, so a closed popup does not keep a reference
        // to this window.
        if (sender is Popup popup)
            popup.Closed -= OnPopupClosed;

        this.popup = null;

        // After one popup closes, focus may be in another open popup of this window, which keeps
        // the window active.
        if (await ShowAsPopupInternalAsync())
            return;

        IsActive = IsKeyboardFocusWithin;
    }

    private void OnIsActiveChanged()
    {
        UpdatePseudoClasses();

        if (IsActive)
            OnActivatedCore();
        else
            OnDeactivatedCore();
    }

    private void OnTitleBarDoubleTappedHandler(object? sender, TappedEventArgs e)
    {
        // The first press of a double tap has already started a drag move with pointer capture.
        // Ending it here releases the capture before double-tap handlers run, such as ones that
        // toggle the window state.
        EndDragOperation();
        OnTitleBarDoubleTappedCore();
    }

    private void OnTitleBarMenuOpeningProxyHandler(object? sender, MenuEventArgs e)
    {
        Activate();

        // A new args object is raised from the window so the event routes as TitleBarMenuOpening
        // with this window as the source. Menu and Handled are copied back, so the title bar sees
        // any menu replaced or suppressed by handlers.
        var args = new MenuEventArgs { Menu = e.Menu, Handled = e.Handled };
        OnTitleBarMenuOpeningCore(args);
        e.Menu = args.Menu;
        e.Handled = args.Handled;
    }

    private void OnTitleBarPointerPressedHandler(object? sender, PointerPressedEventArgs e)
    {
        // A press already handled by a title bar child, such as a caption button, must not start a
        // move.
        if (e.Handled)
            return;

        // Only single presses start a move. The second press of a double click is left to the
        // DoubleTapped handler.
        if (e.ClickCount != 1)
            return;

        // A press on the resize border over the title bar resizes the window (see OnPointerPressed)
        if (HitTestResizeOperation(e.GetPosition(this)) != ResizeOperation.None)
            return;

        var pointerPoint = e.GetCurrentPoint(sender as Visual);
        if (!pointerPoint.Properties.IsLeftButtonPressed)
            return;

        e.Handled = true;
        Activate();

        if (WindowState == WindowState.Normal)
            StartDragMove(e);
        else if (WindowState == WindowState.Minimized)
            StartDragMove(e);
    }

    private void OnWindowStateChanged(AvaloniaPropertyChangedEventArgs e)
    {
        var (oldValue, newValue) = e.GetOldAndNewValue<WindowState>();

        // External logic may take over the bounds changes
        if (!AreWindowStateBoundsChangedWithExternalLogic)
        {
            // Remember the normal bounds when leaving the normal state
            if (oldValue == WindowState.Normal && IsInitialized)
                RestoredBounds = LayoutBounds.WithWidth(Width).WithHeight(Height);

            if (newValue == WindowState.Minimized)
            {
                // Every minimized window gets the shared static MinimizedWidth. Clearing Height
                // lets the window size to its content.
                Width = MinimizedWidth;
                this.ClearValue(HeightProperty);
            }
            else if (RestoredBounds != default)
                LayoutBounds = RestoredBounds;
        }

        UpdatePseudoClasses();
        OnStateChangedCore();

        // Minimizing never moves focus into the window.
        if (newValue == WindowState.Normal || newValue == WindowState.Maximized)
            Activate();
    }

    private void OnDragMove(PointerEventArgs e)
    {
        var point = GetCursorPointInParent(e, false);
        point = point.WithX(point.X - startCursorPoint.X);
        point = point.WithY(point.Y - startCursorPoint.Y);

        // The offset is applied to the position captured at the press. For example, a start of
        // (100, 40) with the cursor moving from (150, 20) to (180, 50) gives Left 130 and Top 70.
        var left = startTopLeft.X + point.X;
        var top = startTopLeft.Y + point.Y;

        var bounds = new Rect(new Point(left, top), startSize);
        // Moves pass None, so an override can tell a move from a resize.
        var adjustedBounds = GetAdjustedBounds(bounds, ResizeOperation.None);

        // if size was not changed (by overridden GetAdjustedBounds), just move the window, otherwise adjust the size too
        if (startSize.Equals(adjustedBounds.Size))
        {
            if (Left != adjustedBounds.Left)
                Left = adjustedBounds.Left;
            if (Top != adjustedBounds.Top)
                Top = adjustedBounds.Top;
        }
        else
            LayoutBounds = adjustedBounds;
    }

    private void OnDragResize(PointerEventArgs e)
    {
        var point = GetCursorPointInParent(e, true);

        // Calculate the difference between the cursor starting location and now
        Rect updatedBounds;

        // Calculate new bounds to resize window with
        var boundsWidth = startSize.Width;
        var boundsHeight = startSize.Height;
        switch (resizeOperation)
        {
            case ResizeOperation.Top:
                // Top-edge operations subtract the Y offset, so moving the cursor down (a positive
                // offset) makes the window shorter. Left-edge cases do the same with X.
                boundsHeight -= point.Y - startCursorPoint.Y;
                break;

            case ResizeOperation.Right:
                boundsWidth += point.X - startCursorPoint.X;
                break;

            case ResizeOperation.Bottom:
                boundsHeight += point.Y - startCursorPoint.Y;
                break;

            case ResizeOperation.Left:
                boundsWidth -= point.X - startCursorPoint.X;
                break;

            case ResizeOperation.TopRight:
                boundsWidth += point.X - startCursorPoint.X;
                boundsHeight -= point.Y - startCursorPoint.Y;
                break;

            case ResizeOperation.BottomRight:
                boundsWidth += point.X - startCursorPoint.X;
                boundsHeight += point.Y - startCursorPoint.Y;
                break;

            case ResizeOperation.TopLeft:
                boundsWidth -= point.X - startCursorPoint.X;
                boundsHeight -= point.Y - startCursorPoint.Y;
                break;

            case ResizeOperation.BottomLeft:
                boundsWidth -= point.X - startCursorPoint.X;
                boundsHeight += point.Y - startCursorPoint.Y;
                break;
        }

        // Clamp values to valid range using MinWidth/Height and MaxWidth/Height
        var width = boundsWidth.ClampToRange(MinWidth, MaxWidth);
        var height = boundsHeight.ClampToRange(MinHeight, MaxHeight);

        updatedBounds = new Rect(Left, Top, width, height);

        var currentBounds = LayoutBounds;
        // The deltas are taken against the current LayoutBounds, not startSize. Earlier move
        // events in the same drag have already shifted Left/Top, so only the change since the last
        // event may be applied to the position.
        var deltaWidth = updatedBounds.Width - currentBounds.Width;
        var deltaHeight = updatedBounds.Height - currentBounds.Height;

        // Adjust bounds up/left to have the mouse appear at the edge of the window
        switch (resizeOperation)
        {
            case ResizeOperation.Left:
            case ResizeOperation.TopLeft:
            case ResizeOperation.BottomLeft:
                // Shifts the left edge by the width change so the right edge stays fixed under a
                // left-side drag. For example, at Left 100 and width 300, dragging the left edge
                // 20 to the left gives width 320 and deltaWidth 20, so X becomes 80 and the right
                // edge stays at 400. When clamping stops the width, the shift uses the clamped
                // delta, so the window does not slide.
                updatedBounds = updatedBounds.WithX(updatedBounds.X - deltaWidth);
                break;
        }

        switch (resizeOperation)
        {
            case ResizeOperation.Top:
            case ResizeOperation.TopLeft:
            case ResizeOperation.TopRight:
                // Shifts the top edge by the height change so the bottom edge stays fixed under a
                // top-side drag. For example, at Top 50 and height 200, dragging the top edge 30
                // down gives height 170 and deltaHeight -30, so Y becomes 80 and the bottom stays
                // at 250.
                updatedBounds = updatedBounds.WithY(updatedBounds.Y - deltaHeight);
                break;
        }

        // GetAdjustedBounds is given the resize operation so an override can apply limits that
        // depend on the edge being dragged.
        LayoutBounds = GetAdjustedBounds(updatedBounds, resizeOperation);
    }

    /// <summary>
    ///     Sets <see cref="TemplateSettings" /> <see cref="WindowControlTemplateSettings.InnerCornerRadius" /> in response to
    ///     <see cref="Avalonia.Controls.Primitives.TemplatedControl.CornerRadius"/> and
    ///     <see cref="Avalonia.Controls.Primitives.TemplatedControl.BorderThickness"/> changes.
    /// </summary>
    private void UpdateInnerCornerRadius()
    {
        var cornerRadius = CornerRadius;

        // With no rounding or no border, the inner radius is zero on every corner.
        if (cornerRadius.IsZero())
            TemplateSettings.InnerCornerRadius = new CornerRadius(0);
        else
        {
            var borderThickness = BorderThickness;

            if (borderThickness.IsZero())
                TemplateSettings.InnerCornerRadius = new CornerRadius(0);
            else
            {
                // The inner radius is the outer radius minus the thicker of the two borders
                // meeting at that corner, floored at zero. For example, a corner of 8 with top 2
                // and left 1 gives 6, and a corner of 2 with a 4-unit border gives 0.
                var topLeft = (cornerRadius.TopLeft - Math.Max(borderThickness.Top, borderThickness.Left)).ClampToNonnegative();
                var topRight = (cornerRadius.TopRight - Math.Max(borderThickness.Top, borderThickness.Right)).ClampToNonnegative();
                var bottomRight = (cornerRadius.BottomRight - Math.Max(borderThickness.Bottom, borderThickness.Right)).ClampToNonnegative();
                var bottomLeft = (cornerRadius.BottomLeft - Math.Max(borderThickness.Bottom, borderThickness.Left)).ClampToNonnegative();
                TemplateSettings.InnerCornerRadius = new CornerRadius(topLeft, topRight, bottomRight, bottomLeft);
            }
        }
    }

    /// <summary>
    ///     Updates the pseudoclasses in response to <see cref="WindowState" /> and <see cref="IsActive" />.
    /// </summary>
    private void UpdatePseudoClasses()
    {
        var windowState = WindowState;
        // Every state pseudoclass is set explicitly to true or false, so the flag from the
        // previous state is always cleared.
        PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":normal", windowState == WindowState.Normal);
        PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":minimized", windowState == WindowState.Minimized);
        PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":maximized", windowState == WindowState.Maximized);
        PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":active", IsActive);
    }

    /// <summary>
    ///     Returns whether the close command can execute.
    /// </summary>
    /// <returns>
    ///     <see langword="true"/> if the window can be closed; otherwise, <see langword="false"/>.
    /// </returns>
    private bool CanExecuteCloseCommand(object? parameter) => CanClose;

    /// <summary>
    ///     Closes the window via the close command.
    /// </summary>
    private void CloseViaCloseCommand(object? parameter)
    {
        // CanClose is checked again because Execute can be called without first checking
        // CanExecute.
        if (!CanClose)
            return;

        Close();
    }

    /// <summary>
    ///     Applies <see cref="RestoredBounds" /> to <see cref="LayoutBounds" /> while the window is in the normal state.
    /// </summary>
    private void UpdateWindowStateBounds()
    {
        // Outside the Normal state, RestoredBounds is only stored, and is applied when the window
        // returns to Normal.
        if (WindowState != WindowState.Normal)
            return;

        if (RestoredBounds == default)
            return;

        LayoutBounds = RestoredBounds;
    }

    #endregion

    #region Protected Methods

    /// <summary>
    ///     Occurs when the window is activated.
    /// </summary>
    /// <param name="e">The event arguments.</param>
    protected virtual void OnActivated(RoutedEventArgs e)
    {
    }

    /// <summary>
    ///     Occurs after the window has been closed.
    /// </summary>
    /// <param name="e">The event arguments.</param>
    protected virtual void OnClosed(RoutedEventArgs e)
    {
    }

    /// <summary>
    ///     Occurs when the window is closing.
    /// </summary>
    /// <param name="e">The event arguments.</param>
    protected virtual void OnClosing(CancelRoutedEventArgs e)
    {
    }

    /// <summary>
    ///     Occurs when the window is deactivated.
    /// </summary>
    /// <param name="e">The event arguments.</param>
    protected virtual void OnDeactivated(RoutedEventArgs e)
    {
    }

    /// <summary>
    ///     Occurs after the user has moved the window.
    /// </summary>
    /// <param name="e">The event arguments.</param>
    protected virtual void OnDragMoved(RoutedEventArgs e)
    {
    }

    /// <summary>
    ///     Occurs when the user starts moving the window.
    /// </summary>
    /// <param name="e">The event arguments.</param>
    protected virtual void OnDragMoving(CancelRoutedEventArgs e)
    {
    }

    /// <summary>
    ///     Occurs after the user has resized the window.
    /// </summary>
    /// <param name="e">The event arguments.</param>
    protected virtual void OnDragResized(RoutedEventArgs e)
    {
    }

    /// <summary>
    ///     Occurs when the user starts resizing the window.
    /// </summary>
    /// <param name="e">The event arguments.</param>
    protected virtual void OnDragResizing(CancelRoutedEventArgs e)
    {
    }

    /// <summary>
    ///     Occurs whenever the window moves.
    /// </summary>
    /// <param name="e">The event arguments.</param>
    protected virtual void OnLocationChanged(RoutedEventArgs e)
    {
    }

    /// <summary>
    ///     Occurs while the window is opening.
    /// </summary>
    /// <param name="e">The event arguments.</param>
    protected virtual void OnOpened(RoutedEventArgs e)
    {
    }

    /// <summary>
    ///     Occurs when the state of the window changes.
    /// </summary>
    /// <param name="e">The event arguments.</param>
    protected virtual void OnStateChanged(RoutedEventArgs e)
    {
    }

    /// <summary>
    ///     Occurs after the title bar has been double tapped.
    /// </summary>
    /// <param name="e">The event arguments.</param>
    protected virtual void OnTitleBarDoubleTapped(RoutedEventArgs e)
    {
    }

    /// <summary>
    ///     Occurs while the title bar is opening a menu.
    /// </summary>
    /// <param name="e">The event arguments.</param>
    protected virtual void OnTitleBarMenuOpening(MenuEventArgs e)
    {
    }

    #endregion

    #region Public Class: WindowControlTemplateSettings

    /// <summary>
    ///     Represents template settings for the <see cref="WindowControl" />.
    /// </summary>
    public class WindowControlTemplateSettings : AvaloniaObject
    {
        #region Public Properties

        /// <summary>
        ///     Identifies the <see cref="InnerCornerRadius" /> styled property.
        /// </summary>
        public static readonly StyledProperty<CornerRadius> InnerCornerRadiusProperty =
            AvaloniaProperty.Register<WindowControlTemplateSettings, CornerRadius>(nameof(InnerCornerRadius));

        /// <summary>
        ///     Gets or sets the inner border corner radius.
        /// </summary>
        public CornerRadius InnerCornerRadius
        {
            get => GetValue(InnerCornerRadiusProperty);
            set => SetValue(InnerCornerRadiusProperty, value);
        }

        #endregion
    }

    #endregion
}
