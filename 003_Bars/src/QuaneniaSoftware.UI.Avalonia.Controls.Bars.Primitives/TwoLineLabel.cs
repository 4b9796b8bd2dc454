using System.Text.RegularExpressions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents a <see cref="TemplatedControl"/> that provides a two-lined label with ideal automatic word breaking functionality.
/// </summary>
[PseudoClasses(":indicator-alone")]
public class TwoLineLabel : TemplatedControl {
	/// <summary>
	/// This matches runs free of whitespace and hyphens, so "Auto-Fit" counts as two words.
	/// </summary>
	private static readonly Regex wordBreakSplittingRegex = new(@"[^\u0009-\u000D\u0020\u0085\u1680\u180E\u2000-\u200B\u2028\u2029\u205F\u3000\-]+", RegexOptions.Compiled);

	/// <summary>
	/// Identifies the <see cref="HasPopup"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> HasPopupProperty =
		AvaloniaProperty.Register<TwoLineLabel, bool>("HasPopup", false);

	/// <summary>
	/// Identifies the <see cref="Line1Text"/> dependency property.
	/// </summary>
	public static readonly DirectProperty<TwoLineLabel, string?> Line1TextProperty =
		AvaloniaProperty.RegisterDirect<TwoLineLabel, string?>("Line1Text",
			owner => owner.Line1Text);

	/// <summary>
	/// Identifies the <see cref="Line2Text"/> dependency property.
	/// </summary>
	public static readonly DirectProperty<TwoLineLabel, string?> Line2TextProperty =
		AvaloniaProperty.RegisterDirect<TwoLineLabel, string?>("Line2Text",
			owner => owner.Line2Text);

	/// <summary>
	/// Identifies the <see cref="PopupIndicator"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<object?> PopupIndicatorProperty =
		AvaloniaProperty.Register<TwoLineLabel, object?>("PopupIndicator");

	/// <summary>
	/// Identifies the <see cref="PopupIndicatorTemplate"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> PopupIndicatorTemplateProperty =
		AvaloniaProperty.Register<TwoLineLabel, IDataTemplate?>("PopupIndicatorTemplate");

	/// <summary>
	/// Identifies the <see cref="Text"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<string?> TextProperty =
		AvaloniaProperty.Register<TwoLineLabel, string?>("Text");

	/// <summary>
	/// Identifies the <see cref="UseSingleLine"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> UseSingleLineProperty =
		AvaloniaProperty.Register<TwoLineLabel, bool>("UseSingleLine");

	private void CalculateAutomaticLineBreak() {
		// Line breaks become spaces, so the split depends only on word widths.
		var text = (this.Text ?? string.Empty).Replace("\n", " ").Trim();

		// Special logic when UseSingleLine is True
		if (this.UseSingleLine) {
			this.Line1Text = string.Empty;
			this.Line2Text = text;
			return;
		}

		// Split into words
		var matches = wordBreakSplittingRegex.Matches(text);

		// Without 2+ words, just move it to the first line
		if (matches.Count <= 1) {
			// This also covers empty or whitespace-only text, which leaves both lines empty.
			this.Line1Text = text;
			this.Line2Text = string.Empty;
			return;
		}

		// Get the width of each word
		var widths = new double[matches.Count];
		var width = 0d;
		var typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
		var fontSize = this.FontSize;
		for (var i = 0; i < widths.Length; i++) {
			// Each word is measured alone. Spaces and hyphens between words are not counted in the
			// total.
			widths[i] = new FormattedText(matches[i].Value.Trim(), System.Globalization.CultureInfo.CurrentCulture, this.FlowDirection,
				typeface, fontSize, Brushes.Black).Width;
			width += widths[i];
		}

		// Keep short text on the first line
		if (width < 28) {
			this.Line1Text = text;
			this.Line2Text = string.Empty;
			return;
		}

		// Add words to the shorter side from both ends until the optimum split point is found
		var p = 0;
		var s = widths.Length - 1;
		var split = 1;
		var leftWidth = widths[p++];
		var rightWidth = widths[s--];
		while (p <= s) {
			if (leftWidth <= rightWidth) {
				leftWidth += widths[p++];
				split = p;
			}
			else {
				rightWidth += widths[s--];
				split = s + 1;
			}
		}

		this.Line1Text = text.Substring(0, matches[split].Index).Trim();
		this.Line2Text = text[matches[split].Index..].Trim();
	}

	private void UpdatePseudoClasses() {
		this.PseudoClasses.SetWorkaround(":indicator-alone", string.IsNullOrEmpty(this.Line2Text));
	}

	/// <summary>
	/// Gets or sets a value indicating whether the label has a popup.
	/// </summary>
	/// <value>
	/// <see langword="true"/> if the label has a popup; otherwise, <see langword="false"/>.
	/// </value>
	public bool HasPopup {
		get => GetValue(HasPopupProperty);
		set => SetValue(HasPopupProperty, value);
	}

	/// <summary>
	/// Gets a value indicating the text of the first line.
	/// </summary>
	/// <value>The text of the first line.</value>
	public string? Line1Text {
		get => this.line1Text;
		private set => this.SetAndRaise(Line1TextProperty, ref this.line1Text, value);
	}

	/// <summary>
	/// Gets a value indicating the text of the second line.
	/// </summary>
	/// <value>The text of the second line.</value>
	public string? Line2Text {
		get => this.line2Text;
		private set => this.SetAndRaise(Line2TextProperty, ref this.line2Text, value);
	}

	/// <summary>
	/// Measures the control.
	/// </summary>
	/// <param name="availableSize">The available size that parent can give to the child. May be infinity (when parent wants to measure to content).</param>
	/// <returns>The desired size.</returns>
	protected override Size MeasureOverride(Size availableSize) {
		// The split is redone on every measure. Only Text and UseSingleLine are registered to
		// invalidate measure.
		this.CalculateAutomaticLineBreak();
		this.UpdatePseudoClasses();
		return base.MeasureOverride(availableSize);
	}

	private string? line1Text;
	private string? line2Text;

	/// <summary>
	/// Gets or sets the popup indicator element.
	/// </summary>
	/// <value>The popup indicator element.</value>
	public object? PopupIndicator {
		get => GetValue(PopupIndicatorProperty);
		set => SetValue(PopupIndicatorProperty, value);
	}

	/// <summary>
	/// Gets or sets the template used to display the popup indicator.
	/// </summary>
	/// <value>The template used to display the popup indicator.</value>
	public IDataTemplate? PopupIndicatorTemplate {
		get => GetValue(PopupIndicatorTemplateProperty);
		set => SetValue(PopupIndicatorTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets the text to display in the control.
	/// </summary>
	/// <value>The text to display in the control.</value>
	public string? Text {
		get => GetValue(TextProperty);
		set => SetValue(TextProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether to use a single line.
	/// </summary>
	/// <value>
	/// <see langword="true"/> if the control should use a single line; otherwise, <see langword="false"/>.
	/// </value>
	public bool UseSingleLine {
		get => GetValue(UseSingleLineProperty);
		set => SetValue(UseSingleLineProperty, value);
	}

	/// <summary>
	/// Called when the <see cref="TwoLineLabel"/> class is initially loaded.
	/// </summary>
	static TwoLineLabel() => Layoutable.AffectsMeasure<TwoLineLabel>(TextProperty, UseSingleLineProperty);
}
