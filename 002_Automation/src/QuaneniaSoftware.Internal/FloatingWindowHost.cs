using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using ResizeOperation = QuaneniaSoftware.UI.Avalonia.Controls.ResizeOperation;

namespace QuaneniaSoftware.Internal
{
	/// <summary>
	/// Hosts a <see cref="DockHost" /> within a floating chromed window.
	/// </summary>
	internal class FloatingWindowHost : FloatingWindowHostBase
	{
		#region Data Members

		/// <summary>
		/// dragStart holds the latest screen point of a title-bar drag and is what
		/// GetPendingPosition returns. It is null when no drag is running.
		/// </summary>
		private PixelPoint? dragStart;
		private FloatingWindowDragController? dragController;
		private WindowState? temporaryWindowState;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <c>FloatingWindowHost</c> class.
		/// </summary>
		/// <param name="dockHost">The <see cref="DockHost" /> to host.</param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public FloatingWindowHost(DockHost dockHost) : base(dockHost)
		{
			var window = GetChromedWindow();
			if (window != null)
			{
				window.WindowState = dockHost.FloatingWindowState;
				window.Content = dockHost;

				OnHostAttached();
			}
		}

		#endregion

		#region Event Handlers

		private void OnToolWindowDragMove(object? sender, MouseDragEventArgs e)
		{
			if (dragController != null)
			{
				// Both keys are read again on every move, so pressing or releasing Control or
				// Shift mid-drag takes effect at once.
				dragController.SetDragSessionActive(e.IsControlKeyDown);
				dragController.SetIsSuppressed(e.IsShiftKeyDown);
			}

			dragStart = e.ScreenPoint;
		}

		private void OnToolWindowDragBegun(object? sender, MouseDragEventArgs e)
		{
			var dockSite = DockSite;
			if (dockSite == null)
				return;

			if (DockHost == null)
				return;

			dragStart = e.ScreenPoint;
			dragController = dockSite.ResolveDockView(this);
		}

		private void OnToolWindowDragCompleted(object? sender, MouseDragStopEventArgs e)
		{
			dragStart = null;

			// A completed drag with a controller ends through CompleteDrop and skips HandleDrop. A
			// cancelled drag, or one without a controller, goes to HandleDrop with the completion
			// flag.
			if (!e.Canceled && (dragController != null))
			{
				dragController.CompleteDrop(null);
				dragController = null;
				return;
			}

			var dockSite = DockSite;
			if (dockSite == null)
				return;

			dockSite.HandleDrop(this, !e.Canceled, null);
		}

		private void OnWindowPointerReleased(object? sender, PointerReleasedEventArgs e)
		{
			var dockHost = DockHost;
			if (dockHost == null)
				return;

			// This applies only while the title bar is hidden. The release goes to the first
			// container that has a selected window, and the search stops there.
			if (dockHost.IsWindowTitleBarVisible())
				return;

			var dockWindows = NodeSearch.FindAllNodes<ToolWindowContainer>(dockHost, null);
			if (dockWindows == null)
				return;

			foreach (var entry in dockWindows)
			{
				var container = entry.Node();
				var toolWindow = container?.SelectedWindow;

				if (toolWindow != null)
				{
					e.Handled = container!.HandleWindowPointerRelease();
					return;
				}
			}
		}

		private void OnWindowActivated(object? sender, EventArgs e)
		{
			var window = GetChromedWindow();
			if (window != null)
				Dispatcher.UIThread.InvokeAsync(() => RestoreFocus(window), DispatcherPriority.Input);
		}

		#endregion

		#region RestoreFocus

		private void RestoreFocus(ChromedWindow window)
		{
			// Wait for the window to be activated
			if (!window.IsActive)
				return;

			// Activation is async, so the inner content might not have gained focus yet
			var focusedElement = FocusHelper.GetFocusedElement(window);
			// Focus is kept only when something other than the window itself holds it within the
			// window.
			if ((focusedElement != null) && (focusedElement != window) && window.IsKeyboardFocusWithin)
				return;

			var dockHost = DockHost;
			if (dockHost == null)
				return;

			FocusHelper.TryFocusContent(dockHost);
		}

