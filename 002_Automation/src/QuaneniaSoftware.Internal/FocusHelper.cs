using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;

using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;

namespace QuaneniaSoftware.Internal
{
	/// <summary>
	/// Provides a set of helper methods related to focus.
	/// </summary>
	internal abstract class FocusHelper
	{
		/// <summary>
		/// The identifier of the most recent focus request.
		/// </summary>
		private static int lastFocusKey;

		/// <summary>
		/// Returns the element that should receive focus in place of the specified element when it is hosted within an items control.
		/// </summary>
		/// <param name="e">The element for which to find the prioritized default child.</param>
		/// <returns>The focus-prioritized element for the specified element.</returns>
		private static InputElement? GetPrioritizedDefaultChild(InputElement? e)
		{
			// Null input is returned unchanged. Other elements are returned unchanged unless they
			// sit directly in a Panel whose visual parent is an ItemsPresenter inside an
			// ItemsControl.
			if (e is null)
				return e;

			var panel = e.GetVisualParent() as Panel;
			if (panel is null)
				return e;

			var itemsPresenter = panel.GetVisualParent() as ItemsPresenter;
			if (itemsPresenter is null)
				return e;

			var itemsControl = itemsPresenter.FindAncestorOfType<ItemsControl>();
			if (itemsControl is null)
				return e;

			// In a selecting items control, an unselected container gives way to the items control
			// itself, and a selected container keeps focus.
			if (itemsControl is SelectingItemsControl)
			{
				if (e is Control control && !SelectingItemsControl.GetIsSelected(control))
					e = itemsControl;
				return e;
			}

			// Any exception while building the automation peer or reading its selection is
			// swallowed, and e is returned as last assigned.
			try
			{
				var provider = ControlAutomationPeer.CreatePeerForElement(itemsControl) as ISelectionProvider;
				if (provider is null)
					return e;

				IReadOnlyList<AutomationPeer> selection = provider.GetSelection();
				if (selection is null)
					return e;

				var wrapper = e as ContentControl;
				// Selection peers are matched by owner against the item content, so a
				// ContentControl container is compared by its Content and any other element by
				// itself.
				var content = (object?)wrapper?.Content ?? e;

				// Focus is redirected only when e's own item is selected.
				if (!selection.OfType<ControlAutomationPeer>().Any(x => ReferenceEquals(x.Owner, content)))
					return e;

				var activeContainer = GetTabOnceActiveElement(itemsControl) as ContentControl;
				// The tab-once active container replaces e only when it differs from e, belongs to
				// this same items control, and has selected content as well.
				if (activeContainer is null || activeContainer == wrapper)
					return e;

				if (ItemsControl.ItemsControlFromItemContainer(activeContainer) == itemsControl
					&& selection.OfType<ControlAutomationPeer>().Any(x => ReferenceEquals(x.Owner, activeContainer.Content)))
					e = activeContainer;
			}
			catch { }

			return e;
		}

		/// <summary>
		/// Returns a value indicating if the specified <see cref="DockHost"/> has focus within it.
		/// </summary>
		/// <param name="dockHost">The <see cref="DockHost"/> to check.</param>
		/// <returns>
		/// <see langword="true"/> if the specified <see cref="DockHost"/> has focus; otherwise, <see langword="false"/>.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="dockHost"/> is <see langword="null"/>.
		/// </exception>
		private static bool HasProperFocusWithin(DockHost dockHost)
		{
			if (dockHost is null)
				throw new ArgumentNullException(nameof(dockHost));

			// When focus is outside the host, only the docking window with the latest
			// LastActiveDateTime is tried. With no windows, FirstOrDefault yields null and the
			// result is false.
			if (dockHost.IsFocusWithin())
				return true;

			var windows = NodeSearch.FindAllNodes<DockingWindow>(dockHost, null);
			if (windows != null)
			{
				var activeWindow = windows.Select(x => x.Node()).OrderByDescending(x => x.LastActiveDateTime).FirstOrDefault();
				if (activeWindow != null)
					return HasProperFocusWithin(activeWindow);
			}

			return false;
		}

		/// <summary>
		/// Returns a value indicating if content within the specified <see cref="DockingWindow"/> has focus, focusing it if possible.
		/// </summary>
		/// <param name="window">The <see cref="DockingWindow"/> for which to compare focus.</param>
		/// <returns>
		/// <see langword="true"/> if the window content has focus; otherwise, <see langword="false"/>.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="window"/> is <see langword="null"/>.
		/// </exception>
		private static bool HasProperFocusWithin(DockingWindow window)
		{
			if (window is null)
				throw new ArgumentNullException(nameof(window));

			// Prefer the element that last had focus within the window
			if (window.LastFocusedElement is InputElement focusedElement && focusedElement != window && window.IsVisualAncestorOf(focusedElement))
			{
				// The last focused element may be swapped for the selected or active item
				// container. If that result is null or invisible, the window content is tried
				// instead.
				var defaultChild = GetPrioritizedDefaultChild(focusedElement);
				if (defaultChild is not null && defaultChild.IsVisible)
					return HasProperFocusWithin(defaultChild, window);
			}

			if (window.Content is InputElement content)
				return HasProperFocusWithin(content, window);

			// With no InputElement content, the window itself is the focus target and there is no
			// fallback.
			return FocusOrDefer(window, null);
		}

