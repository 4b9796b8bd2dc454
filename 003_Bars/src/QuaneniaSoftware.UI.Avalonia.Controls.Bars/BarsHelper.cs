using System;
using System.Linq;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Provides helper functions for use within a <c>Bars</c> assembly.
/// </summary>
internal static class BarsHelper {
	static readonly AvaloniaProperty[] bindablePropertiesFromParentElement;
	
	/// <summary>
	/// Returns the parent element for the specified control.
	/// </summary>
	private static Control? GetParentElement(Control element) {
		// This finds the control that owns the popup hosting the element, then recurses from
		// there. For nested popups it returns the outermost owner that is not itself in a popup.
		// It returns null when the element is not inside a popup.
		var parentElement = element.GetVisualAncestors().FirstOrDefault(v => v is PopupRoot)?.Parent?.TemplatedParent as Control;
		return (parentElement != null ? GetParentElement(parentElement) : null) ?? parentElement;
	}
	
	/// <summary>
	/// Binds all the common properties used by a child object with those of the visual parent element.
	/// </summary>
	/// <param name="childObj">The child object that should be bound.</param>
	/// <param name="parentElement">The parent element that contains the child object.</param>
	/// <param name="additionalProperties">The additional properties to bind.</param>
	public static void BindToCommonPropertiesFromParentElement(this AvaloniaObject childObj, Visual parentElement, params AvaloniaProperty?[]? additionalProperties) {
		if ((childObj == null) || (parentElement == null)) return;
		
		// Union drops duplicate properties. Null entries are skipped further down.
		var properties = additionalProperties == null ?
			bindablePropertiesFromParentElement :
			BarsHelper.bindablePropertiesFromParentElement.Union(additionalProperties);
		
		BindToPropertiesFromParentElement(childObj, parentElement, properties.ToArray());
	}
	
	/// <summary>
	/// Binds properties used by a child object with those of the visual parent element.
	/// </summary>
	/// <param name="childObj">The child object that should be bound.</param>
	/// <param name="parentElement">The parent element that contains the child object.</param>
	/// <param name="properties">The properties to bind.</param>
	public static void BindToPropertiesFromParentElement(this AvaloniaObject childObj, Visual? parentElement, params AvaloniaProperty?[]? properties) {
		if ((parentElement == null) || (childObj == null)) return;

		var visual = childObj as Visual;
		
		if (properties != null) {
			foreach (var property in properties) {
				if (property != null) {
					// Visuals get a one-way binding that follows later parent changes. Other
					// objects only get a one-time copy of the current value as a local value.
					if (visual != null)
						visual.BindToProperty(property, parentElement, property, BindingMode.OneWay);
					else
						childObj.SetValue(property, parentElement.GetValue(property), BindingPriority.LocalValue);
				}
			}
		}
	}
	
	/// <summary>
	/// Clears all common parent element property bindings from the specified object.
	/// </summary>
	/// <param name="childObj">The child object that should have its bindings cleared.</param>
	/// <param name="additionalProperties">The additional properties to clear.</param>
	public static void ClearCommonParentElementPropertyBindings(this AvaloniaObject? childObj, params AvaloniaProperty?[]? additionalProperties) {
		if (childObj == null) return;
		
		var properties = additionalProperties == null ?
			bindablePropertiesFromParentElement :
			BarsHelper.bindablePropertiesFromParentElement.Union(additionalProperties);
		
		childObj.ClearParentElementPropertyBindings(properties.ToArray());
	}
	
	/// <summary>
	/// Clears property bindings from the specified object.
	/// </summary>
	/// <param name="childObj">The child object that should have its bindings cleared.</param>
	/// <param name="properties">An array of additional properties to clear.</param>
	public static void ClearParentElementPropertyBindings(this AvaloniaObject? childObj, params AvaloniaProperty?[]? properties) {
		if ((childObj == null) || (properties == null)) return;

		foreach (var property in properties) {
			if (property != null)
				childObj.ClearValue(property);
		}
	}
	
