/*
 * Connects an adapter to one DockHost by forwarding six of its events to hooks that subclasses
 * implement, most of them abstract. The DockHost setter moves these subscriptions from the old
 * host to the new one, and the constructor goes through that setter, so a new adapter is wired up
 * from the start. ClampToBounds is a standalone static helper that shifts a rectangle so at least
 * a minimum strip of it stays inside given bounds. The floating-window getters return null unless
 * a subclass overrides them.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Threading;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Media;
namespace QuaneniaSoftware.Internal
{
	internal abstract class DockHostAdapter : DockRequest
	{
		/// <summary>
		/// Created per concrete subclass, because GetType() returns the runtime type.
		/// </summary>
		protected internal readonly Logger logger;

		private DockHost dockHost;

		protected abstract void OnDockingStarted();
		public abstract void Refresh();
		protected abstract void OnGuideDocked();
		protected abstract void ApplyDockSite(PointerSourceEventArgs e);
		protected abstract void ApplyHostLocation();
		protected abstract void OnHostActivated();
		protected abstract void ApplyHostClosed();
		public abstract void ApplyState(bool first, bool second, bool third);
		protected abstract void GetFloatingHost();
		protected DockHostAdapter(DockHost dockHost)
		{
			logger = QuaneniaSoftware.Logging.LoggerFactory.DefaultInstance.CreateLogger(GetType());
			// Assigning through the property, not the field, attaches the event handlers. A null
			// host is rejected here, but the protected setter still accepts null later, which
			// detaches all handlers.
			DockHost = (dockHost ?? throw new System.ArgumentNullException("dockHost"));
		}

		private void OnDockHostAttachedChanged(object sender, System.EventArgs e)
		{
			OnHostAttachedChanged();
		}

		private void OnDockHostGuideDocked(object sender, System.EventArgs e)
		{
			OnGuideDocked();
		}

		private void OnDockHostDockSiteChanged(object sender, PointerSourceEventArgs e)
		{
			ApplyDockSite(e);
		}

		private void OnDockHostActivated(object sender, System.EventArgs e)
		{
			OnHostActivated();
		}

		private void OnDockHostLocationChanged(object sender, System.EventArgs e)
		{
			ApplyHostLocation();
		}

		private void OnDockHostClosed(object sender, System.EventArgs e)
		{
			ApplyHostClosed();
		}

		public DockHost DockHost
		{
			get
			{
				return dockHost;
			}
			protected set
			{
				// Reassigning the same host returns early, so the handlers are never added twice.
				if (dockHost == value)
					return;

				// Handlers are removed from the old host before the field changes, so the old host
				// stops calling into this adapter.
				if (dockHost != null)
				{
					dockHost.CanCloseChanged -= OnDockHostAttachedChanged;
					dockHost.Closed -= OnDockHostGuideDocked;
					dockHost.DragStarting -= new System.EventHandler<PointerSourceEventArgs>(OnDockHostDockSiteChanged);
					dockHost.ChromeChanged -= OnDockHostActivated;
					dockHost.FloatingWindowStateChanged -= OnDockHostLocationChanged;
					dockHost.SizeConstraintsChanged -= OnDockHostClosed;
				}

				dockHost = value;

				if (dockHost != null)
				{
					// Each event is paired with a forwarding handler as listed, even where the
					// event name and the handler name differ, so a subclass hook runs when its
					// paired event fires.
					dockHost.CanCloseChanged += OnDockHostAttachedChanged;
					dockHost.Closed += OnDockHostGuideDocked;
					dockHost.DragStarting += new System.EventHandler<PointerSourceEventArgs>(OnDockHostDockSiteChanged);
					dockHost.ChromeChanged += OnDockHostActivated;
					dockHost.FloatingWindowStateChanged += OnDockHostLocationChanged;
					dockHost.SizeConstraintsChanged += OnDockHostClosed;
				}
			}
		}

		/// <summary>
		/// Null when no host is set.
		/// </summary>
		public DockSite DockSite => DockHost?.DockSite;
		/// <summary>
		/// Shifts the rectangle without resizing it. If the rectangle crosses an edge of the
		/// bounds, it keeps at least minimumVisible of itself inside. If it lies fully outside that
		/// edge, it is moved until its far edge lines up with that edge of the bounds.
		/// </summary>
		public static Avalonia.Rect ClampToBounds(Avalonia.Rect rect, Avalonia.Rect bounds, double minimumVisible)
		{
			// Bounds with zero, negative or NaN width or height fail the > 0 test, and the
			// rectangle is returned unchanged.
			if (!(bounds.Width > 0d) || !(bounds.Height > 0d))
				return rect;

			// Values below 20 are raised to 20. For example, 5 becomes 20.
			minimumVisible = Math.Max(20.0, minimumVisible);

			// Example with bounds (0,0,100,100), a width of 50 and a minimum of 20. If X = 90,
			// then 90+20 > 100, so X becomes 90+(100-90-20) = 80. If X = 120, the rectangle is
			// fully outside, so X becomes 120+(100-170) = 50, which puts its right edge at 100.
			if (rect.Right > bounds.Right)
			{
				if (rect.Left < bounds.Right)
				{
					if (rect.Left + minimumVisible > bounds.Right)
						rect = rect.WithX(rect.X + (bounds.Right - rect.Left - minimumVisible));
				}
				else
					rect = rect.WithX(rect.X + (bounds.Right - rect.Right));
			}

			// The left edge is checked after the right edge, so for a rectangle wider than the
			// bounds, this adjustment wins.
			if (rect.Left < bounds.Left)
			{
				if (rect.Right > bounds.Left)
				{
					if (rect.Right - minimumVisible < bounds.Left)
						rect = rect.WithX(rect.X + (bounds.Left - rect.Right + minimumVisible));
				}
				else
					rect = rect.WithX(rect.X + (bounds.Left - rect.Left));
			}

			// The vertical pass follows the same rules as the horizontal one, and the top check
			// runs last.
			if (rect.Bottom > bounds.Bottom)
			{
				if (rect.Top < bounds.Bottom)
				{
					if (rect.Top + minimumVisible > bounds.Bottom)
						rect = rect.WithY(rect.Y + (bounds.Bottom - rect.Top - minimumVisible));
				}
				else
					rect = rect.WithY(rect.Y + (bounds.Bottom - rect.Bottom));
			}

			if (rect.Top < bounds.Top)
			{
				if (rect.Bottom > bounds.Top)
				{
					if (rect.Bottom - minimumVisible < bounds.Top)
						rect = rect.WithY(rect.Y + (bounds.Top - rect.Bottom + minimumVisible));
				}
				else
					rect = rect.WithY(rect.Y + (bounds.Top - rect.Top));
			}

			return rect;
		}

		/// <summary>
		/// The default does nothing, and subclasses may override it.
		/// </summary>
		protected virtual void OnHostAttachedChanged()
		{
		}

		[System.Runtime.CompilerServices.SpecialName]
		public virtual Avalonia.Controls.Window GetFloatingWindow()
		{
			return null;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public virtual FloatingWindowControl GetFloatingWindowControl()
		{
			return null;
		}
	}
}
