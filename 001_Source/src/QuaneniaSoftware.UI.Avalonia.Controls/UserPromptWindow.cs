namespace QuaneniaSoftware.UI.Avalonia.Controls;

using QuaneniaSoftware.Logging;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using global::Avalonia;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Controls;
using global::Avalonia.Controls.ApplicationLifetimes;
using global::Avalonia.Input;
using global::Avalonia.Media;

/// <summary>
/// A window that hosts a user prompt.
/// </summary>
[System.ComponentModel.ToolboxItem(false)]
public class UserPromptWindow : Window
{
	private static readonly Logger _logger = LoggerFactory.DefaultInstance.CreateLogger<UserPromptWindow>();

	private bool _isAttachedToResult;
	private UserPromptControl _userPromptControl = null!;

	/// <summary>
	/// Initializes a new instance of the <see cref="UserPromptWindow"/> class.
	/// </summary>
	/// <param name="userPromptControl">The user prompt control that the window will host.</param>
	/// <param name="options">The options for the user prompt window.</param>
	internal UserPromptWindow(UserPromptControl userPromptControl, UserPromptWindowOptions? options = null)
	{
		this._userPromptControl = userPromptControl ?? throw new ArgumentNullException(nameof(userPromptControl));

		options ??= new();

		// Avoid showing a taskbar icon in this window since it would bring the main window forward on Windows
		if ((OperatingSystem.IsWindows()))
			this.ShowInTaskbar = false;

		// Specify settings on which the content size should be based always
		this.SizeToContent = SizeToContent.WidthAndHeight;
		this.UseLayoutRounding = true;

		if (options.CanResize.HasValue)
			this.CanResize = options.CanResize.Value;
		else
			this.SetCurrentValue(CanResizeProperty, false);

		this.Title = UserPromptBuilder.ResolveTitle(options.Title, userPromptControl.StandardStatusIcon);
		this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

		this.ConfigureTitleBar(options);
	}

	/// <summary>
	/// Gets the result of the user prompt.
	/// </summary>
	internal MessageBoxResult? UserPromptResult => this._userPromptControl.ResultResolved;

	/// <summary>
	/// Creates an <see cref="AutomationPeer"/> for this control.
	/// </summary>
	/// <returns>An automation peer for this control.</returns>
	protected override AutomationPeer? OnCreateAutomationPeer()
	{
		return new UserPromptWindowAutomationPeer(this);
	}

	private void ConfigureTitleBar(UserPromptWindowOptions options)
	{
		// Determine the chromed decorations to use for the window
		var chromedDecorations = options.ChromedDecorations ?? UserPromptBuilder.DefaultDialogChromedDecorations;
		// Resolves to Full on Linux and to TitleBarOnly on every other platform.
		if (chromedDecorations == ChromedDecorations.TitleBarOnlyPreferred)
			chromedDecorations = (OperatingSystem.IsLinux()) ? ChromedDecorations.Full : ChromedDecorations.TitleBarOnly;

		// Show a chromed version of the content when configured
		object content;
		if ((chromedDecorations == ChromedDecorations.TitleBarOnly) || (chromedDecorations == ChromedDecorations.Full))
		{
			var titleBar = new WindowTitleBar
			{
				IsMaximizeButtonAllowed = false,
				IsMinimizeButtonAllowed = false,
				IsRestoreButtonAllowed = false,
				IsCloseButtonAllowed = this._userPromptControl.IsCloseAllowed,
				ZIndex = 100,
			};
			titleBar.BindToProperty(BackgroundProperty, this._userPromptControl, BackgroundProperty);
			titleBar.SetValue(DockPanel.DockProperty, Dock.Top);

			// Create a content container similar to the WindowControl part template
			var dockPanel = new DockPanel();
			// The title bar is added before the prompt so it docks at the top. The last child, the
			// prompt, fills the remaining space.
			dockPanel.Children.Add(titleBar);
			dockPanel.Children.Add(this._userPromptControl);

			content = dockPanel;
			
			if (chromedDecorations == ChromedDecorations.Full)
			{
				// With Full, the system frame is removed and WindowControl draws the frame
				// instead. The title bar therefore must not configure the window's client area.
				this.SystemDecorations = SystemDecorations.None;
				titleBar.CanConfigureWindowClientArea = false;

				var windowControl = new WindowControl
				{
					Margin = new Thickness(4, 4, 4, 12),
					Content = content,
					HasTitleBar = false,
					IsShadowEnabled = true,
				};
				// The drawn frame is resizable exactly when the window is.
				windowControl.BindToProperty(WindowControl.CanResizeProperty, this, CanResizeProperty);
				content = windowControl;

				// The window is transparent so only the shadowed WindowControl inside its margin
				// is visible.
				this.Background = Brushes.Transparent;
				this.TransparencyLevelHint = new[] { WindowTransparencyLevel.Transparent };
			}
			else
			{
				this.BindToProperty(BackgroundProperty, this._userPromptControl, BackgroundProperty);
			}
		}
		else
		{
			content = this._userPromptControl;
		}

		// Turn off object shadow since the window takes care of it
		this._userPromptControl.BorderThickness = new(0);
		this._userPromptControl.CornerRadius = new(0);
		this._userPromptControl.IsShadowEnabled = false;

		this.Content = content;
	}

