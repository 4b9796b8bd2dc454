/*
 * Ribbon control that shows its items as tabs and manages an application button and a backstage
 * alongside them. Setting ApplicationButtonContent or BackstageContent turns that content into a
 * RibbonApplicationButton or RibbonBackstage, either by using it directly or by asking
 * ItemContainerTemplateSelector for a container. Assigning the resolved element then triggers a
 * second handler, which removes the parent bindings and theme from the old element and binds the
 * new one to this Ribbon. The isApplicationButtonContainerGenerated, isBackstageContainerGenerated
 * and isBackstageDataContextBound flags are shared between these two steps. OnApplyTemplate looks
 * up the template parts first and then runs the resolution again, because the presenters do not
 * exist until then.
 */
using System;
using System.Collections;
using System.Windows.Input;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Input;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

public partial class Ribbon : SelectingItemsControl, ICustomKeyboardNavigation, IRootBarControl
{
	/// <summary>
	/// Each handler forwards a property change to an instance method. Changes to the content
	/// properties re-resolve the element, and changes to the element properties re-wire its
	/// bindings.
	/// </summary>
	private static void RegisterPropertyChangedHandlers()
	{
		ApplicationButtonProperty.Changed.AddClassHandler<Ribbon>(delegate(Ribbon x, AvaloniaPropertyChangedEventArgs e)
		{
			x.OnApplicationButtonChanged(e);
		});
		ApplicationButtonContentProperty.Changed.AddClassHandler<Ribbon>(delegate(Ribbon x, AvaloniaPropertyChangedEventArgs _)
		{
			x.OnApplicationButtonContentChange();
		});
		BackstageProperty.Changed.AddClassHandler<Ribbon>(delegate(Ribbon x, AvaloniaPropertyChangedEventArgs e)
		{
			x.OnBackstageChanged(e);
		});
		BackstageContentProperty.Changed.AddClassHandler<Ribbon>(delegate(Ribbon x, AvaloniaPropertyChangedEventArgs _)
		{
			x.OnBackstageContentChange();
		});
	}

	/// <summary>
	/// The theme binding from the old button is cleared, so a button that is reused elsewhere does
	/// not keep following this Ribbon's ApplicationButtonTheme.
	/// </summary>
	private void OnApplicationButtonChanged(AvaloniaPropertyChangedEventArgs e)
	{
		if (e.OldValue is RibbonApplicationButton ribbonApplicationButton)
		{
			BarsHelper.ClearCommonParentElementPropertyBindings(ribbonApplicationButton);
			// The DataContext is cleared only while the generated-container flag is set, since in
			// that case this Ribbon assigned the DataContext itself.
			if (isApplicationButtonContainerGenerated)
			{
				ribbonApplicationButton.DataContext = null;
			}
			ribbonApplicationButton.ClearValue(StyledElement.ThemeProperty);
		}
		if (e.NewValue is RibbonApplicationButton newElement)
		{
			BarsHelper.BindToCommonPropertiesFromParentElement(newElement, this);
			// The button's Theme follows ApplicationButtonTheme one-way, so changing the Ribbon
			// property restyles the button but not the reverse.
			newElement.BindToProperty(StyledElement.ThemeProperty, this, ApplicationButtonThemeProperty, BindingMode.OneWay);
		}
	}

	private void OnBackstageChanged(AvaloniaPropertyChangedEventArgs e)
	{
		if (e.OldValue is RibbonBackstage ribbonBackstage)
		{
			// The outgoing backstage is closed before its bindings are removed, so it is not left
			// open after it is detached.
			ribbonBackstage.CloseInternal(false);
			BarsHelper.ClearCommonParentElementPropertyBindings(ribbonBackstage);
			if (isBackstageContainerGenerated)
			{
				ribbonBackstage.DataContext = null;
			}
			else if (isBackstageDataContextBound)
			{
				BarsHelper.ClearParentElementPropertyBindings(ribbonBackstage, StyledElement.DataContextProperty);
			}
			ribbonBackstage.ClearValue(StyledElement.ThemeProperty);
		}
		if (!(e.NewValue is RibbonBackstage newElement))
		{
			return;
		}
		BarsHelper.BindToCommonPropertiesFromParentElement(newElement, this);
		// The flag is reset for every new backstage and set only when this Ribbon takes over the
		// DataContext. The old-element branch above reads it to decide whether to undo that
		// binding.
		isBackstageDataContextBound = false;
		// A backstage that already has its own DataContext keeps it. One without a DataContext
		// inherits this Ribbon's DataContext through a binding.
		if (newElement.DataContext == null)
		{
			isBackstageDataContextBound = true;
			BarsHelper.BindToPropertiesFromParentElement(newElement, this, StyledElement.DataContextProperty);
		}
		newElement.BindToProperty(StyledElement.ThemeProperty, this, BackstageThemeProperty, BindingMode.OneWay);
	}

