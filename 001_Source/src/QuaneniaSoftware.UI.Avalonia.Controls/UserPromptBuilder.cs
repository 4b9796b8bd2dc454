using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.Properties.Shared;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Button = Avalonia.Controls.Button;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Utility class for configuring and showing a <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptControl" /> within either
/// <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptWindow" /> or
/// <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.Primitives.UserPromptOverlayHost" />.
/// </summary>
public sealed class UserPromptBuilder
{
	/// <summary>
	/// Null when no default logger factory exists. BeginScope in BuildControl then becomes
	/// using(null), which C# allows.
	/// </summary>
	private static readonly Logger? s_logger = LoggerFactory.DefaultInstance?.CreateLogger<UserPromptBuilder>();

	/// <summary>
	/// Each WithButton call stores a new closure, so two calls never collapse into one entry. The
	/// factories run only in BuildControl.
	/// </summary>
	private readonly HashSet<Func<Button>> _buttonFactorySet = new HashSet<Func<Button>>();

	/// <summary>
	/// Set only by a non-null OnResponding callback. BuildControl subscribes to Responding only
	/// when it is true.
	/// </summary>
	private bool _hasResponderConfigured;

	/// <summary>
	/// When this is set, ShowOverlayInternal looks up the overlay window control even if CanResize
	/// is unset.
	/// </summary>
	private bool _hasOverlayInitializeConfigured;

	/// <summary>
	/// The callbacks are seeded with empty delegates, so they can be invoked without null checks.
	/// Delegate.Combine appends in registration order, and combining with null leaves the delegate
	/// unchanged.
	/// </summary>
	private Action<UserPromptBuilder> _afterBuildCallback = delegate
	{
	};

	private Action<UserPromptBuilder> _afterInitializeCallback = delegate
	{
	};

	private Action<UserPromptBuilder, UserPromptWindow> _afterInitializeWindowCallback = delegate
	{
	};

	private Action<UserPromptBuilder, MessageBoxResult> _afterShowCallback = delegate
	{
	};

	private Action<UserPromptBuilder> _beforeShowCallback = delegate
	{
	};

	private Func<UserPromptControl, object>? _checkBoxContentFactory;

	private Func<UserPromptControl, object>? _contentFactory;

	private Func<UserPromptControl, object>? _expandedInformationContentFactory;

	private Func<UserPromptControl, object>? _footerContentFactory;

	private Func<UserPromptControl, object>? _headerContentFactory;

	private Action<UserPromptBuilder, UserPromptResponseEventArgs> _respondingCallback = delegate
	{
	};

	/// <summary>
	/// Default lower bound for auto-sized width. AdjustStartupLocation caps it at the available
	/// width.
	/// </summary>
	private double m_AutoSizeMinimumWidth = 500.0;

	private Action<UserPromptBuilder, WindowControl> _afterInitializeOverlayCallback = delegate
	{
	};

	/// <summary>
	/// Static and shared by every builder. Registrations accumulate and are never removed.
	/// </summary>
	private static Action<UserPromptBuilder>? s_globalConfigureCallback = delegate
	{
	};

	private UserPromptBuilder()
	{
	}

	/// <summary>
	/// Creates a new builder instance, applying all registered global configuration callbacks.
	/// </summary>
	/// <returns>The new <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptBuilder" /> instance.</returns>
	public static UserPromptBuilder Configure()
	{
		UserPromptBuilder builder = new UserPromptBuilder();
		// Global callbacks run before the caller's own With... calls, so those calls override
		// global settings.
		s_globalConfigureCallback?.Invoke(builder);
		return builder;
	}

	/// <summary>
	/// Gets or sets the <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptDisplayMode" /> used when
	/// <see cref="P:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptBuilder.RequestedDisplayMode" /> is not set.
	/// </summary>
	/// <value>
	/// The default value is <see cref="F:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptDisplayMode.DialogPreferred" />.
	/// </value>
	public static UserPromptDisplayMode DefaultDisplayMode { get; set; } = UserPromptDisplayMode.DialogPreferred;

	/// <summary>
	/// Gets or sets the fallback title to resolve when no title is specified directly or via another method.
	/// </summary>
	public static string? FallbackTitle { get; set; }

	/// <summary>
	/// Gets or sets the default decorations (chrome) shown in standalone dialogs.
	/// </summary>
	/// <value>
	/// The default value is <see cref="F:QuaneniaSoftware.UI.Avalonia.Controls.ChromedDecorations.TitleBarOnlyPreferred" />.
	/// </value>
	public static ChromedDecorations DefaultDialogChromedDecorations { get; set; } = ChromedDecorations.TitleBarOnlyPreferred;

	/// <summary>
	/// Gets or sets the default mode of displaying the title when the prompt represents an overlay.
	/// </summary>
	/// <value>
	/// The default value is <see cref="F:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptOverlayTitleMode.ShowWhenNoHeader" />.
	/// </value>
	public static UserPromptOverlayTitleMode DefaultOverlayTitleMode { get; set; } = UserPromptOverlayTitleMode.ShowWhenNoHeader;

	/// <summary>
	/// Gets the <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptDisplayMode" /> that will actually be used for showing the prompt.
	/// </summary>
	/// <value>
	/// A <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptDisplayMode" /> that will actually be used for showing the prompt;
	/// otherwise, <c>null</c> when it cannot be determined.
	/// </value>
	public UserPromptDisplayMode? ActualDisplayMode { get; private set; }

	/// <summary>
	/// Gets whether to automatically size the <see cref="P:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptBuilder.Instance" /> within the dialog window so that it is fully visible.
	/// </summary>
	/// <value>
	/// <c>true</c> to automatically size the <see cref="P:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptBuilder.Instance" /> within the dialog window so that it is fully visible;
	/// otherwise, <c>false</c>. When not set, string content is automatically sized.
	/// </value>
	public bool? AutoSize { get; private set; }

	/// <summary>
	/// Gets the minimum width of the UserPromptControl to use when calculating the <see cref="P:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptBuilder.AutoSize" />.
	/// </summary>
	/// <value>
	/// The minimum width of the message box.
	/// </value>
	public double AutoSizeMinimumWidth
	{
		get
		{
			return m_AutoSizeMinimumWidth;
		}
		private set
		{
			m_AutoSizeMinimumWidth = value;
		}
	}

	/// <summary>
	/// Gets the <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptControl" /> that is created.
	/// </summary>
	/// <value>
	/// The <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptControl" /> that is created.
	/// </value>
	public UserPromptControl? Instance { get; private set; }

	/// <summary>
	/// Gets the owner for the prompt that will be displayed.
	/// </summary>
	public TopLevel? Owner { get; private set; }

	/// <summary>
	/// Gets the title to apply to the created prompt.
	/// </summary>
	public string? Title { get; private set; }

	/// <summary>
	/// Gets the custom data associated with the builder.
	/// </summary>
	public object? Tag { get; private set; }

	/// <summary>
	/// Registers the callback to be invoked after the control is built.
	/// </summary>
	/// <param name="callback">The callback to register.</param>
	public UserPromptBuilder AfterBuild(Action<UserPromptBuilder> callback)
	{
		// Callbacks run in registration order, after the control is fully configured.
		_afterBuildCallback = (Action<UserPromptBuilder>)Delegate.Combine(_afterBuildCallback, callback);
		return this;
	}

	/// <summary>
	/// Registers the callback to be invoked after the control is created and before it is configured.
	/// </summary>
	/// <param name="callback">The callback to register.</param>
	public UserPromptBuilder AfterInitialize(Action<UserPromptBuilder> callback)
	{
		// These run right after the control is created and before any builder option is applied.
		// Options set on the builder therefore overwrite the same properties.
		_afterInitializeCallback = (Action<UserPromptBuilder>)Delegate.Combine(_afterInitializeCallback, callback);
		return this;
	}

	/// <summary>
	/// Registers the callback to be invoked after the dialog window is initialized.
	/// </summary>
	/// <param name="callback">The callback to register.</param>
	public UserPromptBuilder AfterInitializeWindow(Action<UserPromptWindow> callback)
	{
		if (callback != null)
		{
			// The one-argument callback is adapted to the two-argument form. A null callback
			// registers nothing.
			return AfterInitializeWindow(delegate(UserPromptBuilder builder, UserPromptWindow window)
			{
				callback(window);
			});
		}
		return this;
	}

	/// <summary>
	/// Registers the callback to be invoked after the dialog window is initialized.
	/// </summary>
	/// <param name="callback">The callback to register.</param>
	public UserPromptBuilder AfterInitializeWindow(Action<UserPromptBuilder, UserPromptWindow> callback)
	{
		_afterInitializeWindowCallback = (Action<UserPromptBuilder, UserPromptWindow>)Delegate.Combine(_afterInitializeWindowCallback, callback);
		return this;
	}

