using System;
using Avalonia;
using QuaneniaSoftware.Extensions;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

[global::Avalonia.Controls.Metadata.PseudoClassesAttribute(new string[] { ":has-progress-text", ":no-progress-text" })]
[global::Avalonia.Controls.Metadata.PseudoClassesAttribute(new string[] { ":determinate", ":indeterminate" })]
public class CircularProgressBar : global::Avalonia.Controls.Primitives.RangeBase {
	/// <summary>Identifies the <see cref="IndicatorBrush" /> avalonia property.</summary>
	public static readonly global::Avalonia.StyledProperty<global::Avalonia.Media.IBrush> IndicatorBrushProperty;
	/// <summary>Identifies the <see cref="IsAnimationEnabled" /> avalonia property.</summary>
	public static readonly global::Avalonia.StyledProperty<bool> IsAnimationEnabledProperty;
	/// <summary>Identifies the <see cref="IsIndeterminate" /> avalonia property.</summary>
	public static readonly global::Avalonia.StyledProperty<bool> IsIndeterminateProperty;
	/// <summary>Identifies the <see cref="IsProgressTextAllowed" /> avalonia property.</summary>
	public static readonly global::Avalonia.StyledProperty<bool> IsProgressTextAllowedProperty;
	/// <summary>Identifies the <see cref="LineCap" /> avalonia property.</summary>
	public static readonly global::Avalonia.StyledProperty<global::Avalonia.Media.PenLineCap> LineCapProperty;
	/// <summary>Identifies the <see cref="LineDashArray" /> avalonia property.</summary>
	public static readonly global::Avalonia.StyledProperty<global::Avalonia.Collections.AvaloniaList<double>> LineDashArrayProperty;
	/// <summary>Identifies the <see cref="LineDashOffset" /> avalonia property.</summary>
	public static readonly global::Avalonia.StyledProperty<double> LineDashOffsetProperty;
	/// <summary>Identifies the <see cref="LineThickness" /> avalonia property.</summary>
	public static readonly global::Avalonia.StyledProperty<double> LineThicknessProperty;
	/// <summary>Identifies the <see cref="ProgressTextFormat" /> avalonia property.</summary>
	public static readonly global::Avalonia.StyledProperty<string> ProgressTextFormatProperty;
	/// <summary>Identifies the <see cref="TrackBrush" /> avalonia property.</summary>
	public static readonly global::Avalonia.StyledProperty<global::Avalonia.Media.IBrush> TrackBrushProperty;

	// There is one settings instance per control and it is never replaced, so template bindings to
	// TemplateSettings stay attached for the control's lifetime.
	private readonly CircularProgressBar.CircularProgressBarTemplateSettings templateSettings = new CircularProgressBar.CircularProgressBarTemplateSettings();


	/// <summary>Provides template settings for a <see cref="CircularProgressBar" />.</summary>
	public class CircularProgressBarTemplateSettings : global::Avalonia.AvaloniaObject {
		private double percentage;
		private string progressText;
		private double radius;
		private double startAngle;
		private double sweepAngle;

