using System;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents the title bar of a chromed window: its title content and caption buttons.
/// </summary>
/// <remarks>
/// The caption commands change the <c>WindowState</c> of the window the title bar belongs to, by default the control (such
/// as a <c>WindowControl</c>) whose template holds it. Dragging and double-clicking are left to that window.
/// </remarks>
[PseudoClasses(":normal", ":maximized", ":minimized")]
public class ChromedTitleBar : ContentControl
{
	private AvaloniaObject? subscribedHost;

	/// <summary>
	/// Identifies the <see cref="CloseCommand"/> property.
	/// </summary>
	public static readonly StyledProperty<ICommand?> CloseCommandProperty =
		AvaloniaProperty.Register<ChromedTitleBar, ICommand?>(nameof(CloseCommand));

	/// <summary>
	/// Identifies the <see cref="IsCloseButtonAllowed"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsCloseButtonAllowedProperty =
		AvaloniaProperty.Register<ChromedTitleBar, bool>(nameof(IsCloseButtonAllowed), true);

	/// <summary>
	/// Identifies the <see cref="IsMaximizeButtonAllowed"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsMaximizeButtonAllowedProperty =
		AvaloniaProperty.Register<ChromedTitleBar, bool>(nameof(IsMaximizeButtonAllowed), true);

	/// <summary>
	/// Identifies the <see cref="IsMinimizeButtonAllowed"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsMinimizeButtonAllowedProperty =
		AvaloniaProperty.Register<ChromedTitleBar, bool>(nameof(IsMinimizeButtonAllowed), true);

	/// <summary>
	/// Identifies the <see cref="IsRestoreButtonAllowed"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsRestoreButtonAllowedProperty =
		AvaloniaProperty.Register<ChromedTitleBar, bool>(nameof(IsRestoreButtonAllowed), true);

	/// <summary>
	/// Identifies the <see cref="MaximizeCommand"/> property.
	/// </summary>
	public static readonly DirectProperty<ChromedTitleBar, ICommand?> MaximizeCommandProperty =
		AvaloniaProperty.RegisterDirect<ChromedTitleBar, ICommand?>(nameof(MaximizeCommand), o => o.MaximizeCommand);

	/// <summary>
	/// Identifies the <see cref="MinimizeCommand"/> property.
	/// </summary>
	public static readonly DirectProperty<ChromedTitleBar, ICommand?> MinimizeCommandProperty =
		AvaloniaProperty.RegisterDirect<ChromedTitleBar, ICommand?>(nameof(MinimizeCommand), o => o.MinimizeCommand);

	/// <summary>
	/// Identifies the <see cref="RestoreCommand"/> property.
	/// </summary>
	public static readonly DirectProperty<ChromedTitleBar, ICommand?> RestoreCommandProperty =
		AvaloniaProperty.RegisterDirect<ChromedTitleBar, ICommand?>(nameof(RestoreCommand), o => o.RestoreCommand);

