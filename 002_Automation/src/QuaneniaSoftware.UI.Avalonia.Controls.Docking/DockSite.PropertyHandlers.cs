/*
 * Registers class handlers, once for the DockSite type in its static constructor, so that a change
 * to any listed property calls the matching update or refresh method on the DockSite instance
 * whose value changed. Handlers that need the old and new values pass the change arguments `e` on.
 * The others discard them and re-run a method that reapplies the current setting to the affected
 * windows. Several properties share one target, so a change to any of them causes the same
 * refresh.
 */
namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

using global::Avalonia;
using global::Avalonia.Input;

/// <summary>
/// Wires the property changes of the <see cref="DockSite"/> to the methods that apply them.
/// </summary>
public partial class DockSite
{
	/// <summary>
	/// Initializes the <see cref="DockSite"/> class.
	/// </summary>
	static DockSite()
	{
		// Passes `e` so that OnActiveWindowChanged can compare the previous and the new active
		// window.
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(ActiveWindowProperty.Changed, (target, e) => target.OnActiveWindowChanged(e));
		// Each Can* flag for documents or tools maps to its own Update method, which pushes the
		// new site-wide default to the windows.
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(CanDocumentWindowsCloseProperty.Changed, (target, _) => target.UpdateDocumentsCanClose());
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(CanDocumentWindowsDragToLinkedDockSitesProperty.Changed, (target, _) => target.UpdateDocumentsCanDragToLinkedDockSites());
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(CanDocumentWindowsFloatProperty.Changed, (target, _) => target.UpdateDocumentsCanFloat());
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(CanToolWindowsAttachProperty.Changed, (target, _) => target.UpdateToolWindowsCanAttach());
		// Unlike the neighbouring Can* flags, this one resets the auto-hide state instead of
		// calling an Update method.
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(CanToolWindowsAutoHideProperty.Changed, (target, _) => target.ResetToolWindowAutoHideState());
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(CanToolWindowsBecomeDocumentsProperty.Changed, (target, _) => target.UpdateToolWindowsCanBecomeDocument());
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(CanToolWindowsCloseProperty.Changed, (target, _) => target.UpdateToolWindowsCanClose());
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(CanToolWindowsDockProperty.Changed, (target, _) => target.UpdateToolWindowsCanDock());
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(CanToolWindowsDragToLinkedDockSitesProperty.Changed, (target, _) => target.UpdateToolWindowsCanDragToLinkedDockSites());
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(CanToolWindowsFloatProperty.Changed, (target, _) => target.UpdateToolWindowsCanFloat());
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(CanToolWindowTabsDragProperty.Changed, (target, _) => target.UpdateToolWindowsCanDragTab());
		// Changing the document container theme or the document item template (see below) rebuilds
		// the documents through RefreshDocuments.
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(DocumentItemContainerThemeProperty.Changed, (target, _) => target.RefreshDocuments());
		// Items-source changes pass `e` so that the handler can detach from the old source and
		// attach to the new one.
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(DocumentItemsSourceProperty.Changed, (target, e) => target.OnDocumentItemsSourcePropertyChanged(e));
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(DocumentItemTemplateProperty.Changed, (target, _) => target.RefreshDocuments());
		// The maximize and minimize button settings and the two inactive-fade settings all lead to
		// RefreshFloatingWindows.
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(FloatingToolWindowContainersHaveMaximizeButtonsProperty.Changed, (target, _) => target.RefreshFloatingWindows());
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(FloatingToolWindowContainersHaveMinimizeButtonsProperty.Changed, (target, _) => target.RefreshFloatingWindows());
		// The four floating-window icon and title properties share RefreshLayoutOnDockingChange,
		// so changing any one of them runs the same layout refresh.
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(FloatingWindowIconProperty.Changed, (target, _) => target.RefreshLayoutOnDockingChange());
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(FloatingWindowIconTemplateProperty.Changed, (target, _) => target.RefreshLayoutOnDockingChange());
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(FloatingWindowTitleProperty.Changed, (target, _) => target.RefreshLayoutOnDockingChange());
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(FloatingWindowTitleDelimiterProperty.Changed, (target, _) => target.RefreshLayoutOnDockingChange());
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(InactiveFloatingWindowFadeOpacityProperty.Changed, (target, _) => target.RefreshFloatingWindows());
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(IsInactiveFloatingWindowFadeEnabledProperty.Changed, (target, _) => target.RefreshFloatingWindows());
		// Hooks the inherited InputElement.IsKeyboardFocusWithinProperty, so keyboard focus
		// entering or leaving the site runs ActivatePrimaryDocumentIfFocused.
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(InputElement.IsKeyboardFocusWithinProperty.Changed, (target, _) => target.ActivatePrimaryDocumentIfFocused());
		// Switching the MDI kind calls UpdateMdiHost.
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(MdiKindProperty.Changed, (target, _) => target.UpdateMdiHost());
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(PrimaryDocumentProperty.Changed, (target, e) => target.OnIsActiveWindowChanged(e));
		// Passes `e` so that OnSwitcherChanged receives both the old and the new switcher.
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(SwitcherProperty.Changed, (target, e) => target.OnSwitcherChanged(e));
		// The tool container theme, tool items source and tool item template mirror the three
		// document handlers above.
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(ToolItemContainerThemeProperty.Changed, (target, _) => target.RefreshTools());
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(ToolItemsSourceProperty.Changed, (target, e) => target.OnToolItemsSourcePropertyChanged(e));
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(ToolItemTemplateProperty.Changed, (target, _) => target.RefreshTools());
		// The three tool window appearance flags go to three different methods: options buttons to
		// UpdateToolWindows, tab icons to RefreshToolWindows and title bars to
		// RefreshLayoutOnToolChange.
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(ToolWindowsHaveOptionsButtonsProperty.Changed, (target, _) => target.UpdateToolWindows());
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(ToolWindowsHaveTabIconsProperty.Changed, (target, _) => target.RefreshToolWindows());
		AvaloniaObjectExtensions.AddClassHandler<DockSite>(ToolWindowsHaveTitleBarsProperty.Changed, (target, _) => target.RefreshLayoutOnToolChange());
	}
}
