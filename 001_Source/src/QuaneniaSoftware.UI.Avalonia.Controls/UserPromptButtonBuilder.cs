namespace QuaneniaSoftware.UI.Avalonia.Controls;

using System;

using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Data;
using global::Avalonia.Styling;

using QuaneniaSoftware.Logging;

/// <summary>
/// Provides a builder for configuring buttons that may be displayed inside <see cref="UserPrompt">
/// user prompts</see>.
/// </summary>
public sealed class UserPromptButtonBuilder {

	// Members
	private static readonly Logger? logger = LoggerFactory.DefaultInstance?.CreateLogger<UserPromptButtonBuilder>();

	private Func<Button>? buttonFactory;
	private Func<Button, object?>? contentFactory;
	private string? classes;
	private System.Windows.Input.ICommand? command;
	private object? commandParameter;
	private string? contentClipboardText;
	private bool? isCancel;
	private bool? isDefault;
	/// <summary>
	/// Null until Build has run.
	/// </summary>
	private Button? instance;
	private MessageBoxResult result;
	private ControlTheme? theme;

	/// <summary>
	/// Initializes a new instance of the <see cref="UserPromptButtonBuilder"/> class.
	/// </summary>
	private UserPromptButtonBuilder() { }


	/// <summary>
	/// Configures the builder to build a <see cref="Button"/> instance that may be displayed in a <see
	/// cref="UserPrompt"/>.
	/// </summary>
	/// <returns>
	/// A <see cref="UserPromptButtonBuilder"/> instance that may be used to further configure the button.
	/// </returns>
	public static UserPromptButtonBuilder Configure()
		=> Configure<Button>(() => new Button());

	/// <summary>
	/// Configures the builder to build a <typeparamref name="TButton"/> instance that may be displayed
	/// in a <see cref="UserPrompt"/>.
	/// </summary>
	/// <typeparam name="TButton">
	/// A <see cref="Button"/> type which is used when building the user prompt button.  If you need to
	/// construct an instance using a specific constructor, use <see cref="Configure{TButton}(Func{TButton})"/>
	/// instead.
	/// </typeparam>
	/// <returns>
	/// A <see cref="UserPromptButtonBuilder"/> instance that may be used to further configure the button.
	/// </returns>
	public static UserPromptButtonBuilder Configure<TButton>() where TButton : Button, new()
		=> Configure<TButton>(static () => new TButton());

	/// <summary>
	/// Configures the builder to build a <typeparamref name="TButton"/> instance that may be displayed
	/// in a <see cref="UserPrompt"/>.
	/// </summary>
	/// <typeparam name="TButton">
	/// A <see cref="Button"/> type which is used when building the user prompt button.
	/// </typeparam>
	/// <param name="buttonFactory">
	/// A factory method that may create the button instance.  This method may use whatever constructor
	/// to create the button.
	/// </param>
	/// <returns>
	/// A <see cref="UserPromptButtonBuilder"/> instance that may be used to further configure the button.
	/// </returns>
	public static UserPromptButtonBuilder Configure<TButton>(
		Func<TButton> buttonFactory
	)
	where TButton : Button
		=> new UserPromptButtonBuilder {
			buttonFactory = buttonFactory ?? throw new ArgumentNullException(nameof(buttonFactory))
		};

	/// <summary>
	/// Gets the action to execute after the <see cref="Build(UserPromptBuilder)"/> method has
	/// completed.
	/// </summary>
	private Action<UserPromptButtonBuilder> AfterBuildCallback { get; set; } = b => { };

	/// <summary>
	/// Gets the action to execute prior to the <see cref="Build(UserPromptBuilder)"/> method
	/// performing its initialization routine.
	/// </summary>
	private Action<UserPromptButtonBuilder> AfterInitializeCallback { get; set; } = b => { };

	/// <summary>
	/// Gets a delegate that may be used to create custom content for the button.
	/// </summary>
	private Func<Button, object?>? ContentFactory
	{
		get => this.contentFactory;
		set => this.contentFactory = value;
	}

	/// <summary>
	/// Invokes the specified action after the button has been built.
	/// </summary>
	/// <param name="callback">
	/// The action to invoke after the button has been built.  The builder instance may be used to
	/// access properties on the building result, such as <see cref="Instance"/>.
	/// </param>
	public UserPromptButtonBuilder AfterBuild(Action<UserPromptButtonBuilder> callback) {
		// Delegate combination appends, so every registered callback runs in registration order.
		// The initial no-op delegate means invocation never meets null.
		this.AfterBuildCallback += callback;
		return this;
	}

	/// <summary>
	/// Invokes the specified action after the button has been initialized.
	/// </summary>
	/// <param name="callback">
	/// The action to invoke prior to the building result being initialized.  The builder instance may
	/// be used to access properties on the building result, such as <see cref="Instance"/>.
	/// </param>
	/// <remarks>
	/// This provides an opportunity to modify properties on the builder instance that impact the
	/// building result.  If the builder instance is modified within this method, the new values will
	/// be used to initialize the building result.
	/// </remarks>
	public UserPromptButtonBuilder AfterInitialize(Action<UserPromptButtonBuilder> callback) {
		// Same combination rule as AfterBuild: callbacks accumulate and run in order.
		this.AfterInitializeCallback += callback;
		return this;
	}