		/// <summary>Identifies the <see cref="CircularProgressBar.CircularProgressBarTemplateSettings.Percentage" /> avalonia avaloniaProperty.</summary><value>A <see cref="double" /> value.</value>
		public static readonly global::Avalonia.DirectProperty<QuaneniaSoftware.UI.Avalonia.Controls.CircularProgressBar.CircularProgressBarTemplateSettings, double> PercentageProperty;
		/// <summary>Identifies the <see cref="CircularProgressBar.CircularProgressBarTemplateSettings.ProgressText" /> avalonia avaloniaProperty.</summary><value>A <see cref="string" /> value.</value>
		public static readonly global::Avalonia.DirectProperty<QuaneniaSoftware.UI.Avalonia.Controls.CircularProgressBar.CircularProgressBarTemplateSettings, string> ProgressTextProperty;
		/// <summary>Identifies the <see cref="CircularProgressBar.CircularProgressBarTemplateSettings.Radius" /> avalonia avaloniaProperty.</summary><value>A <see cref="double" /> value.</value>
		public static readonly global::Avalonia.DirectProperty<QuaneniaSoftware.UI.Avalonia.Controls.CircularProgressBar.CircularProgressBarTemplateSettings, double> RadiusProperty;
		/// <summary>Identifies the <see cref="CircularProgressBar.CircularProgressBarTemplateSettings.StartAngle" /> avalonia avaloniaProperty.</summary><value>A <see cref="double" /> value.</value>
		public static readonly global::Avalonia.DirectProperty<QuaneniaSoftware.UI.Avalonia.Controls.CircularProgressBar.CircularProgressBarTemplateSettings, double> StartAngleProperty;
		/// <summary>Identifies the <see cref="CircularProgressBar.CircularProgressBarTemplateSettings.SweepAngle" /> avalonia avaloniaProperty.</summary><value>A <see cref="double" /> value.</value>
		public static readonly global::Avalonia.DirectProperty<QuaneniaSoftware.UI.Avalonia.Controls.CircularProgressBar.CircularProgressBarTemplateSettings, double> SweepAngleProperty;

		/// <summary>Gets and sets what degree of progress the CircularProgressBar has made assuming 0 is none and 1 is 100 percent.</summary>
		public double Percentage {
			get => this.percentage;
			// The setters are internal because the values are derived by the control. SetAndRaise
			// notifies only when the value actually differs.
			internal set => this.SetAndRaise<double>(PercentageProperty, ref this.percentage, value);
		}

		/// <summary>Gets and sets the text that the CircularProgressBar shows.</summary>
		public string ProgressText {
			get => this.progressText;
			internal set => this.SetAndRaise<string>(ProgressTextProperty, ref this.progressText, value);
		}

		/// <summary>Gets and sets the outer radius of the CircularProgressBar.</summary>
		public double Radius {
			get => this.radius;
			internal set => this.SetAndRaise(RadiusProperty, ref this.radius, value);
		}

		/// <summary>Gets and sets the starting angle of the CircularProgressBar.</summary>
		public double StartAngle {
			get => this.startAngle;
			internal set => this.SetAndRaise(StartAngleProperty, ref this.startAngle, value);
		}

		/// <summary>Gets and sets the sweep angle of the CircularProgressBar.</summary>
		public double SweepAngle {
			get => this.sweepAngle;
			internal set => this.SetAndRaise(SweepAngleProperty, ref this.sweepAngle, value);
		}

		static CircularProgressBarTemplateSettings() {
			// Registered without a setter, so these properties are read-only to bindings and can
			// only be bound one-way out of the settings object.
			PercentageProperty = global::Avalonia.AvaloniaProperty.RegisterDirect<QuaneniaSoftware.UI.Avalonia.Controls.CircularProgressBar.CircularProgressBarTemplateSettings, double>(nameof(Percentage), x => x.Percentage, (Action<CircularProgressBar.CircularProgressBarTemplateSettings, double>)null, 0.0, global::Avalonia.Data.BindingMode.OneWay, false);
			ProgressTextProperty = global::Avalonia.AvaloniaProperty.RegisterDirect<QuaneniaSoftware.UI.Avalonia.Controls.CircularProgressBar.CircularProgressBarTemplateSettings, string>(nameof(ProgressText), x => x.ProgressText, (Action<CircularProgressBar.CircularProgressBarTemplateSettings, string>)null, (string)null, global::Avalonia.Data.BindingMode.OneWay, false);
			RadiusProperty = global::Avalonia.AvaloniaProperty.RegisterDirect<QuaneniaSoftware.UI.Avalonia.Controls.CircularProgressBar.CircularProgressBarTemplateSettings, double>(nameof(Radius), x => x.Radius, (Action<CircularProgressBar.CircularProgressBarTemplateSettings, double>)null, 0.0, global::Avalonia.Data.BindingMode.OneWay, false);
			StartAngleProperty = global::Avalonia.AvaloniaProperty.RegisterDirect<QuaneniaSoftware.UI.Avalonia.Controls.CircularProgressBar.CircularProgressBarTemplateSettings, double>(nameof(StartAngle), x => x.StartAngle, (Action<CircularProgressBar.CircularProgressBarTemplateSettings, double>)null, 0.0, global::Avalonia.Data.BindingMode.OneWay, false);
			SweepAngleProperty = global::Avalonia.AvaloniaProperty.RegisterDirect<QuaneniaSoftware.UI.Avalonia.Controls.CircularProgressBar.CircularProgressBarTemplateSettings, double>(nameof(SweepAngle), x => x.SweepAngle, (Action<CircularProgressBar.CircularProgressBarTemplateSettings, double>)null, 0.0, global::Avalonia.Data.BindingMode.OneWay, false);
		}
	}