		#endregion

		#region CreateChromedWindow

		/// <summary>
		/// Creates the chromed window.
		/// </summary>
		/// <returns>The created <see cref="ChromedWindow" />.</returns>
		protected override ChromedWindow CreateChromedWindow()
		{
			return new DockChromedWindow();
		}

		#endregion

		#region GetPendingPosition

		/// <summary>
		/// Gets the position recorded at the start of a drag, if any.
		/// </summary>
		/// <returns>The pending position.</returns>
		protected override PixelPoint? GetPendingPosition()
		{
			return dragStart;
		}

		#endregion

		#region ApplyHostLocation

		/// <summary>
		/// Applies the window state of the <see cref="DockHost" /> to the window.
		/// </summary>
		protected override void ApplyHostLocation()
		{
			var dockHost = DockHost;
			if (dockHost == null)
				return;

			var window = GetChromedWindow();
			if (window == null)
				return;

			if (window.WindowState != dockHost.FloatingWindowState)
			{
				// A window about to be minimized is put into the taskbar first.
				if (dockHost.FloatingWindowState == WindowState.Minimized)
					window.ShowInTaskbar = true;

				window.WindowState = dockHost.FloatingWindowState;
			}
		}

		#endregion

		#region OnHostActivated

		/// <summary>
		/// Handles when the host is activated.
		/// </summary>
		protected override void OnHostActivated()
		{
			OnHostAttached();
		}

		#endregion

		#region OnChromedWindowChanged

		/// <summary>
		/// Detaches events from the old chromed window and hooks them up on the new one.
		/// </summary>
		/// <param name="oldWindow">The old chromed <see cref="Window" />.</param>
		/// <param name="newWindow">The new chromed <see cref="Window" />.</param>
		protected override void OnChromedWindowChanged(Window? oldWindow, Window? newWindow)
		{
			// Handlers move from the old window to the new one before the base class sees the
			// change.
			if (oldWindow != null)
			{
				oldWindow.Activated -= OnWindowActivated;

				if (oldWindow is DockChromedWindow oldChromedWindow)
				{
					oldChromedWindow.DragMove -= OnToolWindowDragMove;
					oldChromedWindow.DragStarted -= OnToolWindowDragBegun;
					oldChromedWindow.DragStopped -= OnToolWindowDragCompleted;
					oldChromedWindow.TitleBarPointerReleased -= OnWindowPointerReleased;
				}
			}

			if (newWindow != null)
			{
				newWindow.Activated += OnWindowActivated;

				if (newWindow is DockChromedWindow newChromedWindow)
				{
					newChromedWindow.DragMove += OnToolWindowDragMove;
					newChromedWindow.DragStarted += OnToolWindowDragBegun;
					newChromedWindow.DragStopped += OnToolWindowDragCompleted;
					newChromedWindow.TitleBarPointerReleased += OnWindowPointerReleased;
				}
			}

			base.OnChromedWindowChanged(oldWindow, newWindow);
		}

		#endregion

		#region OnWindowLoaded

		/// <summary>
		/// Restores a window state that was temporarily replaced while showing the window.
		/// </summary>
		protected override void OnWindowLoaded()
		{
			if (temporaryWindowState != null)
			{
				var state = temporaryWindowState.Value;
				temporaryWindowState = null;

				var window = GetChromedWindow();
				if (window != null)
					window.WindowState = state;
			}
		}

		#endregion

		#region ApplyState

