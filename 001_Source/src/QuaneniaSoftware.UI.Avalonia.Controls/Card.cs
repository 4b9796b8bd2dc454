using System.Collections.Generic;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Metadata;
using Avalonia.Styling;
using Avalonia.Threading;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a container that displays a cover, thumbnail, title, and description.
/// </summary>
[TemplatePart(
	name: "PART_FooterPresenter",
	type: typeof(ContentPresenter))]
[TemplatePart(
	name: "PART_HeaderPresenter",
	type: typeof(ContentPresenter))]
[TemplatePart(
	name: "PART_CoverPresenter",
	type: typeof(ContentPresenter))]
[TemplatePart(
	name: "PART_ContentPresenter",
	type: typeof(ContentPresenter))]
[TemplatePart(
	name: "PART_ThumbnailPresenter",
	type: typeof(ContentPresenter))]
public class Card : Button
{
	#region Private Members

	/// <summary>
	/// Identifies the <see cref="Cover"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<object?> CoverProperty =
		AvaloniaProperty.Register<Card, object?>(
			name: nameof(Cover),
			defaultValue: default);

	/// <summary>
	/// Identifies the <see cref="CoverDock"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<Dock> CoverDockProperty =
		AvaloniaProperty.Register<Card, Dock>(
			name: nameof(CoverDock),
			defaultValue: Dock.Top);

	/// <summary>
	/// Identifies the <see cref="CoverTemplate"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> CoverTemplateProperty =
		AvaloniaProperty.Register<Card, IDataTemplate?>(
			name: nameof(CoverTemplate),
			defaultValue: default);

	/// <summary>
	/// Identifies the <see cref="Description"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<string?> DescriptionProperty =
		AvaloniaProperty.Register<Card, string?>(
			name: nameof(Description),
			defaultValue: default);

	/// <summary>
	/// Identifies the <see cref="DescriptionTheme"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<ControlTheme?> DescriptionThemeProperty =
		AvaloniaProperty.Register<Card, ControlTheme?>(
			name: nameof(DescriptionTheme),
			defaultValue: default);

	/// <summary>
	/// Identifies the <see cref="FooterBackground"/> avalonia property. This is a styled property.
	/// </summary>
	public static readonly StyledProperty<IBrush?> FooterBackgroundProperty =
		AvaloniaProperty.Register<Card, IBrush?>(
			name: nameof(FooterBackground),
			defaultValue: default);

	/// <summary>
	/// Identifies the <see cref="FooterBorderBrush"/> avalonia property. This is a styled property.
	/// </summary>
	public static readonly StyledProperty<IBrush?> FooterBorderBrushProperty =
		AvaloniaProperty.Register<Card, IBrush?>(
			name: nameof(FooterBorderBrush),
			defaultValue: default);

	/// <summary>
	/// Identifies the <see cref="FooterBorderThickness"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<Thickness> FooterBorderThicknessProperty =
		AvaloniaProperty.Register<Card, Thickness>(
			name: nameof(FooterBorderThickness),
			coerce: (control, value) => !((Card)control).HasContent
				? new Thickness()
				: value);

	/// <summary>
	/// Identifies the <see cref="Footer"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<object?> FooterProperty =
		AvaloniaProperty.Register<Card, object?>(
			name: nameof(Footer),
			defaultValue: default);

	/// <summary>
	/// Identifies the <see cref="FooterForeground"/> avalonia property. This is a styled property.
	/// </summary>
	public static readonly StyledProperty<IBrush?> FooterForegroundProperty =
		AvaloniaProperty.Register<Card, IBrush?>(
			name: nameof(FooterForeground),
			defaultValue: default);

	/// <summary>
	/// Identifies the <see cref="FooterTemplate"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> FooterTemplateProperty =
		AvaloniaProperty.Register<Card, IDataTemplate?>(
			name: nameof(FooterTemplate),
			defaultValue: default);

	/// <summary>
	/// Identifies the <see cref="HasContent"/> avalonia property.
	/// </summary>
	public static readonly DirectProperty<Card, bool> HasContentProperty =
		AvaloniaProperty.RegisterDirect<Card, bool>(
			name: nameof(HasContent),
			getter: x => x.HasContent);

	/// <summary>
	/// Identifies the <see cref="HasFooterSeparation"/> avalonia property.
	/// </summary>
	public static readonly DirectProperty<Card, bool> HasFooterSeparationProperty =
		AvaloniaProperty.RegisterDirect<Card, bool>(
			name: nameof(HasFooterSeparation),
			setter: null,
			getter: x => x.HasFooterSeparation);

	/// <summary>
	/// Identifies the <see cref="HasHeaderContent"/> avalonia property.
	/// </summary>
	public static readonly DirectProperty<Card, bool> HasHeaderContentProperty =
		AvaloniaProperty.RegisterDirect<Card, bool>(
			name: nameof(HasHeaderContent),
			getter: x => x.HasHeaderContent);

	/// <summary>
	/// Identifies the <see cref="HasHeaderSeparation"/> avalonia property.
	/// </summary>
	public static readonly DirectProperty<Card, bool> HasHeaderSeparationProperty =
		AvaloniaProperty.RegisterDirect<Card, bool>(
			name: nameof(HasHeaderSeparation),
			setter: null,
			getter: x => x.HasHeaderSeparation);

	/// <summary>
	/// Identifies the <see cref="HeaderBackground"/> avalonia property. This is a styled property.
	/// </summary>
	public static readonly StyledProperty<IBrush?> HeaderBackgroundProperty =
		AvaloniaProperty.Register<Card, IBrush?>(
			name: nameof(HeaderBackground),
			defaultValue: default);