	static CircularProgressBar() {
		IndicatorBrushProperty = global::Avalonia.AvaloniaProperty.Register<CircularProgressBar, global::Avalonia.Media.IBrush>(nameof(IndicatorBrush), (global::Avalonia.Media.IBrush)null, false, global::Avalonia.Data.BindingMode.OneWay, (Func<global::Avalonia.Media.IBrush, bool>)null, (Func<global::Avalonia.AvaloniaObject, global::Avalonia.Media.IBrush, global::Avalonia.Media.IBrush>)null, false);
		// AddOwner shares the theme property, so this identifier and
		// ThemeProperties.IsAnimationEnabledProperty refer to the same property and default.
		IsAnimationEnabledProperty = QuaneniaSoftware.UI.Avalonia.Themes.ThemeProperties.IsAnimationEnabledProperty.AddOwner<QuaneniaSoftware.UI.Avalonia.Controls.CircularProgressBar>((global::Avalonia.StyledPropertyMetadata<bool>)null);
		IsIndeterminateProperty = global::Avalonia.AvaloniaProperty.Register<CircularProgressBar, bool>(nameof(IsIndeterminate), false, false, global::Avalonia.Data.BindingMode.OneWay, (Func<bool, bool>)null, (Func<global::Avalonia.AvaloniaObject, bool, bool>)null, false);
		IsProgressTextAllowedProperty = global::Avalonia.AvaloniaProperty.Register<CircularProgressBar, bool>(nameof(IsProgressTextAllowed), true, false, global::Avalonia.Data.BindingMode.OneWay, (Func<bool, bool>)null, (Func<global::Avalonia.AvaloniaObject, bool, bool>)null, false);
		LineCapProperty = global::Avalonia.AvaloniaProperty.Register<CircularProgressBar, global::Avalonia.Media.PenLineCap>(nameof(LineCap), global::Avalonia.Media.PenLineCap.Round, false, global::Avalonia.Data.BindingMode.OneWay, (Func<global::Avalonia.Media.PenLineCap, bool>)null, (Func<global::Avalonia.AvaloniaObject, global::Avalonia.Media.PenLineCap, global::Avalonia.Media.PenLineCap>)null, false);
		LineDashArrayProperty = global::Avalonia.AvaloniaProperty.Register<CircularProgressBar, global::Avalonia.Collections.AvaloniaList<double>>(nameof(LineDashArray), (global::Avalonia.Collections.AvaloniaList<double>)null, false, global::Avalonia.Data.BindingMode.OneWay, (Func<global::Avalonia.Collections.AvaloniaList<double>, bool>)null, (Func<global::Avalonia.AvaloniaObject, global::Avalonia.Collections.AvaloniaList<double>, global::Avalonia.Collections.AvaloniaList<double>>)null, false);
		LineDashOffsetProperty = global::Avalonia.AvaloniaProperty.Register<CircularProgressBar, double>(nameof(LineDashOffset), 0.0, false, global::Avalonia.Data.BindingMode.OneWay, (Func<double, bool>)null, (Func<global::Avalonia.AvaloniaObject, double, double>)null, false);
		LineThicknessProperty = global::Avalonia.AvaloniaProperty.Register<CircularProgressBar, double>(nameof(LineThickness), 4.0, false, global::Avalonia.Data.BindingMode.OneWay, (Func<double, bool>)null, (Func<global::Avalonia.AvaloniaObject, double, double>)null, false);
		// The culture-specific default is computed once, when the type is initialized, so later
		// changes to CurrentCulture do not alter it. Setting ProgressTextFormat explicitly is the
		// only way to follow them.
		ProgressTextFormatProperty = global::Avalonia.AvaloniaProperty.Register<CircularProgressBar, string>(nameof(ProgressTextFormat), CircularProgressBar.GetCultureSpecificPercentFormat(), false, global::Avalonia.Data.BindingMode.OneWay, (Func<string, bool>)null, (Func<global::Avalonia.AvaloniaObject, string, string>)null, false);
		TrackBrushProperty = global::Avalonia.AvaloniaProperty.Register<CircularProgressBar, global::Avalonia.Media.IBrush>(nameof(TrackBrush), (global::Avalonia.Media.IBrush)null, false, global::Avalonia.Data.BindingMode.OneWay, (Func<global::Avalonia.Media.IBrush, bool>)null, (Func<global::Avalonia.AvaloniaObject, global::Avalonia.Media.IBrush, global::Avalonia.Media.IBrush>)null, false);
		// Class handlers...
		IsIndeterminateProperty.Changed.AddClassHandler<QuaneniaSoftware.UI.Avalonia.Controls.CircularProgressBar>((Action<QuaneniaSoftware.UI.Avalonia.Controls.CircularProgressBar, global::Avalonia.AvaloniaPropertyChangedEventArgs>)((x, e) => x.OnIsIndeterminatePropertyChanged(e)));
		IsProgressTextAllowedProperty.Changed.AddClassHandler<QuaneniaSoftware.UI.Avalonia.Controls.CircularProgressBar>((Action<QuaneniaSoftware.UI.Avalonia.Controls.CircularProgressBar, global::Avalonia.AvaloniaPropertyChangedEventArgs>)((x, e) => x.OnIsProgressTextAllowedPropertyChanged(e)));
		global::Avalonia.Controls.Primitives.RangeBase.MaximumProperty.Changed.AddClassHandler<QuaneniaSoftware.UI.Avalonia.Controls.CircularProgressBar>((Action<QuaneniaSoftware.UI.Avalonia.Controls.CircularProgressBar, global::Avalonia.AvaloniaPropertyChangedEventArgs>)((x, e) => x.OnMinimumMaximumPropertyChanged(e)));
		global::Avalonia.Controls.Primitives.RangeBase.MinimumProperty.Changed.AddClassHandler<QuaneniaSoftware.UI.Avalonia.Controls.CircularProgressBar>((Action<QuaneniaSoftware.UI.Avalonia.Controls.CircularProgressBar, global::Avalonia.AvaloniaPropertyChangedEventArgs>)((x, e) => x.OnMinimumMaximumPropertyChanged(e)));
		ProgressTextFormatProperty.Changed.AddClassHandler<QuaneniaSoftware.UI.Avalonia.Controls.CircularProgressBar>((Action<QuaneniaSoftware.UI.Avalonia.Controls.CircularProgressBar, global::Avalonia.AvaloniaPropertyChangedEventArgs>)((x, e) => x.OnProgressTextFormatPropertyChanged(e)));
		global::Avalonia.Controls.Primitives.RangeBase.ValueProperty.Changed.AddClassHandler<QuaneniaSoftware.UI.Avalonia.Controls.CircularProgressBar>((Action<QuaneniaSoftware.UI.Avalonia.Controls.CircularProgressBar, global::Avalonia.AvaloniaPropertyChangedEventArgs>)((x, e) => x.OnValuePropertyChanged(e)));
	}