		/// <summary>
		/// Shows the window and applies its sizing and activation state.
		/// </summary>
		/// <param name="ensureOnScreen">Determines whether the floating host is resolved when snap to screen is enabled.</param>
		/// <param name="activateWindow">Determines whether to activate the window as it is shown.</param>
		/// <param name="sizeToContent">Determines whether the window sizes to its content.</param>
		public override void ApplyState(bool ensureOnScreen, bool activateWindow, bool sizeToContent)
		{
			var window = GetChromedWindow();
			if (window == null)
				return;

			// Show the window in a normal state first and restore the actual state once it has loaded
			if (window.WindowState == WindowState.Normal)
			{
				// Clearing the value here stops a state stored by an earlier call from being
				// applied in OnWindowLoaded.
				temporaryWindowState = null;
			}
			else
			{
				temporaryWindowState = window.WindowState;
				window.WindowState = WindowState.Normal;
			}

			if (sizeToContent)
			{
				window.SizeToContent = SizeToContent.WidthAndHeight;
			}
			else
			{
				OnDockingStarted();

				var dockSite = DockSite;
				if (ensureOnScreen && (dockSite != null) && dockSite.IsFloatingWindowSnapToScreenEnabled)
					GetFloatingHost();
			}

			var dockHost = DockHost;
			if ((dockHost != null) && !dockHost.IsInitialized)
				dockHost.ApplyTemplate();

			Window? ownerWindow = null;
			var ownedDockHost = DockHost;
			// The window is owned by the dock site's window only when the host asks for an owner
			// and an ancestor Window exists. Otherwise it is shown unowned.
			if ((ownedDockHost != null) && ownedDockHost.HasOwnerWindow())
			{
				var ownerDockSite = DockSite;
				if (ownerDockSite != null)
					ownerWindow = ownerDockSite.FindAncestorOfType<Window>(false);
			}

			window.ShowActivated = activateWindow;
			if (ownerWindow != null)
				window.Show(ownerWindow);
			else
				window.Show();

			// When activation was not wanted, ShowActivated goes back to true after Show, so the
			// setting only affects this one show.
			if (activateWindow)
				window.Activate();
			else
				window.ShowActivated = true;

			// SizeToContent goes back to Manual after showing, so content sizing happens once and
			// later resizes are kept.
			window.SizeToContent = SizeToContent.Manual;
		}

		#endregion

		#region OnWindowStateChanged

		/// <summary>
		/// Updates whether the window shows in the taskbar.
		/// </summary>
		protected override void OnWindowStateChanged()
		{
			var window = GetChromedWindow();
			if (window == null)
				return;

			var dockHost = DockHost;
			if (dockHost != null)
				window.ShowInTaskbar = dockHost.ShouldShowInTaskbar();
		}

		#endregion

		#region OnHostAttached

		/// <summary>
		/// Updates the window chrome to match the <see cref="DockHost" />.
		/// </summary>
		protected override void OnHostAttached()
		{
			var window = GetChromedWindow();
			if (window == null)
				return;

			var dockHost = DockHost;
			if (dockHost == null)
				return;

			var dockSite = DockSite;
			if (dockSite == null)
				return;

			window.IsTitleBarVisible = dockHost.IsWindowTitleBarVisible();

			// Minimize and maximize buttons are set only for the minimal layouts; other layouts
			// keep the window's current settings. Restore is allowed if either button is.
			switch (dockHost.LayoutKind)
			{
				case DockLayoutKind.MinimalSingleTab:
				case DockLayoutKind.MinimalMultipleTabs:
				{
					var canMinimize = dockSite.FloatingToolWindowContainersHaveMinimizeButtons;
					var canMaximize = dockSite.FloatingToolWindowContainersHaveMaximizeButtons;
					window.IsMinimizeButtonAllowed = canMinimize;
					window.IsMaximizeButtonAllowed = canMaximize;
					window.IsRestoreButtonAllowed = canMaximize || canMinimize;
					break;
				}
			}

			window.IsCloseButtonAllowed = dockHost.CanClose;
			OnWindowStateChanged();
		}

		#endregion

		#region OnHostAttachedChanged

		/// <summary>
		/// Updates whether the window's close button is allowed.
		/// </summary>
		protected override void OnHostAttachedChanged()
		{
			var dockHost = DockHost;
			if (dockHost == null)
				return;

			var window = GetChromedWindow();
			if (window != null)
				window.IsCloseButtonAllowed = dockHost.CanClose;
		}

		#endregion

		#region WindowMessageHelper