	/// <summary>
	/// Reverses PrepareContainerForItemOverride by clearing the GroupLabelMode and LayoutMode
	/// bindings and the key tip boundary binding before the base cleanup runs.
	/// </summary>
	protected override void ClearContainerForItemOverride(Control container)
	{
		BarsHelper.ClearCommonParentElementPropertyBindings(container, GroupLabelModeProperty, LayoutModeProperty);
		if (container is RibbonTabItem ribbonTabItem)
		{
			ribbonTabItem.ClearValue(KeyTipService.IsKeyTipBoundaryProperty);
		}
		base.ClearContainerForItemOverride(container);
	}

	/// <summary>
	/// Tab containers come from the selector set through BarControlService, not from the
	/// ItemContainerTemplateSelector property. When there is no selector, or the selector returns
	/// null, a plain RibbonTabItem is used.
	/// </summary>
	protected override Control CreateContainerForItemOverride(object item, int index, object recycleKey)
	{
		IItemContainerTemplateSelector itemContainerTemplateSelector = BarControlService.GetItemContainerTemplateSelector(this);
		Control container = (itemContainerTemplateSelector != null) ? BarsHelper.CreateItemsControlContainer(itemContainerTemplateSelector, this, item) : null;
		return container ?? new RibbonTabItem();
	}

	internal RibbonApplicationButton ApplicationButton
	{
		get
		{
			return GetValue<RibbonApplicationButton>(ApplicationButtonProperty);
		}
		private set
		{
			SetValue<RibbonApplicationButton>(ApplicationButtonProperty, value);
		}
	}

	internal ContentPresenter ApplicationButtonPresenter { get; private set; }

	public object ApplicationButtonContent
	{
		get
		{
			return GetValue<object>(ApplicationButtonContentProperty);
		}
		set
		{
			SetValue<object>(ApplicationButtonContentProperty, value);
		}
	}

	public ControlTheme ApplicationButtonTheme
	{
		get
		{
			return GetValue<ControlTheme>(ApplicationButtonThemeProperty);
		}
		set
		{
			SetValue<ControlTheme>(ApplicationButtonThemeProperty, value);
		}
	}

	internal RibbonBackstage Backstage
	{
		get
		{
			return GetValue<RibbonBackstage>(BackstageProperty);
		}
		private set
		{
			SetValue<RibbonBackstage>(BackstageProperty, value);
		}
	}

	/// <summary>
	/// Replaces a null value with a new default RibbonApplicationButton and passes any other value
	/// through unchanged.
	/// </summary>
	private static object CoerceApplicationButton(AvaloniaObject d, object value)
	{
		if (value == null)
		{
			return new RibbonApplicationButton();
		}
		return value;
	}

	/// <summary>
	/// Reads false when there is no backstage. Writing the value does nothing while Backstage is
	/// null.
	/// </summary>
	internal bool IsBackstageOpen
	{
		get
		{
			return Backstage?.IsOpen ?? false;
		}
		set
		{
			RibbonBackstage backstage = Backstage;
			if (backstage != null)
			{
				backstage.IsOpen = value;
			}
		}
	}

	/// <summary>
	/// Forwards only while the backstage is open, so a closed or missing backstage is left alone.
	/// </summary>
	private void ProcessBackstageIsOpenChange()
	{
		if (!IsBackstageOpen)
		{
			return;
		}
		Backstage?.ProcessIsOpenChange();
	}

	/// <summary>
	/// Content that is already a RibbonBackstage is used as is. Otherwise the selector may produce
	/// one. For example, for a view-model object the selector maps to a RibbonBackstage, that
	/// container gets the object as its DataContext and is marked as generated. Any other result
	/// leaves Backstage null.
	/// </summary>
	private void OnBackstageContentChange()
	{
		object backstageContent = BackstageContent;
		// The flag is reset before Backstage is assigned, because that assignment runs
		// OnBackstageChanged, which reads it.
		isBackstageContainerGenerated = false;
		if (backstageContent is RibbonBackstage ribbonBackstage)
		{
			Backstage = ribbonBackstage;
			return;
		}
		IItemContainerTemplateSelector itemContainerTemplateSelector = ItemContainerTemplateSelector;
		RibbonBackstage backstageContainer = ((itemContainerTemplateSelector != null) ? BarsHelper.CreateItemsControlContainer(itemContainerTemplateSelector, this, backstageContent) : null) as RibbonBackstage;
		if (backstageContainer != null)
		{
			backstageContainer.DataContext = backstageContent;
			isBackstageContainerGenerated = true;
			Backstage = backstageContainer;
		}
		else
		{
			Backstage = null;
		}
	}

