using QuaneniaSoftware.Logging;
using QuaneniaSoftware.Properties.Fundamentals;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Media;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a user interface for displaying messages to and receiving input from a user.
/// </summary>
[TemplatePart("PART_ButtonItemsControl", typeof(UserPromptButtonItemsControl))]
[PseudoClasses(":checked")]
[PseudoClasses(":error", ":information", ":question", ":warning")]
[PseudoClasses(":expanded")]
public class UserPromptControl : HeaderedContentControl
{
  /// <summary>
  /// The logger may be null, so every use goes through a null-conditional call.
  /// </summary>
  private static readonly Logger? _logger = LoggingManager.GetLogger(typeof(UserPromptControl));

  /// <summary>
  /// Identifies the <see cref="ButtonClipboardText"/> avalonia property.
  /// </summary>
  public static readonly AttachedProperty<string?> ButtonClipboardTextProperty =
    AvaloniaProperty.RegisterAttached<UserPromptControl, Button, string?>(
      "ButtonClipboardText",
      null,
      true);

  /// <summary>
  /// Identifies the <see cref="ButtonItemsClipboardText"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<string?> ButtonItemsClipboardTextProperty = AvaloniaProperty.Register<UserPromptControl, string?>(
    nameof(ButtonItemsClipboardText),
    coerce: UpdateButtonItemsClipboardText);

  /// <summary>
  /// Identifies the <see cref="ButtonItemsHorizontalAlignment"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<HorizontalAlignment> ButtonItemsHorizontalAlignmentProperty = AvaloniaProperty.Register<UserPromptControl, HorizontalAlignment>(
    nameof(ButtonItemsHorizontalAlignment),
    HorizontalAlignment.Stretch);

  /// <summary>
  /// Identifies the <see cref="ButtonItems"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<IEnumerable?> ButtonItemsProperty = AvaloniaProperty.Register<UserPromptControl, IEnumerable?>(
    nameof(ButtonItems),
    coerce: UpdateButtonItemsProperty);

  /// <summary>
  /// Identifies the <see cref="ButtonResult"/> avalonia property.
  /// </summary>
  public static readonly AttachedProperty<MessageBoxResult> ButtonResultProperty = AvaloniaProperty.RegisterAttached<UserPromptControl, AvaloniaObject, MessageBoxResult>(
    "ButtonResult");

  /// <summary>
  /// Identifies the <see cref="ButtonTheme"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<ControlTheme> ButtonThemeProperty = AvaloniaProperty.Register<UserPromptControl, ControlTheme>(
    nameof(ButtonTheme),
    null);

  /// <summary>
  /// Identifies the <see cref="CanExpand"/> direct avalonia property.
  /// </summary>
  public static readonly DirectProperty<UserPromptControl, bool> CanExpandProperty =
    AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(
      nameof(CanExpand),
      o => o._canExpand);

  /// <summary>
  /// Identifies the <see cref="CheckBoxContentClipboardText"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<string?> CheckBoxContentClipboardTextProperty = AvaloniaProperty.Register<UserPromptControl, string?>(
    nameof(CheckBoxContentClipboardText),
    coerce: UpdateCheckBoxContentClipboardText);

  /// <summary>
  /// Identifies the <see cref="CheckBoxContent"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<object?> CheckBoxContentProperty = AvaloniaProperty.Register<UserPromptControl, object?>(
    nameof(CheckBoxContent),
    coerce: UpdateOptionalContent,
    defaultBindingMode: BindingMode.OneTime);

  /// <summary>
  /// Identifies the <see cref="CheckBoxContentTemplate"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<IDataTemplate?> CheckBoxContentTemplateProperty = AvaloniaProperty.Register<UserPromptControl, IDataTemplate?>(
    nameof(CheckBoxContentTemplate),
    null);

  /// <summary>
  /// Identifies the <see cref="CloseResult"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<MessageBoxResult?> CloseResultProperty = AvaloniaProperty.Register<UserPromptControl, MessageBoxResult?>(
    nameof(CloseResult),
    coerce: UpdateCloseResult);

  /// <summary>
  /// Identifies the <see cref="ContentClipboardText"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<string?> ContentClipboardTextProperty = AvaloniaProperty.Register<UserPromptControl, string?>(
    nameof(ContentClipboardText),
    coerce: UpdateContentClipboardText);

  /// <summary>
  /// Identifies the <see cref="ContentMaxHeight"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<double> ContentMaxHeightProperty = AvaloniaProperty.Register<UserPromptControl, double>(
    nameof(ContentMaxHeight),
    double.PositiveInfinity);

  /// <summary>
  /// Identifies the <see cref="ContentMaxWidth"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<double> ContentMaxWidthProperty = AvaloniaProperty.Register<UserPromptControl, double>(
    nameof(ContentMaxWidth),
    Double.PositiveInfinity);

  /// <summary>
  /// Identifies the <see cref="DefaultButtonClasses"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<string?> DefaultButtonClassesProperty = AvaloniaProperty.Register<UserPromptControl, string?>(
    nameof(DefaultButtonClasses),
    "accent");

  /// <summary>
  /// Identifies the <see cref="DefaultResult"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<MessageBoxResult> DefaultResultProperty = AvaloniaProperty.Register<UserPromptControl, MessageBoxResult>(
    nameof(DefaultResult));

  /// <summary>
  /// Identifies the <see cref="Elevation"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<int> ElevationProperty = AvaloniaProperty.Register<UserPromptControl, int>(
    nameof(Elevation),
    16);

  /// <summary>
  /// Identifies the <see cref="ExpandedInformationCollapsedHeaderText"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<string?> ExpandedInformationCollapsedHeaderTextProperty = AvaloniaProperty.Register<UserPromptControl, string?>(
    nameof(ExpandedInformationCollapsedHeaderText));

  /// <summary>
  /// Identifies the <see cref="ExpandedInformationContentClipboardText"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<string?> ExpandedInformationContentClipboardTextProperty = AvaloniaProperty.Register<UserPromptControl, string?>(
    nameof(ExpandedInformationContentClipboardText),
    coerce: UpdateExpandedInformationContentClipboardText);

  /// <summary>
  /// Identifies the <see cref="ExpandedInformationContent"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<object?> ExpandedInformationContentProperty = AvaloniaProperty.Register<UserPromptControl, object?>(
    nameof(ExpandedInformationContent),
    coerce: UpdateOptionalContent);

  /// <summary>
  /// Identifies the <see cref="ExpandedInformationContentTemplate"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<IDataTemplate?> ExpandedInformationContentTemplateProperty = AvaloniaProperty.Register<UserPromptControl, IDataTemplate?>(
    nameof(ExpandedInformationContentTemplate));

  /// <summary>
  /// Identifies the <see cref="ExpandedInformationExpandedHeaderText"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<string?> ExpandedInformationExpandedHeaderTextProperty = AvaloniaProperty.Register<UserPromptControl, string?>(
    nameof(ExpandedInformationExpandedHeaderText));

  /// <summary>
  /// Identifies the <see cref="FooterClipboardText"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<string?> FooterClipboardTextProperty = AvaloniaProperty.Register<UserPromptControl, string?>(
    nameof(FooterClipboardText),
    coerce: UpdateFooterClipboardText);

  /// <summary>
  /// Identifies the <see cref="FooterIcon"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<object?> FooterIconProperty = AvaloniaProperty.Register<UserPromptControl, object?>(
    nameof(FooterIcon));

  /// <summary>
  /// Identifies the <see cref="FooterIconTemplate"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<IDataTemplate?> FooterIconTemplateProperty = AvaloniaProperty.Register<UserPromptControl, IDataTemplate?>(
    nameof(FooterIconTemplate));

  /// <summary>
  /// Identifies the <see cref="FooterImageSource"/> avalonia property.
  /// </summary>
  [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), Obsolete("Use 'FooterIconProperty' instead.")]
  public static readonly DirectProperty<UserPromptControl, IImage?> FooterImageSourceProperty =
    AvaloniaProperty.RegisterDirect<UserPromptControl, IImage?>(
      nameof(FooterImageSource),
      o => o.FooterImageSource,
      (o, v) => o.FooterImageSource = v);

  /// <summary>
  /// Identifies the <see cref="Footer"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<object?> FooterProperty = AvaloniaProperty.Register<UserPromptControl, object?>(
    nameof(Footer),
    coerce: UpdateOptionalContent);

  /// <summary>
  /// Identifies the <see cref="FooterTemplate"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<IDataTemplate?> FooterTemplateProperty = AvaloniaProperty.Register<UserPromptControl, IDataTemplate?>(
    nameof(FooterTemplate));

  /// <summary>
  /// Identifies the <see cref="HasAlignedHeader"/> direct avalonia property.
  /// </summary>
  public static readonly DirectProperty<UserPromptControl, bool> HasAlignedHeaderProperty =
    AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(
      nameof(HasAlignedHeader),
      o => o._hasAlignedHeader);

  /// <summary>
  /// Identifies the <see cref="HasCheckBoxContent"/> direct avalonia property.
  /// </summary>
  public static readonly DirectProperty<UserPromptControl, bool> HasCheckBoxContentProperty =
    AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(
      nameof(HasCheckBoxContent),
      o => o._hasCheckBoxContent);

  /// <summary>
  /// Identifies the <see cref="HasExpandedInformationContent"/> direct avalonia property.
  /// </summary>
  public static readonly DirectProperty<UserPromptControl, bool> HasExpandedInformationContentProperty =
    AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(
      nameof(HasExpandedInformationContent),
      o => o._hasExpandedInformationContent);

  /// <summary>
  /// Identifies the <see cref="HasFooterImage"/> direct avalonia property.
  /// </summary>
  [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), Obsolete("Use 'IsFooterIconVisibleProperty' instead.")]
  public static readonly DirectProperty<UserPromptControl, bool> HasFooterImageProperty =
    AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(
      nameof(HasFooterImage),
      o => o.IsFooterIconVisible ?? false);

  /// <summary>
  /// Identifies the <see cref="HasFooter"/> direct avalonia property.
  /// </summary>
  public static readonly DirectProperty<UserPromptControl, bool> HasFooterProperty =
    AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(
      nameof(HasFooter),
      o => o._hasFooter);

  /// <summary>
  /// Identifies the <see cref="HasHeader"/> direct avalonia property.
  /// </summary>
  public static readonly DirectProperty<UserPromptControl, bool> HasHeaderProperty =
    AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(
      nameof(HasHeader),
      o => o._hasHeader);

  /// <summary>
  /// Identifies the <see cref="HasStatusImage"/> direct avalonia property.
  /// </summary>
  [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), Obsolete("Use 'IsStatusIconVisibleProperty' instead.")]
  public static readonly DirectProperty<UserPromptControl, bool> HasStatusImageProperty =
    AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(
      nameof(HasStatusImage),
      o => o.IsStatusIconVisible ?? false);

  /// <summary>
  /// Identifies the <see cref="HeaderBackground"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<IBrush?> HeaderBackgroundProperty = AvaloniaProperty.Register<UserPromptControl, IBrush?>(
    nameof(HeaderBackground));

  /// <summary>
  /// Identifies the <see cref="HeaderBorderBrush"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<IBrush?> HeaderBorderBrushProperty = AvaloniaProperty.Register<UserPromptControl, IBrush?>(
    nameof(HeaderBorderBrush));

  /// <summary>
  /// Identifies the <see cref="HeaderBorderThickness"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<Thickness> HeaderBorderThicknessProperty = AvaloniaProperty.Register<UserPromptControl, Thickness>(
    nameof(HeaderBorderThickness));

  /// <summary>
  /// Identifies the <see cref="HeaderClipboardText"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<string?> HeaderClipboardTextProperty = AvaloniaProperty.Register<UserPromptControl, string?>(
    nameof(HeaderClipboardText),
    coerce: UpdateHeaderClipboardText);

  /// <summary>
  /// Identifies the <see cref="HeaderFontSize"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<double> HeaderFontSizeProperty = AvaloniaProperty.Register<UserPromptControl, double>(
    nameof(HeaderFontSize), 18);

  /// <summary>
  /// Identifies the <see cref="HeaderForeground"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<IBrush?> HeaderForegroundProperty = AvaloniaProperty.Register<UserPromptControl, IBrush?>(
    nameof(HeaderForeground));

  /// <summary>
  /// Identifies the <see cref="HelpCommand"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<ICommand?> HelpCommandProperty = AvaloniaProperty.Register<UserPromptControl, ICommand?>(
    nameof(HelpCommand));

  /// <summary>
  /// Identifies the <see cref="HelpCommandParameter"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<object?> HelpCommandParameterProperty = AvaloniaProperty.Register<UserPromptControl, object?>(
    nameof(HelpCommandParameter));

  /// <summary>
  /// Identifies the <see cref="HorizontalScrollBarVisibility"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<ScrollBarVisibility> HorizontalScrollBarVisibilityProperty = AvaloniaProperty.Register<UserPromptControl, ScrollBarVisibility>(
    nameof(HorizontalScrollBarVisibility),
    ScrollBarVisibility.Auto);

  /// <summary>
  /// Identifies the <see cref="IsAnimationEnabled"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<bool> IsAnimationEnabledProperty = AvaloniaProperty.Register<UserPromptControl, bool>(
    nameof(IsAnimationEnabled),
    true);

  /// <summary>
  /// Identifies the <see cref="IsChecked"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<bool> IsCheckedProperty = AvaloniaProperty.Register<UserPromptControl, bool>(
    nameof(IsChecked));

  /// <summary>
  /// Identifies the <see cref="IsExpanded"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<bool> IsExpandedProperty = AvaloniaProperty.Register<UserPromptControl, bool>(
    nameof(IsExpanded));

  /// <summary>
  /// Identifies the <see cref="IsFooterIconVisible"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<bool?> IsFooterIconVisibleProperty = AvaloniaProperty.Register<UserPromptControl, bool?>(
    nameof(IsFooterIconVisible),
    coerce: UpdateIsFooterIconVisible,
    defaultBindingMode: BindingMode.OneTime);

  /// <summary>
  /// Identifies the <see cref="IsShadowEnabled"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<bool> IsShadowEnabledProperty = AvaloniaProperty.Register<UserPromptControl, bool>(
    nameof(IsShadowEnabled),
    true);

  /// <summary>
  /// Identifies the <see cref="IsStatusIconVisible"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<bool?> IsStatusIconVisibleProperty = AvaloniaProperty.Register<UserPromptControl, bool?>(
    nameof(IsStatusIconVisible),
    coerce: UpdateIsStatusIconVisible,
    defaultBindingMode: BindingMode.OneTime);

  /// <summary>
  /// Identifies the <see cref="Result"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<object?> ResultProperty = AvaloniaProperty.Register<UserPromptControl, object?>(
    nameof(Result),
    defaultBindingMode: BindingMode.TwoWay,
    coerce: UpdateResult);

  /// <summary>
  /// Identifies the <see cref="ShadowColor"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<Color> ShadowColorProperty = AvaloniaProperty.Register<UserPromptControl, Color>(
    nameof(ShadowColor),
    Colors.Black);

  /// <summary>
  /// Identifies the <see cref="ShadowOpacity"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<double> ShadowOpacityProperty = AvaloniaProperty.Register<UserPromptControl, double>(
    nameof(ShadowOpacity),
    0.4);

  /// <summary>
  /// Identifies the <see cref="StandardButtons"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<MessageBoxButtons> StandardButtonsProperty = AvaloniaProperty.Register<UserPromptControl, MessageBoxButtons>(
    nameof(StandardButtons));

  /// <summary>
  /// Identifies the <see cref="StandardStatusIcon"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<MessageBoxImage> StandardStatusIconProperty = AvaloniaProperty.Register<UserPromptControl, MessageBoxImage>(
    nameof(StandardStatusIcon));

  /// <summary>
  /// Identifies the <see cref="StandardStatusImage"/> avalonia property.
  /// </summary>
  [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), Obsolete("Use 'StandardStatusIconProperty' instead.")]
  public static readonly DirectProperty<UserPromptControl, MessageBoxImage> StandardStatusImageProperty =
    AvaloniaProperty.RegisterDirect<UserPromptControl, MessageBoxImage>(
      nameof(StandardStatusImage),
      o => o.StandardStatusIcon,
      (o, v) => o.StandardStatusIcon = v);

  /// <summary>
  /// Identifies the <see cref="StatusIcon"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<object?> StatusIconProperty = AvaloniaProperty.Register<UserPromptControl, object?>(
    nameof(StatusIcon),
    coerce: UpdateStatusIcon);

  /// <summary>
  /// Identifies the <see cref="StatusIconTemplate"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<IDataTemplate?> StatusIconTemplateProperty = AvaloniaProperty.Register<UserPromptControl, IDataTemplate?>(
    nameof(StatusIconTemplate));

  /// <summary>
  /// Identifies the <see cref="StatusImageSource"/> avalonia property.
  /// </summary>
  [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), Obsolete("Use 'StatusIconProperty' instead.")]
  public static readonly DirectProperty<UserPromptControl, IImage?> StatusImageSourceProperty =
    AvaloniaProperty.RegisterDirect<UserPromptControl, IImage?>(
      nameof(StatusImageSource),
      o => o.StatusImageSource,
      (o, v) => o.StatusImageSource = v);

  /// <summary>
  /// Identifies the <see cref="TrayBackground"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<IBrush?> TrayBackgroundProperty = AvaloniaProperty.Register<UserPromptControl, IBrush?>(
    nameof(TrayBackground));

  /// <summary>
  /// Identifies the <see cref="TrayForeground"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<IBrush?> TrayForegroundProperty = AvaloniaProperty.Register<UserPromptControl, IBrush?>(
    nameof(TrayForeground));

  /// <summary>
  /// Identifies the <see cref="VerticalScrollBarVisibility"/> avalonia property.
  /// </summary>
  public static readonly StyledProperty<ScrollBarVisibility> VerticalScrollBarVisibilityProperty = AvaloniaProperty.Register<UserPromptControl, ScrollBarVisibility>(
    nameof(VerticalScrollBarVisibility),
    ScrollBarVisibility.Auto);

  /// <summary>
  /// These class handlers keep the derived flags, generated buttons and pseudo classes in step with
  /// the properties they depend on, for every instance.
  /// </summary>
  static UserPromptControl()
  {
    // Property changed handlers
    ExpandedInformationCollapsedHeaderTextProperty.Changed.AddClassHandler<UserPromptControl>(UpdateCanExpand);
    // Either header text alone can make the control expandable.
    ExpandedInformationExpandedHeaderTextProperty.Changed.AddClassHandler<UserPromptControl>(UpdateCanExpand);
    HeaderBackgroundProperty.Changed.AddClassHandler<UserPromptControl>(UpdateHasAlignedHeader);
    HeaderBorderBrushProperty.Changed.AddClassHandler<UserPromptControl>(UpdateHasAlignedHeader);
    HeaderForegroundProperty.Changed.AddClassHandler<UserPromptControl>(UpdateHasAlignedHeader);
    // Generated buttons hold a copy of the help command, so a change re-coerces ButtonItems to
    // rebuild them. Caller-supplied items are left untouched.
    HelpCommandParameterProperty.Changed.AddClassHandler<UserPromptControl>(UpdateButtonItems);
    HelpCommandProperty.Changed.AddClassHandler<UserPromptControl>(UpdateButtonItems);

    // Coerce UI when property changes
    DefaultResultProperty.Changed.AddClassHandler<UserPromptControl>(UpdateButtonItems);
    DefaultButtonClassesProperty.Changed.AddClassHandler<UserPromptControl>(UpdateButtonItems);
    // CloseResult is derived from the buttons' results, so it must follow any change to the items.
    ButtonItemsProperty.Changed.AddClassHandler<UserPromptControl>(UpdateCloseResult);
    CheckBoxContentProperty.Changed.AddClassHandler<UserPromptControl>(UpdateCheckBoxContent);
    ExpandedInformationContentProperty.Changed.AddClassHandler<UserPromptControl>(UpdateExpandedInformationContent);
    // A new footer icon recomputes automatic visibility. An explicit IsFooterIconVisible is kept.
    FooterIconProperty.Changed.AddClassHandler<UserPromptControl>(UpdateIsFooterIconVisible);
    FooterProperty.Changed.AddClassHandler<UserPromptControl>(UpdateFooter);
    HeaderProperty.Changed.AddClassHandler<UserPromptControl>(UpdateHasHeader);
    // StandardButtons determines both the generated buttons and the derived close result.
    StandardButtonsProperty.Changed.AddClassHandler<UserPromptControl>(UpdateStandardButtons);

    // Update pseudo classes
    StandardStatusIconProperty.Changed.AddClassHandler<UserPromptControl>(UpdateStandardStatusIconPseudoClasses);
    // A new status icon recomputes automatic visibility. An explicit IsStatusIconVisible is kept.
    StatusIconProperty.Changed.AddClassHandler<UserPromptControl>(UpdateIsStatusIconVisible);
    // The :checked and :expanded pseudo classes mirror IsChecked and IsExpanded.
    IsCheckedProperty.Changed.AddClassHandler<UserPromptControl>((obj, e) => PseudoClassesExtensionsWorkaround.SetWorkaround(obj.PseudoClasses, ":checked", e.GetNewValue<bool>()));
    IsExpandedProperty.Changed.AddClassHandler<UserPromptControl>((obj, e) => PseudoClassesExtensionsWorkaround.SetWorkaround(obj.PseudoClasses, ":expanded", e.GetNewValue<bool>()));
  }

  private UserPromptButtonItemsControl? _buttonItemsControl;
  private bool _canExpand;
  /// <summary>
  /// The default-button focusing runs only for the first focus this control receives.
  /// </summary>
  private bool _focusSequenceEnded;
  private bool _hasAlignedHeader;
  private bool _hasCheckBoxContent;
  private bool _hasExpandedInformationContent;
  private bool _hasFooter;
  private bool _hasHeader;
  private ICommand? _setResultCommand;

  /// <summary>
  /// Occurs when the UI provides a response through the buttons.
  /// </summary>
  public event EventHandler<UserPromptResponseEventArgs>? Responding;

  /// <summary>
  /// Initializes a new instance of the <see cref="UserPromptControl"/> class.
  /// </summary>
  public UserPromptControl()
  {
    // Ensure validation
    AssemblyInfo.Instance.ValidateLicense(this);

    // Handles the first focus, so a prompt focused as a whole passes focus on to its default
    // button.
    GotFocus += OnGotFocus;
    // Coerces once at construction, so generated buttons, derived texts and visibility flags exist
    // before any template is applied.
    CoerceUI();
  }

  /// <summary>
  /// Gets a value computed based on the <see cref="CloseResult"/> to see if closing is allowed.
  /// </summary>
  internal bool IsCloseAllowed
  {
    get
    {
      // Closing is allowed when CloseResult is set to anything other than the enum's default
      // value, or when ButtonItems is an empty sequence. A null ButtonItems makes the Count
      // comparison null == 0, which is false, so then only CloseResult can allow closing.
      var result = CloseResult;
      return
        result.GetValueOrDefault() != MessageBoxResult.None ||
        ButtonItems?.OfType<object>().Count() == 0;
    }
  }

  /// <summary>
  /// Gets the <see cref="Result"/> resolved to a <see cref="MessageBoxResult"/>.
  /// </summary>
  internal MessageBoxResult? ResultResolved
  {
    get
    {
      // A null Result resolves to null, while an unrecognised value resolves to None. Callers can
      // tell "no response yet" apart from "unknown response".
      var result = Result;
      if (result is null)
        return null;

      // Check if the object is already a result
      if (result is MessageBoxResult resultResult)
        return resultResult;

      // Check if the object is numeric
      if (result is int resultInt)
        return (MessageBoxResult)resultInt;

      // Try to resolve it
      if (Enum.TryParse(result.ToString(), out MessageBoxResult resultValue))
        return resultValue;

      return MessageBoxResult.None;
    }
  }

  /// <summary>
  /// Gets the command that sets the <see cref="Result"/>.
  /// </summary>
  internal ICommand SetResultCommand => _setResultCommand ??= new DelegateCommand<object?>(param => Result = param, param => param != null);

  /// <summary>
  /// Copies the text of the content to the clipboard.
  /// </summary>
  /// <param name="title">The title text.</param>
  internal void CopyToClipboard(string title)
  {
    // Each section is preceded by a line of 27 dashes. Content and buttons are always written even
    // when their text is null, while the other sections appear only when present.
    var line = new string('-', 27);
    var builder = new StringBuilder()
      .AppendLine(line)
      .AppendLine(title);

    if (this.HasHeader)
      builder
        .AppendLine(line)
        .AppendLine(this.HeaderClipboardText);

    builder
      .AppendLine(line)
      .AppendLine(this.ContentClipboardText)

      .AppendLine(line)
      .AppendLine(this.ButtonItemsClipboardText);

    // The check box line shows its state, for example "[X]  Don't show again".
    if (this.HasCheckBoxContent)
      builder
        .AppendLine(line)
        .Append($"[{(this.IsChecked ? "X" : " ")}]  ")
        .AppendLine(this.CheckBoxContentClipboardText);

    if (this.HasFooter)
      builder
        .AppendLine(line)
        .AppendLine(this.FooterClipboardText);

    if (this.HasExpandedInformationContent)
      builder
        .AppendLine(line)
        .AppendLine(this.ExpandedInformationContentClipboardText);

    try
    {
      // A missing top level or clipboard skips the copy without logging.
      TopLevel.GetTopLevel(this)?.Clipboard?.SetTextAsync(builder.ToString());
    }
    catch (Exception ex)
    {
      _logger?.LogError(ex, "Error copying text to the clipboard.");
    }
  }

  /// <summary>
  /// Detects the default button for the user prompt and focuses it.
  /// </summary>
  internal void DetectAndFocusDefaultButton()
  {
    // -1 means no default was found. FocusDefaultButton then gets isExactIndex false and clamps -1
    // to 0, so focus goes to the first focusable button instead.
    var buttonIndex = -1;
    // Only Button items can be the default. The index is still taken over all items, so it matches
    // the container position in the items control even when non-Button items come first.
    var buttons = ButtonItems?.OfType<Button>();
    if (buttons is not null)
    {
      // See if there is one marked as default
      var defaultButton = buttons.FirstOrDefault(x => x.IsDefault);
      // A button with IsDefault set wins. DefaultResult is only a fallback, and only when it is
      // not None.
      if (defaultButton is null && DefaultResult != MessageBoxResult.None)
        defaultButton = buttons.FirstOrDefault(x => GetButtonResult(x) == DefaultResult);

      if (defaultButton is not null && ButtonItems is not null)
        buttonIndex = ButtonItems.OfType<object>().ToList().IndexOf(defaultButton);
    }

    // Focus is queued on the UI thread instead of moved inline, so the change happens after the
    // current handler, such as the GotFocus that triggered it, has returned.
    Dispatcher.UIThread.InvokeAsync(()
      => FocusDefaultButton(buttonIndex, buttonIndex != -1));
  }

  /// <summary>
  /// Gets the text used to identify a button when copying to the clipboard.
  /// </summary>
  /// <param name="obj">The object to query.</param>
  /// <returns>The button's clipboard text.</returns>
  public static string? GetButtonClipboardText(AvaloniaObject obj) =>
    obj is null
      ? throw new ArgumentNullException(nameof(obj))
      : obj.GetValue(ButtonClipboardTextProperty);

  /// <summary>
  /// Gets the <see cref="MessageBoxResult"/> for the specified button.
  /// </summary>
  public static MessageBoxResult GetButtonResult(AvaloniaObject obj) =>
    obj is null
      ? throw new ArgumentNullException(nameof(obj))
      : obj.GetValue(ButtonResultProperty);

  /// <summary>
  /// Sets the text used to identify a button when copying to the clipboard.
  /// </summary>
  /// <param name="obj">The object to modify.</param>
  /// <param name="value">The <see cref="string"/> value.</param>
  public static void SetButtonClipboardText(AvaloniaObject obj, string? value)
  {
    if (obj is null)
      throw new ArgumentNullException(nameof(obj));

    obj.SetValue(ButtonClipboardTextProperty, value);
  }

  /// <summary>
  /// Sets the <see cref="MessageBoxResult"/> for the specified button.
  /// </summary>
  public static void SetButtonResult(AvaloniaObject obj, MessageBoxResult value)
  {
    if (obj is null)
      throw new ArgumentNullException(nameof(obj));

    obj.SetValue(ButtonResultProperty, value);
  }

  /// <inheritdoc/>
  protected override AutomationPeer OnCreateAutomationPeer()
  {
    return new UserPromptControlAutomationPeer(this);
  }

  /// <summary>
  /// Gets or sets the alignment of the buttons.
  /// </summary>
  /// <value>One of the <see cref="HorizontalAlignment"/> enumeration values that specifies how to horizontally align the buttons. The default is <c>HorizontalAlignment.Stretch</c>.</value>
  public HorizontalAlignment ButtonItemsHorizontalAlignment
  {
    get => GetValue(ButtonItemsHorizontalAlignmentProperty);
    set => SetValue(ButtonItemsHorizontalAlignmentProperty, value);
  }

  /// <summary>
  /// Gets or sets the underlying data for the buttons.
  /// </summary>
  /// <value>The <see cref="IEnumerable"/> that contains the items to be displayed. The default value is <c>null</c>.</value>
  public IEnumerable? ButtonItems
  {
    get => GetValue(ButtonItemsProperty);
    set => SetValue(ButtonItemsProperty, value);
  }

  /// <summary>
  /// Gets or sets the text used to identify button items when copying to the clipboard.
  /// </summary>
  public string? ButtonItemsClipboardText
  {
    get => GetValue(ButtonItemsClipboardTextProperty);
    set => SetValue(ButtonItemsClipboardTextProperty, value);
  }

  /// <summary>
  /// Gets or sets the default theme to apply to the buttons.
  /// </summary>
  /// <value>The <see cref="ControlTheme"/> to apply to the buttons that do not have a theme explicitly applied. The default value is <c>null</c>.</value>
  public ControlTheme ButtonTheme
  {
    get => GetValue(ButtonThemeProperty);
    set => SetValue(ButtonThemeProperty, value);
  }

  /// <summary>
  /// Gets a value indicating whether content is present to allow the dialog to expand in size.
  /// </summary>
  /// <value><c>true</c> if the dialog can expand; otherwise, <c>false</c>.</value>
  public bool CanExpand
  {
    get => _canExpand;
    private set => SetAndRaise(CanExpandProperty, ref _canExpand, value);
  }

  /// <summary>
  /// Gets or sets the CheckBox content for the dialog.
  /// </summary>
  /// <value>The <see cref="Object"/> displayed in the CheckBox. The default value is <c>null</c>.</value>
  public object? CheckBoxContent
  {
    get => GetValue(CheckBoxContentProperty);
    set => SetValue(CheckBoxContentProperty, value);
  }

  /// <summary>
  /// Gets or sets the content template for the <see cref="CheckBoxContent"/> control.
  /// </summary>
  /// <value>An <see cref="IDataTemplate"/> object that specifies the content template for the <see cref="CheckBoxContent"/>.</value>
  public IDataTemplate? CheckBoxContentTemplate
  {
    get => GetValue(CheckBoxContentTemplateProperty);
    set => SetValue(CheckBoxContentTemplateProperty, value);
  }

  /// <summary>
  /// Gets or sets the text used to identify CheckBox content when copying to the clipboard.
  /// </summary>
  public string? CheckBoxContentClipboardText
  {
    get => GetValue(CheckBoxContentClipboardTextProperty);
    set => SetValue(CheckBoxContentClipboardTextProperty, value);
  }

  /// <summary>
  /// Gets or sets a value to indicate which button was clicked to close the dialog.
  /// </summary>
  /// <value>The button result or <c>null</c> if a button has not been clicked to close the dialog.</value>
  public MessageBoxResult? CloseResult
  {
    get => GetValue(CloseResultProperty);
    set => SetValue(CloseResultProperty, value);
  }

  /// <summary>
  /// Gets or sets the text used to identify content when copying to the clipboard.
  /// </summary>
  public string? ContentClipboardText
  {
    get => GetValue(ContentClipboardTextProperty);
    set => SetValue(ContentClipboardTextProperty, value);
  }

  /// <summary>
  /// Gets or sets the maximum height of the content.
  /// </summary>
  /// <value>The maximum height of the content. The default value is <c>Double.PositiveInfinity</c>.</value>
  public double ContentMaxHeight
  {
    get => GetValue(ContentMaxHeightProperty);
    set => SetValue(ContentMaxHeightProperty, value);
  }

  /// <summary>
  /// Gets or sets the maximum width of the content.
  /// </summary>
  /// <value>The maximum width of the content. The default value is <c>Double.PositiveInfinity</c>.</value>
  public double ContentMaxWidth
  {
    get => GetValue(ContentMaxWidthProperty);
    set => SetValue(ContentMaxWidthProperty, value);
  }

  /// <summary>
  /// Gets or sets the class or classes to use with the default button.
  /// </summary>
  /// <value>The classes of the default button. The default value is "accent".</value>
  public string? DefaultButtonClasses
  {
    get => GetValue(DefaultButtonClassesProperty);
    set => SetValue(DefaultButtonClassesProperty, value);
  }

  /// <summary>
  /// Gets or sets the result of the default button.
  /// </summary>
  /// <value>The default button result. The default value is <c>MessageBoxResult.None</c>.</value>
  public MessageBoxResult DefaultResult
  {
    get => GetValue(DefaultResultProperty);
    set => SetValue(DefaultResultProperty, value);
  }

  /// <summary>
  /// Gets or sets the elevation effect applied to the control.
  /// </summary>
  /// <value>The distance of the elevation effect applied to the control. The default value is 16.</value>
  public int Elevation
  {
    get => GetValue(ElevationProperty);
    set => SetValue(ElevationProperty, value);
  }

  /// <summary>
  /// Gets or sets the expanded information collapsed header text.
  /// </summary>
  /// <value>The expanded information collapsed header text. The default value is <c>null</c>.</value>
  public string? ExpandedInformationCollapsedHeaderText
  {
    get => GetValue(ExpandedInformationCollapsedHeaderTextProperty);
    set => SetValue(ExpandedInformationCollapsedHeaderTextProperty, value);
  }

  /// <summary>
  /// Gets or sets the content for the expanded information toggle button.
  /// </summary>
  /// <value>The expanded information header. The default value is <c>null</c>.</value>
  public object? ExpandedInformationContent
  {
    get => GetValue(ExpandedInformationContentProperty);
    set => SetValue(ExpandedInformationContentProperty, value);
  }

  /// <summary>
  /// Gets or sets the text used to identify expanded information content when copying to the clipboard.
  /// </summary>
  /// <value>The expanded information content clipboard text. The default value is <c>null</c>.</value>
  /// <remarks>This value is used instead of converting the <see cref="ExpandedInformationContent"/> to text.</remarks>
  public string? ExpandedInformationContentClipboardText
  {
    get => GetValue(ExpandedInformationContentClipboardTextProperty);
    set => SetValue(ExpandedInformationContentClipboardTextProperty, value);
  }

  /// <summary>
  /// Gets or sets the content template for the <see cref="ExpandedInformationContent"/> control.
  /// </summary>
  /// <value>An <see cref="IDataTemplate"/> object that specifies the content template for the <see cref="ExpandedInformationContent"/>.</value>
  public IDataTemplate? ExpandedInformationContentTemplate
  {
    get => GetValue(ExpandedInformationContentTemplateProperty);
    set => SetValue(ExpandedInformationContentTemplateProperty, value);
  }

  /// <summary>
  /// Gets or sets the expanded information expanded header text.
  /// </summary>
  /// <value>The expanded information expanded header text. The default value is <c>null</c>.</value>
  public string? ExpandedInformationExpandedHeaderText
  {
    get => GetValue(ExpandedInformationExpandedHeaderTextProperty);
    set => SetValue(ExpandedInformationExpandedHeaderTextProperty, value);
  }

  /// <summary>
  /// Gets or sets the footer content.
  /// </summary>
  /// <value>The footer content. The default value is <c>null</c>.</value>
  public object? Footer
  {
    get => GetValue(FooterProperty);
    set => SetValue(FooterProperty, value);
  }

  /// <summary>
  /// Gets or sets the text used to identify footer content when copying to the clipboard.
  /// </summary>
  public string? FooterClipboardText
  {
    get => GetValue(FooterClipboardTextProperty);
    set => SetValue(FooterClipboardTextProperty, value);
  }

  /// <summary>
  /// Gets or sets the content for the footer icon.
  /// </summary>
  /// <value>The footer icon. The default value is <c>null</c>.</value>
  public object? FooterIcon
  {
    get => GetValue(FooterIconProperty);
    set => SetValue(FooterIconProperty, value);
  }

  /// <summary>
  /// Gets or sets the content template for the <see cref="FooterIcon"/> control.
  /// </summary>
  /// <value>An <see cref="IDataTemplate"/> object that specifies the content template for the <see cref="FooterIcon"/>.</value>
  public IDataTemplate? FooterIconTemplate
  {
    get => GetValue(FooterIconTemplateProperty);
    set => SetValue(FooterIconTemplateProperty, value);
  }

  /// <summary>
  /// Gets or sets the footer image source.
  /// </summary>
  /// <value>The footer image source. The default value is <c>null</c>.</value>
  [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), Obsolete("Use 'FooterIcon' instead.")]
  public IImage? FooterImageSource
  {
    // Returns null when the footer icon is not an IImage, for example a string or a control.
    get => GetValue(FooterIconProperty) as IImage;
    // Writing here replaces any footer icon, whatever its type.
    set => SetValue(FooterIconProperty, value);
  }

  /// <summary>
  /// Gets or sets the content template for the <see cref="Footer"/> control.
  /// </summary>
  /// <value>An <see cref="IDataTemplate"/> object that specifies the content template for the <see cref="Footer"/>.</value>
  public IDataTemplate? FooterTemplate
  {
    get => GetValue(FooterTemplateProperty);
    set => SetValue(FooterTemplateProperty, value);
  }

  /// <summary>
  /// Gets a value indicating whether the header has a value and the <see cref="HeaderBackground"/> or <see cref="HeaderBorderBrush"/> has an explicit value.
  /// </summary>
  /// <value><c>true</c> if the header is aligned to the border; otherwise, <c>false</c>.</value>
  /// <remarks>This is used to control the padding on the header content.</remarks>
  public bool HasAlignedHeader
  {
    get => _hasAlignedHeader;
    private set => SetAndRaise(HasAlignedHeaderProperty, ref _hasAlignedHeader, value);
  }

  /// <summary>
  /// Gets whether the <see cref="CheckBoxContent"/> has a value.
  /// </summary>
  public bool HasCheckBoxContent
  {
    get => _hasCheckBoxContent;
    private set => SetAndRaise(HasCheckBoxContentProperty, ref _hasCheckBoxContent, value);
  }

  /// <summary>
  /// Gets whether the <see cref="ExpandedInformationContent"/> has a value.
  /// </summary>
  public bool HasExpandedInformationContent
  {
    get => _hasExpandedInformationContent;
    private set => SetAndRaise(HasExpandedInformationContentProperty, ref _hasExpandedInformationContent, value);
  }

  /// <summary>
  /// Gets whether the <see cref="Footer"/> has a value.
  /// </summary>
  public bool HasFooter
  {
    get => _hasFooter;
    private set => SetAndRaise(HasFooterProperty, ref _hasFooter, value);
  }

  /// <summary>
  /// Gets whether the <see cref="FooterIcon"/> has a value.
  /// </summary>
  [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), Obsolete("Use 'IsFooterIconVisible' instead.")]
  public bool HasFooterImage => IsFooterIconVisible ?? false;

  /// <summary>
  /// Gets whether the <see cref="HeaderedContentControl.Header"/> has a value.
  /// </summary>
  internal bool HasHeader
  {
    get => _hasHeader;
    private set => SetAndRaise(HasHeaderProperty, ref _hasHeader, value);
  }

  /// <summary>
  /// Gets a value indicating whether the <see cref="StatusIcon"/> has a value.
  /// </summary>
  [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), Obsolete("Use 'IsStatusIconVisible' instead.")]
  public bool HasStatusImage => IsStatusIconVisible ?? false;

  /// <summary>
  /// Gets or sets the background color used to fill the header.
  /// </summary>
  /// <value>The background color used to fill the header. The default value is <c>null</c>.</value>
  public IBrush? HeaderBackground
  {
    get => GetValue(HeaderBackgroundProperty);
    set => SetValue(HeaderBackgroundProperty, value);
  }

  /// <summary>
  /// Gets or sets the brush used to draw the border.
  /// </summary>
  /// <value>The brush used to draw the border. The default value is <c>null</c>.</value>
  public IBrush? HeaderBorderBrush
  {
    get => GetValue(HeaderBorderBrushProperty);
    set => SetValue(HeaderBorderBrushProperty, value);
  }

  /// <summary>
  /// Gets or sets the thickness of the header border.
  /// </summary>
  /// <value>The thickness of the header border. The default value is 0.</value>
  public Thickness HeaderBorderThickness
  {
    get => GetValue(HeaderBorderThicknessProperty);
    set => SetValue(HeaderBorderThicknessProperty, value);
  }

  /// <summary>
  /// Gets or sets the text used to identify header content when copying to the clipboard.
  /// </summary>
  public string? HeaderClipboardText
  {
    get => GetValue(HeaderClipboardTextProperty);
    set => SetValue(HeaderClipboardTextProperty, value);
  }

  /// <summary>
  /// Gets or sets the size of the header text.
  /// </summary>
  /// <value>The size of the header text. The default value is 18.</value>
  public double HeaderFontSize
  {
    get => GetValue(HeaderFontSizeProperty);
    set => SetValue(HeaderFontSizeProperty, value);
  }

  /// <summary>
  /// Gets or sets the the color used for the header text.
  /// </summary>
  /// <value>The color used for the header text. The default value is <c>null</c>.</value>
  public IBrush? HeaderForeground
  {
    get => GetValue(HeaderForegroundProperty);
    set => SetValue(HeaderForegroundProperty, value);
  }

  /// <summary>
  /// Gets or sets the help command.
  /// </summary>
  /// <value>The help command. The default value is <c>null</c>.</value>
  public ICommand? HelpCommand
  {
    get => GetValue(HelpCommandProperty);
    set => SetValue(HelpCommandProperty, value);
  }

  /// <summary>
  /// Gets or sets the parameter to pass to the help command.
  /// </summary>
  /// <value>Parameter to pass to the help command. The default value is <c>null</c>.</value>
  public object? HelpCommandParameter
  {
    get => GetValue(HelpCommandParameterProperty);
    set => SetValue(HelpCommandParameterProperty, value);
  }

  /// <summary>
  /// Gets or sets the horizontal scrollbar visibility.
  /// </summary>
  /// <value>The horizontal scrollbar visibility. The default value is <c>ScrollBarVisibility.Auto</c>.</value>
  public ScrollBarVisibility HorizontalScrollBarVisibility
  {
    get => GetValue(HorizontalScrollBarVisibilityProperty);
    set => SetValue(HorizontalScrollBarVisibilityProperty, value);
  }

  /// <summary>
  /// Gets or sets a value indicating whether animations are enabled.
  /// </summary>
  /// <value><c>true</c> if animations are enabled; otherwise, <c>false</c>. The default value is <c>true</c>.</value>
  public bool IsAnimationEnabled
  {
    get => GetValue(IsAnimationEnabledProperty);
    set => SetValue(IsAnimationEnabledProperty, value);
  }

  /// <summary>
  /// Gets whether the <see cref="UserPromptControl"/> is checked.
  /// </summary>
  /// <value><c>true</c> if the dialog is checked; otherwise, <c>false</c>.</value>
  public bool IsChecked
  {
    get => GetValue(IsCheckedProperty);
    set => SetValue(IsCheckedProperty, value);
  }

  /// <summary>
  /// Gets whether the <see cref="ExpandedInformationContent"/> is expanded.
  /// </summary>
  /// <value><c>true</c> if the dialog is expanded; otherwise, <c>false</c>.</value>
  public bool IsExpanded
  {
    get => GetValue(IsExpandedProperty);
    set => SetValue(IsExpandedProperty, value);
  }

  /// <summary>
  /// Gets or sets whether the <see cref="FooterIcon"/> is explicitly visible.
  /// </summary>
  /// <value><c>true</c> if the footer icon is explicitly visible; otherwise, <c>false</c> which is determined automatically.</value>
  public bool? IsFooterIconVisible
  {
    get => GetValue(IsFooterIconVisibleProperty);
    set => SetValue(IsFooterIconVisibleProperty, value);
  }

  /// <summary>
  /// Gets or sets whether the shadow is enabled.
  /// </summary>
  public bool IsShadowEnabled
  {
    get => GetValue(IsShadowEnabledProperty);
    set => SetValue(IsShadowEnabledProperty, value);
  }

  /// <summary>
  /// Gets or sets whether the <see cref="StatusIcon"/> is explicitly visible.
  /// </summary>
  /// <value><c>true</c> if the status icon is explicitly visible; otherwise, <c>false</c> which is determined automatically.</value>
  public bool? IsStatusIconVisible
  {
    get => GetValue(IsStatusIconVisibleProperty);
    set => SetValue(IsStatusIconVisibleProperty, value);
  }

  /// <summary>
  /// Gets or sets an object to indicate which button was clicked to close the dialog.
  /// </summary>
  /// <value> The button result as a string or enum value.</value>
  public object? Result
  {
    get => GetValue(ResultProperty);
    set => SetValue(ResultProperty, value);
  }

  /// <summary>
  /// Gets or sets the shadow color.
  /// </summary>
  /// <value>The shadow color. The default value is <c>Colors.Black</c>.</value>
  public Color ShadowColor
  {
    get => GetValue(ShadowColorProperty);
    set => SetValue(ShadowColorProperty, value);
  }

  /// <summary>
  /// Gets or sets the shadow opacity.
  /// </summary>
  /// <value>The shadow opacity. The default value is 0.4.</value>
  public double ShadowOpacity
  {
    get => GetValue(ShadowOpacityProperty);
    set => SetValue(ShadowOpacityProperty, value);
  }

  /// <summary>
  /// Gets or sets the buttons provided by the control.
  /// </summary>
  /// <value>The set of buttons the control provides.</value>
  public MessageBoxButtons StandardButtons
  {
    get => GetValue(StandardButtonsProperty);
    set => SetValue(StandardButtonsProperty, value);
  }

  /// <summary>
  /// Gets or sets the content of the status icon.
  /// </summary>
  /// <value>The status icon. The default value is <c>null</c>.</value>
  public object? StatusIcon
  {
    get => GetValue(StatusIconProperty);
    set => SetValue(StatusIconProperty, value);
  }

  /// <summary>
  /// Gets or sets the content template for the <see cref="StatusIcon"/> control.
  /// </summary>
  /// <value>An <see cref="IDataTemplate"/> object that specifies the content template for the <see cref="StatusIcon"/>.</value>
  public IDataTemplate? StatusIconTemplate
  {
    get => GetValue(StatusIconTemplateProperty);
    set => SetValue(StatusIconTemplateProperty, value);
  }

  /// <summary>
  /// Gets or sets the status icon to display.
  /// </summary>
  /// <value>The status icon image to display. The default value is <c>MessageBoxImage.None</c>.</value>
  public MessageBoxImage StandardStatusIcon
  {
    get => GetValue(StandardStatusIconProperty);
    set => SetValue(StandardStatusIconProperty, value);
  }

  /// <summary>
  /// Gets or sets the status icon image.
  /// </summary>
  /// <value>The status icon image to display. The default value is <c>MessageBoxImage.None</c>.</value>
  [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), Obsolete("Use 'StandardStatusIcon' instead.")]
  public MessageBoxImage StandardStatusImage
  {
    get => GetValue(StandardStatusIconProperty);
    set => SetValue(StandardStatusIconProperty, value);
  }

  /// <summary>
  /// Gets or sets the status image source.
  /// </summary>
  /// <value>The status image source. The default value is <c>null</c>.</value>
  [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), Obsolete("Use 'StatusIcon' instead.")]
  public IImage? StatusImageSource
  {
    // Returns null when the status icon is not an IImage. Writing replaces any status icon.
    get => GetValue(StatusIconProperty) as IImage;
    set => SetValue(StatusIconProperty, value);
  }

  /// <summary>
  /// Gets or sets the background color used to paint the tray.
  /// </summary>
  /// <value>The background color used to paint the tray. The default value is <c>null</c>.</value>
  public IBrush? TrayBackground
  {
    get => GetValue(TrayBackgroundProperty);
    set => SetValue(TrayBackgroundProperty, value);
  }

  /// <summary>
  /// Gets or sets the foreground color used to paint the tray.
  /// </summary>
  /// <value>The foreground color used to paint the tray. The default value is <c>null</c>.</value>
  public IBrush? TrayForeground
  {
    get => GetValue(TrayForegroundProperty);
    set => SetValue(TrayForegroundProperty, value);
  }

  /// <summary>
  /// Gets or sets the vertical scrollbar visibility.
  /// </summary>
  /// <value>The vertical scrollbar visibility. The default value is <c>ScrollBarVisibility.Auto</c>.</value>
  public ScrollBarVisibility VerticalScrollBarVisibility
  {
    get => GetValue(VerticalScrollBarVisibilityProperty);
    set => SetValue(VerticalScrollBarVisibilityProperty, value);
  }

  /// <summary>
  /// Replaces underscores with nothing unless they are escaped by being doubled.
  /// </summary>
  /// <param name="text">The text to process.</param>
  /// <returns>The <paramref name="text"/> parameter with underscores removed unless double.</returns>
  internal static string? BadAcceleratorText(string? text) =>
    text?.Replace("__", "<<ESCAPED>>").Replace("_", string.Empty).Replace("<<ESCAPED>>", "_");

  /// <summary>
  /// Focuses the specific button if possible.
  /// </summary>
  /// <param name="buttonIndex">Index of the button to focus.</param>
  /// <param name="isExactIndex">Whether only the button at <paramref name="buttonIndex"/> may be focused; otherwise the first focusable button from that position is used.</param>
  private void FocusDefaultButton(int buttonIndex = 0, bool isExactIndex = false)
  {
    using var scope = _logger?.BeginScope();

    // The count comes from the items control, not ButtonItems, so it is zero before the template
    // is applied.
    var count = _buttonItemsControl?.Items?.Count ?? 0;
    if (count <= 0)
      return;

    // An exact index is used as given. Otherwise the start is clamped into range: with 3 buttons,
    // 7 becomes 2 and -1 becomes 0, so a missing default falls back to the first focusable button.
    var index = isExactIndex
      ? buttonIndex
      : Math.Min(Math.Max(0, buttonIndex), count - 1);
    // This is reached only for an exact index that is out of range.
    if (index < 0 || index >= count)
      return;

    var focused = false;
    // Searches forward from the start index. With an exact index only that one button is tried.
    for (var i = index; i < count; i++)
    {
      focused = TryFocusButton(i);
      if (focused || isExactIndex)
        break;
    }

    // Wraps around to the buttons before the start. With 4 buttons starting at 2, the order tried
    // is 2, 3, 0, 1.
    if (focused || isExactIndex)
      return;

    // Continue with the buttons before the starting index
    for (var i = 0; i < index; i++)
      if (TryFocusButton(i))
        break;
  }

  /// <summary>
  /// Tries to focus the button container at the specified index.
  /// </summary>
  /// <param name="index">Index of the button to focus.</param>
  /// <returns><c>true</c> if the button was successfully focused; otherwise, <c>false</c>.</returns>
  private bool TryFocusButton(int index)
  {
    // Only a focusable InputElement container is tried.
    if (_buttonItemsControl?.ContainerFromIndex(index) is not InputElement focusElement || !focusElement.Focusable)
      return false;

    focusElement.Focus();
    // Focus may not take effect, so success is read back from IsFocused.
    return focusElement.IsFocused;
  }

  /// <summary>
  /// Handles when the control is getting the focus.
  /// </summary>
  private void OnGotFocus(object? sender, GotFocusEventArgs e)
  {
    // Don't do anything if the focus sequence is complete
    if (_focusSequenceEnded)
      return;

    // End the sequence
    _focusSequenceEnded = true;

    // Stop monitoring
    GotFocus -= OnGotFocus;

    // Focus that lands on a source that isn't an input element, or isn't focusable, is moved to
    // the default button. Otherwise the focus is left where it landed.
    var source = e.Source as IInputElement;

    // Check for if gaining focus on an element that can't truly be focused
    if (source is null || !source.Focusable)
    {
      // Update the focus to be the default button
      DetectAndFocusDefaultButton();
    }
  }

  /// <summary>
  /// Raises the <see cref="Responding"/> event for a new response.
  /// </summary>
  /// <param name="response">The response, which handlers may replace.</param>
  /// <param name="cancel">Whether a handler cancelled the response.</param>
  private void RaiseResponding(ref object? response, out bool cancel)
  {
    // With no handlers the response passes through unchanged and is never cancelled.
    cancel = false;
    // The delegate is read into a local, so a handler unsubscribing between the null check and the
    // call cannot cause a null invoke.
    var handler = Responding;
    if (handler is null)
      return;

    var args = new UserPromptResponseEventArgs() { Response = response };
    handler.Invoke(this, args);
    // A handler's replacement response is applied only when the response was not cancelled.
    cancel = args.Cancel;
    if (!cancel)
      response = args.Response;
  }

  /// <summary>
  /// CloseResult is coerced after ButtonItems because its coercion reads the buttons' results. The
  /// derived clipboard texts are recomputed here and when they are set. None of the changed
  /// handlers in the static constructor re-coerce them.
  /// </summary>
  private void CoerceUI()
  {
    CoerceValue(ButtonItemsClipboardTextProperty);
    CoerceValue(ButtonItemsProperty);
    CoerceValue(CloseResultProperty);
    CoerceValue(ContentClipboardTextProperty);
    CoerceValue(ExpandedInformationContentClipboardTextProperty);
    CoerceValue(ExpandedInformationContentProperty);
    CoerceValue(FooterClipboardTextProperty);
    CoerceValue(FooterProperty);
    CoerceValue(HeaderClipboardTextProperty);
    CoerceValue(HeaderProperty);
    CoerceValue(CheckBoxContentClipboardTextProperty);
    CoerceValue(CheckBoxContentProperty);
    CoerceValue(IsFooterIconVisibleProperty);
    CoerceValue(IsStatusIconVisibleProperty);
    CoerceValue(StatusIconProperty);
  }

  /// <inheritdoc />
  protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
  {
    base.OnApplyTemplate(e);

    // The button items control is found by name. Until a template is applied the field stays null,
    // and focusing does nothing.
    _buttonItemsControl = e.NameScope.Get<UserPromptButtonItemsControl>("PART_ButtonItemsControl");
    // Makes the items control a logical child of this control.
    if (_buttonItemsControl is not null)
      LogicalChildren.Add(_buttonItemsControl);

    // Coerces again once the template parts are in place.
    CoerceUI();
  }

  /// <summary>
  /// Converts an object to the text used when copying to the clipboard.
  /// </summary>
  /// <param name="value">The object to convert.</param>
  /// <returns>The clipboard text of the object.</returns>
  private static string? ToClipboardText(object? value)
  {
    // Case order matters. AccessText derives from TextBlock, so it has to be matched before
    // TextBlock to get its underscores stripped.
    switch (value)
    {
      case string text:
        return text;
      case AccessText accessText:
        // Accelerator underscores are removed and a doubled underscore is kept as one, for example
        // "E_xit" becomes "Exit" and "a__b" becomes "a_b".
        return BadAcceleratorText(accessText.Text);
      case Button button:
        // Tries the attached clipboard text first, then the content, then the text for the
        // button's result. Non-string content is converted recursively, so the result text is
        // reached only when that gives null, for example when the content is null.
        return GetButtonClipboardText(button)
          ?? (button.Content is string content ? BadAcceleratorText(content) : ToClipboardText(button.Content))
          ?? BadAcceleratorText(UserPromptExtensions.ToUIButtonText(GetButtonResult(button)));
      case TextBlock textBlock:
        // TextBlock text is used as-is, without stripping underscores.
        return textBlock.Text;
      default:
        // Other objects fall back to ToString, which may be just a type name.
        return value?.ToString();
    }
  }

  /// <summary>
  /// Determines whether an object represents content that should be shown.
  /// </summary>
  /// <param name="value">The object to examine.</param>
  /// <param name="allowEmptyString">Whether an empty string counts as content.</param>
  /// <returns><c>true</c> if the object has content; otherwise, <c>false</c>.</returns>
  private static bool HasContent(object? value, bool allowEmptyString = false) =>
    value is string text && !allowEmptyString
      ? !string.IsNullOrEmpty(text)
      : value is not null;

  /// <summary>
  /// Derived only when unset and ButtonItems is non-null. Items are joined with three spaces, for
  /// example "OK   Cancel", and an item with no text contributes an empty string.
  /// </summary>
  private static string? UpdateButtonItemsClipboardText(AvaloniaObject obj, string? value) =>
    value is null && obj is UserPromptControl c && c.ButtonItems is not null
      ? string.Join("   ", c.ButtonItems.OfType<object>().Select(button => ToClipboardText(button) ?? string.Empty))
      : value;

  /// <summary>
  /// Buttons are generated only when ButtonItems has no value of its own, so caller-supplied items
  /// are never replaced. Each coercion builds new Button instances in the order that ToResults
  /// yields.
  /// </summary>
  private static IEnumerable? UpdateButtonItemsProperty(AvaloniaObject obj, IEnumerable? value) =>
    value is null && obj is UserPromptControl c
      ? c.StandardButtons
        .ToResults()
        .Select((result, index) =>
        {
          var button = new Button();
          // Content is set at Style priority rather than as a local value, so a local value
          // assigned to the button later takes precedence.
          button.SetValue(ContentProperty, result.ToUIButtonText(), BindingPriority.Style);
          SetButtonResult(button, result);
          // Adds a class selectable from styles, for example "buttonresult-ok" for OK.
          // ToLowerInvariant keeps it independent of culture.
          button.Classes.Add($"buttonresult-{result.ToString().ToLowerInvariant()}");

          // The default button is the first one when DefaultResult is None, otherwise the one
          // whose result matches. For YesNo with DefaultResult None, Yes is marked.
          var condition =
            (index == 0 && c.DefaultResult == MessageBoxResult.None) ||
            (result == c.DefaultResult && result != MessageBoxResult.None);
          // A lone button never gets the default classes. DefaultButtonClasses is split on spaces,
          // so "accent primary" adds two classes and null adds none.
          if (condition && c.StandardButtons.ToResults().Count() > 1)
            if (c.DefaultButtonClasses is string x)
              button.Classes.AddRange(
                x.Split(
                  ' ',
                  StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));

          // The help command is copied when the button is created, which is why HelpCommand and
          // HelpCommandParameter changes regenerate the buttons.
          if (result == MessageBoxResult.Help)
          {
            button.Command = c.HelpCommand;
            button.CommandParameter = c.HelpCommandParameter;
          }

          // The automation id is the result's enum name, for example "Cancel".
          AutomationProperties.SetAutomationId(button, result.ToString());
          return button;
        }).ToList()
      : value;

  private static string? UpdateCheckBoxContentClipboardText(AvaloniaObject obj, string? value) =>
    value is null && obj is UserPromptControl c ? ToClipboardText(c.CheckBoxContent) : value;

  private static string? UpdateHeaderClipboardText(AvaloniaObject obj, string? value) =>
    value ?? (obj is UserPromptControl c ? ToClipboardText(c.Header) : null);

  private static string? UpdateFooterClipboardText(AvaloniaObject obj, string? value) =>
    value ?? (obj is UserPromptControl c ? ToClipboardText(c.Footer) : null);

  private static string? UpdateContentClipboardText(AvaloniaObject obj, string? value) =>
    value ?? (obj is UserPromptControl c ? ToClipboardText(c.Content) : null);

  private static string? UpdateExpandedInformationContentClipboardText(AvaloniaObject obj, string? value) =>
    value is null && obj is UserPromptControl c ? ToClipboardText(c.ExpandedInformationContent) : value;

  /// <summary>
  /// Both null and empty map to null.
  /// </summary>
  private static string? UpdateOptionalText(AvaloniaObject obj, string? value) =>
    string.IsNullOrEmpty(value) ? null : value;

  /// <summary>
  /// An empty string is treated as no content and becomes null, so the matching Has... flag turns
  /// false. Non-string values are kept as they are.
  /// </summary>
  private static object? UpdateOptionalContent(AvaloniaObject obj, object? value) =>
    value is string s ? UpdateOptionalText(obj, s) : value;

  /// <summary>
  /// A null Result never raises Responding. A non-null one goes through the handlers, which may
  /// replace it, even with null. A cancelled response returns UnsetValue instead of being stored as
  /// given.
  /// </summary>
  private static object? UpdateResult(AvaloniaObject obj, object? value)
  {
    if (value is not null && obj is UserPromptControl c)
    {
      c.RaiseResponding(ref value, out var cancel);
      if (cancel)
        return AvaloniaProperty.UnsetValue;
    }

    return value;
  }

  private static object? UpdateStatusIcon(AvaloniaObject obj, object? value)
  {
    // Only a missing value is resolved from the standard status icon
    if (value is not null)
      return value;

    // An explicit StatusIcon always wins. Otherwise a standard icon other than None maps to an
    // image key, any other value gives null, and a missing ImageProvider.Default also leaves the
    // icon null.
    return obj is UserPromptControl c && c.StandardStatusIcon != MessageBoxImage.None
        ? c.StandardStatusIcon switch
        {
          MessageBoxImage.Error => "QuaneniaSharedImageSourceError",
          MessageBoxImage.Information => "QuaneniaSharedImageSourceInformation",
          MessageBoxImage.Question => "QuaneniaSharedImageSourceQuestion",
          MessageBoxImage.Warning => "QuaneniaSharedImageSourceWarning",
          _ => null,
        } is string url
          ? ImageProvider.Default?.GetImageSource(url)
          : null
        : null;
  }

  /// <summary>
  /// Null means automatic, so the icon is visible when it has content and an empty-string icon
  /// counts as none. An explicit true or false is kept.
  /// </summary>
  private static bool? UpdateIsFooterIconVisible(AvaloniaObject c, bool? value)
  {
    if (c is UserPromptControl g && value is null)
      return HasContent(g.FooterIcon);
    return value;
  }

  /// <summary>
  /// Null means automatic, so the icon is visible when it has content. An explicit true or false is
  /// kept.
  /// </summary>
  private static bool? UpdateIsStatusIconVisible(AvaloniaObject c, bool? value)
  {
    if (c is UserPromptControl g && value is null)
      return HasContent(g.StatusIcon);
    return value;
  }

  /// <summary>
  /// Derives CloseResult only when none is set. Help is never a close result, and items that aren't
  /// Buttons are ignored. A single remaining button is the result; otherwise the first Cancel or
  /// Close in button order wins. Otherwise Ignore is used only for exactly Abort, Retry and Ignore.
  /// For example, YesNoCancel gives Cancel, OK gives OK, AbortRetryIgnore gives Ignore, and YesNo
  /// stays null.
  /// </summary>
  private static MessageBoxResult? UpdateCloseResult(AvaloniaObject c, MessageBoxResult? e)
  {
    if (e is null &&
      c is UserPromptControl g)
    {
      // Get all results
      var results = (g.ButtonItems?.OfType<Button>() ?? Enumerable.Empty<Button>())
        .Where(x => x is not null)
        .Select(GetButtonResult)
        .Where(result => result != MessageBoxResult.Help)
        .ToArray();

      // With 1 button, that is the result
      if (results.Length == 1)
        return results[0];

      foreach (var result in results)
        switch (result)
        {
          case MessageBoxResult.Cancel:
          case MessageBoxResult.Close:
            // Return high priority results
            return result;
        }

      // Check for Abort, Retry, Ignore
      if (results.Length == 3 &&
        results.Contains(MessageBoxResult.Abort) &&
        results.Contains(MessageBoxResult.Retry))
        foreach (var result in results)
          if (result == MessageBoxResult.Ignore)
            return result;
    }
    return e;
  }

  /// <summary>
  /// With a header, the header is aligned when a background or border brush is set. Without one,
  /// the current value is returned unchanged.
  /// </summary>
  private static bool UpdateHasAlignedHeader(AvaloniaObject c, bool e)
  {
    return
      c is UserPromptControl g && g.HasHeader
        ? g.HeaderBackground is not null || g.HeaderBorderBrush is not null
        : e;
  }

  /// <summary>
  /// Keeps only the current value as a logical child. Values that are not ILogical, such as
  /// strings, are never added.
  /// </summary>
  private static void ToggleLogical(AvaloniaObject c, AvaloniaPropertyChangedEventArgs e)
  {
    if (c is UserPromptControl g)
    {
      if (e.OldValue is ILogical oldValue)
        g.LogicalChildren.Remove(oldValue);

      if (e.NewValue is ILogical newValue)
        g.LogicalChildren.Add(newValue);
    }
  }

  private static void UpdateHasAlignedHeader(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e)
  {
    if (obj is UserPromptControl g)
      g.HasAlignedHeader = UpdateHasAlignedHeader(obj, g.HasAlignedHeader);
  }

  /// <summary>
  /// HasHeader must be updated before HasAlignedHeader is recomputed, because that computation
  /// reads it. An empty-string header counts as no header.
  /// </summary>
  private static void UpdateHasHeader(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e)
  {
    if (obj is UserPromptControl c)
      c.HasHeader = HasContent(e.NewValue);
    UpdateHasAlignedHeader(obj, e);
  }

  /// <summary>
  /// The control can expand when there is expanded content or either header text is set. An empty
  /// header text still counts.
  /// </summary>
  private static void UpdateCanExpand(AvaloniaObject c, AvaloniaPropertyChangedEventArgs e)
  {
    if (c is UserPromptControl g)
      g.CanExpand =
        g.HasExpandedInformationContent ||
        g.ExpandedInformationCollapsedHeaderText is not null ||
        g.ExpandedInformationExpandedHeaderText is not null;
  }

  /// <summary>
  /// This re-coerces ButtonItems, which only rebuilds it when it has no value of its own.
  /// </summary>
  private static void UpdateButtonItems(AvaloniaObject c, AvaloniaPropertyChangedEventArgs e)
  {
    c.CoerceValue(ButtonItemsProperty);
  }

  private static void UpdateStandardButtons(AvaloniaObject c, AvaloniaPropertyChangedEventArgs e)
  {
    c.CoerceValue(ButtonItemsProperty);
    c.CoerceValue(CloseResultProperty);
  }

  /// <summary>
  /// Coercion has already turned an empty string into null, so this test also covers "".
  /// </summary>
  private static void UpdateCheckBoxContent(AvaloniaObject c, AvaloniaPropertyChangedEventArgs e)
  {
    if (c is UserPromptControl g)
      g.HasCheckBoxContent = e.NewValue is not null;
    ToggleLogical(c, e);
  }

  /// <summary>
  /// HasExpandedInformationContent must be set before UpdateCanExpand reads it.
  /// </summary>
  private static void UpdateExpandedInformationContent(AvaloniaObject c, AvaloniaPropertyChangedEventArgs e)
  {
    if (c is UserPromptControl g)
      g.HasExpandedInformationContent = e.NewValue is not null;
    UpdateCanExpand(c, e);
    ToggleLogical(c, e);
  }

  private static void UpdateFooter(AvaloniaObject c, AvaloniaPropertyChangedEventArgs e)
  {
    if (c is UserPromptControl g)
      g.HasFooter = e.NewValue is not null;
    ToggleLogical(c, e);
  }

  private static void UpdateCloseResult(AvaloniaObject c, AvaloniaPropertyChangedEventArgs e)
  {
    c.CoerceValue(CloseResultProperty);
  }

  private static void UpdateIsFooterIconVisible(AvaloniaObject c, AvaloniaPropertyChangedEventArgs e)
  {
    if (c is UserPromptControl g)
      g.CoerceValue(IsFooterIconVisibleProperty);
  }

  private static void UpdateIsStatusIconVisible(AvaloniaObject c, AvaloniaPropertyChangedEventArgs e)
  {
    if (c is UserPromptControl g)
      g.CoerceValue(IsStatusIconVisibleProperty);
  }

  /// <summary>
  /// At most one of the four pseudo classes is set, and None clears them all. The status icon is
  /// then re-derived from the new standard icon.
  /// </summary>
  private static void UpdateStandardStatusIconPseudoClasses(AvaloniaObject c, AvaloniaPropertyChangedEventArgs e)
  {
    if (c is UserPromptControl g)
    {
      PseudoClassesExtensionsWorkaround.SetWorkaround(g.PseudoClasses, ":error", g.StandardStatusIcon == MessageBoxImage.Error);
      PseudoClassesExtensionsWorkaround.SetWorkaround(g.PseudoClasses, ":information", g.StandardStatusIcon == MessageBoxImage.Information);
      PseudoClassesExtensionsWorkaround.SetWorkaround(g.PseudoClasses, ":question", g.StandardStatusIcon == MessageBoxImage.Question);
      PseudoClassesExtensionsWorkaround.SetWorkaround(g.PseudoClasses, ":warning", g.StandardStatusIcon == MessageBoxImage.Warning);
    }
    c.CoerceValue(StatusIconProperty);
  }

  /// <summary>
  /// Specifies the names of common child elements used by automation.
  /// </summary>
  public static class AutomationIds
  {
    /// <summary>
    /// Identifies the content area of the control.
    /// </summary>
    public const string ContentArea = nameof(ContentArea);

    /// <summary>
    /// Identifies the expanded information area of the control.
    /// </summary>
    public const string ExpandedInformation = nameof(ExpandedInformation);

    /// <summary>
    /// Identifies the expanded information toggle button of the control.
    /// </summary>
    public const string ExpandedInformationToggle = nameof(ExpandedInformationToggle);

    /// <summary>
    /// Identifies the footer area of the control.
    /// </summary>
    public const string FooterArea = nameof(FooterArea);

    /// <summary>
    /// Identifies the footer check box of the control.
    /// </summary>
    public const string FooterCheckBox = nameof(FooterCheckBox);

    /// <summary>
    /// Identifies the footer image of the control.
    /// </summary>
    public const string FooterImage = nameof(FooterImage);

    /// <summary>
    /// Identifies the header of the control.
    /// </summary>
    public const string Header = nameof(Header);

    /// <summary>
    /// Identifies the header area of the control.
    /// </summary>
    public const string HeaderArea = nameof(HeaderArea);

    /// <summary>
    /// Identifies the status image of the control.
    /// </summary>
    public const string StatusImage = nameof(StatusImage);
  }
}
