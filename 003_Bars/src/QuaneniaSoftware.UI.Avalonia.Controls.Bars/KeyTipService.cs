/*
 * Runs keyboard key tips for bar controls in Avalonia. One instance per thread hooks every top
 * level that hosts an active root scope, and an allowed F10 or Alt press without Shift or Control
 * enters key tip mode. While an Alt key is held the service is in Modifier mode. Releasing that
 * key or typing a character switches to Navigation mode, where the top of a scope stack supplies
 * source elements, and their visible descendants that have key tip text get KeyTip adorners. Typed
 * characters build an upper-case prefix that filters those items. An exact match raises
 * KeyTipInvoked on the target, which either pushes a nested scope or ends the mode, and Escape
 * pops one scope.
 */
namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

public class KeyTipService {

	/// <summary>
	/// Items of the top scope while they are on screen, keyed by FullKeyTipText. It is null when
	/// nothing is shown or when filtering has removed every item.
	/// </summary>
	private IDictionary<string, KeyTipService.KeyTipItem>? keyTipItems;
	/// <summary>
	/// Window whose deactivation, move or resize ends key tip mode. EnterKeyTipMode sets it and
	/// ExitKeyTipMode clears it.
	/// </summary>
	private global::Avalonia.Controls.Window? trackedWindow;
	/// <summary>
	/// Top levels that currently carry this service's input handlers. Weak references keep a closed
	/// window collectable, and UpdateAttachedTopLevels drops entries whose target is gone.
	/// </summary>
	private readonly List<WeakReference<global::Avalonia.Controls.TopLevel>> attachedTopLevels = new List<WeakReference<global::Avalonia.Controls.TopLevel>>();
	/// <summary>
	/// Elements whose IsActiveRootKeyTipScope is true, as weak references.
	/// OnIsActiveRootKeyTipScopePropertyChanged keeps at most one entry per element.
	/// </summary>
	private readonly List<WeakReference<global::Avalonia.Input.InputElement>> activeRootScopes = new List<WeakReference<global::Avalonia.Input.InputElement>>();
	/// <summary>
	/// Shortcut whose next key-up is swallowed instead of ending the mode. For example, F10 starts
	/// Navigation directly, so the F10 release must not exit. An Alt+letter that leaves Modifier
	/// mode also stores the Alt key here.
	/// </summary>
	private KeyTipModeShortcuts pendingKeyUpShortcut;
	/// <summary>
	/// Alt key that started Modifier mode and is still held. Any value other than None makes Mode
	/// report Modifier.
	/// </summary>
	private KeyTipModeShortcuts activeModifierShortcut;
	/// <summary>
	/// Characters typed in the current scope, upper-cased. It is reset to empty on every push, pop
	/// and exit.
	/// </summary>
	private string? typedText;
	/// <summary>
	/// Scopes with the root at the bottom and the newest nested scope on top. PushScope keeps each
	/// scope owner in the stack at most once.
	/// </summary>
	private readonly Stack<KeyTipService.KeyTipScope> scopeStack = new Stack<KeyTipService.KeyTipScope>();
	/// <summary>
	/// Each UI thread gets its own service, with its own stack and handlers, created lazily by
	/// Current.
	/// </summary>
	[ThreadStatic]
	private static KeyTipService? current;
	private static readonly QuaneniaSoftware.Logging.Logger logger;
	public static readonly global::Avalonia.Interactivity.RoutedEvent<KeyTipInvokedEventArgs> KeyTipInvokedEvent;
	public static readonly global::Avalonia.Interactivity.RoutedEvent<KeyTipOpeningEventArgs> KeyTipOpeningEvent;
	/// <summary>
	/// When this is set on a root element, OnKeyDown uses that control as the root instead of the
	/// top level.
	/// </summary>
	public static readonly global::Avalonia.AttachedProperty<global::Avalonia.Controls.Control?> AlternateRootKeyTipScopeContainerProperty;
	/// <summary>
	/// True only while IsRootKeyTipScope is set and the control is attached to the visual tree.
	/// Changes to it maintain activeRootScopes.
	/// </summary>
	private static readonly global::Avalonia.AttachedProperty<bool> IsActiveRootKeyTipScopeProperty;
	/// <summary>
	/// Stops CollectKeyTipElements from descending into an element that has no key tip text of its
	/// own.
	/// </summary>
	public static readonly global::Avalonia.AttachedProperty<bool> IsKeyTipBoundaryProperty;
	public static readonly global::Avalonia.AttachedProperty<bool> IsRootKeyTipScopeProperty;
	/// <summary>
	/// Defaults to empty. The validator accepts up to three letters or digits. For objects
	/// implementing ISupportsCoerceKeyTipText, an empty value is coerced to text generated from the
	/// label.
	/// </summary>
	public static readonly global::Avalonia.AttachedProperty<string?> KeyTipTextProperty;
	/// <summary>
	/// Shared by all threads, unlike the thread-static instance. With All, every shortcut can start
	/// key tip mode.
	/// </summary>
	private static KeyTipModeShortcuts allowedKeyTipModeShortcuts = global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipModeShortcuts.All;

	/// <summary>
	/// Never stored. Mode derives it from activeModifierShortcut and the scope stack.
	/// </summary>
	private enum KeyTipMode {
		None,
		Modifier,
		Navigation,
	}