	private void OnCopyToClipboardHandler()
	{
		this._userPromptControl.CopyToClipboard(this.Title);
	}

	private void OnUserPromptControlPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
	{
		if (!this._isAttachedToResult)
			return;

		// Close the window once a result is assigned
		if ((e.Property == UserPromptControl.ResultProperty) && (e.NewValue is not null) && (e.NewValue != AvaloniaProperty.UnsetValue))
			this.Close(true);
	}

	private void AttachResult(UserPromptControl? userPromptControl, bool attach)
	{
		if (userPromptControl is null)
			return;

		if (attach)
			this._userPromptControl.PropertyChanged += this.OnUserPromptControlPropertyChanged;
		else
			this._userPromptControl.PropertyChanged -= this.OnUserPromptControlPropertyChanged;
	}
	
	private void AttachToResult()
	{
		this._isAttachedToResult = true;
		this.AttachResult(this._userPromptControl, attach: true);
	}

	private void DetachFromResult()
	{
		this._isAttachedToResult = false;
		this.AttachResult(this._userPromptControl, false);
	}

	protected override void OnClosed(EventArgs e)
	{
		this.DetachFromResult();

		base.OnClosed(e);
	}

	protected override void OnKeyDown(KeyEventArgs e)
	{
		var hasExplicitMatch = false;
		var configuration = Application.Current?.PlatformSettings?.HotkeyConfiguration;
		// A Copy hotkey match is checked first and suppresses the F1 and Esc handling below.
		if (configuration?.Copy is not null && configuration.Copy.Any(g => g.Matches(e)))
		{
			// Copy the prompt to the clipboard
			this.OnCopyToClipboardHandler();
			hasExplicitMatch = true;
		}

		if (!hasExplicitMatch)
		{
			switch (e.Key)
			{
				case Key.F1:
					// Help command should be invoked if available
					if (this._userPromptControl?.HelpCommand != null)
						this._userPromptControl.HelpCommand.Execute(this._userPromptControl?.HelpCommandParameter);
					// F1 is marked handled even without a help command, so base processing never
					// sees it.
					hasExplicitMatch = true;
					break;
				case Key.Escape:
					// On Esc close with Cancel based on close button availability
					if (this._userPromptControl?.IsCloseAllowed == true)
						this.Close(false);
					// Esc is consumed even when closing is not allowed.
					hasExplicitMatch = true;
					break;
			}
		}

		if (hasExplicitMatch)
		{
			// Prevent standard Avalonia hot keys from being processed
			e.Handled = true;

			return;
		}

		base.OnKeyDown(e);
	}

	protected override void OnOpened(EventArgs e)
	{
		this.AttachToResult();

		// Focus the default button
		this._userPromptControl?.DetectAndFocusDefaultButton();

		base.OnOpened(e);
	}