	/// <summary>
	/// Identifies the <see cref="HeaderBorderBrush"/> avalonia property. This is a styled property.
	/// </summary>
	public static readonly StyledProperty<IBrush?> HeaderBorderBrushProperty =
		AvaloniaProperty.Register<Card, IBrush?>(
			name: nameof(HeaderBorderBrush),
			defaultValue: default);

	/// <summary>
	/// Identifies the <see cref="HeaderBorderThickness"/> avalonia property. This is a styled property.
	/// </summary>
	public static readonly StyledProperty<Thickness> HeaderBorderThicknessProperty =
		AvaloniaProperty.Register<Card, Thickness>(
			name: nameof(HeaderBorderThickness),
			defaultValue: default);

	/// <summary>
	/// Identifies the <see cref="Header"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<object?> HeaderProperty =
		AvaloniaProperty.Register<Card, object?>(
			name: nameof(Header),
			defaultValue: default);

	/// <summary>
	/// Identifies the <see cref="HeaderForeground"/> avalonia property. This is a styled property.
	/// </summary>
	public static readonly StyledProperty<IBrush?> HeaderForegroundProperty =
		AvaloniaProperty.Register<Card, IBrush?>(
			name: nameof(HeaderForeground),
			defaultValue: default);

	/// <summary>
	/// Identifies the <see cref="HeaderTemplate"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> HeaderTemplateProperty =
		AvaloniaProperty.Register<Card, IDataTemplate?>(
			name: nameof(HeaderTemplate),
			defaultValue: default);

	/// <summary>
	/// Identifies the <see cref="IsAnimationEnabled"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<bool> IsAnimationEnabledProperty =
		ThemeProperties.IsAnimationEnabledProperty.AddOwner<Card>();

	/// <summary>
	/// Identifies the <see cref="IsClickEnabled"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<bool> IsClickEnabledProperty =
		AvaloniaProperty.Register<Card, bool>(
			name: nameof(IsClickEnabled),
			defaultValue: default,
			coerce: (control, value) => !value && ((Card)control).Command is not null
				? true
				: value);

	/// <summary>
	/// Identifies the <see cref="IsCoverVisible"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsCoverVisibleProperty =
		AvaloniaProperty.Register<Card, bool?>(
			name: nameof(IsCoverVisible),
			defaultValue: default,
			coerce: (control, value) => value is null
				? GetTemplateAppliedObjectValue(((Card)control).Cover)
				: value);

	/// <summary>
	/// Identifies the <see cref="IsFooterVisible"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsFooterVisibleProperty =
		AvaloniaProperty.Register<Card, bool?>(
			name: nameof(IsFooterVisible),
			defaultValue: default,
			coerce: (control, value) => value is null
				? GetTemplateAppliedObjectValue(((Card)control).Footer)
				: value);

	/// <summary>
	/// Identifies the <see cref="IsHeaderVisible"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsHeaderVisibleProperty =
		AvaloniaProperty.Register<Card, bool?>(
			name: nameof(IsHeaderVisible),
			defaultValue: default,
			coerce: (control, value) =>
			{
				// Null means "decide automatically". An explicit true or false passes through
				// unchanged, so a caller can force the header on or off regardless of content.
				if (value is null)
				{
					Card card = (Card)control;
					// IsThumbnailVisible is coerced first because its null default must be
					// resolved to true or false before it is read below. Without this, a
					// thumbnail-only card could compare a stale null against true and hide its
					// header.
					card.CoerceValue(IsThumbnailVisibleProperty);
					// Any one of these makes the header visible automatically: header content, a
					// visible thumbnail, or a non-empty Description or Title. An empty string
					// counts the same as null, so Title = "" alone leaves the header hidden.
					return
						card.HasHeaderContent
						|| card.IsThumbnailVisible == true
						|| !string.IsNullOrEmpty(card.Description)
						|| !string.IsNullOrEmpty(card.Title);
				}
				return value;
			});

	/// <summary>
	/// Identifies the <see cref="IsShadowEnabled"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<bool> IsShadowEnabledProperty =
		ShadowChrome.IsShadowEnabledProperty.AddOwner<Card>();

	/// <summary>
	/// Identifies the <see cref="IsThumbnailVisible"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<bool?> IsThumbnailVisibleProperty =
		AvaloniaProperty.Register<Card, bool?>(
			name: nameof(IsThumbnailVisible),
			defaultValue: default,
			coerce: (control, value) => value is null
				? GetTemplateAppliedObjectValue(((Card)control).Thumbnail)
				: value);

	/// <summary>
	/// Identifies the <see cref="ShadowColor"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<Color> ShadowColorProperty =
		ShadowChrome.ShadowColorProperty.AddOwner<Card>();

	/// <summary>
	/// Identifies the <see cref="ShadowOpacity"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<double> ShadowOpacityProperty =
		ShadowChrome.ShadowOpacityProperty.AddOwner<Card>();

	/// <summary>
	/// Identifies the <see cref="Thumbnail"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<object?> ThumbnailProperty =
		AvaloniaProperty.Register<Card, object?>(
			name: nameof(Thumbnail),
			defaultValue: default);

	/// <summary>
	/// Identifies the <see cref="ThumbnailTemplate"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> ThumbnailTemplateProperty =
		AvaloniaProperty.Register<Card, IDataTemplate?>(
			name: nameof(ThumbnailTemplate),
			defaultValue: default);

	/// <summary>
	/// Identifies the <see cref="ThumbnailTheme"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<ControlTheme?> ThumbnailThemeProperty =
		AvaloniaProperty.Register<Card, ControlTheme?>(
			name: nameof(ThumbnailTheme),
			defaultValue: default);

	/// <summary>
	/// Identifies the <see cref="Title"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<string?> TitleProperty =
		AvaloniaProperty.Register<Card, string?>(
			name: nameof(Title),
			defaultValue: default);