	/// <summary>
	/// This resolves the button in the same way as OnBackstageContentChange resolves the backstage,
	/// and then also updates the presenter.
	/// </summary>
	private void OnApplicationButtonContentChange()
	{
		object applicationButtonContent = ApplicationButtonContent;
		isApplicationButtonContainerGenerated = false;
		if (applicationButtonContent is RibbonApplicationButton ribbonApplicationButton)
		{
			ApplicationButton = ribbonApplicationButton;
		}
		else
		{
			IItemContainerTemplateSelector itemContainerTemplateSelector = ItemContainerTemplateSelector;
			RibbonApplicationButton applicationButtonContainer = ((itemContainerTemplateSelector != null) ? BarsHelper.CreateItemsControlContainer(itemContainerTemplateSelector, this, applicationButtonContent) : null) as RibbonApplicationButton;
			if (applicationButtonContainer != null)
			{
				applicationButtonContainer.DataContext = applicationButtonContent;
				isApplicationButtonContainerGenerated = true;
				ApplicationButton = applicationButtonContainer;
			}
			else
			{
				ApplicationButton = null;
			}
		}
		// The presenter is null until the template is applied. OnApplyTemplate calls this method
		// again once the presenter is found.
		ContentPresenter applicationButtonPresenter = ApplicationButtonPresenter;
		if (applicationButtonPresenter == null)
		{
			return;
		}
		// When no button could be resolved, the presenter shows the raw content instead.
		applicationButtonPresenter.Content = (object)ApplicationButton ?? applicationButtonContent;
	}

	/// <summary>
	/// The Ribbon collapses when the available space is smaller than ScaledDefaultSize in either
	/// dimension. For example, with a default of 400×150, an available size of 300×500 collapses it
	/// because 300 &lt; 400. While the Ribbon is not collapsible or the backstage is open,
	/// IsCollapsed keeps its last value.
	/// </summary>
	protected override Size MeasureOverride(Size availableSize)
	{
		if (!IsCollapsible || IsBackstageOpen)
		{
			return base.MeasureOverride(availableSize);
		}
		Size size = ScaledDefaultSize;
		IsCollapsed = availableSize.Width < size.Width || availableSize.Height < size.Height;
		return base.MeasureOverride(availableSize);
	}

	/// <summary>
	/// Items that are already visuals serve as their own containers. Every other item gets a
	/// container that is recycled under the default key.
	/// </summary>
	protected override bool NeedsContainerOverride(object item, int index, out object recycleKey)
	{
		if (item is Visual)
		{
			recycleKey = null;
			return false;
		}
		recycleKey = ItemsControl.DefaultRecycleKey;
		return true;
	}

