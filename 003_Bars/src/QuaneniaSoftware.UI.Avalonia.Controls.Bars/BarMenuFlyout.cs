namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using System;
using System.Collections;
using global::Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Themes;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Data;

/// <summary>Represents a flyout containing a collection of menu items. </summary>
public class BarMenuFlyout : MenuFlyout
{
	/// <summary>
	/// Identifies the <see cref="ItemContainerTemplateSelector"/> property.
	/// </summary>
	public static readonly StyledProperty<IItemContainerTemplateSelector> ItemContainerTemplateSelectorProperty =
		BarControlService.ItemContainerTemplateSelectorProperty.AddOwner<BarMenuFlyout>();

	/// <summary>
	/// Initializes a new instance of the <see cref="BarMenuFlyout"/> class.
	/// </summary>
	public BarMenuFlyout()
	{
		// The theme resource is used only when an application exists, the key resolves and the
		// value is a Boolean. Otherwise the property keeps its default.
		if (Application.Current?.TryFindResource(ThemeResourceKind.MenuFlyoutOverlayDismissEventPassThrough.ToResourceKey(), out Object? overlayDismissEventPassThrough) == true &&
		    overlayDismissEventPassThrough is Boolean boolean)
		{
			// Style priority lets a locally set value still take precedence over the theme value.
			this.SetValue(OverlayDismissEventPassThroughProperty, boolean, BindingPriority.Style);
		}
	}

	/// <inheritdoc/>
	protected override Control CreatePresenter() => new BarMenuFlyoutPresenter
	{
		[!BarMenuFlyoutPresenter.ItemContainerTemplateSelectorProperty] = this[!ItemContainerTemplateSelectorProperty],
		[!ItemsControl.ItemContainerThemeProperty] = this[!ItemContainerThemeProperty],
		[!ItemsControl.ItemTemplateProperty] = this[!ItemTemplateProperty],
		[!BarControlService.RootBarControlProperty] = this[!BarControlService.RootBarControlProperty],
		ItemsSource = (IEnumerable)Items
	};

	/// <summary>
	/// Gets or sets the custom container template selector to use.
	/// </summary>
	public IItemContainerTemplateSelector? ItemContainerTemplateSelector
	{
		get => this.GetValue(ItemContainerTemplateSelectorProperty);
		set => this.SetValue(ItemContainerTemplateSelectorProperty, value);
	}
}