	/// <summary>Initializes a new instance of the <see cref="CircularProgressBar" /> class.</summary>
	public CircularProgressBar()
		: base() {
		QuaneniaSoftware.Properties.Fundamentals.AssemblyInfo.Instance.ValidateLicense((object)this);
		// Class handlers run only when a property changes, and default values raise no change. The
		// pseudo-classes and template settings are therefore initialized here to match the
		// defaults.
		this.ApplyPseudoClasses();
		this.UpdateProgressTemplateSettings();
	}

	private static string GetCultureSpecificPercentFormat() {
		// Maps PercentPositivePattern 0 to 3 onto where the percent sign sits and whether a space
		// separates it. Any other value falls back to the number followed directly by the sign.
		// Index 1 is the percentage argument, and the "0" format rounds it to a whole number, so
		// 42.6 shows as 43.
		switch (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.PercentPositivePattern) {
			case 0:
				return "{1:0} %";
			case 1:
				return "{1:0}%";
			case 2:
				return "%{1:0}";
			case 3:
				return "% {1:0}";
			default:
				return "{1:0}%";
		}
	}

	// Indeterminate mode affects both the pseudo-classes and the arc angles.
	private void OnIsIndeterminatePropertyChanged(global::Avalonia.AvaloniaPropertyChangedEventArgs e) {
		this.ApplyPseudoClasses();
		this.UpdateProgressTemplateSettings();
	}