	/// <summary>
	/// Registers the routed events and attached properties. It also adds class handlers so that
	/// root scope flags on any Control update the per-thread lists.
	/// </summary>
	static KeyTipService() {
		logger = global::QuaneniaSoftware.Logging.LoggerFactory.DefaultInstance.CreateLogger(typeof(global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipService));
		KeyTipInvokedEvent = global::Avalonia.Interactivity.RoutedEvent.Register<global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipInvokedEventArgs>("KeyTipInvoked", global::Avalonia.Interactivity.RoutingStrategies.Bubble, typeof(KeyTipService));
		KeyTipOpeningEvent = global::Avalonia.Interactivity.RoutedEvent.Register<global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipOpeningEventArgs>("KeyTipOpening", global::Avalonia.Interactivity.RoutingStrategies.Bubble, typeof(KeyTipService));
		AlternateRootKeyTipScopeContainerProperty = global::Avalonia.AvaloniaProperty.RegisterAttached<global::Avalonia.Visual, global::Avalonia.Controls.Control?>("AlternateRootKeyTipScopeContainer", typeof(KeyTipService), null, false, global::Avalonia.Data.BindingMode.OneWay, null, null);
		IsActiveRootKeyTipScopeProperty = global::Avalonia.AvaloniaProperty.RegisterAttached<global::Avalonia.Visual, bool>("IsActiveRootKeyTipScope", typeof(KeyTipService), false, false, global::Avalonia.Data.BindingMode.OneWay, null, null);
		IsKeyTipBoundaryProperty = global::Avalonia.AvaloniaProperty.RegisterAttached<global::Avalonia.Visual, bool>("IsKeyTipBoundary", typeof(KeyTipService), false, false, global::Avalonia.Data.BindingMode.OneWay, null, null);
		IsRootKeyTipScopeProperty = global::Avalonia.AvaloniaProperty.RegisterAttached<global::Avalonia.Visual, bool>("IsRootKeyTipScope", typeof(KeyTipService), false, false, global::Avalonia.Data.BindingMode.OneWay, null, null);
		KeyTipTextProperty = global::Avalonia.AvaloniaProperty.RegisterAttached<global::Avalonia.Visual, string?>("KeyTipText", typeof(KeyTipService), string.Empty, false, global::Avalonia.Data.BindingMode.OneWay, new System.Func<string?, bool>(global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipService.ValidateKeyTipTextPropertyValue), new System.Func<global::Avalonia.AvaloniaObject, string?, string?>(global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipService.CoerceKeyTipTextPropertyValue));
		global::Avalonia.AvaloniaObjectExtensions.AddClassHandler<global::Avalonia.Controls.Control>(IsActiveRootKeyTipScopeProperty.Changed, new System.Action<global::Avalonia.Controls.Control, global::Avalonia.AvaloniaPropertyChangedEventArgs>(OnIsActiveRootKeyTipScopePropertyChanged));
		global::Avalonia.AvaloniaObjectExtensions.AddClassHandler<global::Avalonia.Controls.Control>(IsRootKeyTipScopeProperty.Changed, new System.Action<global::Avalonia.Controls.Control, global::Avalonia.AvaloniaPropertyChangedEventArgs>(OnIsRootKeyTipScopePropertyChanged));
	}
	/// <summary>
	/// Reads the replacement root control that GetRootKeyTipScopeContainer prefers over the top
	/// level.
	/// </summary>
	internal static global::Avalonia.Controls.Control? GetAlternateRootKeyTipScopeContainer(global::Avalonia.AvaloniaObject obj) {
		return obj.GetValue<global::Avalonia.Controls.Control?>(global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipService.AlternateRootKeyTipScopeContainerProperty);
	}
	internal static void SetAlternateRootKeyTipScopeContainer(global::Avalonia.AvaloniaObject obj, global::Avalonia.Controls.Control? value) {
		obj.SetValue<global::Avalonia.Controls.Control?>(global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipService.AlternateRootKeyTipScopeContainerProperty, value);
	}
	/// <summary>
	/// Moves the Deactivated, PositionChanged and SizeChanged subscriptions to a new window.
	/// Passing the same window does nothing, and null only unsubscribes. All three events lead to
	/// OnTrackedWindowChanged, which exits the mode.
	/// </summary>
	private void SetTrackedWindow(global::Avalonia.Controls.Window? window) {
		if (trackedWindow == window) {
			return;
		}
		if (trackedWindow != null) {
			trackedWindow.Deactivated -= OnTrackedWindowChanged;
			trackedWindow.PositionChanged -= OnTrackedWindowChanged;
			trackedWindow.SizeChanged -= OnTrackedWindowChanged;
		}
		trackedWindow = window;
		if (trackedWindow != null) {
			trackedWindow.Deactivated += OnTrackedWindowChanged;
			trackedWindow.PositionChanged += OnTrackedWindowChanged;
			trackedWindow.SizeChanged += OnTrackedWindowChanged;
		}
	}
	/// <summary>
	/// Keeps the incoming value whenever TryCoerceKeyTipTextPropertyValue declines. That happens
	/// when the value is non-empty, the object lacks ISupportsCoerceKeyTipText, or the label yields
	/// no text.
	/// </summary>
	internal static string? CoerceKeyTipTextPropertyValue(global::Avalonia.AvaloniaObject obj, string? value) {
		if (!global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipService.TryCoerceKeyTipTextPropertyValue(obj, value, true, out string? coercedValue)) {
			return value;
		} else {
			return coercedValue;
		}
	}
	/// <summary>
	/// Compares owners with Equals across the whole stack, not just the top.
	/// </summary>
	private bool IsScopeOwnerInStack(global::Avalonia.Visual scopeOwner) {
		return scopeStack.Any(scope => scope.ScopeOwner.Equals(scopeOwner));
	}
	/// <summary>
	/// Creates the instance on first use on each thread, so code on another thread sees a separate
	/// service.
	/// </summary>
	internal static global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipService Current {
		get {
			return current ?? (current = new global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipService());
		}
	}
	/// <summary>
	/// Leaves any mode without restoring focus. When the mode is already None it does nothing.
	/// </summary>
	internal void EnsureKeyTipModeStopped() {
		if (this.Mode != KeyTipMode.None) {
			this.ExitKeyTipMode(false);
		}
	}
	/// <summary>
	/// Returns null rather than an empty list when nothing matches. Order follows the dictionary's
	/// enumeration, so the "first" match that OnPreviewTextInput tests depends on it.
	/// </summary>
	private IList<KeyTipService.KeyTipItem>? GetMatchingKeyTipItems(string prefix) {
		List<KeyTipService.KeyTipItem>? matches = null;
		if (keyTipItems != null) {
			foreach (KeyTipService.KeyTipItem item in keyTipItems.Values) {
				if (item.IsMatch(prefix)) {
					if (matches == null) {
						matches = new List<KeyTipService.KeyTipItem>();
					}
					matches.Add(item);
				}
			}
		}
		return matches;
	}
	/// <summary>
	/// Walks the tree depth first and appends matches in visual order. An element with key tip text
	/// is collected and its subtree skipped. An element without text is descended into unless it is
	/// a boundary. Invisible or zero-sized elements are skipped together with their subtrees.
	/// </summary>
	private static void CollectKeyTipElements(global::Avalonia.Visual? parentObject, IList<global::Avalonia.Input.InputElement> elements) {
		if (parentObject != null) {
			// The ribbon's external quick access toolbar host is visited before the ribbon's own
			// children, so its items come first. That order also drives the quick access
			// numbering.
			if (parentObject is global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.Ribbon ribbon) {
				CollectKeyTipElements(ribbon.ExternalQuickAccessToolBarHost, elements);
			}
			foreach (global::Avalonia.Visual child in global::Avalonia.VisualTree.VisualExtensions.GetVisualChildren(parentObject)) {
				if (child is global::Avalonia.Input.InputElement element && element.IsEffectivelyVisible && element.Bounds.Width > 0 && element.Bounds.Height > 0) {
					if (HasKeyTipText(element)) {
						elements.Add(element);
					} else if (!GetIsKeyTipBoundary(element)) {
						CollectKeyTipElements(element, elements);
					}
				}
			}
		}
	}
	/// <summary>
	/// Maps a key event to the shortcut it could start. The Alt modifier is allowed because
	/// pressing Alt itself sets it, while Shift or Control turns every key into None.
	/// </summary>
	private static KeyTipModeShortcuts GetKeyTipModeShortcut(global::Avalonia.Input.KeyEventArgs e) {
		if ((e.KeyModifiers & (global::Avalonia.Input.KeyModifiers.Shift | global::Avalonia.Input.KeyModifiers.Control)) != 0) {
			return KeyTipModeShortcuts.None;
		}
		switch (e.Key) {
			case global::Avalonia.Input.Key.F10:
				return KeyTipModeShortcuts.F10;
			case global::Avalonia.Input.Key.LeftAlt:
				return KeyTipModeShortcuts.LeftAlt;
			case global::Avalonia.Input.Key.RightAlt:
				return KeyTipModeShortcuts.RightAlt;
			default:
				return KeyTipModeShortcuts.None;
		}
	}
	/// <summary>
	/// A null element gives null with isHosted false. Otherwise it returns the alternate container
	/// registered on the resolved top level, or that top level.
	/// </summary>
	private static global::Avalonia.Controls.Control? GetRootKeyTipScopeContainer(global::Avalonia.Controls.Control? element, out bool isHosted) {
		isHosted = false;
		global::Avalonia.Controls.Control? root = null;
		if (element == null) {
			return root;
		}
		root = GetRootElement(element, out isHosted);
		if (root == null) {
			return root;
		}
		global::Avalonia.Controls.Control? alternateContainer = GetAlternateRootKeyTipScopeContainer(root);
		if (alternateContainer != null) {
			return alternateContainer;
		}
		return root;
	}
	/// <summary>
	/// Starts at the element's top level and climbs out of popups to the top level that hosts them.
	/// isHosted becomes true after the first popup step.
	/// </summary>
	private static global::Avalonia.Controls.Control? GetRootElement(global::Avalonia.Controls.Control element, out bool isHosted) {
		isHosted = false;
		global::Avalonia.Controls.TopLevel? topLevel = global::Avalonia.Controls.TopLevel.GetTopLevel(element);
		// When a popup's host has no top level, the loop stops and the popup itself is returned.
		while (topLevel is global::Avalonia.Controls.Primitives.IPopupHost && topLevel is global::Avalonia.VisualTree.IHostedVisualTreeRoot hostedRoot) {
			isHosted = true;
			global::Avalonia.Controls.TopLevel? hostTopLevel = global::Avalonia.Controls.TopLevel.GetTopLevel(hostedRoot.Host);
			if (hostTopLevel == null) {
				break;
			}
			topLevel = hostTopLevel;
		}
		return topLevel;
	}
	/// <summary>
	/// Reads the possibly coerced value, so a label-derived key tip counts here.
	/// </summary>
	private static bool HasKeyTipText(global::Avalonia.AvaloniaObject obj) {
		return !string.IsNullOrEmpty(global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipService.GetKeyTipText(obj));
	}
	/// <summary>
	/// Reads the current thread's list, not this instance's. Dead weak references still count until
	/// they are pruned.
	/// </summary>
	private static bool HasActiveRootScopes {
		get {
			return Current.activeRootScopes.Any();
		}
	}
	/// <summary>
	/// Removes every adorner before dropping the dictionary, so no KeyTip stays on screen after a
	/// scope change or exit.
	/// </summary>
	private void ClearKeyTipItems() {
		if (keyTipItems == null) {
			return;
		}
		foreach (KeyTipService.KeyTipItem item in keyTipItems.Values) {
			item.RemoveKeyTip();
		}
		keyTipItems = null;
	}
	/// <summary>
	/// Removes items whose FullKeyTipText does not start with text, together with their adorners.
	/// For example, text "F" keeps "F1" and "FA" but removes "H".
	/// </summary>
	private void FilterKeyTipItems(string text) {
		if (keyTipItems == null) {
			return;
		}
		// Enumerates a snapshot, because removing keys from a Dictionary while enumerating it
		// throws.
		foreach (KeyValuePair<string, KeyTipService.KeyTipItem> pair in keyTipItems.ToArray()) {
			if (pair.Value.IsMatch(text)) {
				continue;
			}
			keyTipItems.Remove(pair.Key);
			pair.Value.RemoveKeyTip();
		}
		// An emptied dictionary becomes null, matching the no-items state that the other methods
		// test.
		if (keyTipItems.Count == 0) {
			keyTipItems = null;
		}
	}
	private static void SetIsActiveRootKeyTipScope(global::Avalonia.AvaloniaObject obj, bool value) {
		obj.SetValue<bool>(global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipService.IsActiveRootKeyTipScopeProperty, value);
	}
	/// <summary>
	/// Only F10 starts Navigation directly. The Alt keys are held down during Modifier mode.
	/// </summary>
	private static bool IsNonModifierShortcut(global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipModeShortcuts shortcut) {
		return shortcut == global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipModeShortcuts.F10;
	}
	private static bool IsShortcutAllowed(global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipModeShortcuts shortcut) {
		return global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipService.AllowedKeyTipModeShortcuts.HasFlag(shortcut);
	}
	/// <summary>
	/// First removes dead references and any existing entry for obj, then re-adds obj when the new
	/// value is true. This keeps one entry per element, after which the top-level handlers are
	/// resynchronised.
	/// </summary>
	private static void OnIsActiveRootKeyTipScopePropertyChanged(global::Avalonia.AvaloniaObject obj, global::Avalonia.AvaloniaPropertyChangedEventArgs e) {
		for (int index = Current.activeRootScopes.Count - 1; index >= 0; index--) {
			if (!Current.activeRootScopes[index].TryGetTarget(out global::Avalonia.Input.InputElement? element) || element == obj) {
				Current.activeRootScopes.RemoveAt(index);
			}
		}
		if (true.Equals(e.NewValue) && obj is global::Avalonia.Input.InputElement inputElement) {
			Current.activeRootScopes.Add(new WeakReference<global::Avalonia.Input.InputElement>(inputElement));
		}
		Current.UpdateAttachedTopLevels();
	}
	/// <summary>
	/// Any change to the public flag recomputes the private active flag, which in turn updates the
	/// lists.
	/// </summary>
	private static void OnIsRootKeyTipScopePropertyChanged(global::Avalonia.AvaloniaObject obj, global::Avalonia.AvaloniaPropertyChangedEventArgs e) {
		if (obj is global::Avalonia.Controls.Control control) {
			global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipService.UpdateIsActiveRootKeyTipScope(control);
		}
	}
	/// <summary>
	/// Handles window deactivation, move and resize alike by ending the mode with focus restore.
	/// </summary>
	private void OnTrackedWindowChanged(object? sender, EventArgs e) {
		this.ExitKeyTipMode(true);
	}
	/// <summary>
	/// Escape handler. With one scope or none it leaves the mode. Otherwise it pops the top scope,
	/// runs its pop actions or restores the focus captured when that scope was made, and shows the
	/// parent scope's tips again after a deferral.
	/// </summary>
	private void NavigateToPreviousScope() {
		using IDisposable? scope = logger?.BeginScope();
		this.typedText = string.Empty;
		this.ClearKeyTipItems();
		if (this.scopeStack.Count <= 1) {
			this.ExitKeyTipMode(true);
			return;
		}
		this.scopeStack.Pop().OnPopped();
		if (!this.scopeStack.Any()) {
			this.ExitKeyTipMode(true);
			return;
		}
		this.ShowKeyTips(this.scopeStack.Peek(), true);
	}
	/// <summary>
	/// Bubble handler that starts key tip mode. It only acts when a root scope is active, the key
	/// is not already handled and no mode is running.
	/// </summary>
	private void OnKeyDown(object? sender, global::Avalonia.Input.KeyEventArgs e) {
		if (!HasActiveRootScopes || e.Handled || this.Mode != KeyTipMode.None) {
			return;
		}
		KeyTipModeShortcuts shortcut = GetKeyTipModeShortcut(e);
		if (shortcut == KeyTipModeShortcuts.None) {
			return;
		}
		global::Avalonia.Controls.Control? root = GetRootKeyTipScopeContainer(e.Source as global::Avalonia.Controls.Control, out bool isHosted);
		if (root == null || !IsShortcutAllowed(shortcut)) {
			return;
		}
		// Handled is set before the hosted check, so an allowed shortcut pressed inside a popup is
		// consumed without entering key tip mode.
		e.Handled = true;
		if (!isHosted) {
			this.EnterKeyTipMode(root, shortcut, true, true);
		}
	}
	/// <summary>
	/// Returns true only when invocation pushed a new nested scope. OnPreviewTextInput relies on
	/// that to chain a nested item. A disabled target only shows alert feedback and returns false.
	/// </summary>
	private bool InvokeKeyTipItem(KeyTipService.KeyTipItem item) {
		using IDisposable? scope = logger?.BeginScope();
		if (!item.Target.IsEffectivelyEnabled) {
			item.KeyTipControl?.ShowAlertFeedback();
			return false;
		}
		var args = new global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipInvokedEventArgs();
		item.Target.RaiseEvent(args);
		// Handlers run by RaiseEvent may change the mode. Outside Navigation mode nothing more is
		// done here.
		if (this.Mode != KeyTipMode.Navigation) {
			return false;
		}
		// A handler supplies TargetScope to open a nested scope. If the target already owns a
		// scope in the stack, the code falls through and exits instead.
		if (args.TargetScope != null && !this.IsScopeOwnerInStack(item.Target)) {
			var newScope = new KeyTipService.KeyTipScope(item.Target);
			newScope.AddKeyTipSourceElement(args.TargetScope, args.PopScopeAction);
			this.PushScope(newScope, true);
			return true;
		}
		this.ExitKeyTipMode(args.CanRestoreFocus);
		// Focus goes to the target only when no handler handled the event, focus was not restored
		// to the main scope, and the target does not already contain focus.
		if (!args.Handled && !args.CanRestoreFocus && !item.Target.IsKeyboardFocusWithin) {
			item.Target.Focus();
		}
		return false;
	}
	/// <summary>
	/// Makes every shown tip signal that the typed text has no match.
	/// </summary>
	private void ShowAlertFeedbackOnKeyTips() {
		using IDisposable? scope = logger?.BeginScope();
		if (keyTipItems != null) {
			foreach (KeyTipService.KeyTipItem item in keyTipItems.Values) {
				item.KeyTipControl?.ShowAlertFeedback();
			}
		}
	}
	/// <summary>
	/// Filters with the new text before storing it, so the on-screen items always agree with
	/// typedText.
	/// </summary>
	private void UpdateTypedText(string text) {
		using (logger?.BeginScope()) {
			FilterKeyTipItems(text);
		}
		typedText = text;
	}
	/// <summary>
	/// Tunnel handler, so it sees keys before the focused control does. It does nothing outside key
	/// tip mode.
	/// </summary>
	private void OnPreviewKeyDown(object? sender, global::Avalonia.Input.KeyEventArgs e) {
		if (Mode == KeyTipMode.None) {
			return;
		}
		// Alt is held here, whether still in Modifier mode or after an Alt+letter moved to
		// Navigation.
		if ((e.KeyModifiers & global::Avalonia.Input.KeyModifiers.Alt) != 0) {
			switch (e.Key) {
				// Digit and letter keys become synthetic text input, so Alt+F acts like typing F.
				// For example, Key.D7 gives '0' + 7, which is "7", and Key.F gives "F" through
				// ToString.
				case >= global::Avalonia.Input.Key.D0 and <= global::Avalonia.Input.Key.Z:
				{
					global::Avalonia.Input.Key key = e.Key;
					string text = key <= global::Avalonia.Input.Key.D9
						? ((char)('0' + (key - global::Avalonia.Input.Key.D0))).ToString()
						: key.ToString();
					// Captured before the call, because a switch to Navigation clears
					// activeModifierShortcut. Storing it as pending makes the later Alt release be
					// swallowed rather than exit.
					KeyTipModeShortcuts shortcut = activeModifierShortcut;
					OnPreviewTextInput(sender, new global::Avalonia.Input.TextInputEventArgs {
						Text = text,
					});
					if (Mode == KeyTipMode.Navigation) {
						pendingKeyUpShortcut = shortcut;
					}
					break;
				}
				case global::Avalonia.Input.Key.Enter:
				{
					e.Handled = true;
					ExitKeyTipMode(true);
					break;
				}
				case >= global::Avalonia.Input.Key.NumPad0 and <= global::Avalonia.Input.Key.NumPad9:
				case global::Avalonia.Input.Key.NumLock:
				case global::Avalonia.Input.Key.LeftShift:
				case global::Avalonia.Input.Key.RightShift:
				{
					ExitKeyTipMode(true);
					break;
				}
				case global::Avalonia.Input.Key.Tab:
				case global::Avalonia.Input.Key.Left:
				case global::Avalonia.Input.Key.Up:
				case global::Avalonia.Input.Key.Right:
				case global::Avalonia.Input.Key.Down:
				{
					ExitKeyTipMode(false);
					break;
				}
				case global::Avalonia.Input.Key.Escape:
				case global::Avalonia.Input.Key.Space:
				{
					ExitKeyTipMode(true);
					break;
				}
			}
		} else {
			// Without Alt, arrows and Tab leave the mode without restoring focus and are not
			// marked handled, so they still move focus.
			switch (e.Key) {
				case global::Avalonia.Input.Key.Tab:
				case global::Avalonia.Input.Key.Left:
				case global::Avalonia.Input.Key.Up:
				case global::Avalonia.Input.Key.Right:
				case global::Avalonia.Input.Key.Down:
				{
					ExitKeyTipMode(false);
					break;
				}
				case global::Avalonia.Input.Key.Enter:
				case global::Avalonia.Input.Key.Space:
				{
					// When focus rests on an actionable button or menu item, the key is left
					// unhandled so that control receives it. Otherwise the key is consumed and
					// focus is restored.
					if (!BarsFocusManager.IsFocusedOnActionableButtonOrMenuItem(sender as global::Avalonia.Input.IInputRoot)) {
						e.Handled = true;
						ExitKeyTipMode(true);
					} else {
						ExitKeyTipMode(false);
					}
					break;
				}
				case global::Avalonia.Input.Key.Escape:
				{
					e.Handled = true;
					NavigateToPreviousScope();
					break;
				}
			}
		}
	}
	/// <summary>
	/// Tunnel key-up handler. In Modifier mode, releasing the same Alt key re-enters on the top
	/// scope's owner with isFromShortcut false. That clears the modifier and switches to
	/// Navigation.
	/// </summary>
	private void OnPreviewKeyUp(object? sender, global::Avalonia.Input.KeyEventArgs e) {
		if (Mode == KeyTipMode.None) {
			return;
		}
		KeyTipModeShortcuts shortcut = GetKeyTipModeShortcut(e);
		if (Mode == KeyTipMode.Modifier && activeModifierShortcut == shortcut) {
			KeyTipService.KeyTipScope? scope = scopeStack.Any() ? scopeStack.Peek() : null;
			if (scope == null) {
				ExitKeyTipMode(true);
			} else {
				e.Handled = true;
				EnterKeyTipMode(scope.ScopeOwner, activeModifierShortcut, false, true);
			}
			return;
		}
		// A key-up of a non-shortcut key never affects the mode.
		if (shortcut == KeyTipModeShortcuts.None) {
			return;
		}
		e.Handled = true;
		// The expected release (for example F10 after F10 started the mode) is swallowed once. Any
		// other shortcut release ends the mode.
		if (pendingKeyUpShortcut == shortcut) {
			pendingKeyUpShortcut = KeyTipModeShortcuts.None;
		} else {
			ExitKeyTipMode(true);
		}
	}
	/// <summary>
	/// A pointer press ends the mode without restoring focus. The press is not handled, so the
	/// click still reaches its target.
	/// </summary>
	private void OnPreviewPointerPressed(object? sender, global::Avalonia.Input.PointerPressedEventArgs e) {
		if (Mode != KeyTipMode.None) {
			ExitKeyTipMode(false);
		}
	}
	/// <summary>
	/// The wheel ends Modifier mode. In Navigation mode it is marked handled and the tips stay.
	/// </summary>
	private void OnPreviewPointerWheelChanged(object? sender, global::Avalonia.Input.PointerWheelEventArgs e) {
		switch (Mode) {
			case KeyTipMode.Modifier:
			{
				ExitKeyTipMode(true);
				break;
			}
			case KeyTipMode.Navigation:
			{
				e.Handled = true;
				break;
			}
		}
	}
	/// <summary>
	/// Core matching step, and the target of the synthetic input from OnPreviewKeyDown. Empty text
	/// or text containing whitespace is ignored.
	/// </summary>
	private void OnPreviewTextInput(object? sender, global::Avalonia.Input.TextInputEventArgs e) {
		string? text = e.Text;
		using IDisposable? scope = logger?.BeginScope();
		if (string.IsNullOrEmpty(text) || text.Any(char.IsWhiteSpace)) {
			return;
		}
		// The first character typed in Modifier mode switches to Navigation without deferral. The
		// tips then exist before this same character is matched.
		if (Mode == KeyTipMode.Modifier) {
			KeyTipService.KeyTipScope? currentScope = scopeStack.Any() ? scopeStack.Peek() : null;
			if (currentScope != null) {
				EnterKeyTipMode(currentScope.ScopeOwner, activeModifierShortcut, false, false);
			}
		}
		if (Mode != KeyTipMode.Navigation) {
			return;
		}
		e.Handled = true;
		// Example: typedText "H" plus "1" gives "H1". With items "H1" and "H2" the first match is
		// exact and is invoked, while plain "H" would only filter.
		string newTypedText = (typedText + text).ToUpperInvariant();
		IList<KeyTipService.KeyTipItem>? matches = this.GetMatchingKeyTipItems(newTypedText);
		if (matches != null && matches.Any()) {
			KeyTipService.KeyTipItem firstMatch = matches.First();
			if (firstMatch.FullKeyTipText == newTypedText) {
				InvokeKeyTipItem(firstMatch);
			} else {
				UpdateTypedText(newTypedText);
			}
			return;
		}
		// When no item in the current scope matches, nested scopes are searched. On an exact
		// nested match the parent is invoked first, and the nested item is invoked after the
		// dispatcher has run the pushed scope's work. A partial nested match changes nothing, and
		// no match at all shows alert feedback.
		bool? result = FindNestedKeyTipItem(newTypedText, out KeyTipService.KeyTipItem? parentKeyTipItem, out KeyTipService.KeyTipItem? matchingKeyTipItem);
		if (result == true) {
			if (parentKeyTipItem != null && matchingKeyTipItem != null && InvokeKeyTipItem(parentKeyTipItem)) {
				global::Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() => InvokeKeyTipItem(matchingKeyTipItem));
			}
		} else if (result == false) {
			ShowAlertFeedbackOnKeyTips();
		}
	}
	/// <summary>
	/// Resets typed text and shown items. If the owner is already stacked, scopes are popped down
	/// to and including its scope; those scopes are dropped without OnPopped. Tips are shown only
	/// in Navigation mode.
	/// </summary>
	private void PushScope(KeyTipService.KeyTipScope scope, bool deferDisplay) {
		using IDisposable? logScope = logger?.BeginScope();
		typedText = string.Empty;
		ClearKeyTipItems();
		while (IsScopeOwnerInStack(scope.ScopeOwner)) {
			if (scopeStack.Pop().ScopeOwner == scope.ScopeOwner) {
				break;
			}
		}
		scopeStack.Push(scope);
		if (Mode == KeyTipMode.Navigation) {
			ShowKeyTips(scope, deferDisplay);
		}
	}
	/// <summary>
	/// Re-runs coercion, for example after the label that feeds generated key tip text has changed.
	/// </summary>
	internal static void RequestCoerceKeyTipTextPropertyValue(global::Avalonia.AvaloniaObject obj) {
		obj.CoerceValue(global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipService.KeyTipTextProperty);
	}
	/// <summary>
	/// Deferred display queues UpdateKeyTips on the UI dispatcher instead of running it inside the
	/// current input handler.
	/// </summary>
	private void ShowKeyTips(KeyTipService.KeyTipScope scope, bool deferDisplay) {
		using IDisposable? logScope = logger?.BeginScope();
		if (!deferDisplay) {
			UpdateKeyTips(scope);
		} else {
			global::Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() => UpdateKeyTips(scope));
		}
	}
	/// <summary>
	/// The guard drops a queued update when the mode has ended or another scope is on top by the
	/// time it runs.
	/// </summary>
	private void UpdateKeyTips(KeyTipService.KeyTipScope scope) {
		using IDisposable? logScope = logger?.BeginScope();
		if (Mode != KeyTipMode.Navigation || scopeStack.Count <= 0 || scopeStack.Peek() != scope) {
			return;
		}
		var elements = new List<global::Avalonia.Input.InputElement>();
		foreach (global::Avalonia.Input.InputElement sourceElement in scope.KeyTipSourceElements) {
			CollectKeyTipElements(sourceElement, elements);
		}
		// Replaces the items with fresh ones. Adorners are created only when at least one item
		// exists.
		keyTipItems = KeyTipService.KeyTipItem.CreateKeyTipItems(elements);
		if (!keyTipItems.Any()) {
			return;
		}
		foreach (KeyTipService.KeyTipItem item in keyTipItems.Values) {
			item.CreateKeyTip();
		}
	}
	/// <summary>
	/// From F10: no modifier, F10 pending, Navigation. From Alt: the Alt key is stored as the
	/// modifier, giving Modifier mode with a scope that has no sources and no tips. Otherwise both
	/// fields are cleared, and the sources are gathered from the active root scopes whose top level
	/// is rootElement.
	/// </summary>
	private void EnterKeyTipMode(global::Avalonia.Visual rootElement, global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipModeShortcuts shortcut, bool isFromShortcut, bool deferDisplay) {
		using IDisposable? logScope = logger?.BeginScope();
		if (isFromShortcut) {
			bool isNonModifier = global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipService.IsNonModifierShortcut(shortcut);
			activeModifierShortcut = isNonModifier ? global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipModeShortcuts.None : shortcut;
			pendingKeyUpShortcut = isNonModifier ? shortcut : global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipModeShortcuts.None;
		} else {
			activeModifierShortcut = global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipModeShortcuts.None;
			pendingKeyUpShortcut = global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipModeShortcuts.None;
		}
		var keyTipScope = new KeyTipService.KeyTipScope(rootElement);
		if (activeModifierShortcut == global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipModeShortcuts.None) {
			RibbonApplicationButton? applicationButton = null;
			for (int index = 0; index < this.activeRootScopes.Count; index++) {
				if (!this.activeRootScopes[index].TryGetTarget(out global::Avalonia.Input.InputElement? element)) {
					// Decrementing after RemoveAt keeps the loop from skipping the entry that
					// shifted into this slot.
					this.activeRootScopes.RemoveAt(index--);
					continue;
				}
				if (global::Avalonia.Controls.TopLevel.GetTopLevel(element) != rootElement) {
					continue;
				}
				// When a ribbon's backstage is open and it has an application button, only that
				// ribbon becomes the root source. A second scope for the application button is
				// then pushed above it, so Escape returns to the ribbon.
				if (element is global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.Ribbon ribbon && ribbon.IsBackstageOpen) {
					applicationButton = ribbon.ApplicationButton;
					if (applicationButton != null) {
						keyTipScope.AddKeyTipSourceElement(ribbon, null);
						break;
					}
				}
			}
			if (applicationButton == null) {
				for (int index = 0; index < this.activeRootScopes.Count; index++) {
					if (!this.activeRootScopes[index].TryGetTarget(out global::Avalonia.Input.InputElement? element) || !element.IsVisible) {
						continue;
					}
					if (global::Avalonia.Controls.TopLevel.GetTopLevel(element) != rootElement) {
						continue;
					}
					// Each visible root scope can redirect its tips through KeyTipInvoked's
					// TargetScope. Without a redirect the element itself is the source.
					var args = new global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipInvokedEventArgs();
					element.RaiseEvent(args);
					keyTipScope.AddKeyTipSourceElement(args.TargetScope ?? element, args.PopScopeAction);
				}
			}
			// With no sources there is nothing to show, so the mode is left again.
			if (!keyTipScope.KeyTipSourceElements.Any()) {
				this.ExitKeyTipMode(true);
				return;
			}
			if (applicationButton != null) {
				this.PushScope(keyTipScope, deferDisplay);
				keyTipScope = new KeyTipService.KeyTipScope(applicationButton);
				var args = new global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipInvokedEventArgs();
				applicationButton.RaiseEvent(args);
				if (args.TargetScope != null) {
					keyTipScope.AddKeyTipSourceElement(args.TargetScope, args.PopScopeAction);
				}
			}
		}
		this.PushScope(keyTipScope, deferDisplay);
		// Only a Window is tracked. Other top levels yield null, which just clears tracking.
		this.SetTrackedWindow(global::Avalonia.Controls.TopLevel.GetTopLevel(rootElement) as global::Avalonia.Controls.Window);
	}
	/// <summary>
	/// Derived state: Modifier whenever a modifier is stored, even with an empty stack; otherwise
	/// Navigation exactly when the stack is non-empty.
	/// </summary>
	private KeyTipMode Mode {
		get {
			if (this.activeModifierShortcut != KeyTipModeShortcuts.None) {
				return KeyTipMode.Modifier;
			}
			if (!this.scopeStack.Any()) {
				return KeyTipMode.None;
			}
			return KeyTipMode.Navigation;
		}
	}
	/// <summary>
	/// Captures the mode and the bottom scope before resetting everything. Stack enumerates from
	/// the top, so LastOrDefault is the first scope pushed. Focus returns to the main focus scope
	/// only when leaving Navigation with focus inside that root scope's sources.
	/// </summary>
	private void ExitKeyTipMode(bool restoreFocus) {
		using IDisposable? logScope = logger?.BeginScope();
		KeyTipMode mode = this.Mode;
		KeyTipService.KeyTipScope? rootScope = this.scopeStack.LastOrDefault();
		this.SetTrackedWindow(null);
		this.activeModifierShortcut = global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipModeShortcuts.None;
		this.pendingKeyUpShortcut = global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipModeShortcuts.None;
		this.typedText = string.Empty;
		this.ClearKeyTipItems();
		this.scopeStack.Clear();
		if (restoreFocus && mode == KeyTipMode.Navigation && rootScope != null && rootScope.HasKeyboardFocusOutsideMainFocusScope) {
			BarsFocusManager.RestoreFocusToMainFocusScope();
		}
	}
	/// <summary>
	/// With verifySupport false, any object can be coerced. Only an empty value is replaced: the
	/// label goes through KeyTipTextGenerator, and a non-empty result is returned with true.
	/// </summary>
	internal static bool TryCoerceKeyTipTextPropertyValue(global::Avalonia.AvaloniaObject obj, string? value, bool verifySupport, out string? coercedValue) {
		if (verifySupport) {
			if (!(obj is global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.ISupportsCoerceKeyTipText)) {
				coercedValue = null;
				return false;
			}
		}
		if (!string.IsNullOrEmpty(value)) {
			coercedValue = null;
			return false;
		}
		string? label = global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.BarControlService.GetLabel(obj);
		string? keyTipText = global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.BarControlService.KeyTipTextGenerator.FromLabel(label);
		if (!string.IsNullOrEmpty(keyTipText)) {
			coercedValue = keyTipText;
			return true;
		} else {
			coercedValue = null;
			return false;
		}
	}
	/// <summary>
	/// Three results: true for an exact nested match, null for a partial one (outputs set even so),
	/// and false for none. Items are rebuilt from the top scope's sources, so items already
	/// filtered out still count, and only the first nested match is considered. Example: "H" opens
	/// a nested scope holding "B", so typing "B" at top level returns true.
	/// </summary>
	private bool? FindNestedKeyTipItem(string newTypedText, [NotNullWhen(true)] out KeyTipService.KeyTipItem? parentKeyTipItem, [NotNullWhen(true)] out KeyTipService.KeyTipItem? matchingKeyTipItem) {
		parentKeyTipItem = null;
		matchingKeyTipItem = null;
		if (this.scopeStack.Any()) {
			KeyTipService.KeyTipScope? scope = scopeStack.Peek();
			if (scope != null) {
				List<global::Avalonia.Input.InputElement> elements = new List<global::Avalonia.Input.InputElement>();
				foreach (global::Avalonia.Input.InputElement sourceElement in scope.KeyTipSourceElements) {
					CollectKeyTipElements(sourceElement, elements);
				}
				if (elements.Any()) {
					foreach (KeyTipService.KeyTipItem item in KeyTipService.KeyTipItem.CreateKeyTipItems(elements).Values) {
						if (item.Target is global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.IHasNestedKeyTipElements nestedElements) {
							global::Avalonia.Input.InputElement? nestedScope = nestedElements.GetNestedKeyTipScope();
							if (nestedScope != null) {
								List<global::Avalonia.Input.InputElement> nestedKeyTipElements = new List<global::Avalonia.Input.InputElement>();
								CollectKeyTipElements(nestedScope, nestedKeyTipElements);
								if (nestedKeyTipElements.Any()) {
									foreach (KeyTipService.KeyTipItem nestedItem in KeyTipService.KeyTipItem.CreateKeyTipItems(nestedKeyTipElements).Values) {
										if (nestedItem.IsMatch(newTypedText)) {
											parentKeyTipItem = item;
											matchingKeyTipItem = nestedItem;
											return nestedItem.FullKeyTipText == newTypedText ? true : default(bool?);
										}
									}
								}
							}
						}
					}
				}
			}
		}
		return false;
	}
	/// <summary>
	/// Adds one bubble key-down handler that starts the mode, plus tunnel handlers that act first
	/// while the mode runs. Removal builds new delegates from the same methods on this instance;
	/// they compare equal, so the handlers added before are found.
	/// </summary>
	internal void UpdateAttachedInputEvents(global::Avalonia.Controls.Control control, bool attach) {
		if (attach) {
			control.AddHandler(global::Avalonia.Input.InputElement.KeyDownEvent, new EventHandler<global::Avalonia.Input.KeyEventArgs>(this.OnKeyDown), global::Avalonia.Interactivity.RoutingStrategies.Bubble, false);
			control.AddHandler(global::Avalonia.Input.InputElement.KeyDownEvent, new EventHandler<global::Avalonia.Input.KeyEventArgs>(this.OnPreviewKeyDown), global::Avalonia.Interactivity.RoutingStrategies.Tunnel, false);
			control.AddHandler(global::Avalonia.Input.InputElement.KeyUpEvent, new EventHandler<global::Avalonia.Input.KeyEventArgs>(this.OnPreviewKeyUp), global::Avalonia.Interactivity.RoutingStrategies.Tunnel, false);
			control.AddHandler(global::Avalonia.Input.InputElement.PointerPressedEvent, new EventHandler<global::Avalonia.Input.PointerPressedEventArgs>(this.OnPreviewPointerPressed), global::Avalonia.Interactivity.RoutingStrategies.Tunnel, false);
			control.AddHandler(global::Avalonia.Input.InputElement.PointerWheelChangedEvent, new EventHandler<global::Avalonia.Input.PointerWheelEventArgs>(this.OnPreviewPointerWheelChanged), global::Avalonia.Interactivity.RoutingStrategies.Tunnel, false);
			control.AddHandler(global::Avalonia.Input.InputElement.TextInputEvent, new EventHandler<global::Avalonia.Input.TextInputEventArgs>(this.OnPreviewTextInput), global::Avalonia.Interactivity.RoutingStrategies.Tunnel, false);
		} else {
			control.RemoveHandler(global::Avalonia.Input.InputElement.KeyDownEvent, new EventHandler<global::Avalonia.Input.KeyEventArgs>(this.OnKeyDown));
			control.RemoveHandler(global::Avalonia.Input.InputElement.KeyDownEvent, new EventHandler<global::Avalonia.Input.KeyEventArgs>(this.OnPreviewKeyDown));
			control.RemoveHandler(global::Avalonia.Input.InputElement.KeyUpEvent, new EventHandler<global::Avalonia.Input.KeyEventArgs>(this.OnPreviewKeyUp));
			control.RemoveHandler(global::Avalonia.Input.InputElement.PointerPressedEvent, new EventHandler<global::Avalonia.Input.PointerPressedEventArgs>(this.OnPreviewPointerPressed));
			control.RemoveHandler(global::Avalonia.Input.InputElement.PointerWheelChangedEvent, new EventHandler<global::Avalonia.Input.PointerWheelEventArgs>(this.OnPreviewPointerWheelChanged));
			control.RemoveHandler(global::Avalonia.Input.InputElement.TextInputEvent, new EventHandler<global::Avalonia.Input.TextInputEventArgs>(this.OnPreviewTextInput));
		}
	}
	/// <summary>
	/// Collects the top levels of live active root scopes. It detaches handlers from attached top
	/// levels no longer in that set, keeps shared ones, and attaches handlers to the ones left
	/// over.
	/// </summary>
	private void UpdateAttachedTopLevels() {
		HashSet<global::Avalonia.Controls.TopLevel> topLevels = new HashSet<global::Avalonia.Controls.TopLevel>();
		for (int index = this.activeRootScopes.Count - 1; index >= 0; index--) {
			if (!this.activeRootScopes[index].TryGetTarget(out global::Avalonia.Input.InputElement? element)) {
				this.activeRootScopes.RemoveAt(index);
			} else {
				global::Avalonia.Controls.TopLevel? topLevel = global::Avalonia.Controls.TopLevel.GetTopLevel(element);
				if (topLevel != null) {
					topLevels.Add(topLevel);
				}
			}
		}
		for (int index = this.attachedTopLevels.Count - 1; index >= 0; index--) {
			if (!this.attachedTopLevels[index].TryGetTarget(out global::Avalonia.Controls.TopLevel? topLevel)) {
				this.attachedTopLevels.RemoveAt(index);
			} else if (!topLevels.Contains(topLevel)) {
				this.attachedTopLevels.RemoveAt(index);
				this.UpdateAttachedInputEvents(topLevel, false);
			} else {
				topLevels.Remove(topLevel);
			}
		}
		foreach (global::Avalonia.Controls.TopLevel topLevel in topLevels) {
			this.attachedTopLevels.Add(new WeakReference<global::Avalonia.Controls.TopLevel>(topLevel));
			this.UpdateAttachedInputEvents(topLevel, true);
		}
	}
	/// <summary>
	/// Accepts null or empty, otherwise one to three characters that are each a letter or digit.
	/// For example "FA1" passes, while "F-" and "ABCD" fail.
	/// </summary>
	internal static bool ValidateKeyTipTextPropertyValue(string? value) {
		if (string.IsNullOrEmpty(value)) {
			return true;
		}
		if (value.Length > 3) {
			return false;
		}
		string text = value;
		for (int index = 0; index < text.Length; index++) {
			if (!char.IsLetterOrDigit(text[index])) {
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// Checked only when a shortcut is pressed. A change does not affect a mode already running.
	/// </summary>
	public static global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipModeShortcuts AllowedKeyTipModeShortcuts {
		get {
			return allowedKeyTipModeShortcuts;
		}
		set {
			allowedKeyTipModeShortcuts = value;
		}
	}
	public static bool GetIsKeyTipBoundary(global::Avalonia.AvaloniaObject obj) {
		return obj.GetValue<bool>(global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipService.IsKeyTipBoundaryProperty);
	}
	public static void SetIsKeyTipBoundary(global::Avalonia.AvaloniaObject obj, bool value) {
		obj.SetValue<bool>(global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipService.IsKeyTipBoundaryProperty, value);
	}
	public static bool GetIsRootKeyTipScope(global::Avalonia.AvaloniaObject obj) {
		return obj.GetValue<bool>(global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipService.IsRootKeyTipScopeProperty);
	}
	public static void SetIsRootKeyTipScope(global::Avalonia.AvaloniaObject obj, bool value) {
		obj.SetValue<bool>(global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipService.IsRootKeyTipScopeProperty, value);
	}
	/// <summary>
	/// Direct and Bubble routing, so handlers on the invoked element and on its ancestors both run.
	/// </summary>
	public static void AddKeyTipInvokedHandler(global::Avalonia.Interactivity.Interactive obj, EventHandler<global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipInvokedEventArgs> handler) {
		obj.AddHandler<global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipInvokedEventArgs>(global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipService.KeyTipInvokedEvent, handler, global::Avalonia.Interactivity.RoutingStrategies.Direct | global::Avalonia.Interactivity.RoutingStrategies.Bubble, false);
	}
	public static void RemoveKeyTipInvokedHandler(global::Avalonia.Interactivity.Interactive obj, EventHandler<global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipInvokedEventArgs> handler) {
		obj.RemoveHandler<global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipInvokedEventArgs>(global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipService.KeyTipInvokedEvent, handler);
	}
	public static void AddKeyTipOpeningHandler(global::Avalonia.Interactivity.Interactive obj, EventHandler<global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipOpeningEventArgs> handler) {
		obj.AddHandler<global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipOpeningEventArgs>(global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipService.KeyTipOpeningEvent, handler, global::Avalonia.Interactivity.RoutingStrategies.Direct | global::Avalonia.Interactivity.RoutingStrategies.Bubble, false);
	}
	public static void RemoveKeyTipOpeningHandler(global::Avalonia.Interactivity.Interactive obj, EventHandler<global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipOpeningEventArgs> handler) {
		obj.RemoveHandler<global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipOpeningEventArgs>(global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipService.KeyTipOpeningEvent, handler);
	}
	public static string? GetKeyTipText(global::Avalonia.AvaloniaObject obj) {
		return obj.GetValue<string?>(global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipService.KeyTipTextProperty);
	}
	public static void SetKeyTipText(global::Avalonia.AvaloniaObject obj, string? value) {
		obj.SetValue<string?>(global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipService.KeyTipTextProperty, value);
	}
	/// <summary>
	/// Active means marked as a root scope and attached to the visual tree. This is only recomputed
	/// when IsRootKeyTipScope changes or when this method is called.
	/// </summary>
	public static void UpdateIsActiveRootKeyTipScope(global::Avalonia.Controls.Control control) {
		bool isActive = ((!global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipService.GetIsRootKeyTipScope(control)) ? false : global::Avalonia.VisualTree.VisualExtensions.IsAttachedToVisualTree(control));
		global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipService.SetIsActiveRootKeyTipScope(control, isActive);
	}
	public KeyTipService() {
	}

	/// <summary>
	/// One target element and its key tip text. Elements sharing a text are chained through Next
	/// and numbered 1 to 9. While shown, the item owns an adorner canvas and its KeyTip control.
	/// </summary>
	private class KeyTipItem {

		private global::Avalonia.Controls.Control? adorner;
		private int index;
		private global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTip? keyTip;
		private string? keyTipText;
		private KeyTipService.KeyTipItem? next;
		private global::Avalonia.Input.InputElement target = null!;
		public KeyTipItem(global::Avalonia.Input.InputElement targetElement, string? keyTipText) {
			Target = targetElement ?? throw new ArgumentNullException("targetElement");
			KeyTipText = keyTipText;
		}
		/// <summary>
		/// Text outside a quick access toolbar is trimmed and upper-cased. The customize and
		/// overflow buttons supply their own text. Other toolbar items are numbered in visit order
		/// through quickAccessIndex: indexes 0 to 8 give prefix "1" to "9", indexes 9 to 17 give
		/// "01" to "09", and indexes 18 to 43 give "0A" to "0Z".
		/// </summary>
		private static string? ResolveKeyTipText(global::Avalonia.Input.InputElement element, ref int quickAccessIndex) {
			if (!BarControlService.GetIsInRibbonQuickAccessToolBar(element)) {
				string? text = global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipService.GetKeyTipText(element);
				return text?.Trim().ToUpperInvariant();
			}
			if (element is global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonQuickAccessToolBarCustomizeButton customizeButton) {
				return customizeButton.KeyTipText;
			}
			if (element is global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives.RibbonQuickAccessToolBarOverflowButton overflowButton) {
				return overflowButton.KeyTipText;
			}
			if (quickAccessIndex < 0) {
				return null;
			}
			global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.Ribbon? ribbon = BarControlService.GetRootBarControl(element) as global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.Ribbon;
			string? prefix = ribbon == null
				? null
				: ribbon.QuickAccessToolBar?.KeyTipTextPrefix;
			if (quickAccessIndex < 9) {
				quickAccessIndex++;
				return prefix + quickAccessIndex.ToString("D");
			}
			if (quickAccessIndex < 18) {
				quickAccessIndex++;
				// Example: quickAccessIndex 9 becomes 10, and 10 - 9 = 1 gives prefix + "01".
				return $"{prefix}0{quickAccessIndex - 9:D}";
			}
			if (quickAccessIndex >= 44) {
				return null;
			}
			// Example: index 18 gives 65 + 0, which is 'A', for prefix + "0A". Index 43 gives
			// "0Z", and from 44 on null is returned.
			return $"{prefix}0{(char)(65 + (quickAccessIndex++ - 18))}";
		}
		/// <summary>
		/// Measures the tip at unlimited size, then places it against the target's size according
		/// to the opening arguments. Example: a 40-wide target and a 16-wide tip centred on centre
		/// give x = 20 - 8 = 12.
		/// </summary>
		public void UpdatePosition(global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipOpeningEventArgs args) {
			global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTip? keyTipControl = KeyTipControl;
			if (keyTipControl == null || Target == null) {
				return;
			}
			keyTipControl.Measure(new global::Avalonia.Size(double.PositiveInfinity, double.PositiveInfinity));
			global::Avalonia.Size targetSize = Target.Bounds.Size;
			global::Avalonia.Size keyTipSize = keyTipControl.DesiredSize;
			double x, y;
			switch (args.HorizontalAlignment) {
				case global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipHorizontalAlignment.KeyTipLeftAtTargetRight: x = targetSize.Width; break;
				case global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipHorizontalAlignment.KeyTipCenterAtTargetRight: x = targetSize.Width - keyTipSize.Width / 2; break;
				case global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipHorizontalAlignment.KeyTipCenterAtTargetLeft: x = 0 - keyTipSize.Width / 2; break;
				case global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipHorizontalAlignment.KeyTipRightAtTargetRight: x = targetSize.Width - keyTipSize.Width; break;
				case global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipHorizontalAlignment.KeyTipLeftAtTargetLeft: x = 0; break;
				case global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipHorizontalAlignment.KeyTipLeftAtTargetCenter: x = targetSize.Width / 2; break;
				case global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipHorizontalAlignment.KeyTipCenterAtTargetCenter: x = targetSize.Width / 2 - keyTipSize.Width / 2; break;
				case global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipHorizontalAlignment.KeyTipRightAtTargetCenter: x = targetSize.Width / 2 - keyTipSize.Width; break;
				case global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipHorizontalAlignment.KeyTipRightAtTargetLeft: x = 0 - keyTipSize.Width; break;
				default: x = targetSize.Width / 2 - keyTipSize.Width / 2; break;
			}
			switch (args.VerticalAlignment) {
				case global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipVerticalAlignment.KeyTipBottomAtTargetBottom: y = targetSize.Height - keyTipSize.Height; break;
				case global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipVerticalAlignment.KeyTipCenterAtTargetBottom: y = targetSize.Height - keyTipSize.Height / 2; break;
				case global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipVerticalAlignment.KeyTipTopAtTargetBottom: y = targetSize.Height; break;
				case global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipVerticalAlignment.KeyTipBottomAtTargetCenter: y = targetSize.Height / 2 - keyTipSize.Height; break;
				case global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipVerticalAlignment.KeyTipCenterAtTargetCenter: y = targetSize.Height / 2 - keyTipSize.Height / 2; break;
				case global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipVerticalAlignment.KeyTipTopAtTargetCenter: y = targetSize.Height / 2; break;
				case global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipVerticalAlignment.KeyTipTopAtTargetTop: y = 0; break;
				case global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipVerticalAlignment.KeyTipCenterAtTargetTop: y = 0 - keyTipSize.Height / 2; break;
				case global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipVerticalAlignment.KeyTipBottomAtTargetTop: y = 0 - keyTipSize.Height; break;
				default: y = targetSize.Height / 2 - keyTipSize.Height / 2; break;
			}
			// Offsets are added before rounding away from zero, so 12.5 becomes 13 and -2.5
			// becomes -3.
			var transform = new global::Avalonia.Media.TranslateTransform(Math.Round(x + args.HorizontalOffset, MidpointRounding.AwayFromZero), Math.Round(y + args.VerticalOffset, MidpointRounding.AwayFromZero));
			keyTipControl.RenderTransform = transform;
		}
		/// <summary>
		/// The Canvas added to the adorner layer, or null when no tip is shown.
		/// </summary>
		public global::Avalonia.Controls.Control? Adorner {
			get {
				return adorner;
			}
			private set {
				adorner = value;
			}
		}
		/// <summary>
		/// The first element with a given text keeps the bare text. When a duplicate arrives, the
		/// chain is renumbered from 1 and the new item appended. Three "B" elements give B1, B2 and
		/// B3. A tenth duplicate is dropped because itemIndex would be 10.
		/// </summary>
		public static IDictionary<string, KeyTipService.KeyTipItem> CreateKeyTipItems(IList<global::Avalonia.Input.InputElement> elements) {
			Dictionary<string, KeyTipService.KeyTipItem> itemsByText = new Dictionary<string, KeyTipService.KeyTipItem>();
			if (elements.Count > 0) {
				// One counter serves every element of the call, so quick access numbering runs
				// across the whole collected list.
				int quickAccessIndex = 0;
				foreach (global::Avalonia.Input.InputElement element in elements) {
					string? text = ResolveKeyTipText(element, ref quickAccessIndex);
					if (!string.IsNullOrEmpty(text)) {
						if (itemsByText.TryGetValue(text, out KeyTipService.KeyTipItem? item)) {
							int itemIndex = 1;
							item.Index = itemIndex++;
							while (item.Next != null) {
								item = item.Next;
								item.Index = itemIndex++;
							}
							if (itemIndex <= 9) {
								var newItem = new KeyTipService.KeyTipItem(element, text);
								newItem.Index = itemIndex;
								item.Next = newItem;
							}
						} else {
							itemsByText[text] = new KeyTipService.KeyTipItem(element, text);
						}
					}
				}
			}
			var result = new Dictionary<string, KeyTipService.KeyTipItem>(itemsByText.Count);
			foreach (KeyTipService.KeyTipItem firstItem in itemsByText.Values) {
				for (KeyTipService.KeyTipItem? item = firstItem; item != null; item = item.Next) {
					// If a numbered text equals another element's own text, the item written later
					// replaces the earlier one.
					result[item.FullKeyTipText] = item;
				}
			}
			return result;
		}
		public int Index {
			get {
				return index;
			}
			private set {
				index = value;
			}
		}
		/// <summary>
		/// Acts only when both the canvas and the KeyTip exist. It detaches the canvas from its
		/// adorner layer and clears the attached values, so the item can be shown again.
		/// </summary>
		public void RemoveKeyTip() {
			global::Avalonia.Controls.Control? currentAdorner = Adorner;
			if (currentAdorner == null || KeyTipControl == null) {
				return;
			}
			if (currentAdorner.Parent is global::Avalonia.Controls.Primitives.AdornerLayer adornerLayer) {
				adornerLayer.Children.Remove(currentAdorner);
			}
			currentAdorner.ClearValue(global::Avalonia.Controls.Primitives.AdornerLayer.AdornedElementProperty);
			currentAdorner.ClearValue(global::Avalonia.Controls.Primitives.AdornerLayer.IsClipEnabledProperty);
			Adorner = null;
			KeyTipControl = null;
		}
		public global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTip? KeyTipControl {
			get {
				return keyTip;
			}
			private set {
				keyTip = value;
			}
		}
		public string? KeyTipText {
			get {
				return keyTipText;
			}
			set {
				keyTipText = value;
			}
		}
		/// <summary>
		/// Index 0 means the text is unique. For example, "B" with Index 2 gives "B2".
		/// </summary>
		public string FullKeyTipText {
			get {
				return KeyTipText + (Index > 0 ? Index.ToString() : null);
			}
		}
		public KeyTipService.KeyTipItem? Next {
			get {
				return next;
			}
			set {
				next = value;
			}
		}
		/// <summary>
		/// Raises KeyTipOpening on the target, where handlers can hide the tip or change the
		/// placement target, alignment and offsets. Without an adorner layer nothing is shown and
		/// KeyTipControl stays null. The tip is re-placed whenever the canvas resizes.
		/// </summary>
		public void CreateKeyTip() {
			var args = new global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTipOpeningEventArgs() {
				PlacementTarget = Target,
			};
			Target.RaiseEvent(args);
			if (!args.IsVisible) {
				return;
			}
			global::Avalonia.Input.InputElement placementTarget = args.PlacementTarget ?? Target;
			if (global::Avalonia.Controls.Primitives.AdornerLayer.GetAdornerLayer(placementTarget) is global::Avalonia.Controls.Primitives.AdornerLayer adornerLayer) {
				KeyTipControl = new global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.KeyTip() {
					HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Left,
					IsEnabled = Target.IsEffectivelyEnabled,
					Text = FullKeyTipText,
					VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Top,
				};
				var canvas = new global::Avalonia.Controls.Canvas();
				canvas.Children.Add(KeyTipControl);
				canvas.SetValue(global::Avalonia.Controls.Primitives.AdornerLayer.AdornedElementProperty, placementTarget);
				canvas.SetValue(global::Avalonia.Controls.Primitives.AdornerLayer.IsClipEnabledProperty, false);
				adornerLayer.Children.Add(canvas);
				Adorner = canvas;
				UpdatePosition(args);
				canvas.SizeChanged += (sender, e) => UpdatePosition(args);
			}
		}
		/// <summary>
		/// Case-insensitive prefix test. An empty prefix matches every item.
		/// </summary>
		public bool IsMatch(string prefix) {
			return this.FullKeyTipText.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase);
		}
		public global::Avalonia.Input.InputElement Target {
			get {
				return target;
			}
			private set {
				target = value;
			}
		}
		public override string ToString() {
			return $"{GetType().Name}[TargetElement='{Target}']";
		}
	}

	/// <summary>
	/// One level of key tip navigation: its owner, the elements whose descendants get tips,
	/// optional pop actions, and the focus captured when it was created.
	/// </summary>
	private class KeyTipScope {
		private List<global::Avalonia.Input.InputElement>? keyTipSourceElements;
		private List<Action>? popScopeActions;
		private global::Avalonia.Input.IInputElement? focusedElement;
		private global::Avalonia.Visual scopeOwner = null!;
		/// <summary>
		/// Records the element focused at creation, so a pop can return focus to it.
		/// </summary>
		public KeyTipScope(global::Avalonia.Visual scopeOwnerObject) {
			ScopeOwner = scopeOwnerObject ?? throw new ArgumentNullException("scopeOwnerObject");
			FocusedElement = global::Avalonia.Controls.TopLevel.GetTopLevel(scopeOwnerObject)?.FocusManager?.GetFocusedElement();
		}
		/// <summary>
		/// Adds a source element. A null popScopeAction adds the element without any pop action.
		/// </summary>
		public void AddKeyTipSourceElement(global::Avalonia.Input.InputElement keyTipSourceElement, Action? popScopeAction) {
			if (keyTipSourceElement == null) {
				throw new ArgumentNullException("keyTipSourceElement");
			}
			if (keyTipSourceElements == null) {
				keyTipSourceElements = new List<global::Avalonia.Input.InputElement>();
			}
			keyTipSourceElements.Add(keyTipSourceElement);
			if (popScopeAction != null) {
				if (popScopeActions == null) {
					popScopeActions = new List<Action>();
				}
				popScopeActions.Add(popScopeAction);
			}
		}
		/// <summary>
		/// Pop actions, when present, replace the focus restore entirely.
		/// </summary>
		public void OnPopped() {
			if (popScopeActions?.Any() == true) {
				foreach (Action action in popScopeActions) {
					action();
				}
				return;
			}
			FocusedElement?.Focus();
		}
		/// <summary>
		/// True when focus sits inside a source element outside the main focus scope, or inside a
		/// ribbon source's external quick access toolbar host.
		/// </summary>
		public bool HasKeyboardFocusOutsideMainFocusScope {
			get {
				foreach (global::Avalonia.Input.InputElement element in KeyTipSourceElements) {
					if (element.IsKeyboardFocusWithin && !BarsFocusManager.IsInMainFocusScope(element)) {
						return true;
					}
					if (element is global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.Ribbon ribbon
						&& (ribbon.ExternalQuickAccessToolBarHost?.IsKeyboardFocusWithin ?? false)) {
						return true;
					}
				}
				return false;
			}
		}
		/// <summary>
		/// Yields nothing when no source was added.
		/// </summary>
		public IEnumerable<global::Avalonia.Input.InputElement> KeyTipSourceElements {
			get {
				if (keyTipSourceElements != null) {
					foreach (global::Avalonia.Input.InputElement element in keyTipSourceElements) {
						yield return element;
					}
				}
			}
		}
		public global::Avalonia.Input.IInputElement? FocusedElement {
			get {
				return focusedElement;
			}
			private set {
				focusedElement = value;
			}
		}
		public global::Avalonia.Visual ScopeOwner {
			get {
				return scopeOwner;
			}
			private set {
				scopeOwner = value;
			}
		}
		public override string ToString() {
			return $"{GetType().Name}[ScopeOwnerObject='{ScopeOwner}']";
		}
	}
}