	/// <summary>
	/// Creates an <see cref="ItemsControl"/> container using the specified template selector.
	/// </summary>
	/// <param name="templateSelector">An <see cref="IItemContainerTemplateSelector"/> instance that can be used to create the item container.</param>
	/// <param name="parentItemsControl">The parent <see cref="ItemsControl"/>.</param>
	/// <param name="item">The item for the items control to create a container for.</param>
	public static Control? CreateItemsControlContainer(this IItemContainerTemplateSelector? templateSelector, ItemsControl parentItemsControl, object? item) {
		var itemTemplate = templateSelector?.SelectTemplate(item, parentItemsControl);
		// Without a template, a control item serves as its own container. A non-control item with
		// no template yields null.
		if ((itemTemplate == null) && item is Control controlItem)
			return controlItem;
		
		return itemTemplate?.Build(item);
	}
	
	/// <summary>
	/// Executes the specified action on each child item (preferring an existing container) of the specified <see cref="ItemsControl"/>.
	/// </summary>
	/// <typeparam name="T">The type of the items in the control.</typeparam>
	/// <param name="itemsControl">The <see cref="ItemsControl"/> containing the children.</param>
	/// <param name="action">The action to execute on each child.</param>
	public static void ExecuteOnItemsControlChildren<T>(ItemsControl? itemsControl, Action<T> action)
		where T : Control {
		if ((itemsControl != null) && (action != null)) {
			for (var index = 0; index < itemsControl.Items.Count; index++) {
				// A control placed directly in Items is used as is. Otherwise the realized
				// container is used. Items without a realized container are skipped.
				if (itemsControl.Items[index] is T childObj)
					action(childObj);
				else if (itemsControl.ContainerFromIndex(index) is T childControl)
					action(childControl);
			}
		}
	}
	
	/// <summary>
	/// Gets the closest visual parent <see cref="IRootBarControl"/> containing the element.
	/// </summary>
	/// <param name="element">The source element.</param>
	public static IRootBarControl? GetRootBarControlVisualAncestor(this Visual? element) {
		
		// Find first
		if (element != null)
			foreach (var visual in element.GetVisualAncestors()) {
				if (visual is IRootBarControl rootBarControl)
					return rootBarControl;
				else if (visual is RibbonQuickAccessToolBarOverflowPanel panel) {
					// Controls moved into the quick access toolbar overflow panel resolve to the
					// toolbar's Ribbon, not to the toolbar.
					if (panel.TemplatedParent is RibbonQuickAccessToolBar quickAccessToolBar)
						return quickAccessToolBar.Ribbon;
				}
				else if ((visual is IPopupHost) && (visual is Control { Parent: Popup popup }))
					return (popup.TemplatedParent as IRootBarControl) ?? GetRootBarControlVisualAncestor((popup.TemplatedParent ?? popup.Parent) as Visual);
				else if (visual is ItemsPresenter itemsPresenter)
					if (itemsPresenter.TemplatedParent is Ribbon ribbon)
						return ribbon;
			}

		return null;
	}
	
	/// <summary>
	/// Gets the behavior a root popup anchor should use to open its popup when a pointer invokes it.
	/// </summary>
	/// <param name="element">The element to retrieve the behavior from.</param>
	/// <param name="behaviorSourceElement">The element that supplies the behavior.</param>
	/// <param name="behavior">The behavior.</param>
	public static void GetRootPopupAnchorInvocationFocusBehavior(Control element, out Control? behaviorSourceElement, out InvocationFocusBehavior behavior) {
		behaviorSourceElement = null;
		
		var sourceElement = GetParentElement(element);
		// For these button parts, the behavior comes from the control that owns them, such as a
		// combo box or gallery, not from the part itself.
		if (sourceElement is BarComboBoxDropDownButton dropDownButton) {
			behaviorSourceElement = dropDownButton.Owner;
		}
		else if (sourceElement is RibbonGalleryMoreButton moreButton) {
			behaviorSourceElement = moreButton.Owner;
		}
		else if (sourceElement is RibbonGalleryCollapsedButton collapsedButton) {
			behaviorSourceElement = collapsedButton.TemplatedParent as RibbonGallery;
		}
		else
			behaviorSourceElement = sourceElement;

		// The behavior stays Default when no source element was found, for example when the
		// element is not in a popup.
		behavior = InvocationFocusBehavior.Default;
		if (behaviorSourceElement != null)
			behavior = BarControlService.GetInvocationFocusBehavior(behaviorSourceElement);
	}
	