		/// <summary>
		/// Returns a value indicating if content within the specified <see cref="InputElement"/> has focus, focusing it if possible.
		/// </summary>
		/// <param name="targetElement">The <see cref="InputElement"/> for which to compare focus.</param>
		/// <param name="fallbackElement">The element to focus if no other focus target can be determined.</param>
		/// <returns>
		/// <see langword="true"/> if the element content has focus; otherwise, <see langword="false"/>.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="targetElement"/> is <see langword="null"/>.
		/// </exception>
		private static bool HasProperFocusWithin(InputElement targetElement, InputElement? fallbackElement)
		{
			if (targetElement is null)
				throw new ArgumentNullException(nameof(targetElement));

			// Window controls and content presenters are unwrapped so the checks below see the
			// hosted element.
			var element = UnwrapWindow(targetElement);
			bool hasProperFocusWithin;

			// Check DockingWindow
			if (element is DockingWindow dockingWindow)
				hasProperFocusWithin = HasProperFocusWithin(dockingWindow);

			// Check DockHost
			else if (element is DockHost dockHost)
				hasProperFocusWithin = HasProperFocusWithin(dockHost);

			// Check Control
			else
				hasProperFocusWithin = FocusOrDefer(element, fallbackElement);

			// The original target is focused directly only when unwrapping changed the element,
			// the unwrapped element failed, and the target is focusable. A deferred attempt may
			// already be pending for the unwrapped element.
			if (hasProperFocusWithin || element == targetElement || !targetElement.Focusable)
				return hasProperFocusWithin;

			return FocusElement(targetElement);
		}

		/// <summary>
		/// Returns a value indicating if the specified <see cref="InputElement"/> has or receives focus, scheduling a later focus attempt if not.
		/// </summary>
		/// <param name="targetElement">The <see cref="InputElement"/> to focus.</param>
		/// <param name="fallbackElement">The element to focus if no other focus target can be determined.</param>
		/// <returns>
		/// <see langword="true"/> if the element has focus; otherwise, <see langword="false"/>.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="targetElement"/> is <see langword="null"/>.
		/// </exception>
		private static bool FocusOrDefer(InputElement targetElement, InputElement? fallbackElement)
		{
			if (targetElement is null)
				throw new ArgumentNullException(nameof(targetElement));

			// Every call takes a new key, even one that succeeds at once, and this cancels any
			// earlier deferred attempt. The key wraps after exceeding 1000000, so 1000001 becomes
			// 0.
			lastFocusKey = lastFocusKey > 1000000 ? 0 : lastFocusKey + 1;

			// If already focused or focusable, don't defer
			if (targetElement.IsFocusWithin() || TryFocusTarget(targetElement))
				return true;

			// The deferred callback acts only if no later call has taken a newer key in the
			// meantime.
			var thisFocusKey = lastFocusKey;

			// Try again after the next render
			Dispatcher.UIThread.InvokeAsync(() =>
			{
				// Check for new focus requests...
				if (thisFocusKey != lastFocusKey)
					return;

				// Layout is forced so that children produced since the request are measured and
				// arranged before a focus target is chosen.
				targetElement.UpdateLayout();

				var element = GetPrioritizedDefaultChild(targetElement);
				if (element is null || TryFocusTarget(element))
					return;

				if (fallbackElement != null)
					TryFocusTarget(fallbackElement);
			}, DispatcherPriority.Render);

			// False means focus is not yet in place. The deferred attempt may still succeed later.
			return false;
		}

