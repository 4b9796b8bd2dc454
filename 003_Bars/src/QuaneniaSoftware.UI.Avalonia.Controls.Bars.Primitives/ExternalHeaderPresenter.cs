using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using Avalonia.Collections;
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Metadata;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>
	/// Represents the header used for an external bar item.
	/// </summary>
	[ToolboxItem(false)]
	[PseudoClasses(":indented-content")]
	public class ExternalHeaderPresenter : TemplatedControl
	{
		private Size requestedSize;

		/// <summary>
		/// Identifies the <see cref="CanIndentContent"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<bool> CanIndentContentProperty =
			AvaloniaProperty.Register<ExternalHeaderPresenter, bool>(nameof(CanIndentContent));

		/// <summary>
		/// Identifies the <see cref="CanShowImage"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<bool> CanShowImageProperty =
			AvaloniaProperty.Register<ExternalHeaderPresenter, bool>(nameof(CanShowImage), true);

		/// <summary>
		/// Identifies the <see cref="ExternalHeaderPresenter"/> dependency property.
		/// </summary>
		internal static readonly AttachedProperty<ExternalHeaderPresenter> ExternalHeaderPresenterProperty =
			AvaloniaProperty.RegisterAttached<Visual, ExternalHeaderPresenter>("ExternalHeaderPresenter", typeof(ExternalHeaderPresenter));

		/// <summary>
		/// Identifies the <see cref="HasImage"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<bool> HasImageProperty =
			AvaloniaProperty.Register<ExternalHeaderPresenter, bool>(nameof(HasImage));

		/// <summary>
		/// Identifies the <see cref="HasLabel"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<bool> HasLabelProperty =
			AvaloniaProperty.Register<ExternalHeaderPresenter, bool>(nameof(HasLabel));

		/// <summary>
		/// Identifies the <see cref="Label"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<string?> LabelProperty =
			BarControlService.LabelProperty.AddOwner<ExternalHeaderPresenter>(new StyledPropertyMetadata<string?>(coerce: (obj, val) =>
			{
				// Check for format text
				if (!String.IsNullOrEmpty(val))
					return SR.GetString(SRName.UIExternalHeaderFormatText, val);

				// Null or empty labels pass through unformatted, so HasLabel stays false for them.
				return val;
			}));

		/// <summary>
		/// Identifies the <see cref="SmallIcon"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<object?> SmallIconProperty =
			BarControlService.SmallIconProperty.AddOwner<ExternalHeaderPresenter>();

		/// <summary>
		/// Identifies the <see cref="SourceElement"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<Control?> SourceElementProperty =
			AvaloniaProperty.Register<ExternalHeaderPresenter, Control?>(nameof(SourceElement));

		// Static initializer
		static ExternalHeaderPresenter()
		{
			CanIndentContentProperty.Changed.AddClassHandler<ExternalHeaderPresenter>((x, e) => x.VerifyPseudoClasses());
			// HasImage depends on both CanShowImage and SmallIcon, so it is recomputed when either
			// changes.
			CanShowImageProperty.Changed.AddClassHandler<ExternalHeaderPresenter>((x, e) => x.UpdateHasImage());
			HasImageProperty.Changed.AddClassHandler<ExternalHeaderPresenter>((x, e) => x.OnImageChanged());
			HasLabelProperty.Changed.AddClassHandler<ExternalHeaderPresenter>((x, e) => x.VerifyPseudoClasses());
			LabelProperty.Changed.AddClassHandler<ExternalHeaderPresenter>((x, e) => x.OnLabelChanged());
			SmallIconProperty.Changed.AddClassHandler<ExternalHeaderPresenter>((x, e) => x.UpdateHasImage());
			SourceElementProperty.Changed.AddClassHandler<ExternalHeaderPresenter>((x, e) =>
			{
				x.VerifySourceElementProperty(e);
			});

			ScreenTipService.ConfigureScreenTipProperties<ExternalHeaderPresenter>();
		}

		/// <summary>
		/// Attaches the specified existing <see cref="ExternalHeaderPresenter"/> object to the specified panel and source element.
		/// </summary>
		internal void Attach(Panel hostPanel, Control sourceElement)
		{
			if (hostPanel == null)
				throw new ArgumentNullException("hostPanel");
			if (sourceElement == null)
				throw new ArgumentNullException("sourceElement");

			// Setting SourceElement afterwards runs VerifySourceElementProperty, which registers
			// this presenter on the element and binds the inherited properties.
			hostPanel.Children.Add(this);

			this.SourceElement = sourceElement;
		}

		/// <summary>
		/// Detaches this instance from its host.
		/// </summary>
		internal void Detach()
		{
			// The presenter can only be removed when its visual parent is a Panel. Clearing
			// SourceElement still unbinds it and unregisters it from the old element.
			Panel? hostPanel = this.GetVisualParent() as Panel;
			if (hostPanel != null)
				hostPanel.Children.Remove(this);

			// Clearing SourceElement runs VerifySourceElementProperty, which removes the bindings
			// and the attached property on the old element.
			this.SourceElement = null;
		}

		/// <summary>
		/// Invalidates external header measurement on all group controls.
		/// </summary>
		private void InvalidateExternalHeaderMeasure()
		{
			// When no RibbonControlGroup ancestor exists, nothing is invalidated.
			RibbonControlGroup? group = this.FindAncestorOfType<RibbonControlGroup>();
			if (group != null)
			{
				group.InvalidateAllExternalHeaderMeasure();
				group.InvalidateItemsHostPanelLayout();
			}
		}

		/// <summary>
		/// Occurs when the <see cref="HasImage"/> property changes.
		/// </summary>
		private void OnImageChanged()
		{
			// HasImage affects both the ":indented-content" state and the header's size, so both
			// are refreshed.
			VerifyPseudoClasses();
			InvalidateExternalHeaderMeasure();
		}

		/// <summary>
		/// Occurs when the <see cref="Label"/> property changes.
		/// </summary>
		private void OnLabelChanged()
		{
			// Setting HasLabel raises its own handler, which updates the pseudo-class before the
			// group is invalidated.
			UpdateHasLabel();
			InvalidateExternalHeaderMeasure();
		}

		private void VerifySourceElementProperty(AvaloniaPropertyChangedEventArgs e)
		{
			// Detach from old
			if (e.OldValue is Control oldElement)
			{
				// This property list must match the one bound below, or bindings from the old
				// element will remain after a switch.
				BarsHelper.ClearParentElementPropertyBindings(this, BarControlService.LabelProperty,
					BarControlService.RootBarControlProperty, BarControlService.SmallIconProperty,
					DataContextProperty, InputElement.IsEnabledProperty, Visual.IsVisibleProperty,
					ToolTip.ServiceEnabledProperty, ToolTip.TipProperty);
				// The old element no longer maps back to this presenter through
				// GetExternalHeaderPresenter.
				oldElement.ClearValue(ExternalHeaderPresenterProperty);
			}

			// Attach to new
			if (e.NewValue is Control newElement)
			{
				// Register
				SetExternalHeaderPresenter(newElement, this);

				// Bind to new
				BarsHelper.BindToPropertiesFromParentElement(this, newElement, BarControlService.LabelProperty,
					BarControlService.RootBarControlProperty, BarControlService.SmallIconProperty,
					DataContextProperty, InputElement.IsEnabledProperty, Visual.IsVisibleProperty,
					ToolTip.ServiceEnabledProperty, ToolTip.TipProperty);
			}
		}

		/// <summary>
		/// Sets the requested size of the control.
		/// </summary>
		internal void SetRequestedSize(Size newRequestedSize)
		{
			// Measure is invalidated only on an actual change, so repeated calls with the same
			// size do not trigger another layout pass.
			if (this.requestedSize != newRequestedSize)
			{
				this.requestedSize = newRequestedSize;
				this.InvalidateMeasure();
			}
		}

		/// <summary>
		/// Returns a value indicating whether the specified element should have an external header.
		/// </summary>
		internal static bool ShouldAttachPresenter(Control sourceElement)
		{
			return BarControlService.GetHasExternalHeader(sourceElement);
		}

		/// <summary>
		/// Updates the <see cref="HasImage"/> property.
		/// </summary>
		private void UpdateHasImage()
		{
			// An icon is reported only while images are allowed. A null SmallIcon always gives
			// false.
			this.HasImage = (this.CanShowImage && this.SmallIcon != null);
		}

		/// <summary>
		/// Updates the <see cref="HasLabel"/> property.
		/// </summary>
		private void UpdateHasLabel()
		{
			this.HasLabel = (!String.IsNullOrEmpty(this.Label));
		}

		/// <summary>
		/// Updates the item's pseudo-class states.
		/// </summary>
		private void VerifyPseudoClasses()
		{
			// Content is indented only when indentation is allowed and there is an image, a label,
			// or both.
			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses,
				":indented-content",
				this.CanIndentContent && (this.HasImage || this.HasLabel));
		}

		/// <summary>
		/// Gets or sets whether to allow external header content to be indented if it contains an image, label, or both.
		/// </summary>
		public bool CanIndentContent
		{
			get { return this.GetValue<bool>(CanIndentContentProperty); }
			set { this.SetValue(CanIndentContentProperty, value); }
		}

		/// <summary>
		/// Gets or sets whether to allow images to be shown.
		/// </summary>
		public bool CanShowImage
		{
			get { return this.GetValue<bool>(CanShowImageProperty); }
			set { this.SetValue(CanShowImageProperty, value); }
		}

		/// <summary>
		/// Gets the external header presenter for the specified visual.
		/// </summary>
		public static ExternalHeaderPresenter? GetExternalHeaderPresenter(AvaloniaObject obj)
		{
			return obj.GetValue<ExternalHeaderPresenter?>(ExternalHeaderPresenterProperty);
		}

		/// <summary>
		/// Sets the external header presenter for the specified visual.
		/// </summary>
		public static void SetExternalHeaderPresenter(AvaloniaObject obj, ExternalHeaderPresenter? value)
		{
			obj.SetValue(ExternalHeaderPresenterProperty, value);
		}

		/// <summary>
		/// Gets whether the button has an image.
		/// </summary>
		public bool HasImage
		{
			get { return this.GetValue<bool>(HasImageProperty); }
			private set
			{
				this.SetValue(HasImageProperty, value);
			}
		}

		/// <summary>
		/// Gets whether the button has a label.
		/// </summary>
		public bool HasLabel
		{
			get { return this.GetValue<bool>(HasLabelProperty); }
			private set
			{
				this.SetValue(HasLabelProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the label text.
		/// </summary>
		public string? Label
		{
			get { return this.GetValue<string?>(LabelProperty); }
			set
			{
				this.SetValue(LabelProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the small icon that appears alongside the external item.
		/// </summary>
		public object? SmallIcon
		{
			get { return this.GetValue<object?>(SmallIconProperty); }
			set { this.SetValue(SmallIconProperty, value); }
		}

		/// <summary>
		/// Gets or sets the source element that will produce the attached external header.
		/// </summary>
		/// <value>The source element that produced (or will produce) the attached external header.</value>
		public Control? SourceElement
		{
			get { return this.GetValue<Control?>(SourceElementProperty); }
			set { this.SetValue(SourceElementProperty, value); }
		}
	}
}