	/// <summary>
	/// Returns the item that an items control holds for the specified container control, or the specified object itself if it is not a control.
	/// </summary>
	/// <param name="itemOrControl">The item or control.</param>
	public static object? GetViewModel(object? itemOrControl) {
		if (itemOrControl is Control control) {
			var itemsView = ItemsControl.ItemsControlFromItemContainer(control);
			if (itemsView != null) {
				var item = itemsView.ItemFromContainer(control);
				// A control that is itself the item has no separate view model, so null is
				// returned for it. Null is also returned for controls not hosted in an items
				// control.
				if ((item != AvaloniaProperty.UnsetValue) && (itemOrControl != item))
					return item;
			}
			
			return null;
		}
		
		return itemOrControl;
	}

	/// <summary>
	/// Gets the before and after spacer extents surrounding the specified child element.
	/// </summary>
	/// <param name="childElement">The child element to get the spacer extents for.</param>
	/// <param name="beforeSpacerExtent">The before spacer extent.</param>
	/// <param name="afterSpacerExtent">The after spacer extent.</param>
	public static void GetSpacerExtentAroundChild(Control? childElement, out double beforeSpacerExtent, out double afterSpacerExtent) {
		beforeSpacerExtent = 0;
		afterSpacerExtent = 0;
		
		// Spacers apply only in Spacious density. For example, a Before|After suggestion gives 8
		// before and 8 after, 16 in total.
		if ((childElement != null) && LayoutSettings.Instance.UserInterfaceDensity == UserInterfaceDensity.Spacious) {
			var suggestion = BarControlService.GetPanelSpacingSuggestion(childElement);
			if ((suggestion & PanelSpacingSuggestion.Before) == PanelSpacingSuggestion.Before)
				beforeSpacerExtent = 8;
			if ((suggestion & PanelSpacingSuggestion.After) == PanelSpacingSuggestion.After)
				afterSpacerExtent = 8;
		}
	}

	/// <summary>
	/// Transfers a property value to the specified element, but only if it is the type specified.
	/// </summary>
	/// <typeparam name="T">The required child type.</typeparam>
	/// <param name="childObj">The child object that should receive the value.</param>
	/// <param name="property">The property to transfer value to.</param>
	/// <param name="value">The value to transfer.</param>
	public static void TransferPropertyValueToControlChild<T>(Control childObj, AvaloniaProperty property, object? value)
		where T : Control {
		if (childObj is T && (property != null))
			childObj.SetValue(property, value, BindingPriority.LocalValue);
	}

	/// <summary>
	/// Transfers a property value to the specified element, but only if it is the type specified.
	/// </summary>
	/// <typeparam name="T">The required child type.</typeparam>
	/// <param name="itemsControl">The parent <see cref="ItemsControl"/> containing the children.</param>
	/// <param name="property">The property to transfer value to.</param>
	/// <param name="elementValueFunc">The function that will be called for each element to determine the value.</param>
	public static void TransferPropertyValueToItemsControlChildren<T>(ItemsControl? itemsControl, AvaloniaProperty property, Func<T, object?> elementValueFunc)
		where T : Control {
		if (itemsControl != null) {
			for (var index = itemsControl.Items.Count - 1; index >= 0; index--) {
				// Only realized containers receive the value. Unrealized items are not updated.
				if (itemsControl.ContainerFromIndex(index) is T childControl)
					childControl.SetValue(property, elementValueFunc(childControl), BindingPriority.LocalValue);
			}
		}
	}
	