	// Only the visibility pseudo-classes depend on this flag, and the progress text itself is
	// still computed.
	private void OnIsProgressTextAllowedPropertyChanged(global::Avalonia.AvaloniaPropertyChangedEventArgs e) {
		this.ApplyPseudoClasses();
	}

	// Shared by Minimum and Maximum, since either one changes the percentage.
	private void OnMinimumMaximumPropertyChanged(global::Avalonia.AvaloniaPropertyChangedEventArgs e) {
		this.UpdateProgressTemplateSettings();
	}

	private void OnProgressTextFormatPropertyChanged(global::Avalonia.AvaloniaPropertyChangedEventArgs e) {
		this.UpdateProgressTemplateSettings();
	}

	private void OnValuePropertyChanged(global::Avalonia.AvaloniaPropertyChangedEventArgs e) {
		this.UpdateProgressTemplateSettings();
	}

	private void ApplyPseudoClasses() {
		// Each pair is complementary, so exactly one of :has-progress-text and :no-progress-text
		// is set, and exactly one of :determinate and :indeterminate. Progress text is offered
		// only when it is allowed and the bar is not indeterminate.
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":has-progress-text", this.IsProgressTextAllowed && !this.IsIndeterminate);
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":no-progress-text", !this.IsProgressTextAllowed || this.IsIndeterminate);
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":determinate", !this.IsIndeterminate);
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":indeterminate", this.IsIndeterminate);
	}

	/// <summary>Arranges the control and updates the radius in the template settings.</summary>
	/// <param name="finalSize">The final area within the parent that the control should use to arrange itself.</param>
	/// <returns>The <see cref="global::Avalonia.Size" />.</returns>
	protected override global::Avalonia.Size ArrangeOverride(global::Avalonia.Size finalSize) {
		var size = base.ArrangeOverride(finalSize);
		var padding = base.Padding;
		// The radius is half the smaller padded dimension. Each dimension is floored at 0, so
		// oversized padding cannot make it negative. For a final size of 100 by 60 with padding 10
		// on every side: min(80, 40) / 2 = 20. It is based on finalSize, not on the size returned
		// by the base arrange.
		this.TemplateSettings.Radius = Math.Min(Math.Max(0, finalSize.Width - padding.Left - padding.Right), Math.Max(0, finalSize.Height - padding.Top - padding.Bottom)) / 2;
		return size;
	}

	/// <summary>Gets and sets the brush used to color the CircularProgressBar.</summary><value>A <see cref="global::Avalonia.Media.IBrush" />.</value>
	public global::Avalonia.Media.IBrush IndicatorBrush {
		get => base.GetValue<global::Avalonia.Media.IBrush>(IndicatorBrushProperty);
		set => base.SetValue<global::Avalonia.Media.IBrush>(IndicatorBrushProperty, value, global::Avalonia.Data.BindingPriority.LocalValue);
	}

	/// <summary>Gets and sets whether the animations are enabled.</summary><value>A <see cref="bool" /> value.</value>
	public bool IsAnimationEnabled {
		get => base.GetValue<bool>(IsAnimationEnabledProperty);
		set => base.SetValue<bool>(IsAnimationEnabledProperty, value, global::Avalonia.Data.BindingPriority.LocalValue);
	}

	/// <summary>Gets and sets whether the progress indicator is indeterminate.</summary><value>A <see cref="bool" /> value.</value>
	public bool IsIndeterminate {
		get => base.GetValue<bool>(IsIndeterminateProperty);
		set => base.SetValue<bool>(IsIndeterminateProperty, value, global::Avalonia.Data.BindingPriority.LocalValue);
	}

	/// <summary>Gets and sets whether progress text is allowed to display. The default value is <c>true</c>.</summary><value>A <see cref="bool" /> value.</value>
	public bool IsProgressTextAllowed {
		get => base.GetValue<bool>(IsProgressTextAllowedProperty);
		set => base.SetValue<bool>(IsProgressTextAllowedProperty, value, global::Avalonia.Data.BindingPriority.LocalValue);
	}

	/// <summary>Gets and sets a value that specifies the shape to apply to the ends of the path outline.</summary><value>A <see cref="global::Avalonia.Media.PenLineCap" />.</value>
	public global::Avalonia.Media.PenLineCap LineCap {
		get => base.GetValue<global::Avalonia.Media.PenLineCap>(LineCapProperty);
		set => base.SetValue<global::Avalonia.Media.PenLineCap>(LineCapProperty, value, global::Avalonia.Data.BindingPriority.LocalValue);
	}

	/// <summary>Gets a collection of <see cref="double" /> values that indicate the pattern of dashes and gaps used to outline shapes.</summary><value>An <see cref="global::Avalonia.Collections.AvaloniaList&lt;T&gt;" />.</value>
	public global::Avalonia.Collections.AvaloniaList<double> LineDashArray {
		get => base.GetValue<global::Avalonia.Collections.AvaloniaList<double>>(LineDashArrayProperty);
		set => base.SetValue<global::Avalonia.Collections.AvaloniaList<double>>(LineDashArrayProperty, value, global::Avalonia.Data.BindingPriority.LocalValue);
	}

	/// <summary>Gets and sets a value that represents the distance within the dash pattern of the <see cref="LineDashArray" /> avalonia property that a dash begins.</summary><value>A <see cref="double" /> value.</value>
	public double LineDashOffset {
		get => base.GetValue<double>(LineDashOffsetProperty);
		set => base.SetValue<double>(LineDashOffsetProperty, value, global::Avalonia.Data.BindingPriority.LocalValue);
	}

	/// <summary>Gets and sets the thickness of the line.</summary><value>A <see cref="double" /> value.</value>
	public double LineThickness {
		get => base.GetValue<double>(LineThicknessProperty);
		set => base.SetValue<double>(LineThicknessProperty, value, global::Avalonia.Data.BindingPriority.LocalValue);
	}

	/// <summary>Measures the size required for child elements and determines a size for the control.</summary>
	/// <param name="availableSize">An upper limit <see cref="global::Avalonia.Size" /> value that should not be exceeded.</param>
	/// <returns>A <see cref="global::Avalonia.Size" /> value that represents the size that is required to arrange child content.</returns>
	protected override global::Avalonia.Size MeasureOverride(global::Avalonia.Size availableSize) {
		// The base measurement is discarded, and the control always asks for a square.
		base.MeasureOverride(availableSize);
		// Fallback side length when both dimensions are unconstrained.
		double num = 16;
		// The side is the smaller dimension when both are finite, or the single finite one. For
		// example, an available size of infinity by 40 gives 40 by 40.
		if (!Double.IsPositiveInfinity(availableSize.Width)) {
			if (Double.IsPositiveInfinity(availableSize.Height))
				num = availableSize.Width;
			else
				num = Math.Min(availableSize.Width, availableSize.Height);
		}
		else if (!Double.IsPositiveInfinity(availableSize.Height))
			num = availableSize.Height;
		return new global::Avalonia.Size(num, num);
	}

	/// <summary>Applies template to the underlying element.</summary>
	/// <param name="e">The <see cref="global::Avalonia.Controls.Primitives.TemplateAppliedEventArgs" /> instance containing the event data.</param>
	protected override void OnApplyTemplate(global::Avalonia.Controls.Primitives.TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);
		// Recomputes the settings after the template is applied, so the template starts from the
		// current Value, range and format.
		this.UpdateProgressTemplateSettings();
	}

	/// <summary>Returns class-specific <see cref="global::Avalonia.Automation.Peers.AutomationPeer" /> subclass to associate with <see cref="CircularProgressBar" />.</summary>
	/// <returns>The <see cref="global::Avalonia.Automation.Peers.AutomationPeer" />.</returns>
	protected override global::Avalonia.Automation.Peers.AutomationPeer OnCreateAutomationPeer() {
		return new global::Avalonia.Controls.Automation.Peers.ProgressBarAutomationPeer(this);
	}

	/// <summary>Gets and sets a composite format string that is used to build the progress text. The default value is specific to culture.</summary><value>A <see cref="string" /> value.</value>
	public string ProgressTextFormat {
		get => base.GetValue<string>(ProgressTextFormatProperty);
		set => base.SetValue<string>(ProgressTextFormatProperty, value, global::Avalonia.Data.BindingPriority.LocalValue);
	}

	/// <summary>Gets a <see cref="QuaneniaSoftware.UI.Avalonia.Controls.CircularProgressBar.CircularProgressBarTemplateSettings"/> instance that can be used by a templates.</summary>
	public CircularProgressBar.CircularProgressBarTemplateSettings TemplateSettings => this.templateSettings;

	/// <summary>Gets and sets the brush used to paint the starting arc of the CircularProgressBar.</summary><value>A <see cref="global::Avalonia.Media.IBrush" />.</value>
	public global::Avalonia.Media.IBrush TrackBrush {
		get => base.GetValue<global::Avalonia.Media.IBrush>(TrackBrushProperty);
		set => base.SetValue<global::Avalonia.Media.IBrush>(TrackBrushProperty, value, global::Avalonia.Data.BindingPriority.LocalValue);
	}

	private void UpdateProgressTemplateSettings() {
		var templateSettings = this.TemplateSettings;
		// A zero-width range (Maximum equal to Minimum within double.Epsilon) counts as complete,
		// which also avoids dividing by zero. Otherwise the value's position in the range goes
		// through ClampToPercentage. For example, Minimum 0, Maximum 200 and Value 50 give 0.25.
		templateSettings.Percentage = Math.Abs(base.Maximum - base.Minimum) < double.Epsilon ? 1 : ((base.Value - base.Minimum) / (base.Maximum - base.Minimum)).ClampToPercentage();
		// The format arguments are {0} Value, {1} percentage times 100, {2} Minimum and {3}
		// Maximum, so a custom ProgressTextFormat may only use indexes 0 to 3. string.Format
		// throws on a null format, a higher index or unbalanced braces. With the default "{1:0}%",
		// a percentage of 0.25 gives "25%". The text is built even when indeterminate, and the
		// pseudo-classes decide whether it shows.
		templateSettings.ProgressText = string.Format(this.ProgressTextFormat, new object[] { base.Value, templateSettings.Percentage * 100, base.Minimum, base.Maximum });
		// Indeterminate mode ignores the value and draws a fixed quarter arc.
		if (this.IsIndeterminate) {
			templateSettings.StartAngle = 0;
			templateSettings.SweepAngle = 90;
			return;
		}
		templateSettings.StartAngle = 0;
		// The sweep is proportional to the percentage: 0.25 gives 90 degrees, and 1 gives a full
		// 360-degree ring.
		templateSettings.SweepAngle = 360 * templateSettings.Percentage;
	}
}