	/// <summary>
	/// Registers the callback to be invoked after the prompt is closed.
	/// </summary>
	/// <param name="callback">
	/// The callback to register, which receives the <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptBuilder" />
	/// instance and <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.MessageBoxResult" /> value.
	/// </param>
	public UserPromptBuilder AfterShow(Action<UserPromptBuilder, MessageBoxResult> callback)
	{
		_afterShowCallback = (Action<UserPromptBuilder, MessageBoxResult>)Delegate.Combine(_afterShowCallback, callback);
		return this;
	}

	/// <summary>
	/// Registers the callback to be invoked before the prompt is shown.
	/// </summary>
	/// <param name="callback">The callback to register.</param>
	public UserPromptBuilder BeforeShow(Action<UserPromptBuilder> callback)
	{
		_beforeShowCallback = (Action<UserPromptBuilder>)Delegate.Combine(_beforeShowCallback, callback);
		return this;
	}

	/// <summary>
	/// Immediately builds the <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptControl" />, returning the instance, but does not show it.
	/// </summary>
	/// <returns>
	/// A <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptControl" /> instance that is created using all configured options for the builder.
	/// </returns>
	public UserPromptControl BuildWithoutShowing()
	{
		BuildControl();
		return Instance!;
	}

	/// <summary>
	/// Gets the text used for the button items when copying the prompt to the clipboard.
	/// </summary>
	public string? ButtonItemsClipboardText { get; private set; }

	/// <summary>
	/// Gets the horizontal alignment of the button items.
	/// </summary>
	/// <value>
	/// One of the enumeration values that specifies how the button items are aligned (horizontally) when they do not occupy the full width.
	/// </value>
	public HorizontalAlignment? ButtonItemsHorizontalAlignment { get; private set; }

	/// <summary>
	/// Gets whether to support dynamic resizing of the dialog window.
	/// </summary>
	/// <value>
	/// <c>true</c> to support dynamic resizing of the dialog window; otherwise, <c>false</c>.
	/// </value>
	public bool? CanResize { get; private set; }

	/// <summary>
	/// Gets the text used for the check box content when copying the prompt to the clipboard.
	/// </summary>
	public string? CheckBoxContentClipboardText { get; private set; }

	/// <summary>
	/// Gets the template used to render the content of the generated <see cref="P:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptControl.CheckBoxContent" />.
	/// </summary>
	/// <value>
	/// The template used to render the content of the generated
	/// <see cref="P:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptControl.CheckBoxContent" />.
	/// </value>
	public IDataTemplate? CheckBoxContentTemplate { get; private set; }

	/// <summary>
	/// Gets the <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.MessageBoxResult" /> to use when user prompt is closed via window UI.
	/// </summary>
	/// <value>
	/// The <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.MessageBoxResult" /> to use when user prompt is closed via window UI.
	/// </value>
	public MessageBoxResult? CloseResult { get; private set; }

	/// <summary>
	/// Gets the text used for the content when copying the prompt to the clipboard.
	/// </summary>
	public string? ContentClipboardText { get; private set; }

	/// <summary>
	/// Gets the <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.MessageBoxResult" /> to use when user prompt is closed via keyboard.
	/// </summary>
	/// <value>
	/// The <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.MessageBoxResult" /> to use when user prompt is closed via keyboard.
	/// </value>
	public MessageBoxResult? DefaultResult { get; private set; }

	/// <summary>
	/// Gets the text to use in the header button when the expanded information is collapsed.
	/// </summary>
	public string? ExpandedInformationCollapsedHeaderText { get; private set; }

	/// <summary>
	/// Gets the text used for the expanded information when copying the prompt to the clipboard.
	/// </summary>
	public string? ExpandedInformationContentClipboardText { get; private set; }

	/// <summary>
	/// Gets the <see cref="T:Avalonia.Controls.Templates.IDataTemplate" /> used to display the expanded information content.
	/// </summary>
	public IDataTemplate? ExpandedInformationContentTemplate { get; private set; }

	/// <summary>
	/// Gets the text to use in the header button when the expanded information is expanded.
	/// </summary>
	public string? ExpandedInformationExpandedHeaderText { get; private set; }

	/// <summary>
	/// Gets the text used for the footer when copying the prompt to the clipboard.
	/// </summary>
	public string? FooterClipboardText { get; private set; }

	/// <summary>
	/// Gets the <see cref="T:Avalonia.Controls.Templates.IDataTemplate" /> used to display the footer content.
	/// </summary>
	public IDataTemplate? FooterTemplate { get; private set; }

	/// <summary>
	/// Gets the footer icon.
	/// </summary>
	/// <value>The footer icon.</value>
	public object? FooterIcon { get; private set; }

	/// <summary>
	/// Gets the template for footer icon.
	/// </summary>
	/// <value>The template for footer icon.</value>
	public IDataTemplate? FooterIconTemplate { get; private set; }

	/// <summary>
	/// Gets the footer image.
	/// </summary>
	/// <value>The footer image.</value>
	[Obsolete("Use 'FooterIcon' instead.")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Browsable(false)]
	public IImage? FooterImage => FooterIcon as IImage;

	/// <summary>
	/// Gets the brush to fill as the background color of the header.
	/// </summary>
	/// <value>
	/// The brush to fill as the background color of the header.
	/// </value>
	public IBrush? HeaderBackground { get; private set; }

	/// <summary>
	/// Gets the brush to use when the header's <see cref="P:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptBuilder.HeaderBorderThickness" /> is non-zero.
	/// </summary>
	/// <value>
	/// The brush to use when the header's <see cref="P:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptBuilder.HeaderBorderThickness" /> is non-zero.
	/// </value>
	public IBrush? HeaderBorderBrush { get; private set; }

	/// <summary>
	/// Gets the thickness of the header's border.
	/// </summary>
	/// <value>
	/// The thickness of the border of the user prompt header.
	/// </value>
	public Thickness? HeaderBorderThickness { get; private set; }

	/// <summary>
	/// Gets the text used for the header when copying the prompt to the clipboard.
	/// </summary>
	public string? HeaderClipboardText { get; private set; }

	/// <summary>
	/// Gets the size of the header's font, in points.
	/// </summary>
	/// <value>
	/// The size of the header's font, in points.
	/// </value>
	public double? HeaderFontSize { get; private set; }

	/// <summary>
	/// Gets the brush to use when painting the foreground color of the header.
	/// </summary>
	/// <value>
	/// The brush to use when painting the foreground color of the header.
	/// </value>
	public IBrush? HeaderForeground { get; private set; }

	/// <summary>
	/// Gets the <see cref="T:Avalonia.Controls.Templates.IDataTemplate" /> used to display the header content.
	/// </summary>
	public IDataTemplate? HeaderTemplate { get; private set; }

	/// <summary>
	/// Gets the help command.
	/// </summary>
	/// <value>The help command.</value>
	public ICommand? HelpCommand { get; private set; }

	/// <summary>
	/// Gets the help command parameter.
	/// </summary>
	/// <value>The help command parameter.</value>
	public object? HelpCommandParameter { get; private set; }

	/// <summary>
	/// Gets the horizontal alignment of the content.
	/// </summary>
	/// <value>
	/// One of the enumeration values that specifies how the content is aligned (horizontally) when it does not occupy the full width.
	/// </value>
	public HorizontalAlignment? HorizontalContentAlignment { get; private set; }

	/// <summary>
	/// Gets how to display the horizontal scroll bar for the <see cref="P:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptControl.Content" />.
	/// </summary>
	public ScrollBarVisibility? HorizontalScrollBarVisibility { get; private set; }

	/// <summary>
	/// Gets whether the check box is checked.
	/// </summary>
	/// <value>
	/// <c>true</c> if the check box is checked; otherwise, <c>false</c>.
	/// </value>
	public bool? IsChecked { get; private set; }

	/// <summary>
	/// Gets whether the information is expanded.
	/// </summary>
	/// <value><c>true</c> if the information is expanded; otherwise, <c>false</c>.</value>
	public bool? IsExpanded { get; private set; }

	/// <summary>
	/// Gets the standard buttons to display.
	/// </summary>
	public MessageBoxButtons? StandardButtons { get; private set; }

	/// <summary>
	/// Gets the standard status icon to display.
	/// </summary>
	public MessageBoxImage? StandardStatusIcon { get; private set; }

	/// <summary>
	/// Gets the standard status image to display.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Browsable(false)]
	[Obsolete("Use 'StandardStatusIcon' instead.")]
	public MessageBoxImage? StandardStatusImage => StandardStatusIcon;

	/// <summary>
	/// Gets the custom status icon to display.
	/// </summary>
	public object? StatusIcon { get; private set; }

	/// <summary>
	/// Gets the template for the status icon.
	/// </summary>
	public IDataTemplate? StatusIconTemplate { get; private set; }