	/// <summary>
	/// Identifies the <see cref="TitleTheme"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<ControlTheme?> TitleThemeProperty =
		AvaloniaProperty.Register<Card, ControlTheme?>(
			name: nameof(TitleTheme),
			defaultValue: default);

	// Private
	private bool hasContent;
	private bool hasHeaderContent;
	private bool hasFooterSeparation;
	private bool hasHeaderSeparation;
	/// <summary>
	/// Keyed by template part name. It holds the presenters of the current template only, so their
	/// subscriptions and logical children can be undone when the template is replaced.
	/// </summary>
	private readonly Dictionary<string, ContentPresenter> presenterCache = [];

	#endregion

	#region Constructors

	/// <summary>
	/// Registers class handlers that keep the coerced and derived values in step with the
	/// properties they read. Each affected property must appear here, or a change to it will not be
	/// reflected until the next full update.
	/// </summary>
	static Card()
	{
		// Cards are not focusable by default, unlike a plain Button. A card must opt in through
		// Focusable to take keyboard focus.
		FocusableProperty.OverrideDefaultValue<Card>(false);

		// IsClickEnabled is coerced to true whenever a Command is set, so it must be re-coerced
		// when Command changes. Clearing the Command lets an explicit false take effect again.
		CommandProperty.Changed.AddClassHandler<Card>(
			(control, _) => control.CoerceValue(IsClickEnabledProperty));

		// Content drives HasContent and, through it, the footer border coercion and both
		// separation flags.
		ContentProperty.Changed.AddClassHandler<Card>(
			(control, _) => control.UpdateDefaultSeparation());

		// A cover change re-coerces only the cover's automatic visibility. The separation flags
		// are not recomputed here.
		CoverProperty.Changed.AddClassHandler<Card>(
			(control, _) => control.UpdateIsCoverVisible());

		// Description and Title feed the automatic header visibility, which in turn decides header
		// separation.
		DescriptionProperty.Changed.AddClassHandler<Card>(
			(control, _) => control.UpdateDefaultSeparation());

		HeaderProperty.Changed.AddClassHandler<Card>(
			(control, _) => control.UpdateDefaultSeparation());

		HeaderTemplateProperty.Changed.AddClassHandler<Card>(
			(control, _) => control.UpdateDefaultSeparation());

		// Header background and bottom border thickness decide whether a header separation is
		// shown, so changing either recomputes it.
		HeaderBackgroundProperty.Changed.AddClassHandler<Card>(
			(control, _) => control.UpdateDefaultSeparation());

		HeaderBorderThicknessProperty.Changed.AddClassHandler<Card>(
			(control, _) => control.UpdateDefaultSeparation());

		FooterProperty.Changed.AddClassHandler<Card>(
			(control, _) => control.UpdateDefaultSeparation());

		FooterTemplateProperty.Changed.AddClassHandler<Card>(
			(control, _) => control.UpdateDefaultSeparation());

		// Footer background alone can mark a footer separation, even when there is no main
		// content.
		FooterBackgroundProperty.Changed.AddClassHandler<Card>(
			(control, _) => control.UpdateDefaultSeparation());

		FooterBorderThicknessProperty.Changed.AddClassHandler<Card>(
			(control, _) => control.UpdateDefaultSeparation());

		TitleProperty.Changed.AddClassHandler<Card>(
			(control, _) => control.UpdateDefaultSeparation());

		// A thumbnail change re-coerces only the thumbnail's visibility.
		ThumbnailProperty.Changed.AddClassHandler<Card>(
			(control, _) => control.UpdateIsThumbnailVisible());
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="Card"/> class.
	/// </summary>
	public Card()
	{
		QuaneniaSoftware.Properties.Fundamentals.AssemblyInfo.Instance.ValidateLicense(this);
		// Coercion runs here so that properties with automatic defaults already hold resolved
		// values before the first template is applied or the first read.
		CoerceValues();
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// Resolves the automatic values: the null visibility defaults, click enabling and the footer
	/// border. The header coercion itself coerces the thumbnail first, so this order does not
	/// change the header result.
	/// </summary>
	private void CoerceValues()
	{
		CoerceValue(IsClickEnabledProperty);
		CoerceValue(IsCoverVisibleProperty);
		CoerceValue(IsFooterVisibleProperty);
		CoerceValue(IsHeaderVisibleProperty);
		CoerceValue(IsThumbnailVisibleProperty);
		CoerceValue(FooterBorderThicknessProperty);
	}

	/// <summary>
	/// Treats a string as present only when it is non-empty. Any other non-null object counts as
	/// present, including an empty collection or a boxed 0. For example, "" gives false, " " gives
	/// true and null gives false.
	/// </summary>
	private static bool GetTemplateAppliedObjectValue(object? value, bool allowEmptyString = false)
	{
		if (value is string text && !allowEmptyString)
			return !string.IsNullOrEmpty(text);
		return value is not null;
	}

	/// <summary>
	/// Binds one named template part and returns it, or returns null when the current template has
	/// no part of that name. Any presenter cached from an earlier template is detached first, so
	/// each part name maps to at most one presenter at a time.
	/// </summary>
	private ContentPresenter? GetPresenter(INameScope nameScope, string presenterName)
	{
		if (presenterCache.TryGetValue(presenterName, out ContentPresenter? oldPresenter))
		{
			// The old presenter's child is removed from this card's logical children, so a
			// replaced template does not leave its content attached to the card.
			if (oldPresenter.Child is not null)
				LogicalChildren.Remove(oldPresenter.Child);
			// Unsubscribing stops later Child changes on the discarded presenter from editing this
			// card's logical children.
			oldPresenter.PropertyChanged -= PresenterContentChanged;
			// If the new template lacks this part, the entry stays removed and the part is treated
			// as absent.
			presenterCache.Remove(presenterName);
		}

		ContentPresenter? presenter = nameScope.Find<ContentPresenter>(presenterName);
		if (presenter is not null)
		{
			presenter.PropertyChanged += PresenterContentChanged;
			presenterCache[presenterName] = presenter;

			// The presenter may already hold a child when it is found, before the change handler
			// could see it, so that child is added here. Because the removal above runs first,
			// finding the same presenter again does not add its child twice.
			if (presenter.Child is not null)
				LogicalChildren.Add(presenter.Child);
		}
		return presenter;
	}
	private void UpdateIsCoverVisible()
		=> CoerceValue(IsCoverVisibleProperty);

	private void UpdateDefaultSeparation()
	{
		// HasContent must be refreshed before FooterBorderThickness is coerced below, because that
		// coercion reads HasContent and collapses the footer border to zero when there is no main
		// content.
		HasContent = GetTemplateAppliedObjectValue(Content);
		// HasHeaderContent must be refreshed before IsHeaderVisible is coerced, because the
		// automatic header visibility reads it.
		HasHeaderContent = GetTemplateAppliedObjectValue(Header);
		// Visibility is re-coerced before it is read below, so the separation flags use the values
		// that follow from the content just recomputed.
		CoerceValue(IsHeaderVisibleProperty);
		CoerceValue(IsFooterVisibleProperty);
		CoerceValue(FooterBorderThicknessProperty);

		// Only the header's bottom edge counts as a border, since that is the edge facing the
		// body. A header border of 1,1,1,0 therefore gives no border here.
		bool hasHeaderBorder = HeaderBorderThickness.Bottom > 0;
		bool headerSeparationVisible =
			IsHeaderVisible == true &&
			(hasHeaderBorder || HeaderBackground is not null);

		// Only the footer's top edge counts. When HasContent is false, the coercion above has
		// already forced this thickness to 0, so hasFooterBorder is false in that case.
		bool hasFooterBorder = FooterBorderThickness.Top > 0;
		bool footerSeparationVisible = IsFooterVisible == true;
		// With main content, or with a header bottom border, either a footer top border or a
		// footer background marks the separation. Otherwise only a footer background does. For
		// example, HasContent true, IsFooterVisible true, FooterBorderThickness.Top = 1 and
		// FooterBackground null gives true. The same card with HasContent false gives false.
		if (HasContent || hasHeaderBorder)
			footerSeparationVisible &= hasFooterBorder || FooterBackground is not null;
		else
			footerSeparationVisible &= FooterBackground is not null;

		// Both flags are set only after both are computed. SetAndRaise raises a change only when a
		// value actually differs, so repeated updates with equal results notify nothing.
		HasHeaderSeparation = headerSeparationVisible;
		HasFooterSeparation = footerSeparationVisible;
	}

	private void UpdateIsThumbnailVisible()
		=> CoerceValue(IsThumbnailVisibleProperty);

	/// <summary>
	/// Keeps presenter children in this card's logical tree as they are swapped. Changes to other
	/// presenter properties are ignored.
	/// </summary>
	private void PresenterContentChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
	{
		if (e.Property == ContentPresenter.ChildProperty)
		{
			// A null or non-logical old or new value is skipped. Replacing a child with null
			// therefore only removes the old one.
			if (e.OldValue is ILogical oldChild)
				LogicalChildren.Remove(oldChild);
			if (e.NewValue is ILogical newChild)
				LogicalChildren.Add(newChild);
		}
	}

	#endregion

	#region Public Properties

	/// <summary>
	/// <para>Gets or sets the cover content displayed by this <see cref="Card"/> control.</para>
	/// <para>This is a dependency property.</para>
	/// </summary>
	/// <value>An <see cref="object"/> that represents the cover. The default is <see langword="null"/>.</value>
	/// <remarks>
	/// <para>
	/// The value of the <see cref="Cover"/> property may be a control or any other object. If
	/// the value of the <see cref="Cover"/> property is not a control,
	/// the <see cref="Card"/> automatically creates a control
	/// to host the value.
	/// </para>
	/// <para>
	/// The content of a <see cref="Card"/> can be specified using the
	/// <see cref="IDataTemplate"/> specified by the <see cref="CoverTemplate"/> property.
	/// </para>
	/// <para><b>Dependency Property Information</b></para>
	/// <list type="table">
	///   <listheader>
	///     <term>Item</term>
	///     <description>Value</description>
	///   </listheader>
	///   <item>
	///     <term>Identifier field</term>
	///     <description><see cref="CoverProperty"/></description>
	///   </item>
	///   <item>
	///     <term>Metadata properties set to <see langword="true"/></term>
	///     <description>None</description>
	///   </item>
	/// </list>
	/// </remarks>
	[DependsOn(nameof(CoverTemplate))]
	public object? Cover
	{
		get => GetValue(CoverProperty);
		set => SetValue(CoverProperty, value);
	}

	/// <summary>
	/// Gets or sets the dock for this <see cref="Card"/> control's cover.
	/// </summary>
	/// <value>A <see cref="Dock"/> enumeration value.</value>
	/// <remarks>
	/// The default is <see cref="Dock.Top"/>.
	/// </remarks>
	public Dock CoverDock
	{
		get => GetValue(CoverDockProperty);
		set => SetValue(CoverDockProperty, value);
	}

	/// <summary>
	/// <para>Gets or sets the <see cref="IDataTemplate"/> for the cover content.</para>
	/// <para>This is a dependency property.</para>
	/// </summary>
	/// <value>The <see cref="IDataTemplate"/> that specifies the visual presentation of the cover content.</value>
	/// <remarks>
	/// <para>
	/// <see cref="CoverTemplate"/> specifies the visual representation of the cover content.
	/// The content is displayed in a <see cref="ContentPresenter"/> located within the control's
	/// cover part, <c>PART_CoverPresenter</c>.
	/// </para>
	/// <para>
	/// A <see cref="DataTemplate"/> is a mechanism for defining the visual structure of a <see cref="Card"/>
	/// by specifying a layout of its constituent controls. If the cover content is not a control, a
	/// default <see cref="DataTemplate"/> is applied to create such a control.
	/// </para>
	/// <para><b>Dependency Property Information</b></para>
	/// <list type="table">
	///   <listheader>
	///     <term>Item</term>
	///     <description>Value</description>
	///   </listheader>
	///   <item>
	///     <term>Identifier field</term>
	///     <description><see cref="CoverTemplateProperty"/></description>
	///   </item>
	///   <item>
	///     <term>Metadata properties set to <see langword="true"/></term>
	///     <description>None</description>
	///   </item>
	/// </list>
	/// </remarks>
	public IDataTemplate? CoverTemplate
	{
		get => GetValue(CoverTemplateProperty);
		set => SetValue(CoverTemplateProperty, value);
	}

	/// <summary>
	/// <para>Gets or sets the description.</para>
	/// <para>This is a dependency property.</para>
	/// </summary>
	/// <value>A <see cref="string"/> representing the description. The default is <see langword="null"/>.</value>
	/// <remarks>
	/// <para><b>Dependency Property Information</b></para>
	/// <list type="table">
	///   <listheader>
	///     <term>Item</term>
	///     <description>Value</description>
	///   </listheader>
	///   <item>
	///     <term>Identifier field</term>
	///     <description><see cref="DescriptionProperty"/></description>
	///   </item>
	///   <item>
	///     <term>Metadata properties set to <see langword="true"/></term>
	///     <description>None</description>
	///   </item>
	/// </list>
	/// </remarks>
	public string? Description
	{
		get => GetValue(DescriptionProperty);
		set => SetValue(DescriptionProperty, value);
	}

	/// <summary>
	/// <para>Gets or sets the control theme used for the description within a <see cref="Card"/>.</para>
	/// <para>This is a dependency property.</para>
	/// </summary>
	/// <value>
	/// A <see cref="ControlTheme"/> used to style the description within the <see cref="Card"/>.
	/// The default is <see langword="null"/>.
	/// </value>
	public ControlTheme? DescriptionTheme
	{
		get => GetValue(DescriptionThemeProperty);
		set => SetValue(DescriptionThemeProperty, value);
	}

	/// <summary>
	/// <para>Gets or sets footer content displayed by this <see cref="Card"/> control.</para>
	/// <para>This is a dependency property.</para>
	/// </summary>
	/// <value>An <see cref="object"/> that represents the footer. The default is <see langword="null"/>.</value>
	/// <remarks>
	/// <para>
	/// The value of the <see cref="Footer"/> property may be a control or any other object. If
	/// the value of the <see cref="Footer"/> property is not a control,
	/// the <see cref="Card"/> automatically creates a control
	/// to host the value.
	/// </para>
	/// <para>
	/// The content of the <see cref="Card"/> footer can be specified
	/// using the <see cref="IDataTemplate"/> specified by the <see cref="FooterTemplate"/> property.
	/// </para>
	/// <para><b>Dependency Property Information</b></para>
	/// <list type="table">
	///   <listheader>
	///     <term>Item</term>
	///     <description>Value</description>
	///   </listheader>
	///   <item>
	///     <term>Identifier field</term>
	///     <description><see cref="FooterProperty"/></description>
	///   </item>
	///   <item>
	///     <term>Metadata properties set to <see langword="true"/></term>
	///     <description>None</description>
	///   </item>
	/// </list>
	/// </remarks>
	[DependsOn(nameof(FooterTemplate))]
	public object? Footer
	{
		get => GetValue(FooterProperty);
		set => SetValue(FooterProperty, value);
	}

	/// <summary>
	/// <para>Gets or sets a brush that fills the area between the bounds of a <see cref="Footer"/>.</para>
	/// <para>This is a styled property.</para>
	/// </summary>
	/// <value>
	/// An <see cref="IBrush"/> that fills the control's footer.
	/// The default value is <see langword="null"/>.
	/// </value>
	/// <remarks>
	/// The default value is <see langword="null"/>, which results in there being no background to be rendered.
	/// </remarks>
	public IBrush? FooterBackground
	{
		get => GetValue(FooterBackgroundProperty);
		set => SetValue(FooterBackgroundProperty, value);
	}

	/// <summary>
	/// <para>Gets or sets the brush to paint the footer's border.</para>
	/// <para>This is a styled property.</para>
	/// </summary>
	/// <value>An <see cref="IBrush"/> that describes the border brush for the control's footer.</value>
	/// <remarks>This value paints the border defined by <see cref="FooterBorderThickness"/> around <see cref="Footer"/>.</remarks>
	public IBrush? FooterBorderBrush
	{
		get => GetValue(FooterBorderBrushProperty);
		set => SetValue(FooterBorderBrushProperty, value);
	}

	/// <summary>
	/// <para>Gets or sets the thickness of the border around the footer.</para>
	/// <para>This is a dependency property.</para>
	/// </summary>
	/// <value>The <see cref="Thickness"/> of the border around the footer. The default value is <c>0,0,0,0</c>.</value>
	/// <remarks>
	/// This property determines the amount of space to leave between the edge of the
	/// control and the edge of the <see cref="Footer"/>. The outer edge of the border is
	/// placed at this inset from each edge of the control.
	/// </remarks>
	public Thickness FooterBorderThickness
	{
		get => GetValue(FooterBorderThicknessProperty);
		set => SetValue(FooterBorderThicknessProperty, value);
	}

	/// <summary>
	/// <para>Gets or sets a brush that paints the contents in the bounds of the control's footer.</para>
	/// <para>This is a dependency property.</para>
	/// </summary>
	/// <value>
	/// An <see cref="IBrush"/> that paints the foreground of a control's footer.
	/// The default is <see langword="null"/>.
	/// </value>
	/// <remarks>A <see cref="IBrush"/> determines how the control's footer is painted.</remarks>
	public IBrush? FooterForeground
	{
		get => GetValue(FooterForegroundProperty);
		set => SetValue(FooterForegroundProperty, value);
	}

	/// <summary>
	/// <para>Gets or sets the <see cref="IDataTemplate"/> for the foot content.</para>
	/// <para>This is a dependency property.</para>
	/// </summary>
	/// <value>The <see cref="IDataTemplate"/> that specifies the visual presentation of the foot content.</value>
	/// <remarks>
	/// <para>
	/// <see cref="FooterTemplate"/> specifies the visual representation of the foot content.
	/// The content is displayed in a <see cref="ContentPresenter"/> located within the control's
	/// foot part, <c>PART_FooterPresenter</c>.
	/// </para>
	/// <para>
	/// A <see cref="DataTemplate"/> is a mechanism for defining the visual structure of a <see cref="Card"/>
	/// by specifying a layout of its constituent controls. If the foot content is not a control, a
	/// default <see cref="DataTemplate"/> is applied to create such a control.
	/// </para>
	/// </remarks>
	public IDataTemplate? FooterTemplate
	{
		get => GetValue(FooterTemplateProperty);
		set => SetValue(FooterTemplateProperty, value);
	}

	/// <summary>
	/// Derived only by UpdateDefaultSeparation. It is exposed as a read-only direct property so
	/// templates can bind to it.
	/// </summary>
	internal bool HasContent
	{
		get => hasContent;
		private set => SetAndRaise(HasContentProperty, ref hasContent, value);
	}

	/// <summary>
	/// True when Header is a non-empty string or any other non-null object. It is read by the
	/// automatic header visibility.
	/// </summary>
	internal bool HasHeaderContent
	{
		get => hasHeaderContent;
		private set => SetAndRaise(HasHeaderContentProperty, ref hasHeaderContent, value);
	}

	/// <summary>
	/// True only when the header is visible and has a bottom border or a background.
	/// </summary>
	internal bool HasHeaderSeparation
	{
		get => hasHeaderSeparation;
		private set => SetAndRaise(HasHeaderSeparationProperty, ref hasHeaderSeparation, value);
	}

	/// <summary>
	/// True only when the footer is visible and the rule in UpdateDefaultSeparation finds a top
	/// border or background that applies.
	/// </summary>
	internal bool HasFooterSeparation
	{
		get => hasFooterSeparation;
		private set => SetAndRaise(HasFooterSeparationProperty, ref hasFooterSeparation, value);
	}

	/// <summary>
	/// <para>Gets or sets a brush that paints the <see cref="Header"/> background.</para>
	/// <para>This is a styled property.</para>
	/// </summary>
	/// <value>
	/// An <see cref="IBrush"/> that fills the control's header.
	/// The default value is <see langword="null"/>.
	/// </value>
	/// <remarks>
	/// The default value is <see langword="null"/>, which results in there being no background to be rendered.
	/// </remarks>
	public IBrush? HeaderBackground
	{
		get => GetValue(HeaderBackgroundProperty);
		set => SetValue(HeaderBackgroundProperty, value);
	}

	/// <summary>
	/// <para>Gets or sets the brush to paint the header border.</para>
	/// <para>This is a styled property.</para>
	/// </summary>
	/// <value>An <see cref="IBrush"/> that describes the border brush for the control's header.</value>
	/// <remarks>This value paints the border defined by <see cref="HeaderBorderThickness"/> around <see cref="Header"/>.</remarks>
	public IBrush? HeaderBorderBrush
	{
		get => GetValue(HeaderBorderBrushProperty);
		set => SetValue(HeaderBorderBrushProperty, value);
	}

	/// <summary>
	/// <para>Gets or sets the thickness of the border around the header.</para>
	/// <para>This is a dependency property.</para>
	/// </summary>
	/// <value>The <see cref="Thickness"/> of the border around the header. The default value is <c>0,0,0,0</c>.</value>
	/// <remarks>
	/// This property determines the amount of space to leave between the edge of the
	/// control and the edge of the <see cref="Header"/>. The outer edge of the border is
	/// placed at this inset from each edge of the control.
	/// </remarks>
	public Thickness HeaderBorderThickness
	{
		get => GetValue(HeaderBorderThicknessProperty);
		set => SetValue(HeaderBorderThicknessProperty, value);
	}

	/// <summary>
	/// <para>Gets or sets a brush that paints the contents in the bounds of the control's header.</para>
	/// <para>This is a dependency property.</para>
	/// </summary>
	/// <value>
	/// An <see cref="IBrush"/> that paints the foreground of a control's header.
	/// The default is <see langword="null"/>.
	/// </value>
	/// <remarks>A <see cref="IBrush"/> determines how the control's header is painted.</remarks>
	public IBrush? HeaderForeground
	{
		get => GetValue(HeaderForegroundProperty);
		set => SetValue(HeaderForegroundProperty, value);
	}

	/// <summary>
	/// <para>Gets or sets header content displayed by this <see cref="Card"/> control.</para>
	/// <para>This is a dependency property.</para>
	/// </summary>
	/// <value>An <see cref="object"/> that represents the header. The default is <see langword="null"/>.</value>
	/// <remarks>
	/// <para>
	/// The value of the <see cref="Header"/> property may be a control or any other object. If
	/// the value of the <see cref="Header"/> property is not a control,
	/// the <see cref="Card"/> automatically creates a control
	/// to host the value.
	/// </para>
	/// <para>
	/// The content of the <see cref="Card"/> header can be specified
	/// using the <see cref="IDataTemplate"/> specified by the <see cref="HeaderTemplate"/> property.
	/// </para>
	/// <para><b>Dependency Property Information</b></para>
	/// <list type="table">
	///   <listheader>
	///     <term>Item</term>
	///     <description>Value</description>
	///   </listheader>
	///   <item>
	///     <term>Identifier field</term>
	///     <description><see cref="HeaderProperty"/></description>
	///   </item>
	///   <item>
	///     <term>Metadata properties set to <see langword="true"/></term>
	///     <description>None</description>
	///   </item>
	/// </list>
	/// </remarks>
	[DependsOn(nameof(HeaderTemplate))]
	public object? Header
	{
		get => GetValue(HeaderProperty);
		set => SetValue(HeaderProperty, value);
	}

	/// <summary>
	/// <para>Gets or sets the <see cref="IDataTemplate"/> for the header content.</para>
	/// <para>This is a dependency property.</para>
	/// </summary>
	/// <value>The <see cref="IDataTemplate"/> that specifies the visual presentation of the header content.</value>
	public IDataTemplate? HeaderTemplate
	{
		get => GetValue(HeaderTemplateProperty);
		set => SetValue(HeaderTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether certain visual transitions are animated.
	/// </summary>
	/// <value><see langword="true"/> if visual transitions are animated; otherwise, <see langword="false"/>.</value>
	/// <remarks>API intended for advanced scenarios.</remarks>
	public bool IsAnimationEnabled
	{
		get => GetValue(IsAnimationEnabledProperty);
		set => SetValue(IsAnimationEnabledProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the parent context handles click events using the
	/// <see cref="Card"/>'s <see cref="Button.Command"/> or <see cref="Button.Click"/> properties.
	/// </summary>
	/// <value><see langword="true"/> if the context handles click events; otherwise, <see langword="false"/>.</value>
	public bool IsClickEnabled
	{
		get => GetValue(IsClickEnabledProperty);
		set => SetValue(IsClickEnabledProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the cover is shown.
	/// </summary>
	/// <value>
	/// A <see cref="bool"/> value indicating if the cover is shown. A value of <see langword="null"/>
	/// indicates the control will automatically determine if the cover is shown based on content.
	/// </value>
	public bool? IsCoverVisible
	{
		get => GetValue(IsCoverVisibleProperty);
		set => SetValue(IsCoverVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the footer is shown.
	/// </summary>
	/// <value>
	/// A <see cref="bool"/> value indicating if the footer is shown. A value of <see langword="null"/>
	/// indicates the control will automatically determine if the footer is shown based on content.
	/// </value>
	public bool? IsFooterVisible
	{
		get => GetValue(IsFooterVisibleProperty);
		set => SetValue(IsFooterVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the header is shown.
	/// </summary>
	/// <value>
	/// A <see cref="bool"/> value indicating if the header is shown. A value of <see langword="null"/>
	/// indicates the control will automatically determine if the header is shown based on content.
	/// </value>
	public bool? IsHeaderVisible
	{
		get => GetValue(IsHeaderVisibleProperty);
		set => SetValue(IsHeaderVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether a shadow is visible around the <see cref="Card"/>.
	/// </summary>
	/// <value>
	/// <see langword="true"/> if the shadow is visible around the <see cref="Card"/>;
	/// otherwise, <see langword="false"/>.
	/// </value>
	public bool IsShadowEnabled
	{
		get => GetValue(IsShadowEnabledProperty);
		set => SetValue(IsShadowEnabledProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the thumbnail is shown.
	/// </summary>
	/// <value>
	/// A <see cref="bool"/> value indicating if the thumbnail is shown. A value of <see langword="null"/>
	/// indicates the control will automatically determine if the thumbnail is shown based on content.
	/// </value>
	public bool? IsThumbnailVisible
	{
		get => GetValue(IsThumbnailVisibleProperty);
		set => SetValue(IsThumbnailVisibleProperty, value);
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		GetPresenter(e.NameScope, "PART_CoverPresenter");
		GetPresenter(e.NameScope, "PART_FooterPresenter");
		ContentPresenter? headerPresenter = GetPresenter(e.NameScope, "PART_HeaderPresenter");
		GetPresenter(e.NameScope, "PART_ThumbnailPresenter");

		// Re-coerces once the template parts are bound, so the visibility values match the
		// properties set before the template existed.
		CoerceValues();

		// The header's line limit is changed only for a card without main Content, and only when
		// the header presenter's MaxLines is still 0, so any other value set by the template or a
		// style is left alone. The assignment is queued on the UI thread rather than made inside
		// the template pass. It is not awaited, so the lambda runs later against the presenter
		// captured here.
		if (!HasContent)
		{
			if (headerPresenter?.MaxLines == 0)
				Dispatcher.UIThread.InvokeAsync(() => headerPresenter.MaxLines = 999);
		}
	}

	/// <inheritdoc/>
	protected override void OnClick()
	{
		// While IsClickEnabled is false, neither the Click event nor the Command fires. Because of
		// the coercion, this branch is always taken while a Command is set.
		if (IsClickEnabled)
			base.OnClick();
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer()
		=> new QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers.CardAutomationPeer(this);

	/// <summary>
	/// <para>Gets or sets the color of the card shadow.</para>
	/// <para>This is a dependency property.</para>
	/// </summary>
	/// <value>The <see cref="Color"/> of the card shadow.</value>
	public Color ShadowColor
	{
		get => GetValue(ShadowColorProperty);
		set => SetValue(ShadowColorProperty, value);
	}

	/// <summary>
	/// <para>Gets or sets the opacity of the card shadow.</para>
	/// <para>This is a dependency property.</para>
	/// </summary>
	/// <value>The opacity of the card shadow, where 1.0 is fully opaque and 0.0 is fully transparent.</value>
	public double ShadowOpacity
	{
		get => GetValue(ShadowOpacityProperty);
		set => SetValue(ShadowOpacityProperty, value);
	}

	/// <summary>
	/// <para>Gets or sets content displayed by this <see cref="Card"/> control.</para>
	/// <para>This is a dependency property.</para>
	/// </summary>
	/// <value>An <see cref="object"/> that represents the thumbnail. The default is <see langword="null"/>.</value>
	/// <remarks>
	/// <para>
	/// The value of the <see cref="Thumbnail"/> property may be a control or any other object. If
	/// the value of the <see cref="Thumbnail"/> property is not a control,
	/// the <see cref="Card"/> automatically creates a control
	/// to host the value.
	/// </para>
	/// <para>
	/// The content of a <see cref="Card"/> can be specified using the
	/// <see cref="IDataTemplate"/> specified by the <see cref="ThumbnailTemplate"/> property.
	/// </para>
	/// <para><b>Dependency Property Information</b></para>
	/// <list type="table">
	///   <listheader>
	///     <term>Item</term>
	///     <description>Value</description>
	///   </listheader>
	///   <item>
	///     <term>Identifier field</term>
	///     <description><see cref="ThumbnailProperty"/></description>
	///   </item>
	///   <item>
	///     <term>Metadata properties set to <see langword="true"/></term>
	///     <description>None</description>
	///   </item>
	/// </list>
	/// </remarks>
	[DependsOn(nameof(ThumbnailTemplate))]
	public object? Thumbnail
	{
		get => GetValue(ThumbnailProperty);
		set => SetValue(ThumbnailProperty, value);
	}

	/// <summary>
	/// <para>Gets or sets the <see cref="IDataTemplate"/> for the thumbnail content.</para>
	/// <para>This is a dependency property.</para>
	/// </summary>
	/// <value>The <see cref="IDataTemplate"/> that specifies the visual presentation of the thumbnail content.</value>
	/// <remarks>
	/// <para>
	/// <see cref="ThumbnailTemplate"/> specifies the visual representation of the thumbnail content.
	/// The content is displayed in a <see cref="ContentPresenter"/> located within the control's
	/// thumbnail part, <c>PART_ThumbnailPresenter</c>.
	/// </para>
	/// <para>
	/// A <see cref="DataTemplate"/> is a mechanism for defining the visual structure of a <see cref="Card"/>
	/// by specifying a layout of its constituent controls. If the thumbnail content is not a control, a
	/// default <see cref="DataTemplate"/> is applied to create such a control.
	/// </para>
	/// <para><b>Dependency Property Information</b></para>
	/// <list type="table">
	///   <listheader>
	///     <term>Item</term>
	///     <description>Value</description>
	///   </listheader>
	///   <item>
	///     <term>Identifier field</term>
	///     <description><see cref="ThumbnailTemplateProperty"/></description>
	///   </item>
	///   <item>
	///     <term>Metadata properties set to <see langword="true"/></term>
	///     <description>None</description>
	///   </item>
	/// </list>
	/// </remarks>
	public IDataTemplate? ThumbnailTemplate
	{
		get => GetValue(ThumbnailTemplateProperty);
		set => SetValue(ThumbnailTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets a control theme used to style the thumbnail within the <see cref="Card"/>.
	/// </summary>
	/// <value>
	/// A <see cref="ControlTheme"/> used to style the thumbnail within the <see cref="Card"/>.
	/// The default is <see langword="null"/>.
	/// </value>
	public ControlTheme? ThumbnailTheme
	{
		get => GetValue(ThumbnailThemeProperty);
		set => SetValue(ThumbnailThemeProperty, value);
	}

	/// <summary>
	/// <para>Gets or sets the title.</para>
	/// <para>This is a dependency property.</para>
	/// </summary>
	/// <value>A <see cref="string"/> representing the title. The default is <see langword="null"/>.</value>
	/// <remarks>
	/// <para><b>Dependency Property Information</b></para>
	/// <list type="table">
	///   <listheader>
	///     <term>Item</term>
	///     <description>Value</description>
	///   </listheader>
	///   <item>
	///     <term>Identifier field</term>
	///     <description><see cref="TitleProperty"/></description>
	///   </item>
	///   <item>
	///     <term>Metadata properties set to <see langword="true"/></term>
	///     <description>None</description>
	///   </item>
	/// </list>
	/// </remarks>
	public string? Title
	{
		get => GetValue(TitleProperty);
		set => SetValue(TitleProperty, value);
	}

	/// <summary>
	/// <para>Gets or sets the control theme used for the title within a <see cref="Card"/>.</para>
	/// <para>This is a dependency property.</para>
	/// </summary>
	/// <value>
	/// A <see cref="ControlTheme"/> used to style the title within the <see cref="Card"/>.
	/// The default is <see langword="null"/>.
	/// </value>
	public ControlTheme? TitleTheme
	{
		get => GetValue(TitleThemeProperty);
		set => SetValue(TitleThemeProperty, value);
	}

	/// <summary>
	/// Returns the content of the current instance as a <see cref="string"/>.
	/// </summary>
	/// <returns>The content of the current instance.</returns>
	public override string ToString()
		=> $"{GetType().FullName}[Title='{Title}']";

	#endregion
}
