/*
 * Supplies tab containers for a tool window container's tab strip. Each item gets a new
 * DockingWindowContainerTabItem, which, once prepared, is bound one-way to the matching
 * DockingWindow properties for icon, icon template, context template, close ability, flash color,
 * tint, tooltip and flash mode. When a container is released, the same eight properties are
 * cleared before the base release, so a reused container carries no bindings from its previous
 * window.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia;
using Avalonia.Animation;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Rendering.SceneGraph;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives
{
    /////////////////////////////////////////////////////////////////////
    // ToolWindowContainerTabControl class
    /////////////////////////////////////////////////////////////////////

    public class ToolWindowContainerTabControl : AdvancedTabControl
    {
        // Methods
        protected override void ClearContainerForItemOverride(Control element)
        {
            // Clearing runs only for AdvancedTabItem containers; other controls go straight to the
            // base release.
            AdvancedTabItem advancedTabItem = element as AdvancedTabItem;
            if (advancedTabItem != null)
            {
                // These eight clears mirror the eight bindings made in
                // PrepareContainerForItemOverride; a binding added there needs a matching clear
                // here, or it would stay on the container after its window leaves.
                advancedTabItem.ClearValue(AdvancedTabItem.FlashModeProperty);
                advancedTabItem.ClearValue(AdvancedTabItem.FlashColorProperty);
                advancedTabItem.ClearValue(AdvancedTabItem.TintColorProperty);
                advancedTabItem.ClearValue(ToolTip.TipProperty);
                advancedTabItem.ClearValue(AdvancedTabItem.CanCloseProperty);
                advancedTabItem.ClearValue(AdvancedTabItem.IconProperty);
                advancedTabItem.ClearValue(AdvancedTabItem.IconTemplateProperty);
                advancedTabItem.ClearValue(AdvancedTabItem.ContextContentTemplateProperty);
            }
            base.ClearContainerForItemOverride(element);
        }

        protected override Control CreateContainerForItemOverride(object item, Int32 index, Object recycleKey)
        {
            // A new container is made for every item; item, index and recycleKey are not
            // consulted.
            var containerTabItem = new DockingWindowContainerTabItem();
            return containerTabItem;
        }

        protected override void PrepareContainerForItemOverride(Control element, Object item, Int32 index)
        {
            // Base preparation runs first, and the window bindings are applied on top of it.
            base.PrepareContainerForItemOverride(element, item, index);

            AdvancedTabItem advancedTabItem = element as AdvancedTabItem;
            if (advancedTabItem != null)
            {
                DockingWindow window = item as DockingWindow;
                if (window != null)
                {
                    // Bindings are skipped only when the item is itself the container and its
                    // layout is suspended; any other DockingWindow item gets bound.
                    if ((advancedTabItem != item) || (!advancedTabItem.GetLayoutSuspended()))
                    {
                        advancedTabItem.BindToProperty(AdvancedTabItem.IconProperty, window, DockingWindow.IconProperty, BindingMode.OneWay);
                        advancedTabItem.BindToProperty(AdvancedTabItem.IconTemplateProperty, window, DockingWindow.IconTemplateProperty, BindingMode.OneWay);
                        // The context content template is read from the ToolWindow property rather
                        // than from a DockingWindow one.
                        advancedTabItem.BindToProperty(AdvancedTabItem.ContextContentTemplateProperty, window, ToolWindow.ToolWindowContainerTabContextContentTemplateProperty, BindingMode.OneWay);
                        advancedTabItem.BindToProperty(AdvancedTabItem.CanCloseProperty, window, DockingWindow.CanCloseResolvedProperty, BindingMode.OneWay);
                        advancedTabItem.BindToProperty(AdvancedTabItem.FlashColorProperty, window, DockingWindow.TabFlashColorProperty, BindingMode.OneWay);
                        advancedTabItem.BindToProperty(AdvancedTabItem.TintColorProperty, window, DockingWindow.TabTintColorProperty, BindingMode.OneWay);
                        advancedTabItem.BindToProperty(ToolTip.TipProperty, window, DockingWindow.TabToolTipProperty, BindingMode.OneWay);
                        advancedTabItem.BindToProperty(AdvancedTabItem.FlashModeProperty, window, DockingWindow.TabFlashModeProperty, BindingMode.OneWay);
                    }
                }
            }
        }
    }
}