	/// <summary>
	/// Gets the custom status image to display.
	/// </summary>
	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Obsolete("Use 'StatusIcon' instead.")]
	public IImage? StatusImage => StatusIcon as IImage;

	/// <summary>
	/// Gets the vertical alignment of the content.
	/// </summary>
	public VerticalAlignment? VerticalContentAlignment { get; private set; }

	/// <summary>
	/// Gets how to display the vertical scroll bar for the <see cref="P:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptControl.Content" />.
	/// </summary>
	public ScrollBarVisibility? VerticalScrollBarVisibility { get; private set; }

	/// <summary>
	/// Gets the startup location of the dialog window.
	/// </summary>
	public WindowStartupLocation? WindowStartupLocation { get; private set; }

	/// <summary>
	/// Registers the callback to be invoked when the user responds to the prompt.
	/// </summary>
	/// <param name="callback">The callback to register.</param>
	public UserPromptBuilder OnResponding(Action<UserPromptBuilder, UserPromptResponseEventArgs> callback)
	{
		// A null callback does not mark a responder as configured.
		_hasResponderConfigured |= callback != null;
		_respondingCallback = (Action<UserPromptBuilder, UserPromptResponseEventArgs>)Delegate.Combine(_respondingCallback, callback);
		return this;
	}

	/// <summary>
	/// Registers a global callback that is always called when the builder returned by <see cref="M:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptBuilder.Configure" /> is configured.
	/// </summary>
	/// <param name="callback">The callback to register, which receives the <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptBuilder" /> instance.</param>
	public static void RegisterGlobalConfigureCallback(Action<UserPromptBuilder> callback)
	{
		// Applies to every builder created by Configure from now on.
		s_globalConfigureCallback = (Action<UserPromptBuilder>)Delegate.Combine(s_globalConfigureCallback, callback);
	}

	/// <summary>
	/// Sets whether the prompt is automatically sized and, optionally, its minimum width.
	/// </summary>
	public UserPromptBuilder WithAutoSize(bool? autoSize, double? minimumWidth = null)
	{
		// Null means auto-size is decided at build time: string content is auto-sized, other
		// content is not.
		AutoSize = autoSize;
		if (minimumWidth.HasValue)
		{
			// Without a value, the current minimum width, 500 by default, is kept.
			AutoSizeMinimumWidth = minimumWidth.Value;
		}
		return this;
	}

	/// <summary>
	/// Adds a button that is configured by the specified action.
	/// </summary>
	public UserPromptBuilder WithButton(Action<UserPromptButtonBuilder> configure)
	{
		if (configure == null)
		{
			throw new ArgumentNullException("configure");
		}
		// The configure action runs when BuildControl invokes the factory, not now. It sees the
		// builder's state at build time.
		_buttonFactorySet.Add(() =>
		{
			UserPromptButtonBuilder buttonBuilder = UserPromptButtonBuilder.Configure();
			configure(buttonBuilder);
			return buttonBuilder.Build(this);
		});
		return this;
	}

	/// <summary>
	/// Adds a button that is created by the specified button builder.
	/// </summary>
	public UserPromptBuilder WithButton(UserPromptButtonBuilder buttonBuilder)
	{
		if (buttonBuilder == null)
		{
			throw new ArgumentNullException("buttonBuilder");
		}
		// The same button builder passed twice is built twice, once per stored factory.
		_buttonFactorySet.Add(() => buttonBuilder.Build(this));
		return this;
	}

	/// <summary>
	/// Adds a button for the specified result.
	/// </summary>
	public UserPromptBuilder WithButton(MessageBoxResult result, ICommand? command = null, object? commandParameter = null, string? label = null, Action<UserPromptButtonBuilder>? afterInitialize = null)
	{
		return WithButton(delegate(UserPromptButtonBuilder builder)
		{
			builder.WithResult(result).AfterInitialize(afterInitialize);
			if (label != null)
			{
				builder.WithContent(label);
				// Clipboard text drops access-key underscores: a single "_" is removed and "__"
				// becomes a literal "_". For example, "_Save__As" becomes "Save_As".
				builder.WithContentClipboardText(label.Replace("__", "<<ESCAPED>>").Replace("_", string.Empty).Replace("<<ESCAPED>>", "_"));
			}
			if (command != null)
			{
				builder.WithCommand(command, commandParameter);
			}
		});
	}

	/// <summary>
	/// Sets the text used for the button items when copying the prompt to the clipboard.
	/// </summary>
	public UserPromptBuilder WithButtonItemsClipboardText(string? text)
	{
		ButtonItemsClipboardText = text;
		return this;
	}

	/// <summary>
	/// Sets the horizontal alignment of the button items.
	/// </summary>
	public UserPromptBuilder WithButtonItemsHorizontalAlignment(HorizontalAlignment? alignment)
	{
		ButtonItemsHorizontalAlignment = alignment;
		return this;
	}

	/// <summary>
	/// Sets whether the dialog window can be resized.
	/// </summary>
	public UserPromptBuilder WithCanResize(bool? canResize)
	{
		CanResize = canResize;
		return this;
	}

	/// <summary>
	/// Sets the check box content and its checked state.
	/// </summary>
	public UserPromptBuilder WithCheckBox(object? content, bool isChecked = false)
	{
		return WithCheckBoxContent(content).WithIsChecked(isChecked);
	}

	/// <summary>
	/// Sets the check box content.
	/// </summary>
	public UserPromptBuilder WithCheckBoxContent(object? content)
	{
		// The value is captured now. Passing null makes the factory yield null, which
		// AdaptContentDelegate passes through so nothing is set.
		_checkBoxContentFactory = control => content!;
		return this;
	}

	/// <summary>
	/// Sets the factory that creates the check box content.
	/// </summary>
	public UserPromptBuilder WithCheckBoxContent(Func<object>? contentFactory)
	{
		// A null factory clears any previous content setting.
		_checkBoxContentFactory = contentFactory != null ? new Func<UserPromptControl, object>(control => contentFactory()) : null;
		return this;
	}

	/// <summary>
	/// Sets the factory that creates the check box content.
	/// </summary>
	public UserPromptBuilder WithCheckBoxContent(Func<UserPromptControl, object>? contentFactory)
	{
		_checkBoxContentFactory = contentFactory;
		return this;
	}

	/// <summary>
	/// Sets the text used for the check box content when copying the prompt to the clipboard.
	/// </summary>
	public UserPromptBuilder WithCheckBoxContentClipboardText(string? text)
	{
		CheckBoxContentClipboardText = text;
		return this;
	}

	/// <summary>
	/// Sets the template used to display the check box content.
	/// </summary>
	public UserPromptBuilder WithCheckBoxContentTemplate(IDataTemplate? contentTemplate)
	{
		CheckBoxContentTemplate = contentTemplate;
		return this;
	}

	/// <summary>
	/// Sets the result to use when the prompt is closed via window UI.
	/// </summary>
	public UserPromptBuilder WithCloseResult(MessageBoxResult? result)
	{
		CloseResult = result;
		return this;
	}

	/// <summary>
	/// Sets the content.
	/// </summary>
	public UserPromptBuilder WithContent(object? content)
	{
		// For the main content, a factory that yields null makes BuildControl throw "No content
		// configured."
		_contentFactory = control => content!;
		return this;
	}

	/// <summary>
	/// Sets the factory that creates the content.
	/// </summary>
	public UserPromptBuilder WithContent(Func<object>? contentFactory)
	{
		_contentFactory = contentFactory != null ? new Func<UserPromptControl, object>(control => contentFactory()) : null;
		return this;
	}

	/// <summary>
	/// Sets the factory that creates the content.
	/// </summary>
	public UserPromptBuilder WithContent(Func<UserPromptControl, object>? contentFactory)
	{
		_contentFactory = contentFactory;
		return this;
	}

	/// <summary>
	/// Sets the text used for the content when copying the prompt to the clipboard.
	/// </summary>
	public UserPromptBuilder WithContentClipboardText(string? text)
	{
		ContentClipboardText = text;
		return this;
	}

	/// <summary>
	/// Sets the result to use when the prompt is closed via keyboard.
	/// </summary>
	public UserPromptBuilder WithDefaultResult(MessageBoxResult? result)
	{
		DefaultResult = result;
		return this;
	}

	/// <summary>
	/// Sets the expanded information header texts and content.
	/// </summary>
	public UserPromptBuilder WithExpandedInformation(string? collapsedHeaderText, string? expandedHeaderText, object? expandedContent)
	{
		return WithExpandedInformationHeaderText(collapsedHeaderText, expandedHeaderText).WithExpandedInformationContent(expandedContent);
	}

	/// <summary>
	/// Sets the expanded information content.
	/// </summary>
	public UserPromptBuilder WithExpandedInformationContent(object? content)
	{
		_expandedInformationContentFactory = control => content!;
		return this;
	}

	/// <summary>
	/// Sets the factory that creates the expanded information content.
	/// </summary>
	public UserPromptBuilder WithExpandedInformationContent(Func<object>? contentFactory)
	{
		_expandedInformationContentFactory = contentFactory != null ? new Func<UserPromptControl, object>(control => contentFactory()) : null;
		return this;
	}

	/// <summary>
	/// Sets the factory that creates the expanded information content.
	/// </summary>
	public UserPromptBuilder WithExpandedInformationContent(Func<UserPromptControl, object>? contentFactory)
	{
		_expandedInformationContentFactory = contentFactory;
		return this;
	}

	/// <summary>
	/// Sets the text used for the expanded information when copying the prompt to the clipboard.
	/// </summary>
	public UserPromptBuilder WithExpandedInformationContentClipboardText(string? text)
	{
		ExpandedInformationContentClipboardText = text;
		return this;
	}

	/// <summary>
	/// Sets the template used to display the expanded information content.
	/// </summary>
	public UserPromptBuilder WithExpandedInformationContentTemplate(IDataTemplate? contentTemplate)
	{
		ExpandedInformationContentTemplate = contentTemplate;
		return this;
	}

	/// <summary>
	/// Sets the header text used for both the collapsed and expanded states of the expanded information.
	/// </summary>
	public UserPromptBuilder WithExpandedInformationHeaderText(string? headerText)
	{
		ExpandedInformationCollapsedHeaderText = headerText;
		ExpandedInformationExpandedHeaderText = headerText;
		return this;
	}

	/// <summary>
	/// Sets the header texts used for the collapsed and expanded states of the expanded information.
	/// </summary>
	public UserPromptBuilder WithExpandedInformationHeaderText(string? collapsedHeaderText, string? expandedHeaderText)
	{
		ExpandedInformationCollapsedHeaderText = collapsedHeaderText;
		ExpandedInformationExpandedHeaderText = expandedHeaderText;
		return this;
	}

	/// <summary>
	/// Sets whether the check box is checked.
	/// </summary>
	public UserPromptBuilder WithIsChecked(bool? isChecked)
	{
		IsChecked = isChecked;
		return this;
	}

	/// <summary>
	/// Binds the checked state of the check box to the specified getter and setter.
	/// </summary>
	public UserPromptBuilder WithIsChecked(Func<bool> getter, Action<bool> setter)
	{
		if (getter == null)
		{
			throw new ArgumentNullException("getter");
		}
		if (setter == null)
		{
			throw new ArgumentNullException("setter");
		}
		// The getter is read right after the control is created. An IsChecked value set on the
		// builder is applied later in BuildControl and so takes precedence.
		return AfterInitialize(delegate
		{
			Instance!.IsChecked = getter();
		}).AfterShow(delegate
		{
			// The setter runs only after Show completes, never for BuildWithoutShowing.
			setter(Instance!.IsChecked);
		});
	}

	/// <summary>
	/// Sets whether the expanded information is expanded.
	/// </summary>
	public UserPromptBuilder WithIsExpanded(bool? isExpanded)
	{
		IsExpanded = isExpanded;
		return this;
	}

	/// <summary>
	/// Sets the text used for the footer when copying the prompt to the clipboard.
	/// </summary>
	public UserPromptBuilder WithFooterClipboardText(string? text)
	{
		FooterClipboardText = text;
		return this;
	}

	/// <summary>
	/// Sets the footer content.
	/// </summary>
	public UserPromptBuilder WithFooterContent(object? content)
	{
		_footerContentFactory = control => content!;
		return this;
	}

	/// <summary>
	/// Sets the factory that creates the footer content.
	/// </summary>
	public UserPromptBuilder WithFooterContent(Func<object>? contentFactory)
	{
		_footerContentFactory = contentFactory != null ? new Func<UserPromptControl, object>(control => contentFactory()) : null;
		return this;
	}

	/// <summary>
	/// Sets the factory that creates the footer content.
	/// </summary>
	public UserPromptBuilder WithFooterContent(Func<UserPromptControl, object>? contentFactory)
	{
		_footerContentFactory = contentFactory;
		return this;
	}

	/// <summary>
	/// Sets the footer icon and its optional template.
	/// </summary>
	public UserPromptBuilder WithFooterIcon(object? icon, IDataTemplate? template = null)
	{
		FooterIcon = icon;
		FooterIconTemplate = template;
		return this;
	}

	/// <summary>
	/// Sets the footer image.
	/// </summary>
	[Obsolete("Use 'WithFooterIcon' instead.")]
	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public UserPromptBuilder WithFooterImage(IImage? image)
	{
		FooterIcon = image;
		return this;
	}

	/// <summary>
	/// Sets the template used to display the footer content.
	/// </summary>
	public UserPromptBuilder WithFooterTemplate(IDataTemplate? contentTemplate)
	{
		FooterTemplate = contentTemplate;
		return this;
	}

	/// <summary>
	/// Sets the header background brush.
	/// </summary>
	public UserPromptBuilder WithHeaderBackground(IBrush? brush)
	{
		HeaderBackground = brush;
		return this;
	}

	/// <summary>
	/// Sets the header background color.
	/// </summary>
	public UserPromptBuilder WithHeaderBackground(Color? color)
	{
		// The colour is used fully opaque. Null clears the brush.
		IBrush? brush = color.HasValue ? new SolidColorBrush(color.Value, 1.0) : null;
		return WithHeaderBackground(brush);
	}

	/// <summary>
	/// Sets the header border brush.
	/// </summary>
	public UserPromptBuilder WithHeaderBorderBrush(IBrush? brush)
	{
		HeaderBorderBrush = brush;
		return this;
	}

	/// <summary>
	/// Sets the header border color.
	/// </summary>
	public UserPromptBuilder WithHeaderBorderBrush(Color? color)
	{
		IBrush? brush = color.HasValue ? new SolidColorBrush(color.Value, 1.0) : null;
		return WithHeaderBorderBrush(brush);
	}

	/// <summary>
	/// Sets the header border thickness.
	/// </summary>
	public UserPromptBuilder WithHeaderBorderThickness(Thickness? thickness)
	{
		HeaderBorderThickness = thickness;
		return this;
	}

	/// <summary>
	/// Sets the text used for the header when copying the prompt to the clipboard.
	/// </summary>
	public UserPromptBuilder WithHeaderClipboardText(string? text)
	{
		HeaderClipboardText = text;
		return this;
	}

	/// <summary>
	/// Sets the header content.
	/// </summary>
	public UserPromptBuilder WithHeaderContent(object? content)
	{
		_headerContentFactory = control => content!;
		return this;
	}

	/// <summary>
	/// Sets the factory that creates the header content.
	/// </summary>
	public UserPromptBuilder WithHeaderContent(Func<object>? contentFactory)
	{
		_headerContentFactory = contentFactory != null ? new Func<UserPromptControl, object>(control => contentFactory()) : null;
		return this;
	}

	/// <summary>
	/// Sets the factory that creates the header content.
	/// </summary>
	public UserPromptBuilder WithHeaderContent(Func<UserPromptControl, object>? contentFactory)
	{
		_headerContentFactory = contentFactory;
		return this;
	}

	/// <summary>
	/// Sets the header font size.
	/// </summary>
	public UserPromptBuilder WithHeaderFontSize(double? fontSize)
	{
		HeaderFontSize = fontSize;
		return this;
	}

	/// <summary>
	/// Sets the header foreground brush.
	/// </summary>
	public UserPromptBuilder WithHeaderForeground(IBrush? brush)
	{
		HeaderForeground = brush;
		return this;
	}

	/// <summary>
	/// Sets the header foreground color.
	/// </summary>
	public UserPromptBuilder WithHeaderForeground(Color? color)
	{
		IBrush? brush = color.HasValue ? new SolidColorBrush(color.Value, 1.0) : null;
		return WithHeaderForeground(brush);
	}

	/// <summary>
	/// Sets the template used to display the header content.
	/// </summary>
	public UserPromptBuilder WithHeaderTemplate(IDataTemplate? contentTemplate)
	{
		HeaderTemplate = contentTemplate;
		return this;
	}

	/// <summary>
	/// Sets the action to invoke when help is requested.
	/// </summary>
	public UserPromptBuilder WithHelpCommand(Action? helpAction)
	{
		// The help action ignores the command parameter, and any earlier HelpCommandParameter is
		// cleared.
		HelpCommand = helpAction != null ? new DelegateCommand<object>(parameter => helpAction()) : null;
		HelpCommandParameter = null;
		return this;
	}

	/// <summary>
	/// Sets the command to execute when help is requested.
	/// </summary>
	public UserPromptBuilder WithHelpCommand(ICommand? helpCommand, object? helpCommandParameter = null)
	{
		HelpCommand = helpCommand;
		HelpCommandParameter = helpCommandParameter;
		return this;
	}

	/// <summary>
	/// Sets the horizontal alignment of the content.
	/// </summary>
	public UserPromptBuilder WithHorizontalContentAlignment(HorizontalAlignment? alignment)
	{
		HorizontalContentAlignment = alignment;
		return this;
	}

	/// <summary>
	/// Sets the owner of the prompt.
	/// </summary>
	public UserPromptBuilder WithOwner(TopLevel? owner)
	{
		Owner = owner;
		return this;
	}

	/// <summary>
	/// Sets the visibility of both scroll bars.
	/// </summary>
	public UserPromptBuilder WithScrollBarVisibility(ScrollBarVisibility? visibility)
	{
		HorizontalScrollBarVisibility = visibility;
		VerticalScrollBarVisibility = visibility;
		return this;
	}

	/// <summary>
	/// Sets the visibility of the horizontal and vertical scroll bars.
	/// </summary>
	public UserPromptBuilder WithScrollBarVisibility(ScrollBarVisibility? horizontal, ScrollBarVisibility? vertical)
	{
		HorizontalScrollBarVisibility = horizontal;
		VerticalScrollBarVisibility = vertical;
		return this;
	}

	/// <summary>
	/// Sets the standard buttons to display.
	/// </summary>
	public UserPromptBuilder WithStandardButtons(MessageBoxButtons? standardButtons)
	{
		StandardButtons = standardButtons;
		return this;
	}

	/// <summary>
	/// Sets the standard status icon.
	/// </summary>
	public UserPromptBuilder WithStatusIcon(MessageBoxImage? icon)
	{
		StandardStatusIcon = icon;
		return this;
	}

	/// <summary>
	/// Sets a custom status icon and its optional template.
	/// </summary>
	public UserPromptBuilder WithStatusIcon(object? icon, IDataTemplate? template = null)
	{
		StatusIcon = icon;
		StatusIconTemplate = template;
		return this;
	}

	/// <summary>
	/// Sets the standard status image.
	/// </summary>
	[Obsolete("Use 'WithStatusIcon' instead.")]
	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public UserPromptBuilder WithStatusImage(MessageBoxImage? image)
	{
		StandardStatusIcon = image;
		return this;
	}

	/// <summary>
	/// Sets a custom status image.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Obsolete("Use 'WithStatusIcon' instead.")]
	[Browsable(false)]
	public UserPromptBuilder WithStatusImage(IImage? image)
	{
		StatusIcon = image;
		return this;
	}

	/// <summary>
	/// Sets custom data associated with the builder.
	/// </summary>
	public UserPromptBuilder WithTag(object? tag)
	{
		Tag = tag;
		return this;
	}

	/// <summary>
	/// Sets the title of the prompt.
	/// </summary>
	public UserPromptBuilder WithTitle(string? title)
	{
		Title = title;
		return this;
	}

	/// <summary>
	/// Sets the vertical alignment of the content.
	/// </summary>
	public UserPromptBuilder WithVerticalContentAlignment(VerticalAlignment? alignment)
	{
		VerticalContentAlignment = alignment;
		return this;
	}

	/// <summary>
	/// Sets the startup location of the dialog window.
	/// </summary>
	public UserPromptBuilder WithWindowStartupLocation(WindowStartupLocation? startupLocation)
	{
		WindowStartupLocation = startupLocation;
		return this;
	}

	/// <summary>
	/// Called when the built control is attached to the visual tree, to size and position it.
	/// </summary>
	private void OnAvaloniaWindowAttachedToVisualTree(object? sender, VisualTreeAttachmentEventArgs e)
	{
		// An overlay is always centered on its owner. A dialog uses the requested startup
		// location.
		WindowStartupLocation? requestedStartupLocation = ((ActualDisplayMode.GetValueOrDefault() == UserPromptDisplayMode.Overlay) ? global::Avalonia.Controls.WindowStartupLocation.CenterOwner : WindowStartupLocation);
		UserPromptWindow? avaloniaWindow = null;
		// A null width means no fitting width was found, so only the startup location may change.
		double? width = AdjustStartupLocation(Instance!, requestedStartupLocation, out var centeredStartupLocation);
		WindowStartupLocation? windowStartupLocation = centeredStartupLocation ?? requestedStartupLocation;
		if (width.HasValue || windowStartupLocation.HasValue)
		{
			// Only a UserPromptWindow host gets its startup location set here. An overlay's host
			// is not a UserPromptWindow.
			avaloniaWindow = TopLevel.GetTopLevel(Instance) as UserPromptWindow;
			if (windowStartupLocation.HasValue && avaloniaWindow != null)
			{
				avaloniaWindow.WindowStartupLocation = windowStartupLocation.Value;
			}
		}
		if (!width.HasValue)
		{
			return;
		}
		if (avaloniaWindow != null && avaloniaWindow.CanResize)
		{
			// Posted so it runs after the window's own first sizing and placement.
			Dispatcher.UIThread.Post(delegate
			{
				// A centered window is shifted by half its width change to stay centered. From 800
				// to 600 wide, widthChange is 200 and X moves right by 100.
				if (avaloniaWindow.WindowStartupLocation == global::Avalonia.Controls.WindowStartupLocation.CenterScreen || avaloniaWindow.WindowStartupLocation == global::Avalonia.Controls.WindowStartupLocation.CenterOwner)
				{
					double widthChange = avaloniaWindow.Width - width.Value;
					PixelPoint position = avaloniaWindow.Position;
					position = position.WithX(position.X + (int)(widthChange / 2.0).Round(RoundMode.Normal));
					avaloniaWindow.Position = position;
				}
				avaloniaWindow.Width = width.Value;
				// Width-and-height sizing would override the width just set, so only height stays
				// content-sized.
				if (avaloniaWindow.SizeToContent == SizeToContent.WidthAndHeight)
				{
					avaloniaWindow.SizeToContent = SizeToContent.Height;
				}
			});
			return;
		}
		// For an overlay, a resizable WindowControl takes the width. Otherwise the control itself
		// is fixed to it.
		if (Instance!.FindAncestorOfType<WindowControl>() is WindowControl windowControl && windowControl.CanResize)
		{
			windowControl.Width = width.Value;
			return;
		}
		Instance.Width = width.Value;
	}

	/// <summary>
	/// Determines the width of the control and the centered startup location that fit the owner or the screen.
	/// </summary>
	/// <param name="control">The UserPromptControl.</param>
	/// <param name="requestedStartupLocation">The requested startup location.</param>
	/// <param name="centeredStartupLocation">The centered startup location after adjustment.</param>
	/// <returns>
	/// The width to apply; otherwise, <c>null</c> when no resizing of the dialog is appropriate.
	/// </returns>
	private double? AdjustStartupLocation(UserPromptControl control, WindowStartupLocation? requestedStartupLocation, out WindowStartupLocation? centeredStartupLocation)
	{
		centeredStartupLocation = null;
		// With no request, both owner and screen are tried. CenterOwner allows only the owner; any
		// other value allows only the screen.
		bool canCenterOnOwner = !requestedStartupLocation.HasValue || requestedStartupLocation.Value == global::Avalonia.Controls.WindowStartupLocation.CenterOwner;
		bool canCenterOnScreen = !requestedStartupLocation.HasValue || requestedStartupLocation.Value != global::Avalonia.Controls.WindowStartupLocation.CenterOwner;
		Layoutable layoutable = control;
		if (layoutable != null && (canCenterOnOwner || canCenterOnScreen))
		{
			TopLevel? topLevel = GetOwnerInternal();
			// If the owner is not a loaded Window, the window hosting the control is used to find
			// the screen.
			if (!(topLevel is Window window) || !window.IsLoaded)
			{
				window = control.FindAncestorOfType<Window>();
			}
			if (TryGetCurrentScreenInfo(window, out var workingArea, out var scaling))
			{
				// The working area is in physical pixels; dividing by scaling gives
				// device-independent units. For example, 2560 x 1400 at scaling 2.0 becomes 1280 x
				// 700.
				workingArea = new Size(workingArea.Width / scaling.X, workingArea.Height / scaling.Y);
				// With no owner, only the screen can serve as the reference.
				if (topLevel == null)
				{
					canCenterOnOwner = false;
					canCenterOnScreen = true;
				}
			}
			else
			{
				// Without screen info, only the owner can serve. If there is also no owner, both
				// passes are skipped and null is returned.
				canCenterOnScreen = false;
				canCenterOnOwner = true;
			}
			if (topLevel == null)
			{
				canCenterOnOwner = false;
			}
			Size clientSize;
			// Pass 0 fits within the owner's client area. Pass 1 fits within the screen working
			// area.
			foreach (int pass in new int[2] { 0, 1 })
			{
				if (pass == 0 && !canCenterOnOwner)
				{
					continue;
				}
				if (pass == 1 && !canCenterOnScreen)
				{
					break;
				}
				clientSize = ((pass == 0) ? topLevel!.ClientSize : workingArea);
				// The minimum width cannot exceed the available width. A 400-wide area gives a
				// minimum of 400 instead of 500.
				double minimumWidth = Math.Min(AutoSizeMinimumWidth, clientSize.Width);
				// The target is content no taller than 70% of the available height.
				double maximumHeight = clientSize.Height * 0.7;
				double width = clientSize.Width;
				// Candidates are the minimum, then 50, 62.5, 75 and 87.5% of the available width
				// when greater than the minimum. With 1280 and 500, that gives 500, 640, 800, 960
				// and 1120; with 800 and 500, it gives 500, 600 and 700.
				List<double> list = new List<double>(5) { minimumWidth };
				double[] array = new double[4] { 0.5, 0.625, 0.75, 0.875 };
				foreach (double fraction in array)
				{
					double fractionWidth = width * fraction;
					if (fractionWidth > minimumWidth && fractionWidth < clientSize.Width)
					{
						list.Add(fractionWidth);
					}
				}
				double result = minimumWidth;
				// The narrowest candidate whose height fits is taken. If none fits, the widest
				// candidate is used. An infinite desired height stops the search at once.
				foreach (double item in list)
				{
					result = item;
					layoutable.Measure(new Size(item, double.PositiveInfinity));
					if (double.IsPositiveInfinity(layoutable.DesiredSize.Height))
					{
						break;
					}
					if (layoutable.DesiredSize.Height <= maximumHeight)
					{
						break;
					}
				}
				// The owner pass is accepted only if the last measured size fits inside the owner.
				// Otherwise the screen pass is tried.
				if (pass == 0 && layoutable.DesiredSize.Width <= clientSize.Width && layoutable.DesiredSize.Height <= clientSize.Height)
				{
					centeredStartupLocation = global::Avalonia.Controls.WindowStartupLocation.CenterOwner;
					return result;
				}
				// The screen pass is always accepted once it runs.
				if (pass == 1)
				{
					centeredStartupLocation = global::Avalonia.Controls.WindowStartupLocation.CenterScreen;
					return result;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Attempts to get the current screen info.
	/// </summary>
	/// <param name="window">The window.</param>
	/// <param name="workingArea">The working area.</param>
	/// <param name="scaling">The scaling.</param>
	/// <returns>A value indicating whether the screen info was got.</returns>
	private static bool TryGetCurrentScreenInfo([MaybeNullWhen(false)] Window? window, [MaybeNullWhen(false)] out Size workingArea, [MaybeNullWhen(false)] out Point scaling)
	{
		try
		{
			// An ObjectDisposedException from the screen lookup counts as no screen info: the
			// result is false, with scaling 1 and an empty working area.
			Screen? screen = ((window != null) ? window.Screens.ScreenFromWindow(window) : null);
			if (screen != null)
			{
				scaling = new Point(screen.Scaling, screen.Scaling);
				workingArea = new Size((double)screen.WorkingArea.Width, (double)screen.WorkingArea.Height);
				return true;
			}
		}
		catch (ObjectDisposedException)
		{
		}
		scaling = new Point(1.0, 1.0);
		workingArea = default(Size);
		return false;
	}

	/// <summary>
	/// Resolves the owner of the prompt.
	/// </summary>
	/// <returns>The owner of the prompt; otherwise, <c>null</c>.</returns>
	private TopLevel? GetOwnerInternal()
	{
		TopLevel? defaultOwner = null;
		TopLevel? owner = Owner;
		// An explicit owner always wins. Otherwise desktop apps use the prompt window's default
		// owner, single-view apps use the main view's top level, and any other lifetime yields
		// null.
		if (owner == null)
		{
			IApplicationLifetime? applicationLifetime = Application.Current?.ApplicationLifetime;
			if (!(applicationLifetime is IClassicDesktopStyleApplicationLifetime))
			{
				if (applicationLifetime is ISingleViewApplicationLifetime { MainView: var mainView })
				{
					defaultOwner = TopLevel.GetTopLevel(mainView);
				}
			}
			else
			{
				defaultOwner = UserPromptWindow.GetDefaultOwner(null);
			}
		}
		return owner ?? defaultOwner;
	}

	/// <summary>
	/// Invokes the callbacks registered for the initialization of the dialog window.
	/// </summary>
	private void HandleAvaloniaWindowInitialized(UserPromptWindow window)
	{
		if (_afterInitializeWindowCallback != null)
		{
			_afterInitializeWindowCallback(this, window);
		}
	}

	/// <summary>
	/// Called when the user responds to the prompt.
	/// </summary>
	private void OnInstanceResponding(object? sender, UserPromptResponseEventArgs e)
	{
		_respondingCallback(this, e);
	}

	/// <summary>
	/// Registers the callback to be invoked after the overlay window control is initialized.
	/// </summary>
	/// <param name="callback">The callback to register.</param>
	public UserPromptBuilder AfterInitializeOverlay(Action<WindowControl> callback)
	{
		if (callback != null)
		{
			return AfterInitializeOverlay(delegate(UserPromptBuilder builder, WindowControl windowControl)
			{
				callback(windowControl);
			});
		}
		return this;
	}

	/// <summary>
	/// Registers the callback to be invoked after the overlay window control is initialized.
	/// </summary>
	/// <param name="callback">The callback to register.</param>
	public UserPromptBuilder AfterInitializeOverlay(Action<UserPromptBuilder, WindowControl> callback)
	{
		_hasOverlayInitializeConfigured = true;
		_afterInitializeOverlayCallback = (Action<UserPromptBuilder, WindowControl>)Delegate.Combine(_afterInitializeOverlayCallback, callback);
		return this;
	}

	/// <summary>
	/// Gets the theme to use for buttons that are constructed from <see cref="P:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptBuilder.StandardButtons" />.
	/// </summary>
	public ControlTheme? ButtonTheme { get; private set; }

	/// <summary>
	/// Gets the classes to apply by default to all new UserPromptButton instances.
	/// </summary>
	public string? DefaultButtonClasses { get; private set; }

	/// <summary>
	/// Gets the decorations (chrome) shown in the standalone dialog.
	/// </summary>
	public ChromedDecorations? DialogChromedDecorations { get; private set; }

	/// <summary>
	/// Gets the mode of displaying the title when the prompt represents an overlay.
	/// </summary>
	/// <value>
	/// When not set, <see cref="P:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptBuilder.DefaultOverlayTitleMode" /> is used.
	/// </value>
	public UserPromptOverlayTitleMode? OverlayTitleMode { get; private set; }

	/// <summary>
	/// Gets the <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptDisplayMode" /> to be used for showing the prompt.
	/// </summary>
	public UserPromptDisplayMode? RequestedDisplayMode { get; private set; }

	/// <summary>
	/// Sets the theme to use for buttons that are constructed from <see cref="P:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptBuilder.StandardButtons" />.
	/// </summary>
	/// <returns>The <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptBuilder" /> instance.</returns>
	public UserPromptBuilder WithButtonTheme(ControlTheme? buttonTheme)
	{
		ButtonTheme = buttonTheme;
		return this;
	}

	/// <summary>
	/// Sets the default classes to be applied to all new UserPromptButton instances.
	/// </summary>
	/// <param name="classes">The classes to apply to each UserPromptButton instance by default.</param>
	/// <returns>The <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptBuilder" /> instance.</returns>
	public UserPromptBuilder WithDefaultButtonClasses(string? classes)
	{
		DefaultButtonClasses = classes;
		return this;
	}

	/// <summary>
	/// Sets the desired window decorations (chrome) used when displaying the dialog.
	/// </summary>
	/// <param name="chromedDecorations">The <see cref="ChromedDecorations"/> used to fine tune the window border and decorations of the dialog.</param>
	/// <returns>The <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptBuilder" /> instance.</returns>
	public UserPromptBuilder WithDialogChromedDecorations(ChromedDecorations? chromedDecorations)
	{
		DialogChromedDecorations = chromedDecorations;
		return this;
	}

	/// <summary>
	/// Sets the desired method of displaying the prompt; defaults to <see cref="P:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptBuilder.DefaultDisplayMode" />.
	/// </summary>
	/// <param name="displayMode">The preferred <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptDisplayMode" />.</param>
	/// <returns>The <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptBuilder" /> instance.</returns>
	public UserPromptBuilder WithDisplayMode(UserPromptDisplayMode? displayMode)
	{
		RequestedDisplayMode = displayMode;
		return this;
	}

	/// <summary>
	/// Sets the mode of displaying the title when the prompt represents an overlay.
	/// </summary>
	/// <param name="overlayTitleMode">A <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptOverlayTitleMode" /> that describes when to show the title bar
	/// when the user prompt represents an overlay.</param>
	/// <remarks>This only applies to user prompt instances that are being rendered as an overlay.</remarks>
	/// <returns>The <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptBuilder" /> instance.</returns>
	public UserPromptBuilder WithOverlayTitleMode(UserPromptOverlayTitleMode? overlayTitleMode)
	{
		OverlayTitleMode = overlayTitleMode;
		return this;
	}

	/// <summary>
	/// Shows the <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptControl" /> as a window or as an overlay depending on configuration
	/// and returns a <see cref="T:System.Threading.Tasks.Task`1" /> that represents the completed state of the prompt with its
	/// <see cref="P:System.Threading.Tasks.Task`1.Result" /> indicating the <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.MessageBoxResult" /> selected.
	/// </summary>
	/// <returns>
	/// The <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.MessageBoxResult" /> selected.
	/// </returns>
	public async Task<MessageBoxResult> Show()
	{
		// Building first makes a second Show on the same builder throw before anything is
		// displayed.
		BuildControl();
		bool isDesktop = Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime;
		UserPromptDisplayMode requestedDisplayMode = RequestedDisplayMode.GetValueOrDefault(DefaultDisplayMode);
		bool showAsDialog;
		// Dialog on a non-desktop lifetime throws. Overlay always uses an overlay. Any other mode
		// shows a dialog only on desktop.
		if (requestedDisplayMode == UserPromptDisplayMode.Dialog)
		{
			if (!isDesktop)
			{
				throw new PlatformNotSupportedException("Dialogs are not supported on this platform. Use DialogPreferred to fallback to overlays when dialogs are not supported.");
			}
			showAsDialog = true;
		}
		else if (requestedDisplayMode == UserPromptDisplayMode.Overlay)
		{
			showAsDialog = false;
		}
		else
		{
			showAsDialog = isDesktop;
		}
		TopLevel? owner = GetOwnerInternal();
		if (showAsDialog)
		{
			// If a prompt overlay is already open in the owner, the new prompt joins it as an
			// overlay instead of opening a dialog.
			if (WindowOverlayManager.TryFind(owner, out var overlayManager) && overlayManager.Overlays.Any(overlay => overlay is UserPromptOverlayHost))
			{
				showAsDialog = false;
			}
		}
		else if (owner is UserPromptWindow)
		{
			showAsDialog = isDesktop;
		}
		// Set before BeforeShow, so callbacks and the attach handler see the final mode.
		ActualDisplayMode = (showAsDialog ? UserPromptDisplayMode.Dialog : UserPromptDisplayMode.Overlay);
		_beforeShowCallback(this);
		MessageBoxResult result = (showAsDialog ? (await ShowDialogInternal()) : (await ShowOverlayInternal()));
		// AfterShow is skipped if showing throws.
		_afterShowCallback(this, result);
		return result;
	}

	/// <summary>
	/// Displays the <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptControl" /> as dialog window, returning a <see cref="T:System.Threading.Tasks.Task`1" />  that represents the completed state of the
	/// window with its <see cref="P:System.Threading.Tasks.Task`1.Result" /> indicating which <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.MessageBoxResult" /> is selected.
	/// </summary>
	private async Task<MessageBoxResult> ShowDialogInternal()
	{
		if (Instance == null)
		{
			throw new InvalidOperationException();
		}
		// The window owner comes from the explicit Owner only. A TopLevel that is not a Window
		// becomes null here.
		UserPromptWindowOptions options = new UserPromptWindowOptions
		{
			Title = Title,
			Owner = Owner as Window,
			InitializeAction = HandleAvaloniaWindowInitialized,
			CanResize = CanResize,
			ChromedDecorations = DialogChromedDecorations
		};
		return await UserPromptWindow.ShowDialog(Instance, options);
	}

	/// <summary>
	/// Displays the <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptControl" /> as an overlay where it occupies the parent control's display bounds, returning a
	/// <see cref="T:System.Threading.Tasks.Task`1" /> that represents the completed state of the overlay with its
	/// <see cref="P:System.Threading.Tasks.Task`1.Result" />  indicating which <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.MessageBoxResult" /> is selected.
	/// </summary>
	private async Task<MessageBoxResult> ShowOverlayInternal()
	{
		UserPromptControl control = Instance ?? throw new InvalidOperationException();
		TopLevel topLevel = GetOwnerInternal() ?? throw new InvalidOperationException("Overlay cannot be shown when TopLevel cannot be resolved.");
		string? title;
		switch (OverlayTitleMode.GetValueOrDefault(DefaultOverlayTitleMode))
		{
		case UserPromptOverlayTitleMode.AlwaysHide:
			title = null;
			break;
		case UserPromptOverlayTitleMode.AlwaysShow:
			// The single-space fallback keeps a title bar visible when no title resolves.
			title = ResolveTitle(Title, control.StandardStatusIcon) ?? " ";
			break;
		case UserPromptOverlayTitleMode.ShowWhenNoHeader:
			// With a header present, the header stands in for the title.
			title = (control.HasHeader ? null : ResolveTitle(Title, control.StandardStatusIcon));
			break;
		default:
			title = null;
			break;
		}
		UserPromptOverlayHost overlayHost = new UserPromptOverlayHost(control, title);

		// The window control exists only after the overlay host's template is applied. If it is
		// missing now, this is retried on TemplateApplied.
		bool TryInitializeWindowControl()
		{
			WindowControl? windowControl = overlayHost.WindowControlInternal;
			if (windowControl == null)
			{
				return false;
			}
			if (CanResize.HasValue)
			{
				windowControl.CanResize = CanResize.Value;
			}
			_afterInitializeOverlayCallback(this, windowControl);
			return true;
		}

		if ((CanResize.HasValue || _hasOverlayInitializeConfigured) && !TryInitializeWindowControl())
		{
			overlayHost.TemplateApplied += (sender, e) => TryInitializeWindowControl();
		}
		MessageBoxResult? result = null;
		// A cancelled response keeps the overlay open. A response that does not parse as a
		// MessageBoxResult becomes None.
		control.Responding += delegate(object? sender, UserPromptResponseEventArgs e)
		{
			if (!e.Cancel)
			{
				result = (Enum.TryParse<MessageBoxResult>(e.Response?.ToString(), out var response) ? response : MessageBoxResult.None);
				WindowOverlayManager.Hide(topLevel, overlayHost);
			}
		};
		WindowOverlayManager.Show(topLevel, overlayHost);
		// Polled every 250 ms, so the returned task can finish up to about that long after the
		// response.
		await Task.Run(async delegate
		{
			do
			{
				await Task.Delay(250);
			}
			while (!result.HasValue);
		});
		return result.GetValueOrDefault(MessageBoxResult.None);
	}

	/// <summary>
	/// Creates the <see cref="P:QuaneniaSoftware.UI.Avalonia.Controls.UserPromptBuilder.Instance" /> and applies all configured options to it.
	/// </summary>
	private void BuildControl()
	{
		// A builder produces at most one control. A second build or show throws.
		if (Instance != null)
		{
			throw new InvalidOperationException("The same builder cannot be used to create more than one instance, and an instance has already been built.");
		}
		using (s_logger?.BeginScope())
		{
			Instance = new UserPromptControl();
			// AfterInitialize callbacks run before any option below, so the options overwrite
			// values those callbacks set.
			_afterInitializeCallback(this);
			if (ButtonItemsClipboardText != null)
			{
				Instance.ButtonItemsClipboardText = ButtonItemsClipboardText;
			}
			if (ButtonItemsHorizontalAlignment.HasValue)
			{
				Instance.ButtonItemsHorizontalAlignment = ButtonItemsHorizontalAlignment.Value;
			}
			if (ContentClipboardText != null)
			{
				Instance.ContentClipboardText = ContentClipboardText;
			}
			if (HorizontalContentAlignment.HasValue)
			{
				Instance.HorizontalContentAlignment = HorizontalContentAlignment.Value;
			}
			if (HorizontalScrollBarVisibility.HasValue)
			{
				Instance.HorizontalScrollBarVisibility = HorizontalScrollBarVisibility.Value;
			}
			if (StandardButtons.HasValue)
			{
				Instance.StandardButtons = StandardButtons.Value;
			}
			if (VerticalContentAlignment.HasValue)
			{
				Instance.VerticalContentAlignment = VerticalContentAlignment.Value;
			}
			if (VerticalScrollBarVisibility.HasValue)
			{
				Instance.VerticalScrollBarVisibility = VerticalScrollBarVisibility.Value;
			}
			if (ButtonTheme != null)
			{
				Instance.ButtonTheme = ButtonTheme;
			}
			if (DefaultButtonClasses != null)
			{
				Instance.DefaultButtonClasses = DefaultButtonClasses;
			}
			if (StandardStatusIcon.HasValue)
			{
				Instance.StandardStatusIcon = StandardStatusIcon.Value;
			}
			if (StatusIcon != null)
			{
				Instance.StatusIcon = StatusIcon;
			}
			if (StatusIconTemplate != null)
			{
				Instance.StatusIconTemplate = StatusIconTemplate;
			}
			if (HelpCommand != null)
			{
				Instance.HelpCommand = HelpCommand;
				// The parameter is applied only together with a command.
				if (HelpCommandParameter != null)
				{
					Instance.HelpCommandParameter = HelpCommandParameter;
				}
			}
			bool? autoSize = AutoSize;
			// The content factory is consulted only if AfterInitialize left Content empty. String
			// content turns auto-size on unless it was set explicitly.
			if (Instance.Content == null)
			{
				object content = _contentFactory?.Invoke(Instance) ?? throw new InvalidOperationException("No content configured.");
				if (content is string && !autoSize.HasValue)
				{
					autoSize = true;
				}
				Instance.Content = content;
			}
			// Auto-sizing is done when the control is attached. Otherwise a requested startup
			// location is applied through a window callback, so it affects dialogs only and runs
			// after previously registered callbacks.
			if (autoSize.GetValueOrDefault())
			{
				((Visual)Instance).AttachedToVisualTree += OnAvaloniaWindowAttachedToVisualTree;
			}
			else if (WindowStartupLocation.HasValue)
			{
				AfterInitializeWindow(delegate(UserPromptWindow window)
				{
					window.WindowStartupLocation = WindowStartupLocation.Value;
				});
			}
			object? header = AdaptContentDelegate(_headerContentFactory?.Invoke(Instance));
			if (header != null)
			{
				Instance.Header = header;
			}
			if (HeaderClipboardText != null)
			{
				Instance.HeaderClipboardText = HeaderClipboardText;
			}
			if (HeaderBackground != null)
			{
				Instance.HeaderBackground = HeaderBackground;
			}
			if (HeaderBorderBrush != null)
			{
				Instance.HeaderBorderBrush = HeaderBorderBrush;
			}
			if (HeaderBorderThickness.HasValue)
			{
				Instance.HeaderBorderThickness = HeaderBorderThickness.Value;
			}
			if (HeaderFontSize.HasValue)
			{
				Instance.HeaderFontSize = HeaderFontSize.Value;
			}
			if (HeaderForeground != null)
			{
				Instance.HeaderForeground = HeaderForeground;
			}
			if (HeaderTemplate != null)
			{
				Instance.HeaderTemplate = HeaderTemplate;
			}
			// Custom buttons are created here. Factories that return null are dropped.
			List<Button> buttons = _buttonFactorySet.Select(factory => factory?.Invoke()).Where(button => button != null).ToList()!;
			// An explicit close result makes exactly the buttons with that result cancel buttons
			// and clears IsCancel on the others. Without one, the first cancel button defines the
			// close result.
			if (CloseResult.HasValue)
			{
				foreach (Button button in buttons)
				{
					button.IsCancel = UserPromptControl.GetButtonResult(button) == CloseResult.Value;
				}
				Instance.CloseResult = CloseResult.Value;
			}
			else
			{
				Button? cancelButton = buttons.FirstOrDefault(button => button.IsCancel);
				if (cancelButton != null)
				{
					Instance.CloseResult = UserPromptControl.GetButtonResult(cancelButton);
				}
			}
			// A button already marked default wins over DefaultResult. DefaultResult marks buttons
			// only when none is default.
			Button? defaultButton = buttons.FirstOrDefault(button => button.IsDefault);
			if (defaultButton != null)
			{
				Instance.DefaultResult = UserPromptControl.GetButtonResult(defaultButton);
			}
			else if (DefaultResult.HasValue)
			{
				foreach (Button button in buttons)
				{
					button.IsDefault = UserPromptControl.GetButtonResult(button) == DefaultResult.Value;
				}
				Instance.DefaultResult = DefaultResult.Value;
			}
			if (HelpCommand != null)
			{
				// The Help flag is always added. A custom Help button is built only when custom
				// buttons exist and none already returns Help.
				Instance.StandardButtons |= MessageBoxButtons.Help;
				Button? helpButton = buttons.FirstOrDefault(button => UserPromptControl.GetButtonResult(button) == MessageBoxResult.Help);
				if (helpButton == null && buttons.Any())
				{
					helpButton = UserPromptButtonBuilder.Configure().WithResult(MessageBoxResult.Help)
						.WithCommand(HelpCommand, HelpCommandParameter)
						.Build(this);
					buttons.Add(helpButton);
				}
			}
			// Custom buttons replace the standard ones only when at least one exists.
			if (buttons.Any())
			{
				Instance.ButtonItems = buttons;
			}
			// String check box content is wrapped in AccessText, so underscores act as access
			// keys. Header, footer and expander strings stay plain strings.
			object? checkBoxContent = AdaptContentDelegate(_checkBoxContentFactory?.Invoke(Instance), asText: true);
			if (checkBoxContent != null)
			{
				Instance.CheckBoxContent = checkBoxContent;
			}
			if (CheckBoxContentClipboardText != null)
			{
				Instance.CheckBoxContentClipboardText = CheckBoxContentClipboardText;
			}
			if (CheckBoxContentTemplate != null)
			{
				Instance.CheckBoxContentTemplate = CheckBoxContentTemplate;
			}
			if (IsChecked.HasValue)
			{
				Instance.IsChecked = IsChecked.Value;
			}
			object? expanderContent = AdaptContentDelegate(_expandedInformationContentFactory?.Invoke(Instance));
			if (expanderContent != null)
			{
				Instance.ExpandedInformationContent = expanderContent;
			}
			if (ExpandedInformationCollapsedHeaderText != null)
			{
				Instance.ExpandedInformationCollapsedHeaderText = ExpandedInformationCollapsedHeaderText;
			}
			if (ExpandedInformationExpandedHeaderText != null)
			{
				Instance.ExpandedInformationExpandedHeaderText = ExpandedInformationExpandedHeaderText;
			}
			if (ExpandedInformationContentClipboardText != null)
			{
				Instance.ExpandedInformationContentClipboardText = ExpandedInformationContentClipboardText;
			}
			if (ExpandedInformationContentTemplate != null)
			{
				Instance.ExpandedInformationContentTemplate = ExpandedInformationContentTemplate;
			}
			if (IsExpanded.HasValue)
			{
				Instance.IsExpanded = IsExpanded.Value;
			}
			object? footer = AdaptContentDelegate(_footerContentFactory?.Invoke(Instance));
			if (footer != null)
			{
				Instance.Footer = footer;
			}
			if (FooterClipboardText != null)
			{
				Instance.FooterClipboardText = FooterClipboardText;
			}
			if (FooterTemplate != null)
			{
				Instance.FooterTemplate = FooterTemplate;
			}
			if (FooterIcon != null)
			{
				Instance.FooterIcon = FooterIcon;
			}
			if (FooterIconTemplate != null)
			{
				Instance.FooterIconTemplate = FooterIconTemplate;
			}
			// The builder's responding callbacks are wired only if any were registered.
			if (_hasResponderConfigured)
			{
				Instance.Responding += OnInstanceResponding;
			}
			// AfterBuild runs last and sees the fully configured control.
			_afterBuildCallback(this);
		}
	}

	/// <summary>
	/// Gets the title to use, which must be resolved before calling this method.
	/// </summary>
	/// <param name="explicitTitle">The explicit title.</param>
	/// <param name="standardImage">The standard image.</param>
	/// <returns>The resolved title to use; otherwise, <c>null</c>.</returns>
	internal static string? ResolveTitle(string? explicitTitle, MessageBoxImage? standardImage)
	{
		// Order: explicit title, then the status icon's title, then FallbackTitle, then the entry
		// assembly's title metadata. An empty string counts as missing at every step.
		string? text = explicitTitle;
		if (string.IsNullOrEmpty(text))
		{
			text = TryGetStandardImageTitle(standardImage);
		}
		if (string.IsNullOrEmpty(text))
		{
			text = FallbackTitle;
		}
		if (string.IsNullOrEmpty(text))
		{
			text = Assembly.GetEntryAssembly()?.GetTitleMetadata();
		}
		return text;
	}

	/// <summary>
	/// Gets the title to use for the standard image value when none is explicitly applied.
	/// </summary>
	/// <param name="image">The image to get the title text for.</param>
	/// <returns>The title to use for the standard image value when none is explicitly applied.</returns>
	private static string? TryGetStandardImageTitle(MessageBoxImage? image)
	{
		if (!image.HasValue)
		{
			return null;
		}
		// None and any value not listed here map to the general title.
		string text = ((image == MessageBoxImage.Error) ? SR.GetString(SRName.UIUserPromptTitleError) : ((image == MessageBoxImage.Information) ? SR.GetString(SRName.UIUserPromptTitleInformation) : ((image == MessageBoxImage.None) ? SR.GetString(SRName.UIUserPromptTitleGeneral) : ((image == MessageBoxImage.Question) ? SR.GetString(SRName.UIUserPromptTitleQuestion) : ((image == MessageBoxImage.Warning) ? SR.GetString(SRName.UIUserPromptTitleWarning) : SR.GetString(SRName.UIUserPromptTitleGeneral))))));
		if (!string.IsNullOrEmpty(text))
		{
			return text;
		}
		return null;
	}

	/// <summary>
	/// Adapts content for display, optionally wrapping string content in an <see cref="T:Avalonia.Controls.Primitives.AccessText" />.
	/// </summary>
	/// <param name="content">The content.</param>
	/// <param name="asText"><c>true</c> to wrap string content in an <see cref="T:Avalonia.Controls.Primitives.AccessText" />; otherwise, <c>false</c>.</param>
	/// <returns>The adapted content.</returns>
	private static object? AdaptContentDelegate(object? content, bool asText = false)
	{
		// Null and non-string content are returned unchanged.
		if (!(content is string text))
		{
			return content;
		}
		if (!asText)
		{
			return text;
		}
		return new AccessText
		{
			Text = text
		};
	}
}