	/// <summary>
	/// Every named part must be present in the template. The update calls at the end depend on
	/// these fields, so they run after the lookups.
	/// </summary>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);
		CoerceValue(ClearFooterCommandProperty);
		ApplicationButtonPresenter = e.NameScope.Get<ContentPresenter>("PART_ApplicationButtonPresenter");
		ContextualTabGroupItemsControl = e.NameScope.Get<RibbonContextualTabGroupItemsControl>("PART_ContextualTabGroupItemsControl");
		FooterPresenter = e.NameScope.Get<ContentPresenter>("PART_FooterPresenter");
		QatAbovePresenter = e.NameScope.Get<ContentPresenter>("PART_QatAbovePresenter");
		QatBelowPresenter = e.NameScope.Get<ContentPresenter>("PART_QatBelowPresenter");
		PrimaryContent = e.NameScope.Get<Control>("PART_PrimaryContent");
		PrimaryContentHost = e.NameScope.Get<Decorator>("PART_PrimaryContentHost");
		TabHeaderItemsControl = e.NameScope.Get<RibbonTabHeaderItemsControl>("PART_TabHeaderItemsControl");
		TabRowToolBarPresenter = e.NameScope.Get<ContentPresenter>("PART_TabRowToolBarPresenter");
		OnApplicationButtonContentChange();
		OnBackstageContentChange();
		UpdateQuickAccessToolBarParent();
		UpdateFooterControl();
		UpdateTabRowToolBar();
		UpdateContextualTabGroups();
		UpdateMinimizedState();
	}

	/// <summary>
	/// The top-level update is posted to the dispatcher, so it runs after attachment has finished
	/// rather than during this call.
	/// </summary>
	protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
	{
		base.OnAttachedToVisualTree(e);
		BarsFocusManager.NotifyRootBarControlVisualParentChanged(this);
		KeyTipService.UpdateIsActiveRootKeyTipScope(this);
		Dispatcher.UIThread.InvokeAsync(new Action(UpdateAncestorTopLevel));
	}

	protected override AutomationPeer OnCreateAutomationPeer()
	{
		return new RibbonAutomationPeer(this);
	}

	/// <summary>
	/// Mirrors the attach handler. The focus manager and key tip scope are notified, and clearing
	/// the top level is posted to run later.
	/// </summary>
	protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
	{
		base.OnDetachedFromVisualTree(e);
		BarsFocusManager.NotifyRootBarControlVisualParentChanged(this);
		KeyTipService.UpdateIsActiveRootKeyTipScope(this);
		Dispatcher.UIThread.InvokeAsync(new Action(ClearAncestorTopLevel));
	}

	protected override void OnKeyDown(KeyEventArgs e)
	{
		base.OnKeyDown(e);
		OnEmulatedKeyDown(e);
	}

	/// <summary>
	/// Escape first tries to close the minimized popup and, if nothing was closed, returns focus to
	/// the main focus scope. Either Alt key closes the popup and does nothing more.
	/// </summary>
	private void OnEmulatedKeyDown(KeyEventArgs e)
	{
		if (e.Handled)
		{
			return;
		}
		switch (e.Key)
		{
		case Key.Escape:
			if (!CloseMinimizedPopup(viaKeyboard: true))
			{
				BarsFocusManager.RestoreFocusToMainFocusScope();
			}
			break;
		case Key.LeftAlt:
		case Key.RightAlt:
			CloseMinimizedPopup(viaKeyboard: true);
			break;
		}
	}

	/// <summary>
	/// Coercing these values again after load lets coercion see the loaded state, and a backstage
	/// that is already open gets processed.
	/// </summary>
	protected override void OnLoaded(RoutedEventArgs e)
	{
		base.OnLoaded(e);
		CoerceValue(ApplicationButtonContentProperty);
		CoerceValue(QuickAccessToolBarContentProperty);
		CoerceValue(QuickAccessToolBarModeProperty);
		ProcessBackstageIsOpenChange();
	}

	/// <summary>
	/// Wheel input is ignored when it is already handled, has no vertical component, or arrives
	/// while focus is inside the Ribbon but outside the tab headers. It is also ignored while the
	/// backstage is open or the tabs are hidden.
	/// </summary>
	protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
	{
		base.OnPointerWheelChanged(e);
		if (e.Handled || e.Delta.Y == 0.0 || (IsKeyboardFocusWithin && !(tabHeaderItemsControl?.IsKeyboardFocusWithin ?? false)) || IsBackstageOpen || !AreTabsVisible)
		{
			return;
		}
		// Only events whose source lies inside this Ribbon switch tabs. SelectAdjacentTab receives
		// true when Delta.Y is negative.
		if (e.Source is Visual visual && this.IsVisualAncestorOf(visual))
		{
			SelectAdjacentTab(e.Delta.Y < 0.0);
		}
	}

	public string OptionsButtonKeyTipText
	{
		get
		{
			return GetValue<string>(OptionsButtonKeyTipTextProperty);
		}
		set
		{
			SetValue<string>(OptionsButtonKeyTipTextProperty, value);
		}
	}

	public string OptionsButtonLabel
	{
		get
		{
			return GetValue<string>(OptionsButtonLabelProperty);
		}
		set
		{
			SetValue<string>(OptionsButtonLabelProperty, value);
		}
	}

	public object OptionsButtonToolTip
	{
		get
		{
			return GetValue<object>(OptionsButtonToolTipProperty);
		}
		set
		{
			SetValue<object>(OptionsButtonToolTipProperty, value);
		}
	}

	/// <summary>
	/// The tab containers follow the Ribbon's GroupLabelMode and LayoutMode. A RibbonTabItem is
	/// also a key tip boundary exactly while AreTabsVisible is true.
	/// </summary>
	protected override void PrepareContainerForItemOverride(Control container, object item, int index)
	{
		BarsHelper.BindToCommonPropertiesFromParentElement(container, this, GroupLabelModeProperty, LayoutModeProperty);
		if (container is RibbonTabItem ribbonTabItem)
		{
			ribbonTabItem.BindToProperty(KeyTipService.IsKeyTipBoundaryProperty, this, AreTabsVisibleProperty, BindingMode.OneWay);
		}
		base.PrepareContainerForItemOverride(container, item, index);
	}

	/// <summary>
	/// The command is created on first access and cached in changeLayoutModeCommand, so later reads
	/// return the same instance.
	/// </summary>
	public ICommand SetLayoutModeCommand => changeLayoutModeCommand ?? (changeLayoutModeCommand = new DelegateCommand<RibbonLayoutMode>(SetLayoutMode));

	/// <summary>
	/// Produces text such as the full type name followed by [SelectedTab='Home'], or '&lt;null&gt;'
	/// when no tab item is selected.
	/// </summary>
	public override string ToString()
	{
		return GetType().FullName + "[SelectedTab='" + (SelectedTabItem?.Label ?? "<null>") + "']";
	}

	public ICommand ClearFooterCommand
	{
		get
		{
			return GetValue<ICommand>(ClearFooterCommandProperty);
		}
		set
		{
			SetValue<ICommand>(ClearFooterCommandProperty, value);
		}
	}

	/// <summary>
	/// Created lazily as a BarsCloneService. Setting the property to null makes the next read
	/// create a new default service.
	/// </summary>
	public ICloneService CloneService
	{
		get
		{
			return cloneService ?? (cloneService = new BarsCloneService());
		}
		set
		{
			cloneService = value;
		}
	}

	public IList ContextualTabGroups
	{
		get
		{
			return GetValue<IList>(ContextualTabGroupsProperty);
		}
		set
		{
			SetValue<IList>(ContextualTabGroupsProperty, value);
		}
	}

	public object FooterContent
	{
		get
		{
			return GetValue<object>(FooterContentProperty);
		}
		set
		{
			SetValue<object>(FooterContentProperty, value);
		}
	}

	public RibbonGroupLabelMode GroupLabelMode
	{
		get
		{
			return GetValue(GroupLabelModeProperty);
		}
		set
		{
			SetValue(GroupLabelModeProperty, value);
		}
	}

	public bool IsAnimationEnabled
	{
		get
		{
			return GetValue<bool>(IsAnimationEnabledProperty);
		}
		set
		{
			SetValue<bool>(IsAnimationEnabledProperty, value);
		}
	}

	/// <summary>
	/// The setter is private because MeasureOverride derives this value from the available size.
	/// </summary>
	public bool IsCollapsed
	{
		get
		{
			return GetValue<bool>(IsCollapsedProperty);
		}
		private set
		{
			SetValue<bool>(IsCollapsedProperty, value);
		}
	}

	public bool IsCollapsible
	{
		get
		{
			return GetValue<bool>(IsCollapsibleProperty);
		}
		set
		{
			SetValue<bool>(IsCollapsibleProperty, value);
		}
	}

	public bool IsContentContainerVisible
	{
		get
		{
			return GetValue<bool>(IsContentContainerVisibleProperty);
		}
		private set
		{
			SetValue<bool>(IsContentContainerVisibleProperty, value);
		}
	}

	public bool IsFooterSeparatorVisible
	{
		get
		{
			return GetValue<bool>(IsFooterSeparatorVisibleProperty);
		}
		private set
		{
			SetValue<bool>(IsFooterSeparatorVisibleProperty, value);
		}
	}

	public bool IsFooterVisible
	{
		get
		{
			return GetValue<bool>(IsFooterVisibleProperty);
		}
		private set
		{
			SetValue<bool>(IsFooterVisibleProperty, value);
		}
	}

	public bool IsOptionsButtonVisible
	{
		get
		{
			return GetValue<bool>(IsOptionsButtonVisibleProperty);
		}
		set
		{
			SetValue<bool>(IsOptionsButtonVisibleProperty, value);
		}
	}

	public IItemContainerTemplateSelector ItemContainerTemplateSelector
	{
		get
		{
			return GetValue<IItemContainerTemplateSelector>(ItemContainerTemplateSelectorProperty);
		}
		set
		{
			SetValue<IItemContainerTemplateSelector>(ItemContainerTemplateSelectorProperty, value);
		}
	}

	public RibbonLayoutMode LayoutMode
	{
		get
		{
			return GetValue(LayoutModeProperty);
		}
		set
		{
			SetValue(LayoutModeProperty, value);
		}
	}
}