		private abstract class WindowMessageHelper
		{
			/// <summary>
			/// These are the Win32 WM_SIZING edge codes passed in wParam. Any other value maps to
			/// null, and the rectangle is then left unchanged.
			/// </summary>
			private const int WMSZ_LEFT = 1;
			private const int WMSZ_RIGHT = 2;
			private const int WMSZ_TOP = 3;
			private const int WMSZ_TOPLEFT = 4;
			private const int WMSZ_TOPRIGHT = 5;
			private const int WMSZ_BOTTOM = 6;
			private const int WMSZ_BOTTOMLEFT = 7;
			private const int WMSZ_BOTTOMRIGHT = 8;

			public static PixelRect ReadNativeRect(IntPtr lParam)
			{
				// lParam points to a left/top/right/bottom rectangle, which is converted to
				// position and size. For example, (10,20,310,220) becomes 300x200 at (10,20).
				var rect = Marshal.PtrToStructure<NativeRect>(lParam);
				return rect.ToPixelRect();
			}

			public static ResizeOperation? HitTestToResizeOperation(IntPtr wParam)
			{
				return wParam.ToInt32() switch
				{
					WMSZ_LEFT => ResizeOperation.Left,
					WMSZ_RIGHT => ResizeOperation.Right,
					WMSZ_TOP => ResizeOperation.Top,
					WMSZ_BOTTOM => ResizeOperation.Bottom,
					WMSZ_TOPLEFT => ResizeOperation.TopLeft,
					WMSZ_TOPRIGHT => ResizeOperation.TopRight,
					WMSZ_BOTTOMLEFT => ResizeOperation.BottomLeft,
					WMSZ_BOTTOMRIGHT => ResizeOperation.BottomRight,
					_ => null,
				};
			}

			/// <summary>
			/// Four sequential ints match the native RECT layout, so the struct can be marshalled
			/// both in and out of lParam.
			/// </summary>
			[StructLayout(LayoutKind.Sequential)]
			internal struct NativeRect
			{
				public int Left;
				public int Top;
				public int Right;
				public int Bottom;

				public NativeRect()
				{
					Left = 0;
					Top = 0;
					Right = 0;
					Bottom = 0;
				}

				public static NativeRect FromPixelRect(PixelRect pixelRect)
				{
					var r = new NativeRect();
					r.Bottom = pixelRect.Bottom;
					r.Left = pixelRect.X;
					r.Right = pixelRect.Right;
					r.Top = pixelRect.Y;
					return r;
				}

				public readonly PixelRect ToPixelRect()
				{
					return new PixelRect(Left, Top, Right - Left, Bottom - Top);
				}
			}
		}

		#endregion

		#region DockChromedWindow

		/// <summary>
		/// Chromed window that snaps to the other floating dock windows while it is moved or
		/// resized.
		/// </summary>
		private class DockChromedWindow : ChromedWindow, ISnapTarget
		{
			private const uint WM_SIZING = 0x0214;

			private PixelVector? dragOffset;
			private double magnetismGap;
			private double magnetismGapDistance;
			private List<ISnapTarget>? dragContexts;

			private Rect CheckSnapping(PixelPoint cursorPoint, Rect rootRect)
			{
				var result = rootRect;

				if ((dragContexts == null) || (dragContexts.Count == 0))
					return result;

				// The cursor-to-window offset is taken once per drag and cleared by
				// ResetToolWindowDragContexts. A window at (400,300) with the cursor at (450,310)
				// gives (50,10).
				if (dragOffset == null)
				{
					var dragStart = PixelPoint.FromPoint(rootRect.Position, 1d);
					dragOffset = (PixelVector)(cursorPoint - dragStart);
				}

				// The rectangle is moved so the cursor keeps that offset: X becomes cursor.X minus
				// offset.X.
				rootRect = rootRect.Translate(new Avalonia.Vector(cursorPoint.X - (rootRect.X + dragOffset.Value.X), cursorPoint.Y - (rootRect.Y + dragOffset.Value.Y)));

				var layoutRoot = WindowSnapper.GetSnappedBounds(magnetismGap, magnetismGapDistance, dragContexts, this, rootRect);
				// If the snapper leaves the bounds alone, the unmodified input is returned, so the
				// caller sees no change.
				if (rootRect != layoutRoot)
				{
					// Adjust by the window offset within the layout parent
					var adjustment = new Avalonia.Vector(layoutRoot.X - rootRect.X, layoutRoot.Y - rootRect.Y);
					return rootRect.Translate(adjustment);
				}

				return result;
			}

