namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using System;
using global::Avalonia;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Interactivity;
using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;

/// <summary>Represents a bar main menu control.</summary>
public class BarMainMenu : Menu
{
	/// <summary>Identifies the <see cref="ItemContainerTemplateSelector"/> property.</summary>
	public static readonly StyledProperty<IItemContainerTemplateSelector> ItemContainerTemplateSelectorProperty =
		BarControlService.ItemContainerTemplateSelectorProperty.AddOwner<BarMainMenu>();

	/// <summary>
	/// Initializes static members of the <see cref="BarMainMenu"/> class.
	/// </summary>
	static BarMainMenu()
	{
		// A main menu is a root key tip scope and a menu item host by default, and has no context
		// menu unless this is set again.
		KeyTipService.IsRootKeyTipScopeProperty.OverrideDefaultValue<BarMainMenu>(true);
		BarControlService.IsMenuItemHostProperty.OverrideDefaultValue<BarMainMenu>(true);
		BarControlService.AllowContextMenuProperty.OverrideDefaultValue<BarMainMenu>(false);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="BarMainMenu"/> class.
	/// </summary>
	public BarMainMenu()
	{
		// Make sure the license is validated
		AssemblyInfo.Instance.ValidateLicense(this);
	}

	/// <inheritdoc/>
	protected override void ClearContainerForItemOverride(Control element)
    {
		// Removes the parent bindings added in PrepareContainerForItemOverride before the base
		// class clears the container, so a recycled container holds no stale bindings.
		BarsHelper.ClearCommonParentElementPropertyBindings(element);

		base.ClearContainerForItemOverride(element);
	}

	/// <summary>Creates or identifies the element to use as a container.</summary>
	/// <param name="item">The item that is being containerized.</param>
	/// <param name="index">
	/// The index in the items collection that <paramref name="item"/> resides
	/// at.
	/// </param>
	/// <param name="recycleKey">A key used to recycle containers.</param>
	/// <returns>
	/// The element to use as the container for <paramref name="item"/>.
	/// </returns>
	protected override Control CreateContainerForItemOverride(Object? item, Int32 index, Object? recycleKey)
	{
		// Create the container for the item when a custom container template selector is assigned
		IItemContainerTemplateSelector? itemContainerTemplateSelector = BarControlService.GetItemContainerTemplateSelector(this);
		// With no selector, or when the selector yields no container, the fallbacks below take
		// over.
		Control? container = (itemContainerTemplateSelector is not null)
			? BarsHelper.CreateItemsControlContainer(itemContainerTemplateSelector, this, item)
			: null;

		// Each step's null result falls through: first the selector's container, then the item
		// itself when it can be wrapped, then the default menu container.
		return BarMenuControlWrapper.WrapContainer(container)
			?? BarMenuControlWrapper.WrapItem(item)
			?? base.CreateContainerForItemOverride(item, index, recycleKey);
	}

	/// <summary>
	/// Gets or sets the custom container template selector to use.
	/// </summary>
	public IItemContainerTemplateSelector ItemContainerTemplateSelector
	{
		get => this.GetValue(ItemContainerTemplateSelectorProperty);
		set => this.SetValue(ItemContainerTemplateSelectorProperty, value);
	}

	/// <inheritdoc/>
	protected override Boolean NeedsContainerOverride(Object? item, Int32 index, out Object? recycleKey)
	{
		// Items already flagged as menu controls serve as their own containers. All other items
		// that need one share the default recycle key.
		if (base.NeedsContainerOverride(item, index, out recycleKey) &&
		    (item is not AvaloniaObject avaloniaObject || !BarControlService.GetIsMenuControl(avaloniaObject)))
		{
			recycleKey = DefaultRecycleKey;

			return true;
		}

		// A null key marks the item as its own container, so nothing is recycled.
		recycleKey = null;
		return false;
	}

	/// <inheritdoc/>
	protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
	{
		// The base call runs first, so the focus manager and key tip scope see the new visual
		// parent.
		base.OnAttachedToVisualTree(e);

		// Notify the focus manager so references to bar items can be cleaned up when disconnected
		BarsFocusManager.NotifyRootBarControlVisualParentChanged(this);

		// Make sure the key tip scope is synchronized
		KeyTipService.UpdateIsActiveRootKeyTipScope(this);
	}

	/// <summary>
	/// Called when an <see cref="AutomationPeer"/> is
	/// requested for this <see cref="BarMainMenu"/>
	/// instance.
	/// </summary>
	/// <returns>
	/// The new <see cref="AutomationPeer"/> or <c>null</c> if the peer cannot created.
	/// </returns>
	protected override AutomationPeer OnCreateAutomationPeer() =>
		new BarMainMenuAutomationPeer(this);

	/// <inheritdoc/>
	protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
	{
		// The base call runs first, so the focus manager and key tip scope see the control as
		// already detached.
		base.OnDetachedFromVisualTree(e);

		// Notify the focus manager so references to bar items can be cleaned up when disconnected
		BarsFocusManager.NotifyRootBarControlVisualParentChanged(this);

		// Make sure the key tip scope is synchronized
		KeyTipService.UpdateIsActiveRootKeyTipScope(this);
	}

	/// <inheritdoc/>
	protected override void PrepareContainerForItemOverride(Control element, Object? item, Int32 index)
	{
		// The container is checked before the base class prepares it or any parent bindings are
		// added.
		BarsHelper.ValidateContainerForMenuContext(element);

		base.PrepareContainerForItemOverride(element, item, index);

		// Pass along common properties to containers so many that simple bindings like setting foreground will work
		BarsHelper.BindToCommonPropertiesFromParentElement(element, this);
	}
}
