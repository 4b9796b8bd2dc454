using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Threading;
using QuaneniaSoftware.Internal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking {
	/// <summary>
	/// Represents a docking site where dock windows can be placed.
	/// </summary>
	public partial class DockSite : TemplatedControl, IDockTarget, IDockSiteCore {

		#region Events

		#region FloatingWindowOpening Event

		/// <summary>
		/// Occurs when a floating window is opening.
		/// </summary>
		public event EventHandler<FloatingWindowOpeningEventArgs> FloatingWindowOpening {
			add { base.AddHandler<FloatingWindowOpeningEventArgs>(FloatingWindowOpeningEvent, value); }
			remove { base.RemoveHandler<FloatingWindowOpeningEventArgs>(FloatingWindowOpeningEvent, value); }
		}

		/// <summary>
		/// Raises FloatingWindowOpening with arguments built by the caller. The caller keeps its
		/// reference to e, so it can read back anything handlers set on it after this returns.
		/// </summary>
		internal void RaiseFloatingWindowOpening(FloatingWindowOpeningEventArgs e) {
			// Source is filled in only when the caller left it unset, so a caller can name a
			// different origin for the event.
			if (e.Source == null)
				e.Source = this;

			// RoutedEvent is likewise defaulted only when null. Arguments that already carry
			// another routed event are raised as that event instead.
			if (e.RoutedEvent == null)
				e.RoutedEvent = FloatingWindowOpeningEvent;

			// The virtual hook runs before any routed handler. A derived class therefore sees, and
			// can change, the arguments first.
			OnFloatingWindowOpening(e);
			base.RaiseEvent(e);
		}

		/// <summary>
		/// Raises the <see cref="FloatingWindowOpening"/> event.
		/// </summary>
		/// <remarks>
		/// In a derived class, implement this method to perform actions when the virtual
		/// <see cref="FloatingWindowOpening"/> event is raised.
		/// </remarks>
		/// <param name="e">A <see cref="FloatingWindowOpeningEventArgs"/> that contains the event data.</param>
		protected virtual void OnFloatingWindowOpening(FloatingWindowOpeningEventArgs e) { }

		#endregion

		#region MdiKindChanged Event

		/// <summary>
		/// Occurs when the <see cref="MdiKind"/> property has changed.
		/// </summary>
		public event EventHandler<RoutedEventArgs> MdiKindChanged {
			// Handlers are stored by the routed event system under MdiKindChangedEvent, not in a
			// delegate field on this class.
			add { base.AddHandler<RoutedEventArgs>(MdiKindChangedEvent, value); }
			remove { base.RemoveHandler<RoutedEventArgs>(MdiKindChangedEvent, value); }
		}

		/// <summary>
		/// Builds fresh arguments each time, so no state carries over from an earlier raise.
		/// </summary>
		internal void RaiseMdiKindChanged() {
			var e = new RoutedEventArgs();
			if (e.Source == null)
				e.Source = this;

			if (e.RoutedEvent == null)
				e.RoutedEvent = MdiKindChangedEvent;

			OnMdiKindChanged(e);
			base.RaiseEvent(e);
		}

		/// <summary>
		/// Raises the <see cref="MdiKindChanged"/> event.
		/// </summary>
		/// <remarks>
		/// In a derived class, implement this method to perform actions when the virtual
		/// <see cref="MdiKindChanged"/> event is raised.
		/// </remarks>
		/// <param name="e">A <see cref="RoutedEventArgs"/> that contains the event data.</param>
		protected virtual void OnMdiKindChanged(RoutedEventArgs e) { }

		#endregion

		#region MenuOpening Event

		/// <summary>
		/// Occurs when the shortcut menu is opening.
		/// </summary>
		public event EventHandler<DockingMenuEventArgs> MenuOpening {
			add { base.AddHandler<DockingMenuEventArgs>(MenuOpeningEvent, value); }
			remove { base.RemoveHandler<DockingMenuEventArgs>(MenuOpeningEvent, value); }
		}

		internal void RaiseMenuOpening(DockingMenuEventArgs e) {
			if (e.Source == null)
				e.Source = this;

			if (e.RoutedEvent == null)
				e.RoutedEvent = MenuOpeningEvent;

			OnMenuOpening(e);
			base.RaiseEvent(e);
		}

		/// <summary>
		/// Raises the <see cref="MenuOpening"/> event.
		/// </summary>
		/// <remarks>
		/// In a derived class, implement this method to perform actions when the virtual
		/// <see cref="MenuOpening"/> event is raised.
		/// </remarks>
		/// <param name="e">A <see cref="DockingMenuEventArgs"/> that contains the event data.</param>
		protected virtual void OnMenuOpening(DockingMenuEventArgs e) { }

		#endregion

		#region NewWindowRequested Event

		/// <summary>
		/// Occurs when a new <see cref="DockSite"/> window is being requested.
		/// </summary>
		public event EventHandler<RoutedEventArgs> NewWindowRequested {
			add { base.AddHandler<RoutedEventArgs>(NewWindowRequestedEvent, value); }
			remove { base.RemoveHandler<RoutedEventArgs>(NewWindowRequestedEvent, value); }
		}

		internal void RaiseNewWindowRequested() {
			var e = new RoutedEventArgs();
			if (e.Source == null)
				e.Source = this;

			if (e.RoutedEvent == null)
				e.RoutedEvent = NewWindowRequestedEvent;

			OnNewWindowRequested(e);
			base.RaiseEvent(e);
		}

		/// <summary>
		/// Raises the <see cref="NewWindowRequested"/> event.
		/// </summary>
		/// <remarks>
		/// In a derived class, implement this method to perform actions when the virtual
		/// <see cref="NewWindowRequested"/> event is raised.
		/// </remarks>
		/// <param name="e">A <see cref="RoutedEventArgs"/> that contains the event data.</param>
		protected virtual void OnNewWindowRequested(RoutedEventArgs e) { }

		#endregion

		#region PrimaryDocumentChanged Event

		/// <summary>
		/// Occurs when the layout has changed.
		/// </summary>
		internal event EventHandler LayoutChanged {
			// LayoutChanged is a plain CLR event kept in windowsChangedHandler, not a routed
			// event. Adding swaps in a new combined delegate with CompareExchange instead of
			// taking a lock.
			add {
				EventHandler prev, curr = this.windowsChangedHandler;
				do {
					prev = curr;
					// If another thread replaced the field between the read and the exchange,
					// CompareExchange returns that newer value. The loop then retries against it,
					// so neither subscription is lost.
					curr = Interlocked.CompareExchange(ref this.windowsChangedHandler, (EventHandler)Delegate.Combine(prev, value), prev);
				} while (curr != prev);
			}
			remove {
				EventHandler prev, curr = this.windowsChangedHandler;
				do {
					prev = curr;
					// Same retry loop as add. Removing a handler that was never added leaves the
					// delegate unchanged and ends after one pass.
					curr = Interlocked.CompareExchange(ref this.windowsChangedHandler, (EventHandler)Delegate.Remove(prev, value), prev);
				} while (curr != prev);
			}
		}

		private void RaiseLayoutChanged() {
			// Copied to a local first, so a concurrent remove that empties the field cannot make
			// the invoke below run on null.
			var handler = this.windowsChangedHandler;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		/// <summary>
		/// Occurs when a window has been activated.
		/// </summary>
		public event EventHandler<DockingWindowEventArgs> WindowActivated {
			add { base.AddHandler<DockingWindowEventArgs>(WindowActivatedEvent, value); }
			remove { base.RemoveHandler<DockingWindowEventArgs>(WindowActivatedEvent, value); }
		}

		/// <summary>
		/// Occurs when the <see cref="PrimaryDocument"/> value has changed.
		/// </summary>
		public event EventHandler<DockingWindowEventArgs> PrimaryDocumentChanged {
			add { base.AddHandler<DockingWindowEventArgs>(PrimaryDocumentChangedEvent, value); }
			remove { base.RemoveHandler<DockingWindowEventArgs>(PrimaryDocumentChangedEvent, value); }
		}

		/// <summary>
		/// These arguments are always created here, so Source and RoutedEvent are set outright
		/// rather than defaulted.
		/// </summary>
		private void RaisePrimaryDocumentChanged(DockingWindow window) {
			var e = new DockingWindowEventArgs() {
				RoutedEvent = PrimaryDocumentChangedEvent,
				Source = this,
				Window = window,
			};
			// Derived classes see the change before routed handlers, in the same order as the
			// other events.
			OnPrimaryDocumentChanged(e);
			base.RaiseEvent(e);
		}

		/// <summary>
		/// Raises the <see cref="PrimaryDocumentChanged"/> event.
		/// </summary>
		/// <remarks>
		/// In a derived class, implement this method to perform actions when the virtual
		/// <see cref="PrimaryDocumentChanged"/> event is raised.
		/// </remarks>
		/// <param name="e">A <see cref="DockingWindowEventArgs"/> that contains the event data.</param>
		protected virtual void OnPrimaryDocumentChanged(DockingWindowEventArgs e) { }

		#endregion

		#region WindowActivated Event

		private void RaiseWindowActivated(DockingWindow window) {
			var e = new DockingWindowEventArgs() {
				RoutedEvent = WindowActivatedEvent,
				Source = this,
				Window = window,
			};
			OnWindowActivated(e);
			base.RaiseEvent(e);
		}

		/// <summary>
		/// Raises the <see cref="WindowActivated"/> event.
		/// </summary>
		/// <remarks>
		/// In a derived class, implement this method to perform actions when the virtual
		/// <see cref="WindowActivated"/> event is raised.
		/// </remarks>
		/// <param name="e">A <see cref="DockingWindowEventArgs"/> that contains the event data.</param>
		protected virtual void OnWindowActivated(DockingWindowEventArgs e) { }

		#endregion

		#region WindowAutoHidePopupClosed Event

		/// <summary>
		/// Occurs when an auto hide popup has closed.
		/// </summary>
		public event EventHandler<DockingWindowEventArgs> WindowAutoHidePopupClosed {
			add { base.AddHandler<DockingWindowEventArgs>(WindowAutoHidePopupClosedEvent, value); }
			remove { base.RemoveHandler<DockingWindowEventArgs>(WindowAutoHidePopupClosedEvent, value); }
		}

		/// <summary>
		/// Called from outside this class, unlike the activation and registration events, which are
		/// raised only from within DockSite.
		/// </summary>
		internal void RaiseWindowAutoHidePopupClosed(DockingWindow window) {
			var e = new DockingWindowEventArgs() {
				RoutedEvent = WindowAutoHidePopupClosedEvent,
				Source = this,
				Window = window,
			};
			OnWindowAutoHidePopupClosed(e);
			base.RaiseEvent(e);
		}

		/// <summary>
		/// Raises the <see cref="WindowAutoHidePopupClosed"/> event.
		/// </summary>
		/// <remarks>
		/// In a derived class, implement this method to perform actions when the virtual
		/// <see cref="WindowAutoHidePopupClosed"/> event is raised.
		/// </remarks>
		/// <param name="e">A <see cref="DockingWindowEventArgs"/> that contains the event data.</param>
		protected virtual void OnWindowAutoHidePopupClosed(DockingWindowEventArgs e) { }

		#endregion

		#region WindowAutoHidePopupOpened Event

		/// <summary>
		/// Occurs when an auto hide popup is opening.
		/// </summary>
		public event EventHandler<DockingWindowEventArgs> WindowAutoHidePopupOpened {
			add { base.AddHandler<DockingWindowEventArgs>(WindowAutoHidePopupOpenedEvent, value); }
			remove { base.RemoveHandler<DockingWindowEventArgs>(WindowAutoHidePopupOpenedEvent, value); }
		}

		internal void RaiseWindowAutoHidePopupOpened(DockingWindow window) {
			var e = new DockingWindowEventArgs() {
				RoutedEvent = WindowAutoHidePopupOpenedEvent,
				Source = this,
				Window = window,
			};
			OnWindowAutoHidePopupOpened(e);
			base.RaiseEvent(e);
		}

		/// <summary>
		/// Raises the <see cref="WindowAutoHidePopupOpened"/> event.
		/// </summary>
		/// <remarks>
		/// In a derived class, implement this method to perform actions when the virtual
		/// <see cref="WindowAutoHidePopupOpened"/> event is raised.
		/// </remarks>
		/// <param name="e">A <see cref="DockingWindowEventArgs"/> that contains the event data.</param>
		protected virtual void OnWindowAutoHidePopupOpened(DockingWindowEventArgs e) { }

		#endregion

		#region WindowDeactivated Event

		/// <summary>
		/// Occurs when a window has been deactivated.
		/// </summary>
		public event EventHandler<DockingWindowEventArgs> WindowDeactivated {
			add { base.AddHandler<DockingWindowEventArgs>(WindowDeactivatedEvent, value); }
			remove { base.RemoveHandler<DockingWindowEventArgs>(WindowDeactivatedEvent, value); }
		}

		private void RaiseWindowDeactivated(DockingWindow window) {
			var e = new DockingWindowEventArgs() {
				RoutedEvent = WindowDeactivatedEvent,
				Source = this,
				Window = window,
			};
			OnWindowDeactivated(e);
			base.RaiseEvent(e);
		}

		/// <summary>
		/// Raises the <see cref="WindowDeactivated"/> event.
		/// </summary>
		/// <remarks>
		/// In a derived class, implement this method to perform actions when the virtual
		/// <see cref="WindowDeactivated"/> event is raised.
		/// </remarks>
		/// <param name="e">A <see cref="DockingWindowEventArgs"/> that contains the event data.</param>
		protected virtual void OnWindowDeactivated(DockingWindowEventArgs e) { }

		#endregion

		#region WindowDefaultLocationRequested Event

		/// <summary>
		/// Occurs when the default location for a window is being requested.
		/// </summary>
		public event EventHandler<DockingWindowDefaultLocationEventArgs> WindowDefaultLocationRequested {
			add { base.AddHandler<DockingWindowDefaultLocationEventArgs>(WindowDefaultLocationRequestedEvent, value); }
			remove { base.RemoveHandler<DockingWindowDefaultLocationEventArgs>(WindowDefaultLocationRequestedEvent, value); }
		}

		/// <summary>
		/// Handlers answer through e. The method returns nothing, so the caller reads the chosen
		/// location from its own reference to e after the raise.
		/// </summary>
		internal void RaiseWindowDefaultLocationRequested(DockingWindowDefaultLocationEventArgs e) {
			if (e.Source == null)
				e.Source = this;

			if (e.RoutedEvent == null)
				e.RoutedEvent = WindowDefaultLocationRequestedEvent;

			OnWindowDefaultLocationRequested(e);
			base.RaiseEvent(e);
		}

		/// <summary>
		/// Raises the <see cref="WindowDefaultLocationRequested"/> event.
		/// </summary>
		/// <remarks>
		/// In a derived class, implement this method to perform actions when the virtual
		/// <see cref="WindowDefaultLocationRequested"/> event is raised.
		/// </remarks>
		/// <param name="e">A <see cref="DockingWindowDefaultLocationEventArgs"/> that contains the event data.</param>
		protected virtual void OnWindowDefaultLocationRequested(DockingWindowDefaultLocationEventArgs e) { }

		#endregion

		#region WindowRegistered Event

		/// <summary>
		/// Occurs when a window has been registered.
		/// </summary>
		public event EventHandler<DockingWindowEventArgs> WindowRegistered {
			add { base.AddHandler<DockingWindowEventArgs>(WindowRegisteredEvent, value); }
			remove { base.RemoveHandler<DockingWindowEventArgs>(WindowRegisteredEvent, value); }
		}

		private void RaiseWindowRegistered(DockingWindow window) {
			var e = new DockingWindowEventArgs() {
				RoutedEvent = WindowRegisteredEvent,
				Source = this,
				Window = window,
			};
			OnWindowRegistered(e);
			base.RaiseEvent(e);
		}

		/// <summary>
		/// Raises the <see cref="WindowRegistered"/> event.
		/// </summary>
		/// <remarks>
		/// In a derived class, implement this method to perform actions when the virtual
		/// <see cref="WindowRegistered"/> event is raised.
		/// </remarks>
		/// <param name="e">A <see cref="DockingWindowEventArgs"/> that contains the event data.</param>
		protected virtual void OnWindowRegistered(DockingWindowEventArgs e) { }

		#endregion

		#region WindowsAutoHiding Event

		/// <summary>
		/// Occurs when one or more windows are auto hiding.
		/// </summary>
		public event EventHandler<DockingWindowsAutoHidingEventArgs> WindowsAutoHiding {
			add { base.AddHandler<DockingWindowsAutoHidingEventArgs>(WindowsAutoHidingEvent, value); }
			remove { base.RemoveHandler<DockingWindowsAutoHidingEventArgs>(WindowsAutoHidingEvent, value); }
		}

		/// <summary>
		/// Caller-built arguments, with Source and RoutedEvent defaulted only when unset, as for
		/// FloatingWindowOpening.
		/// </summary>
		internal void RaiseWindowsAutoHiding(DockingWindowsAutoHidingEventArgs e) {
			if (e.Source == null)
				e.Source = this;

			if (e.RoutedEvent == null)
				e.RoutedEvent = WindowsAutoHidingEvent;

			OnWindowsAutoHiding(e);
			base.RaiseEvent(e);
		}

		/// <summary>
		/// Raises the <see cref="WindowsAutoHiding"/> event.
		/// </summary>
		/// <remarks>
		/// In a derived class, implement this method to perform actions when the virtual
		/// <see cref="WindowsAutoHiding"/> event is raised.
		/// </remarks>
		/// <param name="e">A <see cref="DockingWindowsAutoHidingEventArgs"/> that contains the event data.</param>
		protected virtual void OnWindowsAutoHiding(DockingWindowsAutoHidingEventArgs e) { }

		#endregion

		#region WindowsClosed Event

		/// <summary>
		/// Occurs when one or more windows have been closed.
		/// </summary>
		public event EventHandler<DockingWindowsEventArgs> WindowsClosed {
			add { base.AddHandler<DockingWindowsEventArgs>(WindowsClosedEvent, value); }
			remove { base.RemoveHandler<DockingWindowsEventArgs>(WindowsClosedEvent, value); }
		}

		/// <summary>
		/// A null sequence raises nothing at all, not even the per-window notifications.
		/// </summary>
		internal void RaiseWindowsClosed(IEnumerable<DockingWindow> windows) {
			if (windows == null)
				return;

			// Each window reports its own IsOpen change before the site-level WindowsClosed event.
			// Handlers of the site event therefore find every window already notified.
			foreach (var window in windows)
				window.RaiseIsOpenChanged();

			// The same sequence is enumerated above and then handed to the event arguments. A
			// lazily built sequence may be evaluated again.
			var e = new DockingWindowsEventArgs(windows) {
				RoutedEvent = WindowsClosedEvent,
				Source = this,
			};
			OnWindowsClosed(e);
			base.RaiseEvent(e);
		}

		/// <summary>
		/// Raises the <see cref="WindowsClosed"/> event.
		/// </summary>
		/// <remarks>
		/// In a derived class, implement this method to perform actions when the virtual
		/// <see cref="WindowsClosed"/> event is raised.
		/// </remarks>
		/// <param name="e">A <see cref="DockingWindowsEventArgs"/> that contains the event data.</param>
		protected virtual void OnWindowsClosed(DockingWindowsEventArgs e) { }

		#endregion

		#region WindowsClosing Event

		/// <summary>
		/// Occurs when one or more windows are closing.
		/// </summary>
		public event EventHandler<DockingWindowsEventArgs> WindowsClosing {
			add { base.AddHandler<DockingWindowsEventArgs>(WindowsClosingEvent, value); }
			remove { base.RemoveHandler<DockingWindowsEventArgs>(WindowsClosingEvent, value); }
		}

		/// <summary>
		/// Returns true when a handler or the override set Cancel. A null sequence returns false,
		/// which a caller cannot tell apart from "not cancelled".
		/// </summary>
		internal bool RaiseWindowsClosing(IEnumerable<DockingWindow> windows) {
			if (windows == null)
				return false;

			var e = new DockingWindowsEventArgs(windows) {
				RoutedEvent = WindowsClosingEvent,
				Source = this,
			};
			OnWindowsClosing(e);
			base.RaiseEvent(e);
			// Read after all routed handlers have run. Any handler along the route can cancel, and
			// a later one can clear the flag again.
			return e.Cancel;
		}

		/// <summary>
		/// Raises the <see cref="WindowsClosing"/> event.
		/// </summary>
		/// <remarks>
		/// In a derived class, implement this method to perform actions when the virtual
		/// <see cref="WindowsClosing"/> event is raised.
		/// </remarks>
		/// <param name="e">A <see cref="DockingWindowsEventArgs"/> that contains the event data.</param>
		protected virtual void OnWindowsClosing(DockingWindowsEventArgs e) { }

		#endregion

		#region WindowsDockHostChanged Event

		/// <summary>
		/// Occurs when one or more windows have had their position changed.
		/// </summary>
		public event EventHandler<DockingWindowsEventArgs> WindowsDockHostChanged {
			add { base.AddHandler<DockingWindowsEventArgs>(WindowsDockHostChangedEvent, value); }
			remove { base.RemoveHandler<DockingWindowsEventArgs>(WindowsDockHostChangedEvent, value); }
		}

		internal void RaiseWindowsDockHostChanged(IEnumerable<DockingWindow> windows) {
			if (windows == null)
				return;

			var e = new DockingWindowsEventArgs(windows) {
				RoutedEvent = WindowsDockHostChangedEvent,
				Source = this,
			};
			OnWindowsDockHostChanged(e);
			base.RaiseEvent(e);
		}

		/// <summary>
		/// Raises the <see cref="WindowsDockHostChanged"/> event.
		/// </summary>
		/// <remarks>
		/// In a derived class, implement this method to perform actions when the virtual
		/// <see cref="WindowsDockHostChanged"/> event is raised.
		/// </remarks>
		/// <param name="e">A <see cref="DockingWindowsEventArgs"/> that contains the event data.</param>
		protected virtual void OnWindowsDockHostChanged(DockingWindowsEventArgs e) { }

		#endregion

		#region WindowsDragged Event

		/// <summary>
		/// Occurs when one or more windows have been dragged.
		/// </summary>
		public event EventHandler<DockingWindowsEventArgs> WindowsDragged {
			add { base.AddHandler<DockingWindowsEventArgs>(WindowsDraggedEvent, value); }
			remove { base.RemoveHandler<DockingWindowsEventArgs>(WindowsDraggedEvent, value); }
		}

		/// <summary>
		/// Same contract as WindowsClosing: null gives false, otherwise the final Cancel value is
		/// returned.
		/// </summary>
		internal bool RaiseWindowsDragged(IEnumerable<DockingWindow> windows) {
			if (windows == null)
				return false;

			var e = new DockingWindowsEventArgs(windows) {
				RoutedEvent = WindowsDraggedEvent,
				Source = this,
			};
			OnWindowsDragged(e);
			base.RaiseEvent(e);
			return e.Cancel;
		}

		/// <summary>
		/// Raises the <see cref="WindowsDragged"/> event.
		/// </summary>
		/// <remarks>
		/// In a derived class, implement this method to perform actions when the virtual
		/// <see cref="WindowsDragged"/> event is raised.
		/// </remarks>
		/// <param name="e">A <see cref="DockingWindowsEventArgs"/> that contains the event data.</param>
		protected virtual void OnWindowsDragged(DockingWindowsEventArgs e) { }

		#endregion

		#region WindowsDragging Event

		/// <summary>
		/// Occurs when one or more windows are being dragged.
		/// </summary>
		public event EventHandler<DockingWindowsEventArgs> WindowsDragging {
			add { base.AddHandler<DockingWindowsEventArgs>(WindowsDraggingEvent, value); }
			remove { base.RemoveHandler<DockingWindowsEventArgs>(WindowsDraggingEvent, value); }
		}

		/// <summary>
		/// Returns Cancel as set by the override and routed handlers.
		/// </summary>
		internal bool RaiseWindowsDragging(IEnumerable<DockingWindow> windows) {
			var e = new DockingWindowsEventArgs(windows) {
				RoutedEvent = WindowsDraggingEvent,
				Source = this,
			};
			OnWindowsDragging(e);
			base.RaiseEvent(e);
			return e.Cancel;
		}

		/// <summary>
		/// Raises the <see cref="WindowsDragging"/> event.
		/// </summary>
		/// <remarks>
		/// In a derived class, implement this method to perform actions when the virtual
		/// <see cref="WindowsDragging"/> event is raised.
		/// </remarks>
		/// <param name="e">A <see cref="DockingWindowsEventArgs"/> that contains the event data.</param>
		protected virtual void OnWindowsDragging(DockingWindowsEventArgs e) { }

		#endregion

		#region WindowsDragOver Event

		/// <summary>
		/// Occurs when one or more windows are being dragged over a target.
		/// </summary>
		public event EventHandler<DockingWindowsDragOverEventArgs> WindowsDragOver {
			add { base.AddHandler<DockingWindowsDragOverEventArgs>(WindowsDragOverEvent, value); }
			remove { base.RemoveHandler<DockingWindowsDragOverEventArgs>(WindowsDragOverEvent, value); }
		}

		/// <summary>
		/// Lets handlers narrow which dock guides are shown while windows from srcDockHost are
		/// dragged over currDockTarget.
		/// </summary>
		internal DockGuideKinds RaiseWindowsDragOver(DockHost srcDockHost, IDockTarget currDockTarget, DockGuideKinds allowedDockGuideKinds) {
			var e = new DockingWindowsDragOverEventArgs(srcDockHost, currDockTarget, allowedDockGuideKinds) {
				RoutedEvent = WindowsDragOverEvent,
				Source = this,
			};
			OnWindowsDragOver(e);
			base.RaiseEvent(e);
			// Masking with the caller's allowed set means handlers can only remove guides, never
			// add them. For example, allowed A|B with a handler setting A|C yields A.
			return e.AllowedDockGuideKinds & allowedDockGuideKinds;
		}

		/// <summary>
		/// Raises the <see cref="WindowsDragOver"/> event.
		/// </summary>
		/// <remarks>
		/// In a derived class, implement this method to perform actions when the virtual
		/// <see cref="WindowsDragOver"/> event is raised.
		/// </remarks>
		/// <param name="e">A <see cref="DockingWindowsDragOverEventArgs"/> that contains the event data.</param>
		protected virtual void OnWindowsDragOver(DockingWindowsDragOverEventArgs e) { }

		#endregion

		#region WindowsOpened Event

		/// <summary>
		/// Occurs when one or more windows have been opened.
		/// </summary>
		public event EventHandler<DockingWindowsEventArgs> WindowsOpened {
			add { base.AddHandler<DockingWindowsEventArgs>(WindowsOpenedEvent, value); }
			remove { base.RemoveHandler<DockingWindowsEventArgs>(WindowsOpenedEvent, value); }
		}

		internal void RaiseWindowsOpened(IEnumerable<DockingWindow> windows) {
			if (windows == null)
				return;

			// As with WindowsClosed, each window raises its IsOpen change before the site-level
			// WindowsOpened event.
			foreach (var window in windows)
				window.RaiseIsOpenChanged();

			var e = new DockingWindowsEventArgs(windows) {
				RoutedEvent = WindowsOpenedEvent,
				Source = this,
			};
			OnWindowsOpened(e);
			base.RaiseEvent(e);
		}

		/// <summary>
		/// Raises the <see cref="WindowsOpened"/> event.
		/// </summary>
		/// <remarks>
		/// In a derived class, implement this method to perform actions when the virtual
		/// <see cref="WindowsOpened"/> event is raised.
		/// </remarks>
		/// <param name="e">A <see cref="DockingWindowsEventArgs"/> that contains the event data.</param>
		protected virtual void OnWindowsOpened(DockingWindowsEventArgs e) { }

		#endregion

		#region WindowsOpening Event

		/// <summary>
		/// Occurs when one or more windows are opening.
		/// </summary>
		public event EventHandler<DockingWindowsEventArgs> WindowsOpening {
			add { base.AddHandler<DockingWindowsEventArgs>(WindowsOpeningEvent, value); }
			remove { base.RemoveHandler<DockingWindowsEventArgs>(WindowsOpeningEvent, value); }
		}

		/// <summary>
		/// Unlike WindowsOpened, this does not raise per-window IsOpen changes.
		/// </summary>
		internal void RaiseWindowsOpening(IEnumerable<DockingWindow> windows) {
			if (windows == null)
				return;

			var e = new DockingWindowsEventArgs(windows) {
				RoutedEvent = WindowsOpeningEvent,
				Source = this,
			};
			OnWindowsOpening(e);
			base.RaiseEvent(e);
		}

		/// <summary>
		/// Raises the <see cref="WindowsOpening"/> event.
		/// </summary>
		/// <remarks>
		/// In a derived class, implement this method to perform actions when the virtual
		/// <see cref="WindowsOpening"/> event is raised.
		/// </remarks>
		/// <param name="e">A <see cref="DockingWindowsEventArgs"/> that contains the event data.</param>
		protected virtual void OnWindowsOpening(DockingWindowsEventArgs e) { }

		#endregion

		#region WindowsStateChanged Event

		/// <summary>
		/// Occurs when one or more windows have had their state changed.
		/// </summary>
		public event EventHandler<DockingWindowsEventArgs> WindowsStateChanged {
			add { base.AddHandler<DockingWindowsEventArgs>(WindowsStateChangedEvent, value); }
			remove { base.RemoveHandler<DockingWindowsEventArgs>(WindowsStateChangedEvent, value); }
		}

		internal void RaiseWindowsStateChanged(IEnumerable<DockingWindow> windows) {
			if (windows == null)
				return;

			var e = new DockingWindowsEventArgs(windows) {
				RoutedEvent = WindowsStateChangedEvent,
				Source = this,
			};
			OnWindowsStateChanged(e);
			base.RaiseEvent(e);
		}

		/// <summary>
		/// Raises the <see cref="WindowsStateChanged"/> event.
		/// </summary>
		/// <remarks>
		/// In a derived class, implement this method to perform actions when the virtual
		/// <see cref="WindowsStateChanged"/> event is raised.
		/// </remarks>
		/// <param name="e">A <see cref="DockingWindowsEventArgs"/> that contains the event data.</param>
		protected virtual void OnWindowsStateChanged(DockingWindowsEventArgs e) { }

		#endregion

		#region WindowUnregistered Event

		/// <summary>
		/// Occurs when a window has been unregistered.
		/// </summary>
		public event EventHandler<DockingWindowEventArgs> WindowUnregistered {
			add { base.AddHandler<DockingWindowEventArgs>(WindowUnregisteredEvent, value); }
			remove { base.RemoveHandler<DockingWindowEventArgs>(WindowUnregisteredEvent, value); }
		}

		private void RaiseWindowUnregistered(DockingWindow window) {
			var e = new DockingWindowEventArgs() {
				RoutedEvent = WindowUnregisteredEvent,
				Source = this,
				Window = window,
			};
			OnWindowUnregistered(e);
			base.RaiseEvent(e);
		}

		/// <summary>
		/// Raises the <see cref="WindowUnregistered"/> event.
		/// </summary>
		/// <remarks>
		/// In a derived class, implement this method to perform actions when the virtual
		/// <see cref="WindowUnregistered"/> event is raised.
		/// </remarks>
		/// <param name="e">A <see cref="DockingWindowEventArgs"/> that contains the event data.</param>
		protected virtual void OnWindowUnregistered(DockingWindowEventArgs e) { }

		#endregion

		#endregion

		#region Public Methods

		/// <summary>
		/// Creates a new <see cref="DockHost"/> instance and adds it to this site.
		/// </summary>
		/// <returns>A new <see cref="DockHost"/> instance.</returns>
		internal DockHost AddDockHost() {
			// The site is assigned before the host joins floatingDockHosts, so the host already
			// knows its DockSite when it appears in that list.
			var dockHost = this.CreateDockHost();
			dockHost.DockSite = this;

			this.floatingDockHosts.Add(dockHost);

			return dockHost;
		}

		/// <summary>
		/// Attempts to drop the windows that are currently being dragged.
		/// </summary>
		/// <param name="request">The request whose dock host holds the dragged windows.</param>
		/// <param name="isCancellable">The option passed on to the drop.</param>
		/// <param name="noDropAction">Called if a drop can't be made.</param>
		/// <returns>
		/// <c>true</c> if one or more windows were dropped; otherwise, <c>false</c> .
		/// </returns>
		internal bool HandleDrop(DockRequest? request, bool isCancellable, Action noDropAction) {
			// Ends the drag currently held in layoutRoot, if any, by letting it try to dock its
			// windows.
			var context = new DropContext();
			context.Site = this;

			var layoutRoot = this.layoutRoot;
			if (layoutRoot != null) {
				// The windows are collected from the request's dock host before the drop runs. A
				// request without a dock host leaves Windows null, and ApplyWindows is not queued.
				context.Windows = (request?.DockHost != null ? NodeSearch.FindAllNodes<DockingWindow>(request.DockHost, null).Select(d => d.Node()) : null);
				// layoutRoot is cleared before the drop, not after. While TryDockWindow runs,
				// HasActiveDockView is false, and a nested HandleDrop returns false instead of
				// dropping the same controller twice.
				this.layoutRoot = null;

				var dropped = layoutRoot.TryDockWindow(isCancellable);
				// noDropAction may be null. It runs only when nothing was docked.
				if (!dropped && noDropAction != null)
					noDropAction();

				if (context.Windows != null)
					Dispatcher.UIThread.InvokeAsync(new Action(context.ApplyWindows), DispatcherPriority.Loaded);

				return dropped;
			}

			// No drag in progress, so there is nothing to drop and noDropAction is not called.
			return false;
		}

		/// <summary>
		/// Notifies the window that a location update should be performed due to a window drag move.
		/// </summary>
		/// <param name="location">The new location.</param>
		protected internal virtual void NotifyWindowDragMove(Point location) {
			// Drag moves arriving after the drag has ended, or before one starts, are ignored.
			var layoutRoot = this.layoutRoot;
			if (layoutRoot is null) 
				return;

			layoutRoot.UpdateDropTarget(location);
		}

		#endregion
	}
}