		/// <summary>
		/// Attempts to focus the specified element or one of its descendants.
		/// </summary>
		/// <param name="targetElement">The <see cref="InputElement"/> to focus.</param>
		/// <returns>
		/// <see langword="true"/> if focus was given; otherwise, <see langword="false"/>.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="targetElement"/> is <see langword="null"/>.
		/// </exception>
		private static bool TryFocusTarget(InputElement targetElement)
		{
			if (targetElement is null)
				throw new ArgumentNullException(nameof(targetElement));

			// Candidates are tried in order: the element if it is a tab stop, an items control's
			// tab-once active item, the first tab-stop descendant, the first focusable descendant,
			// then the element itself.
			if (targetElement.IsTabStop && FocusElement(targetElement))
				return true;

			if (targetElement is ItemsControl itemsControl)
			{
				var activeElement = GetTabOnceActiveElement(itemsControl);
				if (activeElement != null && activeElement.IsTabStop && FocusElement(activeElement))
					return true;
			}

			var tabStopElement = targetElement.GetFirstTabStopVisualDescendant();
			if (tabStopElement != null && FocusElement(tabStopElement))
				return true;

			var focusableElement = targetElement.GetFirstFocusableVisualDescendant();
			if (focusableElement != null && FocusElement(focusableElement))
				return true;

			// A tab-stop element was already tried at the start, so the final attempt applies only
			// to elements that are not tab stops.
			return !targetElement.IsTabStop && FocusElement(targetElement);
		}

		/// <summary>
		/// Returns the element that is active when tabbing once into the specified control.
		/// </summary>
		/// <param name="control">The control to examine.</param>
		/// <returns>The active <see cref="Control"/>, or <see langword="null"/>.</returns>
		private static Control? GetTabOnceActiveElement(Control? control)
		{
			if (control is null)
				return null;

			return KeyboardNavigation.GetTabOnceActiveElement(control) as Control;
		}

		/// <summary>
		/// Returns the content of the specified element when it is a window control or content presenter wrapping an element.
		/// </summary>
		/// <param name="element">The element to unwrap.</param>
		/// <returns>The unwrapped element.</returns>
		private static InputElement UnwrapWindow(InputElement element)
		{
			if (element is WindowControl windowControl)
			{
				if (((ContentControl)windowControl).Content is InputElement windowContent)
					element = windowContent;
			}
			else if (element is ContentPresenter presenter && presenter.Content is InputElement presenterContent)
			{
				element = presenterContent;
			}

			return element;
		}

		/// <summary>
		/// Returns a value indicating if content within the specified <see cref="InputElement"/> has focus, focusing it if possible.
		/// </summary>
		/// <param name="targetElement">The <see cref="InputElement"/> for which to compare focus.</param>
		/// <returns>
		/// <see langword="true"/> if the element content has focus; otherwise, <see langword="false"/>.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="targetElement"/> is <see langword="null"/>.
		/// </exception>
		public static bool TryFocusContent(InputElement targetElement) => HasProperFocusWithin(targetElement, null);

		/// <summary>
		/// Returns the <see cref="IInputElement"/> that has focus or <see langword="null"/> if there is no such element.
		/// </summary>
		/// <param name="element">The <see cref="Visual"/> to use to scope the request.</param>
		/// <returns>An <see cref="IInputElement"/> or <see langword="null"/>.</returns>
		public static IInputElement? GetFocusedElement(Visual element)
			=> TopLevel.GetTopLevel(element)?.GetFocusedElement();

		/// <summary>
		/// Returns the <see cref="IInputElement"/> that has focus or <see langword="null"/> if there is no such element.
		/// </summary>
		/// <param name="element">The <see cref="Visual"/> to use to scope the request.</param>
		/// <returns>An <see cref="IInputElement"/> or <see langword="null"/>.</returns>
		public static Task<IInputElement?> GetFocusedElementAsync(Visual element)
			=> Dispatcher.UIThread.InvokeAsync(() => GetFocusedElement(element)).GetTask();

		/// <summary>
		/// Attempts to focus the specified <see cref="InputElement"/>.
		/// </summary>
		/// <param name="e">The <see cref="InputElement"/> to focus.</param>
		/// <returns>
		/// <see langword="true"/> if the specified element has focus within it; otherwise, <see langword="false"/>.
		/// </returns>
		public static bool FocusElement(InputElement e)
			=> e.Focus(NavigationMethod.Unspecified, KeyModifiers.None) || e.IsKeyboardFocusWithin;

		/// <summary>
		/// Updates the active state of the specified container based on whether it has keyboard focus within it.
		/// </summary>
		/// <param name="container">An <see cref="ActivatableWindow"/>.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="container"/> is <see langword="null"/>.
		/// </exception>
		public static void ActivateContainer(ActivatableWindow container)
		{
			if (container is null)
				throw new ArgumentNullException(nameof(container));

			var dockHost = container.DockHost;
			var dockSite = (dockHost != null) ? dockHost.DockSite : null;
			// A container that is not an InputElement is always reported as inactive.
			var isActive = (container is InputElement element) ? element.IsKeyboardFocusWithin : false;
			// With a dock site, the active state is set through the site. Otherwise it is written
			// to the container directly.
			if (dockSite != null)
				dockSite.SetWeakActiveState(container, isActive);
			else
				container.IsActive = isActive;
		}
	}
}