	/// <summary>
	/// Validates that the <see cref="Control"/> is not from bar assembly and meant for use in the default context.
	/// </summary>
	/// <param name="container">The container to validate.</param>
	public static void ValidateContainerForDefaultContext(Control container) {
		Type? ribbonRuleType = null;
		
		// Wrappers and headings are tested early with a null rule, so they are accepted before any
		// later type test.
		if (container is BarMenuControlWrapper)
			ribbonRuleType = null;
		else if (container is BarMenuGallery)
			ribbonRuleType = container is RibbonGroup ? typeof(RibbonGallery) : typeof(BarComboBox);
		else if (container is BarMenuHeading)
			ribbonRuleType = null;
		else if (container is BarMenuItem typedItem) {
			// The submenu check comes first, so a checkable item that has a submenu is still
			// pointed to BarPopupButton.
			if (typedItem.HasSubMenu)
				ribbonRuleType = typeof(BarPopupButton);
			else if (typedItem.IsCheckable)
				ribbonRuleType = typeof(BarToggleButton);
			else
				ribbonRuleType = typeof(BarButton);
		}
		else if (container is BarSplitMenuItem typedSplitButton) {
			if (typedSplitButton.IsCheckable)
				ribbonRuleType = typeof(BarSplitToggleButton);
			else
				ribbonRuleType = typeof(BarSplitButton);
		}

		if (ribbonRuleType != null)
			throw new ArgumentException($"The control '{container}' (type '{container.GetType().Name}') cannot be used within a bar or ribbon context.  Please use the '{ribbonRuleType.Name}' control instead.");
	}
	
	/// <summary>
	/// Validates that the <see cref="Control"/> is not from bar assembly and meant for use in a menu context.
	/// </summary>
	/// <param name="container">The container to validate.</param>
	public static void ValidateContainerForMenuContext(Control container) {
		
		// When a MenuItem with a header has a control as its DataContext, that control is
		// validated instead of the MenuItem.
		if (container is MenuItem menuItem && (menuItem.Header != null)) {
			var templatedParent = menuItem.DataContext as Control;
			if (templatedParent != null)
				container = templatedParent;
		}
		
		
		Type? menuRuleType = null;
		
		if (container is BarButton)
			menuRuleType = typeof(BarMenuItem);
		else if (container is BarCheckBox)
			menuRuleType = typeof(BarMenuItem);
		else if (container is BarPopupButton)
			menuRuleType = typeof(BarMenuItem);
		else if (container is BarToggleButton)
			menuRuleType = typeof(BarMenuItem);
		else if (container is BarSplitButton)
			menuRuleType = typeof(BarSplitMenuItem);
		else if (container is BarSplitToggleButton)
			menuRuleType = typeof(BarSplitMenuItem);
		else if (container is BarComboBox || container is RibbonGallery)
			menuRuleType = typeof(BarMenuGallery);

		if (menuRuleType != null)
			throw new ArgumentException($"The control '{container}' (type '{container.GetType().Name}') cannot be used within a menu context.  Please use the '{menuRuleType.Name}' control instead.");
	}
	
	/// <summary>
	/// Validates that the <see cref="Control"/> is not from bar assembly and meant for use in a toolbar context.
	/// </summary>
	/// <param name="container">The container to validate.</param>
	public static void ValidateContainerForToolBarContext(Control container) {
		// Ribbon structural containers are rejected here. The default-context rules then apply as
		// well.
		if (container is RibbonGroup || 
			container is RibbonControlGroup || 
			container is RibbonMultiRowControlGroup ||
			container is RibbonTabItem)
			throw new ArgumentException($"The control '{container}' (type '{container.GetType().Name}') cannot be used within a toolbar context.  Please place its contained controls directly within the toolbar instead.");
		
		ValidateContainerForDefaultContext(container);
	}

	/// <summary>
	/// Initializes static members of the <see cref="BarsHelper"/> class.
	/// </summary>
	static BarsHelper() {
		// Both BindToCommonPropertiesFromParentElement and
		// ClearCommonParentElementPropertyBindings use this list. Adding a property here keeps
		// binding and clearing in step.
		bindablePropertiesFromParentElement = [
			BarControlService.ItemContainerTemplateSelectorProperty,
			BarControlService.RootBarControlProperty,
			ThemeProperties.IsAnimationEnabledProperty
		];
	}
}