	/// <summary>
	/// Builds the button instance.
	/// </summary>
	/// <param name="parent">The parent <see cref="UserPromptBuilder"/>.</param>
	public Button Build(UserPromptBuilder parent) {
		// The logger may be null, in which case no scope is opened.
		using var logScope = logger?.BeginScope();

		if (parent == null) throw new ArgumentNullException(nameof(parent));

		// The null-forgiving operator holds because the constructor is private and every Configure
		// overload rejects a null factory.
		this.Instance = this.buttonFactory!();

		// This runs after the button exists but before any builder value is applied. Calls to the
		// public With/Use methods made here therefore take effect on this build.
		this.AfterInitializeCallback(this);

		var content = this.ContentFactory?.Invoke(this.Instance);
		var clipboardText = this.ContentClipboardText;
		var isDefaultContent = false;
		var isGeneratedClipboardText = false;

		// Default the content if not specified
		if (content == null && this.Instance.Content == null) {
			isDefaultContent = true;
			content = this.Result.ToUIButtonText();
		}

		// Wrap text content so an underscore may mark an access key
		if (content is string contentText) {
			// AccessText treats an underscore-prefixed character as the access key. This is why
			// plain strings are wrapped, including the generated default.
			content = new AccessText { Text = contentText };
			if (clipboardText == null) {
				isGeneratedClipboardText = true;
				// Double underscores are parked under a placeholder so they survive as one literal
				// underscore, while single underscores (access key markers) are dropped. For
				// example, "_Save__As" becomes "Save_As".
				clipboardText = contentText.Replace("__", "<<ESCAPED>>").Replace("_", string.Empty).Replace("<<ESCAPED>>", "_");
			}
		}

		if (content != null) {
			// Content that was generated from the result is set at style priority, so a style or
			// theme can still replace it. Content the caller supplied is set as a local value,
			// which overrides styles.
			if (isDefaultContent)
				this.SetStyleValue(ContentControl.ContentProperty, content);
			else
				this.Instance.Content = content;
		}

		if (clipboardText != null) {
			// Generated clipboard text follows the same rule: style priority when derived, local
			// value when given through WithContentClipboardText.
			if (isGeneratedClipboardText)
				this.SetStyleValue(UserPromptControl.ButtonClipboardTextProperty, clipboardText);
			else
				UserPromptControl.SetButtonClipboardText(this.Instance, clipboardText);
		}

		// A null here leaves whatever the factory-created button already had.
		if (this.IsCancel.HasValue)
			this.Instance.IsCancel = this.IsCancel.Value;
		if (this.IsDefault.HasValue)
			this.Instance.IsDefault = this.IsDefault.Value;

		if (this.Command != null) {
			this.Instance.Command = this.Command;

			// The parameter is only applied together with a command. A null parameter leaves the
			// button's existing value.
			if (this.CommandParameter != null)
				this.Instance.CommandParameter = this.CommandParameter;
		}

		// The class name comes from the enum member name in lower case. A member named OK yields
		// "buttonresult-ok". Without WithResult this uses the enum's default value.
		this.Instance.Classes.Add($"buttonresult-{this.Result.ToString().ToLowerInvariant()}");

		// Classes are space separated, and repeated spaces produce no empty class names. For
		// example, "primary  wide" adds two classes.
		if (!string.IsNullOrWhiteSpace(this.Classes))
			this.Instance.Classes.AddRange(this.Classes!.Split(' ', StringSplitOptions.RemoveEmptyEntries));

		// Without WithTheme, the button keeps its own theme or the one resolved from styles.
		if (this.Theme != null)
			this.Instance.Theme = this.Theme;

		// The result is always attached, even when WithResult was never called.
		UserPromptControl.SetButtonResult(this.Instance, this.Result);

		// Callbacks here see the fully configured Instance and run last.
		this.AfterBuildCallback(this);
		// Each Build creates a new button through the factory and replaces Instance. A reused
		// builder only exposes the most recent button.
		return this.Instance;
	}

	/// <summary>
	/// Gets the button CSS classes.
	/// </summary>
	public string? Classes {
		get => this.classes;
		private set => this.classes = value;
	}

	/// <summary>
	/// Gets the button command.
	/// </summary>
	public System.Windows.Input.ICommand? Command {
		get => this.command;
		private set => this.command = value;
	}

	/// <summary>
	/// Gets the button command parameter.
	/// </summary>
	public object? CommandParameter {
		get => this.commandParameter;
		private set => this.commandParameter = value;
	}

	/// <summary>
	/// Gets the text that will appear on the clipboard when the <c>CTRL+C</c> key is pressed and the
	/// button has input focus.
	/// </summary>
	/// <remarks>
	/// This will be <see langword="null"/> unless set via the <see
	/// cref="WithContentClipboardText" /> method.
	/// </remarks>
	public string? ContentClipboardText {
		get => this.contentClipboardText;
		private set => this.contentClipboardText = value;
	}

