using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
	/// <summary>
	/// Represents an object that tracks focus across <see cref="TopLevel"/> instances.
	/// </summary>
	internal static partial class BarsFocusManager
	{
		/// <summary>
		/// Gets or sets the previously focused element.
		/// </summary>
		/// <value>
		/// The previously focused element.
		/// </value>
		public static IInputElement PreviouslyFocusedElement
		{
			// A dead weak reference is cleared on first read, so later reads skip the liveness
			// check and simply return null.
			get
			{
				if (previouslyFocusedElement != null)
				{
					if (previouslyFocusedElement.IsAlive)
						return previouslyFocusedElement.Target as IInputElement;
					previouslyFocusedElement = null;
				}

				return null;
			}
			// A weak reference lets tracking the last focused element not keep that element alive.
			// Assigning null stores null rather than a reference to nothing.
			private set => previouslyFocusedElement = value != null ? new WeakReference(value) : null;
		}

		/// <summary>
		/// Restores the focus to the previously focused element, if the control is inside the main focus scope.
		/// </summary>
		/// <param name="element">The element that has lost focus.</param>
		/// <returns><c>true</c> if focus was restored; otherwise, <c>false</c>.</returns>
		public static bool RestoreFocusToMainFocusScope(IInputElement element)
		{
			using (logger?.BeginScope())
			{
				if (IsInMainFocusScope(element))
					return false;

				// The result reports only the focus attempt. Closing popups below does not affect
				// it.
				var returnValue = RestoreFocusToMainFocusScope();

				// Close any open ribbon popups if restoring focus after closing a Popup window, such as a search popup window
				CloseOpenRibbonPopupsInElementHierarchy(element as StyledElement);

				return returnValue;
			}
		}

		/// <summary>
		/// Restores the focus to the previously focused element, if the control is inside the main focus scope.
		/// </summary>
		/// <returns><c>true</c> if focus was restored; otherwise, <c>false</c>.</returns>
		public static bool RestoreFocusToMainFocusScope()
		{
			using (logger?.BeginScope())
			{
				var previousElement = PreviouslyFocusedElement;
				if (previousElement == null)
					return false;

				// An element counts as focusable only if it is effectively visible, effectively
				// enabled, Focusable, a Control and loaded. Otherwise the logical parents are
				// walked and the nearest focusable one gets focus. Running out of parents returns
				// false.
				if (IsFocusable(previousElement))
					return previousElement.Focus(NavigationMethod.Unspecified, KeyModifiers.None);

				// Try to go up the focus chain to look for a focusable element if the element is not focusable
				var focusFrameworkElement = previousElement is StyledElement f ? f.Parent : null;
				while (focusFrameworkElement != null)
				{
					if (focusFrameworkElement is IInputElement focusElement && IsFocusable(focusElement))
						return focusElement.Focus(NavigationMethod.Unspecified, KeyModifiers.None);
					focusFrameworkElement = focusFrameworkElement.Parent;
				}
				return false;
			}
		}

		/// <summary>
		/// Gets the focused element inside the input root this control belongs to.
		/// </summary>
		/// <param name="control">The control whose root focus manager is used.</param>
		/// <returns>
		/// An <see cref="IInputElement"/> for the focused element; or <c>null</c> if there is no focused element.
		/// </returns>
		public static IInputElement GetFocusedElementInInputRoot(this Control control)
		{
			// A missing control, a control not attached to a TopLevel, or a TopLevel without a
			// focus manager each yields null instead of throwing.
			if (control == null)
				return null;

			var topLevel = TopLevel.GetTopLevel(control);
			if (topLevel == null)
				return null;

			var focusManager = topLevel.FocusManager;
			if (focusManager == null)
				return null;

			return focusManager.GetFocusedElement();
		}

		/// <summary>
		/// Determines whether focus is on an element inside the specified input root that will be reverted back to
		/// Ribbon when the primary Ribbon window loses focus.
		/// </summary>
		/// <param name="inputRoot">The input root.</param>
		/// <returns>
		///   <c>true</c> if focus is on an element inside the specified input root that will be reverted back to
		/// Ribbon when the primary Ribbon window loses focus; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsFocusedOnActionableButtonOrMenuItem(IInputRoot inputRoot)
		{
			// A null input root or no focused element falls to the default arm, as do disabled
			// buttons and menu items, so all of these give false.
			var focusManager = inputRoot?.FocusManager;
			var focusedElement = focusManager?.GetFocusedElement();
			return focusedElement switch
			{
                BarPopupButtonBase button => button.IsEffectivelyEnabled,
                MenuItem menuItem => menuItem.IsEffectivelyEnabled,
                _ => false
            };
        }
        
		/// <summary>
		/// Check if the specified element belongs in the main focus scope.
		/// </summary>
		/// <param name="element">The element.</param>
		/// <returns><c>true</c> if the element is in the main focus scope; otherwise, <c>false</c>.</returns>
		public static bool IsInMainFocusScope(IInputElement element)
		{
			var inMainFocusScope = false;

            if (element is IRootBarControl || element is MenuItem || element is BarMenuPanel)
				inMainFocusScope = true;
			else if (element is Visual visual)
			{
				if (element is BarGalleryItem)
				{
					// Gallery items are judged by their parent: a direct BarMenuGallery parent is
					// enough, otherwise the root bar control search starts from the parent.
					var parent = visual.Parent as Visual;
					if (parent is BarMenuGallery)
						inMainFocusScope = true;
					else
						inMainFocusScope = parent?.GetRootBarControlVisualAncestor() != null;
				}
				else if (visual.GetRootBarControlVisualAncestor() != null)
					inMainFocusScope = true;
				else
				{
					// This is the fallback scan over every visual ancestor. It stops at the first
					// quick access toolbar host or menu wrapper.
					foreach (var ancestor in visual.GetVisualAncestors())
					{
                        if (ancestor is RibbonQuickAccessToolBarHost || ancestor is BarMenuControlWrapper)
						{
							inMainFocusScope = true;
							break;
						}
					}
				}
			}
			else
				inMainFocusScope = false;

			return !inMainFocusScope;
		}

		/// <summary>
		/// Notifies the system of a change to the root bar control visual parent.
		/// </summary>
		/// <param name="rootBarControl">The root bar control.</param>
		public static void NotifyRootBarControlVisualParentChanged(Control rootBarControl)
		{
			// Unwiring first removes the control from any earlier TopLevel's list, so a control
			// that moved is never tracked under two TopLevels. A detached control (no TopLevel)
			// stays untracked.
			UnwireTopLevelGotFocusEvent(rootBarControl);

			var topLevel = TopLevel.GetTopLevel(rootBarControl);
			if (topLevel != null)
				WireTopLevelGotFocusEvent(topLevel, rootBarControl);
		}

		/// <summary>
		/// Wires the <see cref="TopLevel"/> got focus event.
		/// </summary>
		/// <param name="topLevel">The top level.</param>
		/// <param name="control">The control to track for focus changes.</param>
		private static void WireTopLevelGotFocusEvent(TopLevel topLevel, Control control)
		{
			if (topLevel != null)
			{
				IList<Control> controls;
				if (!trackedTopLevels.TryGetValue(topLevel, out controls))
				{
					controls = new List<Control>();
					// The handler is added once per TopLevel, when its first control is tracked.
					// Passing true for handledEventsToo records focus changes even after another
					// handler marked the event handled.
					topLevel.AddHandler(InputElement.GotFocusEvent, TopLevel_GotFocus, RoutingStrategies.Bubble, true);
				}

				if (!controls.Contains(control))
					controls.Add(control);
				// This store is needed for a newly created list and is a no-op for an existing
				// one.
				trackedTopLevels[topLevel] = controls;
			}
		}

		/// <summary>
		/// Determines whether the specified element can currently receive focus.
		/// </summary>
		/// <param name="inputElement">The element.</param>
		/// <returns><c>true</c> if the element can receive focus; otherwise, <c>false</c>.</returns>
		private static bool IsFocusable(IInputElement inputElement) =>
			inputElement.IsEffectivelyVisible
			&& inputElement.IsEffectivelyEnabled
			&& inputElement.Focusable
			&& inputElement is Control control
			&& control.IsLoaded;

		/// <summary>
		/// Closes open Ribbon popups in the hierarchy of the <see cref="StyledElement" />.
		/// </summary>
		/// <param name="element">The element.</param>
		private static void CloseOpenRibbonPopupsInElementHierarchy(StyledElement element)
		{
			using (logger?.BeginScope())
			{
				// The walk follows logical parents, with two jumps: a context menu continues at
				// its PlacementTarget (ending if that is null), and a quick access toolbar
				// continues at its Ribbon. A Ribbon or StandaloneToolBar always ends the walk,
				// returning after closing its popup or breaking if none is open.
				while (element != null)
				{
					if (element is MenuBase menuBase)
					{
						if (menuBase.IsOpen)
							menuBase.Close();

						if (menuBase is ContextMenu contextMenu)
						{
							element = contextMenu.PlacementTarget;
							if (element == null)
								break;
							else
								continue;
						}
					}
					else if (element is MenuItem menuItem)
					{
						if (menuItem.IsSubMenuOpen)
							menuItem.Close();
					}
					else if (element is RibbonGroup ribbonGroup)
					{
						if (ribbonGroup.IsPopupOpen)
							ribbonGroup.IsPopupOpen = false;
					}
					else if (element is RibbonQuickAccessToolBar ribbonQuickAccessToolBar)
					{
						if (ribbonQuickAccessToolBar.InlineOverflowButton?.Flyout is Flyout inlineOverflowFlyout &&
                            inlineOverflowFlyout.IsOpen)
						{
                            inlineOverflowFlyout.Hide();
                        }

                        element = ribbonQuickAccessToolBar.Ribbon;
						continue;
					}
					else if (element is Ribbon ribbon)
					{
						if (ribbon.IsMinimizedPopupOpen)
						{
							ribbon.CloseMinimizedPopup(false);
							return;
                        }
                        else
							break;
					}
					else if (element is StandaloneToolBar standaloneToolBar)
					{
						if (standaloneToolBar.IsOverflowPopupOpen)
						{
							standaloneToolBar.IsOverflowPopupOpen = false;
							return;
						}
                        else
							break;
					}

					element = element.Parent;
				}
			}
		}

		/// <summary>
		/// Unwires the <see cref="TopLevel"/> got focus event for the specified control.
		/// </summary>
		/// <param name="control">The control that no longer needs to be tracked.</param>
		private static void UnwireTopLevelGotFocusEvent(Control control)
		{
			// Returning right after the first match means the dictionary is never enumerated again
			// after Remove changes it, which would otherwise throw.
			foreach (var entry in trackedTopLevels)
			{
				var controls = entry.Value;
				if (!controls.Contains(control))
					continue;

				QueryState();
				controls.Remove(control);
				// When the last control goes, the TopLevel entry and its handler are dropped so
				// the dictionary does not keep the TopLevel.
				if (!controls.Any())
				{
					var topLevel = entry.Key;
					if (trackedTopLevels.Remove(topLevel))
						topLevel.RemoveHandler(InputElement.GotFocusEvent, TopLevel_GotFocus);
				}
				return;
			}
        }
        
        /// <summary>
		/// Handles the GotFocus event of the TopLevel objects in the system.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The event arguments.</param>
		private static void TopLevel_GotFocus(object sender, GotFocusEventArgs e)
		{
			if (e.Source is IInputElement focusedElement && BarsFocusManager.IsInMainFocusScope(focusedElement))
			{
				// This is a reference comparison. Skipping equal elements avoids allocating a new
				// weak reference on every repeated focus event.
				if (focusedElement != PreviouslyFocusedElement)
					PreviouslyFocusedElement = focusedElement;
			}
		}

		/// <summary>
		/// Determines whether the tracked state is unset.
		/// </summary>
		/// <returns><c>true</c> if the state is unset; otherwise, <c>false</c>.</returns>
		internal static bool IsStateUnset() => state == null;

		#region Data Members

        /// <summary>
        /// A dictionary of tracking top levels.
        /// </summary>
        private static Dictionary<TopLevel, IList<Control>> trackedTopLevels = new Dictionary<TopLevel, IList<Control>>();
        
        /// <summary>
        /// A weak reference to the previously focused element.
        /// </summary>
        private static WeakReference previouslyFocusedElement;

		/// <summary>
		/// The logger instance for this class
		/// </summary>
		private static readonly QuaneniaSoftware.Logging.Logger logger = QuaneniaSoftware.Logging.LoggerFactory.DefaultInstance.CreateLogger(typeof(BarsFocusManager));

		#endregion
    }
}
