/*
 * Holds the private state of the ribbon, a selecting items control that also takes part in custom
 * keyboard navigation and acts as a root bar. The class attributes name the template parts a
 * control template should supply and declare the :minimized pseudo-class. The fields below hold
 * references typed to match those parts, command objects and boolean flags. Static fields are
 * shared by every Ribbon instance, and the rest belong to one instance.
 */
using System.Collections;
using System.Windows.Input;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Styling;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>Represents a set of controls representing a toolbar or command bar.</summary>
[TemplatePart("PART_QatAbovePresenter", typeof(ContentPresenter))]
[TemplatePart("PART_PrimaryContent", typeof(Control))]
[TemplatePart("PART_QatBelowPresenter", typeof(ContentPresenter))]
[TemplatePart("PART_PrimaryContentHost", typeof(Decorator))]
[PseudoClasses(":minimized")]
[TemplatePart("PART_TabHeaderItemsControl", typeof(RibbonTabHeaderItemsControl))]
[TemplatePart("PART_ApplicationButtonPresenter", typeof(ContentPresenter))]
[TemplatePart("PART_FooterPresenter", typeof(ContentPresenter))]
[TemplatePart("PART_ContextualTabGroupItemsControl", typeof(RibbonContextualTabGroupItemsControl))]
[TemplatePart("PART_TabRowToolBarPresenter", typeof(ContentPresenter))]
public partial class Ribbon : SelectingItemsControl, ICustomKeyboardNavigation, IRootBarControl
{
	// Private members
	private ICloneService cloneService;
	/// <summary>
	/// Typed to match the PART_ContextualTabGroupItemsControl template part declared on the class.
	/// </summary>
	private RibbonContextualTabGroupItemsControl contextualTabGroupItemsControl;
	private bool isSelectionChanging;
	private bool isTabSelectionPending;
	private RibbonTabHeaderItemsControl tabHeaderItemsControl;
	private bool isTemplateApplied;
	/// <summary>
	/// Being readonly, this command can be assigned only in a constructor or field initializer, so
	/// it stays the same object for the ribbon's lifetime.
	/// </summary>
	private readonly ICommand clearFooterCommand;
	private ContentPresenter footerPresenter;
	private DelegateCommand<RibbonLayoutMode>? changeLayoutModeCommand;
	private Control primaryContent;
	private Decorator primaryContentHost;
	private bool isLayoutUpdatePending;
	/// <summary>
	/// Static, so one logger serves all Ribbon instances.
	/// </summary>
	private static readonly Logger logger;
	private bool isKeyboardNavigating;
	private bool isPointerOverTabs;
	/// <summary>
	/// Static and not readonly, so this is a single reference shared across every Ribbon instance,
	/// and it can be reassigned.
	/// </summary>
	private static Ribbon currentRibbon;

	// Private members
	private ContentPresenter applicationButtonPresenter;

	private DelegateCommand<bool> setIsMinimizedCommand;

	/// <summary>
	/// These command fields are declared nullable, so they may hold null until assigned.
	/// </summary>
	private DelegateCommand<AvaloniaObject>? _addToQuickAccessToolBarCommand;
	private DelegateCommand<AvaloniaObject>? _removeFromQuickAccessToolBarCommand;
	private DelegateCommand<RibbonQuickAccessToolBarLocation>? _setQuickAccessToolBarLocationCommand;
	private DelegateCommand<RibbonQuickAccessToolBarMode>? _setQuickAccessToolBarModeCommand;
	private DelegateCommand<object>? customizeQuickAccessToolBarCommand;

	// Private members
	private ContentPresenter _qatAbovePresenter;
	private bool isQuickAccessToolBarHostAttached;
	private ContentPresenter _qatBelowPresenter;
	/// <summary>
	/// Declared nullable, so code reading it must allow for a missing value.
	/// </summary>
	private TopLevel? _ancestorTopLevel;
	private RibbonQuickAccessToolBarHost _externalQuickAccessToolBarHost;
	private bool isQuickAccessToolBarUpdating;

	// Private members
	private ContentPresenter _tabRowToolBarPresenter;
}