			/// <summary>
			/// Gets edges of the bounds of the <see cref="ISnapTarget" />.
			/// </summary>
			Rect ISnapTarget.Bounds => base.Bounds;

			private Rect CheckSizing(ResizeOperation adjustMask, Rect rootRect)
			{
				SnapContext context;
				context.Area = rootRect;
				context.Owner = this;

				// Without snap targets the proposed rectangle is returned unchanged.
				if ((dragContexts == null) || (dragContexts.Count == 0))
					return context.Area;

				var left = context.Area.Left;
				var right = context.Area.Right;
				var top = context.Area.Top;
				var bottom = context.Area.Bottom;

				// The horizontal and vertical edges are picked in separate switches, so corner
				// operations snap both edges. The opposite edges stay where the system placed
				// them.
				switch (adjustMask)
				{
					case ResizeOperation.Right:
					case ResizeOperation.TopRight:
					case ResizeOperation.BottomRight:
						right = GetResizeValue(Dock.Right, ref context);
						break;
					case ResizeOperation.Left:
					case ResizeOperation.TopLeft:
					case ResizeOperation.BottomLeft:
						left = GetResizeValue(Dock.Left, ref context);
						break;
				}

				switch (adjustMask)
				{
					case ResizeOperation.Top:
					case ResizeOperation.TopLeft:
					case ResizeOperation.TopRight:
						top = GetResizeValue(Dock.Top, ref context);
						break;
					case ResizeOperation.Bottom:
					case ResizeOperation.BottomLeft:
					case ResizeOperation.BottomRight:
						bottom = GetResizeValue(Dock.Bottom, ref context);
						break;
				}

				var r = new Rect(left, top, right - left, bottom - top);
				return r;
			}

			internal override void OnDragMove(MouseDragEventArgs e)
			{
				var cursorPoint = e.ScreenPoint;
				// The position is adjusted only when both screen points are known, and it is
				// written back only if snapping moved it.
				if (cursorPoint != null)
				{
					var dragPoint = e.ScreenWindowPosition;
					if (dragPoint != null)
					{
						var clientRect = new Rect(new Avalonia.Point(dragPoint.Value.X, dragPoint.Value.Y), Bounds.Size);
						var correctedRect = CheckSnapping(cursorPoint.Value, clientRect);
						if (clientRect != correctedRect)
							e.ScreenWindowPosition = PixelPoint.FromPoint(correctedRect.Position, 1d);
					}
				}

				base.OnDragMove(e);
			}

			internal override void OnDragStarted(MouseDragEventArgs e)
			{
				// This will allow sticky docking during sub-window drags
				GetToolWindowDragContexts();
				base.OnDragStarted(e);
			}

			internal override void OnDragStopped(MouseDragStopEventArgs e)
			{
				ResetToolWindowDragContexts();
				base.OnDragStopped(e);
			}

			/// <summary>
			/// Gets the type used as the style key.
			/// </summary>
			protected override Type StyleKeyOverride => typeof(ChromedWindow);