	static ChromedTitleBar()
	{
		ContextRequestedEvent.AddClassHandler<ChromedTitleBar>((x, e) => x.OnContextRequested(e));
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="ChromedTitleBar"/> class.
	/// </summary>
	public ChromedTitleBar()
	{
		this.MaximizeCommand = new DelegateCommand<object?>(_ => this.SetHostWindowState(WindowState.Maximized));
		this.MinimizeCommand = new DelegateCommand<object?>(_ => this.SetHostWindowState(WindowState.Minimized));
		this.RestoreCommand = new DelegateCommand<object?>(_ => this.SetHostWindowState(WindowState.Normal));
		this.UpdatePseudoClasses();
	}

	/// <summary>
	/// Occurs when the title bar's menu is about to open; handlers supply the menu in <see cref="MenuEventArgs.Menu"/>.
	/// </summary>
	public event EventHandler<MenuEventArgs>? MenuOpening;

	/// <summary>
	/// Gets or sets the command executed by the close button.
	/// </summary>
	public ICommand? CloseCommand
	{
		get => this.GetValue(CloseCommandProperty);
		set => this.SetValue(CloseCommandProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the close button may be shown.
	/// </summary>
	public bool IsCloseButtonAllowed
	{
		get => this.GetValue(IsCloseButtonAllowedProperty);
		set => this.SetValue(IsCloseButtonAllowedProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the maximize button may be shown.
	/// </summary>
	public bool IsMaximizeButtonAllowed
	{
		get => this.GetValue(IsMaximizeButtonAllowedProperty);
		set => this.SetValue(IsMaximizeButtonAllowedProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the minimize button may be shown.
	/// </summary>
	public bool IsMinimizeButtonAllowed
	{
		get => this.GetValue(IsMinimizeButtonAllowedProperty);
		set => this.SetValue(IsMinimizeButtonAllowedProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the restore button may be shown.
	/// </summary>
	public bool IsRestoreButtonAllowed
	{
		get => this.GetValue(IsRestoreButtonAllowedProperty);
		set => this.SetValue(IsRestoreButtonAllowedProperty, value);
	}

	/// <summary>
	/// Gets the command that maximizes the window.
	/// </summary>
	public ICommand? MaximizeCommand { get; }

	/// <summary>
	/// Gets the command that minimizes the window.
	/// </summary>
	public ICommand? MinimizeCommand { get; }

	/// <summary>
	/// Gets the command that restores the window to its normal state.
	/// </summary>
	public ICommand? RestoreCommand { get; }

	/// <summary>
	/// Gets the window whose state the caption commands change: the control whose template holds the title bar.
	/// </summary>
	internal virtual AvaloniaObject? Host => this.TemplatedParent as AvaloniaObject;

	/// <summary>
	/// Gets the <c>WindowState</c> property of the <see cref="Host"/>, if it has one.
	/// </summary>
	internal virtual StyledProperty<WindowState>? HostWindowStateProperty
		=> (this.Host is { } host) ? AvaloniaPropertyRegistry.Instance.FindRegistered(host, nameof(WindowState)) as StyledProperty<WindowState> : null;

	/// <summary>
	/// Gets the state of the window the title bar belongs to.
	/// </summary>
	internal WindowState HostWindowState
		=> ((this.Host is { } host) && (this.HostWindowStateProperty is { } property)) ? host.GetValue(property) : WindowState.Normal;

	/// <inheritdoc/>
	protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
	{
		base.OnAttachedToVisualTree(e);
		this.SubscribeToHost();
	}

	/// <inheritdoc/>
	protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
	{
		base.OnDetachedFromVisualTree(e);
		if (this.subscribedHost is not null)
			this.subscribedHost.PropertyChanged -= this.OnHostPropertyChanged;
		this.subscribedHost = null;
	}

	/// <summary>
	/// Sets the state of the window the title bar belongs to.
	/// </summary>
	/// <param name="state">The new state.</param>
	internal void SetHostWindowState(WindowState state)
	{
		if ((this.Host is { } host) && (this.HostWindowStateProperty is { } property))
			host.SetValue(property, state);
	}

	/// <summary>
	/// Subscribes to the state of the window the title bar belongs to.
	/// </summary>
	internal void SubscribeToHost()
	{
		if (this.subscribedHost is not null)
			this.subscribedHost.PropertyChanged -= this.OnHostPropertyChanged;
		this.subscribedHost = this.Host;
		if (this.subscribedHost is not null)
			this.subscribedHost.PropertyChanged += this.OnHostPropertyChanged;
		this.UpdatePseudoClasses();
	}

	private void OnHostPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
	{
		if (e.Property == this.HostWindowStateProperty)
			this.UpdatePseudoClasses();
	}

	/// <summary>
	/// Raises <see cref="MenuOpening"/> and shows the menu its handlers supplied.
	/// </summary>
	private void OnContextRequested(ContextRequestedEventArgs e)
	{
		if (e.Handled)
			return;

		var args = new MenuEventArgs { Source = this };
		this.MenuOpening?.Invoke(this, args);
		if (args.Handled)
		{
			e.Handled = true;
			return;
		}

		switch (args.Menu)
		{
			case PopupFlyoutBase flyout:
				flyout.ShowAt(this, true);
				e.Handled = true;
				break;
			case ContextMenu contextMenu:
				contextMenu.Open(this);
				e.Handled = true;
				break;
		}
	}

	private void UpdatePseudoClasses()
	{
		var state = this.HostWindowState;
		this.PseudoClasses.Set(":normal", state == WindowState.Normal);
		this.PseudoClasses.Set(":maximized", state == WindowState.Maximized);
		this.PseudoClasses.Set(":minimized", state == WindowState.Minimized);
	}
}