	/// <inheritdoc cref="ShowDialog(UserPromptControl, UserPromptWindowOptions)"/>
	public static Task<MessageBoxResult> ShowDialog(UserPromptControl userPromptControl)
	{
		return ShowDialogAsync(userPromptControl, null);
	}

	/// <inheritdoc cref="ShowDialog(UserPromptControl, UserPromptWindowOptions)"/>
	public static Task<MessageBoxResult> ShowDialog(UserPromptControl userPromptControl, string? title)
	{
		return ShowDialogAsync(userPromptControl, new() { Title = title });
	}

	/// <inheritdoc cref="ShowDialog(UserPromptControl, UserPromptWindowOptions)"/>
	public static Task<MessageBoxResult> ShowDialog(UserPromptControl userPromptControl, string? title, Window? owner)
	{
		return ShowDialogAsync(userPromptControl, new() { Title = title, Owner = owner });
	}

	/// <inheritdoc cref="ShowDialog(UserPromptControl, UserPromptWindowOptions)"/>
	public static Task<MessageBoxResult> ShowDialog(UserPromptControl userPromptControl, string? title, Window? owner, Action<UserPromptWindow>? initializeAction)
	{
		return ShowDialogAsync(userPromptControl, new() { Title = title, Owner = owner, InitializeAction = initializeAction });
	}

	/// <summary>
	/// Shows the <see cref="UserPromptControl"/>.
	/// </summary>
	/// <param name="userPromptControl">The <see cref="UserPromptControl"/> to show.</param>
	/// <param name="options">The options for the user prompt window.</param>
	public static Task<MessageBoxResult> ShowDialog(UserPromptControl userPromptControl, UserPromptWindowOptions? options)
	{
		return ShowDialogAsync(userPromptControl, options);
	}

	private static async Task<MessageBoxResult> ShowDialogAsync(UserPromptControl userPromptControl, UserPromptWindowOptions? options = null)
	{
		options ??= new();

		var window = new UserPromptWindow(userPromptControl, options);

		var owner = options.Owner ?? GetDefaultOwner(window);
		if (owner is null)
			throw new ArgumentException("A default owner could not be determined, so owner must be defined.");

		// Clear the dialog result
		userPromptControl.Result = null;

		// WindowStartupLocation is always CenterOwner at this point, so the position always starts
		// at the top-left of the owner's screen. If no screen is found, it starts at the owner's
		// position. InitializeAction runs after this, so it can still change both.
		if (window.WindowStartupLocation != WindowStartupLocation.Manual)
			window.Position = owner.Screens.ScreenFromVisual(owner)?.Bounds.TopLeft ?? owner.Position;

		options.InitializeAction?.Invoke(window);

		// True only when a result closed the window. Esc, the title bar close button or any other
		// close returns false and falls through to CloseResult.
		if (await window.ShowDialog<bool>(owner))
			return window.UserPromptResult ?? MessageBoxResult.None;

		// When no CloseResult is set, this returns the enum's default value.
		return userPromptControl.CloseResult.GetValueOrDefault();
	}

	internal static Window? GetDefaultOwner(Window target)
	{
		Window? owner = null;

		// Attempt to find the active window
		try
		{
			var application = Application.Current;
			var lifetime = application?.ApplicationLifetime;
			if (lifetime is IClassicDesktopStyleApplicationLifetime desktopLifetime)
			{
				// The prompt itself is skipped so it is never picked as its own owner. If no other
				// window is both active and visible, MainWindow is used.
				owner = desktopLifetime.Windows.FirstOrDefault(w => w != target && w.IsActive && w.IsEffectivelyVisible)
					?? desktopLifetime.MainWindow;
			}
		}
		catch (Exception ex)
		{
			_logger?.LogError(ex, "Exception getting default owner window.");
		}

		// MainWindow can be the target itself. That case yields null, which makes ShowDialogAsync
		// throw.
		return (owner != target) ? owner : null;
	}
}