	/// <summary>
	/// Gets the value indicating if the button should be the cancel button.
	/// </summary>
	public bool? IsCancel {
		get => this.isCancel;
		private set => this.isCancel = value;
	}

	/// <summary>
	/// Gets the value indicating if the button should be the default button.
	/// </summary>
	public bool? IsDefault {
		get => this.isDefault;
		private set => this.isDefault = value;
	}

	/// <summary>
	/// Gets the button.
	/// </summary>
	public Button? Instance {
		get => this.instance;
		private set => this.instance = value;
	}

	/// <summary>
	/// Gets the button <see cref="MessageBoxResult"/>.
	/// </summary>
	public MessageBoxResult Result {
		get => this.result;
		private set => this.result = value;
	}

	/// <summary>
	/// Gets the button theme.
	/// </summary>
	public ControlTheme? Theme {
		get => this.theme;
		private set => this.theme = value;
	}

	/// <summary>
	/// Configures the builder to set the button's <see cref="IsCancel"/> value to <see
	/// langword="true"/>.
	/// </summary>
	public UserPromptButtonBuilder UseAsCloseResult() {
		this.IsCancel = true;
		return this;
	}

	/// <summary>
	/// Configures the builder to set the button's <see cref="IsDefault"/> value to <see
	/// langword="true"/>.
	/// </summary>
	public UserPromptButtonBuilder UseAsDefaultResult() {
		this.IsDefault = true;
		return this;
	}

	/// <summary>
	/// Configures the builder to use the specified classes for the button.
	/// </summary>
	/// <param name="classes">The css classes to use for the button.</param>
	public UserPromptButtonBuilder WithClasses(
		string? classes
	) {
		this.Classes = classes;
		return this;
	}

	/// <summary>
	/// Configures the builder to use the specified command for the button.
	/// </summary>
	/// <param name="command">The command to execute when the button is clicked.</param>
	/// <param name="commandParameter">The command parameter to provide to the command that's executed when the button is clicked.</param>
	public UserPromptButtonBuilder WithCommand(
		System.Windows.Input.ICommand? command,
		object? commandParameter = null
	) {
		this.Command = command;
		this.CommandParameter = commandParameter;
		return this;
	}

	/// <summary>
	/// Configures the builder to use the specified content for the button.
	/// </summary>
	/// <param name="content">The content for the button.</param>
	public UserPromptButtonBuilder WithContent(
		object? content
	) {
		// Passing null clears any previously configured content factory, so Build falls back to
		// the button's own or the default content.
		this.ContentFactory = content is null ? null : _ => content;
		return this;
	}

	/// <summary>
	/// Configures the builder to use the return value of invoking the specified delegate for the
	/// button content.
	/// </summary>
	/// <param name="contentFactory">A factory method which returns the button content.</param>
	public UserPromptButtonBuilder WithContent(
		Func<object?> contentFactory
	) {
		// A null delegate clears the factory. Otherwise the delegate runs once per Build, ignoring
		// the button argument.
		this.ContentFactory = contentFactory is null ? null : _ => contentFactory();
		return this;
	}

	/// <summary>
	/// Configures the builder to use the return value of invoking the specified delegate for the
	/// button content.
	/// </summary>
	/// <param name="contentFactory">
	/// A factory method which returns the button <see cref="Button.Content">content</see>.  The method accepts the <see cref="Button"/> instance that was built as a parameter, which may be used to access properties of the button.
	/// </param>
	public UserPromptButtonBuilder WithContent(
		Func<Button, object?>? contentFactory
	) {
		this.ContentFactory = contentFactory;
		return this;
	}

	/// <summary>
	/// Configures the builder to use the specified clipboard text for the button.
	/// </summary>
	/// <param name="text">The clipboard text to use.</param>
	/// <remarks>
	/// This value is optional and may be used to override the automatic clipboard text extraction
	/// performed when using an underscore for an inline accelerator.
	/// </remarks>
	public UserPromptButtonBuilder WithContentClipboardText(
		string? text
	) {
		this.ContentClipboardText = text;
		return this;
	}

	/// <summary>
	/// Configures the builder to use the specified <see cref="MessageBoxResult"/> result for the
	/// button.
	/// </summary>
	/// <param name="result">The <see cref="MessageBoxResult"/> result for the button.</param>
	public UserPromptButtonBuilder WithResult(
		MessageBoxResult result
	) {
		this.Result = result;
		return this;
	}

	/// <summary>
	/// Configures the builder to use the specified theme for the button.
	/// </summary>
	/// <param name="theme">The theme for the button.</param>
	public UserPromptButtonBuilder WithTheme(
		ControlTheme theme
	) {
		this.Theme = theme;
		return this;
	}

	/// <summary>
	/// Sets a property value on the built button at style priority.
	/// </summary>
	/// <param name="property">The property to set.</param>
	/// <param name="value">The value to set.</param>
	private void SetStyleValue(AvaloniaProperty property, object? value)
		=> this.Instance!.SetValue(property, value, BindingPriority.Style);

}