			/// <summary>
			/// Defines the message pump for the window.
			/// </summary>
			/// <param name="hWnd">The window handle.</param>
			/// <param name="msg">The message.</param>
			/// <param name="wParam">The first message parameter.</param>
			/// <param name="lParam">The second message parameter.</param>
			/// <param name="handled">Whether the message was handled.</param>
			/// <returns>The message result.</returns>
			protected override IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam, ref bool handled)
			{
				handled = false;

				if (msg != WM_SIZING)
					return base.WndProc(hWnd, msg, wParam, lParam, ref handled);

				// Snap targets are gathered on the first WM_SIZING if no drag has gathered them
				// yet.
				if (dragContexts == null)
					GetToolWindowDragContexts();

				var resizeOperation = WindowMessageHelper.HitTestToResizeOperation(wParam);
				if (resizeOperation != null)
				{
					var pixelRect = WindowMessageHelper.ReadNativeRect(lParam);
					var rect = pixelRect.ToRect(1d);
					var adjustedRect = CheckSizing(resizeOperation.Value, rect);

					if (rect != adjustedRect)
					{
						// The adjusted rectangle is written into the lParam rectangle only when
						// snapping changed it.
						Marshal.StructureToPtr(WindowMessageHelper.NativeRect.FromPixelRect(PixelRect.FromRect(adjustedRect, 1d)), lParam, false);
					}
				}

				return IntPtr.Zero;
			}

			private double GetResizeValue(Dock resizeDock, ref SnapContext context)
			{
				double result;

				switch (resizeDock)
				{
					case Dock.Left:
						result = context.Area.Left;
						break;
					case Dock.Top:
						result = context.Area.Top;
						break;
					case Dock.Right:
						result = context.Area.Right;
						break;
					case Dock.Bottom:
						result = context.Area.Bottom;
						break;
					default:
						result = 0;
						break;
				}

				// Snapped edges are rounded to whole pixels.
				return Math.Round(WindowSnapper.GetDockSnappedCoordinate(magnetismGap, magnetismGapDistance, dragContexts!, this, context.Area, result, resizeDock));
			}

			[StructLayout(LayoutKind.Auto)]
			internal struct SnapContext
			{
				public Rect Area;
				public DockChromedWindow Owner;
			}

			private void GetToolWindowDragContexts()
			{
				// Resetting first keeps the targets and offset of an earlier drag from carrying
				// over. The list stays null, which turns snapping off, when there is no host or
				// site or the snap distance is not positive (NaN included).
				ResetToolWindowDragContexts();

				var dockHost = Content as DockHost;
				if (dockHost == null)
					return;

				var dockSite = dockHost.DockSite;
				if (dockSite == null)
					return;

				magnetismGap = dockSite.MagnetismGapDistance;
				magnetismGapDistance = dockSite.MagnetismSnapDistance;
				if (!(magnetismGapDistance > 0d))
					return;

				dragContexts = new List<ISnapTarget>();
				foreach (var item in dockSite.GetAllDockHosts())
				{
					if (item == null)
						continue;

					// The window's own host is skipped so it never snaps to itself. Only hosts
					// inside a Window become targets.
					if (item == dockHost)
						continue;

					var window = item.FindAncestorOfType<Window>(false);
					if (window != null)
						dragContexts.Add(new WindowDockTarget(window));
				}
			}

			private void ResetToolWindowDragContexts()
			{
				dragContexts = null;
				dragOffset = null;
			}
		}

		#endregion

		#region WindowDockTarget

		/// <summary>
		/// Provides a window's bounds for magnetized docking.
		/// </summary>
		private class WindowDockTarget : ISnapTarget
		{
			private Rect bounds;

			/// <summary>
			/// Initializes a new instance of the <see cref="WindowDockTarget" /> class.
			/// </summary>
			/// <param name="window">The <see cref="Window" /> to use for the <see cref="ISnapTarget" />.</param>
			public WindowDockTarget(Window window)
			{
				// Windows can only have whole number pixel positions (no fractional pixels)
				var point = window.Position;
				// The size is converted to screen units to match Position, which is already in
				// pixels. The bounds are captured once and do not follow the window afterwards.
				var size = QuaneniaSoftware.UI.Avalonia.Controls.VisualExtensions.SizeToScreen(window, window.Bounds.Size);
				Bounds = new Rect(point.ToPoint(1d), size.ToSize(1d));
			}

			/// <summary>
			/// Gets edges of the bounds of the <see cref="ISnapTarget" />.
			/// </summary>
			public Rect Bounds
			{
				get => bounds;
				private set => bounds = value;
			}
		}

		#endregion
	}
}
