/*
 * Hosts a DockHost inside a FloatingWindowControl that sits on a DockSite canvas, and moves that
 * window with pointer drags. The constructor creates the window, sizes it from the host's stored
 * floating size clamped to the window's limits, and places it at any stored location. Location,
 * size and state events from the window are written back into the DockHost. ApplyDockSite starts a
 * drag: BeginDrag hooks the site's pointer events, captures the pointer and takes a drag
 * controller from the site. Pointer moves reposition the window, and EndDrag undoes all of this
 * and hands the drop to the site, which calls OnDragEnded. Subclasses supply ApplyBorderlessStyle
 * and may override UpdateOpacity and OnDragEnded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

namespace QuaneniaSoftware.Internal
{
	internal abstract class FloatingHostBase : DockHostAdapter, DockTargetBase, DockRequest
	{
		/// <summary>
		/// Holds the pointer captured to the window for the current drag. It is null outside a drag
		/// and is released in EndDrag.
		/// </summary>
		private IPointer capturedPointer;

		private FloatingWindowControl floatingWindow;

		/// <summary>
		/// Stores the window's top-left minus the pointer position at drag start, in DockSite
		/// coordinates. Each move adds it back so the window keeps its grip point. Example: Left
		/// 100 with pointer X 130 gives -30, so a later pointer X of 200 puts Left at 170.
		/// </summary>
		private Point dragOffset;

		/// <summary>
		/// Set in BeginDrag and cleared in EndDrag, so it is non-null only while a drag is under
		/// way.
		/// </summary>
		private FloatingWindowDragController dragController;

		internal FloatingWindowControl FloatingWindow()
		{
			return floatingWindow;
		}

		/// <summary>
		/// The old window's handlers and its Icon, IconTemplate and Title values are cleared before
		/// the new window is hooked and bound one-way to the DockHost. The same-reference check
		/// stops handlers from being added twice. Passing null only detaches.
		/// </summary>
		internal void SetFloatingWindow(FloatingWindowControl e)
		{
			if (floatingWindow == e)
			{
				return;
			}
			if (floatingWindow != null)
			{
				floatingWindow.LocationChanged -= OnFloatingWindowLocationChanged;
				floatingWindow.SizeChanged -= OnFloatingWindowSizeChanged;
				floatingWindow.StateChanged -= OnFloatingWindowStateChanged;
				floatingWindow.ClearValue(WindowControl.IconProperty);
				floatingWindow.ClearValue(WindowControl.IconTemplateProperty);
				floatingWindow.ClearValue(WindowControl.TitleProperty);
			}
			floatingWindow = e;
			if (floatingWindow != null)
			{
				floatingWindow.LocationChanged += OnFloatingWindowLocationChanged;
				floatingWindow.SizeChanged += OnFloatingWindowSizeChanged;
				floatingWindow.StateChanged += OnFloatingWindowStateChanged;
				DockHost? dockHost = DockHost;
				if ((object)dockHost != null)
				{
					floatingWindow.BindToProperty(WindowControl.IconProperty, dockHost, DockHost.IconProperty, BindingMode.OneWay);
					floatingWindow.BindToProperty(WindowControl.IconTemplateProperty, dockHost, DockHost.IconTemplateProperty, BindingMode.OneWay);
					floatingWindow.BindToProperty(WindowControl.TitleProperty, dockHost, DockHost.TitleProperty, BindingMode.OneWay);
				}
			}
		}

		/// <summary>
		/// SetFloatingWindow has to run first, because every later line dereferences
		/// FloatingWindow(). Width and height are clamped to the window's current Min/Max values.
		/// ApplyBorderlessStyle is abstract and runs here, before a derived constructor's body, so
		/// overrides cannot rely on their own constructor having run.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		protected FloatingHostBase(DockHost dockHost)
			: base(dockHost)
		{
			SetFloatingWindow(new FloatingWindowControl(this));
			FloatingWindow()!.Width = dockHost.FloatingWindowSize.Width.ClampToRange(FloatingWindow()!.MinWidth, FloatingWindow()!.MaxWidth);
			FloatingWindow()!.Height = dockHost.FloatingWindowSize.Height.ClampToRange(FloatingWindow()!.MinHeight, FloatingWindow()!.MaxHeight);
			Point? point = dockHost.FloatingWindowLocation;
			if (point.HasValue)
			{
				Point valueOrDefault = point.GetValueOrDefault();
				FloatingWindow()!.Left = valueOrDefault.X;
				FloatingWindow()!.Top = valueOrDefault.Y;
			}
			ApplyBorderlessStyle();
		}

		private void BeginDrag(PointerEventArgs e)
		{
			// Any earlier drag is ended as not finished, so pointer handlers and the PreviewEnded
			// subscription are never doubled.
			EndDrag(dragEnded: false);
			if ((object)DockHost == null)
			{
				return;
			}
			DockSite? dockSite = DockSite;
			if ((object)dockSite != null)
			{
				FloatingWindowControl floatingWindowControl = FloatingWindow();
				if ((object)floatingWindowControl != null)
				{
					dockSite.PointerCaptureLost += OnDragPointerReleased;
					dockSite.PointerMoved += OnDragPointerMoved;
					dockSite.PointerReleased += OnDragPointerReleased;
					Point position = e.GetPosition(dockSite);
					// Example: Left 100 and Top 50 with the pointer at (130, 60) give an offset of
					// (-30, -10).
					dragOffset = new Point(floatingWindowControl.Left - position.X, floatingWindowControl.Top - position.Y);
					capturedPointer = e.Pointer;
					capturedPointer.Capture(floatingWindowControl);
					SetDragState(dockSite.ResolveDockView(this));
					// OnPreviewEnded lets a subclass adjust opacity when the controller's preview
					// ends.
					GetDragState().AddPreviewEnded(OnPreviewEnded);
				}
			}
		}

		/// <summary>
		/// Both PointerReleased and PointerCaptureLost on the site end up here, and each counts as
		/// a finished drag.
		/// </summary>
		private void OnDragPointerReleased(object sender, EventArgs e)
		{
			EndDrag(dragEnded: true);
		}

		/// <summary>
		/// Called with false from BeginDrag and Refresh, and with true on release or capture loss.
		/// The controller is dropped first, then the site handlers are detached. The site then gets
		/// the drop together with a callback that runs OnDragEnded with the same flag. Capture is
		/// released last.
		/// </summary>
		private void EndDrag(bool dragEnded)
		{
			if (GetDragState() != null)
			{
				GetDragState().RemovePreviewEnded(OnPreviewEnded);
				SetDragState(null);
			}
			DockSite? dockSite = DockSite;
			if ((object)dockSite != null)
			{
				dockSite.PointerCaptureLost -= OnDragPointerReleased;
				dockSite.PointerMoved -= OnDragPointerMoved;
				dockSite.PointerReleased -= OnDragPointerReleased;
				dockSite.HandleDrop(this, dragEnded, () => OnDragEnded(dragEnded));
			}
			// The release happens after the site handlers are detached, so a capture-lost event
			// raised by it no longer reaches OnDragPointerReleased.
			if (capturedPointer != null)
			{
				capturedPointer.Capture(null);
				capturedPointer = null;
			}
		}

		/// <summary>
		/// Only events whose sender is a DockSite are handled. The new bounds are the pointer
		/// position plus dragOffset, passed through GetAdjustedBounds as a Move so the window can
		/// correct them. The site is then told the raw pointer position.
		/// </summary>
		private void OnDragPointerMoved(object? sender, PointerEventArgs e)
		{
			if (!(sender is DockSite dockSite))
			{
				return;
			}
			FloatingWindowControl floatingWindowControl = FloatingWindow();
			if ((object)floatingWindowControl != null)
			{
				Point position = e.GetPosition(dockSite);
				Rect rect = floatingWindowControl.LayoutBounds;
				rect = rect.WithX((position.X + dragOffset.X));
				rect = rect.WithY((position.Y + dragOffset.Y));
				rect = floatingWindowControl.GetAdjustedBounds(rect, ResizeOperation.Move);
				floatingWindowControl.Left = rect.X;
				floatingWindowControl.Top = rect.Y;
				dockSite.NotifyWindowDragMove(position);
			}
		}

		private void OnPreviewEnded(object? sender, EventArgs e)
		{
			UpdateOpacity();
		}

		private void OnFloatingWindowLocationChanged(object? sender, RoutedEventArgs e)
		{
			FloatingWindowControl floatingWindowControl = FloatingWindow();
			// The location is stored only in the Normal state, so positions while maximized or
			// minimized do not overwrite the restored location. The canvas position is synced in
			// every state.
			if (floatingWindowControl != null && (floatingWindowControl.WindowState == WindowState.Normal))
			{
				StoreFloatingLocation();
			}
			SyncCanvasPosition();
		}

		private void OnFloatingWindowSizeChanged(object? sender, RoutedEventArgs e)
		{
			DockHost dockHost = DockHost;
			if ((object)dockHost != null)
			{
				FloatingWindowControl floatingWindowControl = FloatingWindow();
				// As with location, only a Normal-state size is stored as the floating size.
				if ((object)floatingWindowControl != null && (floatingWindowControl.WindowState == WindowState.Normal))
				{
					dockHost.FloatingWindowSize = floatingWindowControl.Bounds.Size;
				}
			}
		}

		private void OnFloatingWindowStateChanged(object? sender, RoutedEventArgs e)
		{
			DockHost dockHost = DockHost;
			if ((object)dockHost != null)
			{
				FloatingWindowControl floatingWindowControl = FloatingWindow();
				if ((object)floatingWindowControl != null)
				{
					// Unlike size and location, the window state is copied back whatever its
					// value.
					dockHost.FloatingWindowState = floatingWindowControl.WindowState;
				}
			}
		}

		private void StoreFloatingLocation()
		{
			DockHost? dockHost = DockHost;
			if ((object)dockHost != null)
			{
				dockHost.FloatingWindowLocation = GetFloatingPosition();
			}
		}

		/// <summary>
		/// Mirrors Left/Top into the Canvas attached properties, which place the window on the
		/// site.
		/// </summary>
		private void SyncCanvasPosition()
		{
			FloatingWindowControl floatingWindowControl = FloatingWindow();
			if ((object)floatingWindowControl != null)
			{
				Canvas.SetLeft(floatingWindowControl, floatingWindowControl.Left);
				Canvas.SetTop(floatingWindowControl, floatingWindowControl.Top);
			}
		}

		/// <summary>
		/// Acts only in the Normal state. The stored size goes out in FloatingWindowOpening, and a
		/// handler may replace it. Only a dimension that changed beyond IsCloseTo is applied, so a
		/// handler that leaves Size as it is changes nothing.
		/// </summary>
		protected override void OnDockingStarted()
		{
			DockHost? dockHost = DockHost;
			if ((object)dockHost == null)
			{
				return;
			}
			DockSite? dockSite = DockSite;
			if ((object)dockSite == null)
			{
				return;
			}
			FloatingWindowControl floatingWindowControl = FloatingWindow();
			if ((object)floatingWindowControl != null && floatingWindowControl.WindowState == WindowState.Normal)
			{
				Size originalSize = dockHost.FloatingWindowSize;
				FloatingWindowOpeningEventArgs floatingWindowOpeningEventArgs = new FloatingWindowOpeningEventArgs(dockHost)
				{
					Size = originalSize
				};
				dockSite.RaiseFloatingWindowOpening(floatingWindowOpeningEventArgs);
				Size size = floatingWindowOpeningEventArgs.Size;
				if (!originalSize.Width.IsCloseTo(size.Width))
				{
					floatingWindowControl.Width = size.Width;
				}
				if (!originalSize.Height.IsCloseTo(size.Height))
				{
					floatingWindowControl.Height = size.Height;
				}
			}
		}

		/// <summary>
		/// A refresh cancels any drag in progress, which is reported as not finished.
		/// </summary>
		public override void Refresh()
		{
			EndDrag(dragEnded: false);
		}

		protected FloatingWindowDragController GetDragState()
		{
			return dragController;
		}

		private void SetDragState(FloatingWindowDragController e)
		{
			dragController = e;
		}

		/// <summary>
		/// Returns (0, 0) when there is no window.
		/// </summary>
		public Point GetFloatingPosition()
		{
			FloatingWindowControl floatingWindowControl = FloatingWindow();
			if ((object)floatingWindowControl != null)
			{
				return new Point(floatingWindowControl.Left, floatingWindowControl.Top);
			}
			return default(Point);
		}

		public void SetFloatingPosition(Point e)
		{
			FloatingWindowControl floatingWindowControl = FloatingWindow();
			if ((object)floatingWindowControl != null)
			{
				floatingWindowControl.Left = e.X;
				floatingWindowControl.Top = e.Y;
			}
		}

		/// <summary>
		/// The content is detached and the DockSite read into a local before DockHost is cleared.
		/// The window is then removed from the site, and SetFloatingWindow(null) unhooks its events
		/// and bindings.
		/// </summary>
		protected override void OnGuideDocked()
		{
			FloatingWindowControl floatingWindowControl = FloatingWindow();
			if (floatingWindowControl != null)
			{
				DockSite? dockSite = DockSite;
				floatingWindowControl.Content = null;
				DockHost = null;
				if ((object)dockSite != null)
				{
					dockSite.RemoveFloatingWindow(floatingWindowControl);
				}
			}
			SetFloatingWindow(null);
		}

		/// <summary>
		/// A window that is not active is first attached through ApplyState(false, true, false).
		/// Any pending drag offset on the DockHost is used up: it is reset to zero and subtracted
		/// from the position. Example: offset (10, 0) moves Left from 200 to 190 and leaves Top as
		/// it is. Drag bounds are cleared and the drag begins only when the source event is a
		/// pointer press.
		/// </summary>
		protected override void ApplyDockSite(PointerSourceEventArgs e)
		{
			FloatingWindowControl floatingWindowControl = FloatingWindow();
			if (floatingWindowControl == null)
			{
				return;
			}
			if (!floatingWindowControl.IsActive)
			{
				ApplyState(false, true, false);
			}
			DockSite? dockSite = DockSite;
			if ((object)dockSite == null)
			{
				return;
			}
			PointerPressedEventArgs pointerPressedEventArgs = e.GetSourceEventArgs();
			if (pointerPressedEventArgs == null)
			{
				return;
			}
			DockHost? dockHost = DockHost;
			Vector? vector = ((dockHost != null) ? new Vector?(dockHost.GetDragOffset()) : default(Vector?));
			if (vector.HasValue)
			{
				Vector valueOrDefault = vector.GetValueOrDefault();
				if (valueOrDefault != Vector.Zero)
				{
					base.DockHost.SetDragOffset(Vector.Zero);
					if (valueOrDefault.X != 0.0)
					{
						floatingWindowControl.Left -= valueOrDefault.X;
					}
					if (valueOrDefault.Y != 0.0)
					{
						floatingWindowControl.Top -= valueOrDefault.Y;
					}
				}
			}
			dockSite.ClearDragBounds();
			BeginDrag(pointerPressedEventArgs);
		}

		/// <summary>
		/// Pushes the host's stored state onto the window, writing only when the two differ.
		/// </summary>
		protected override void ApplyHostLocation()
		{
			DockHost? dockHost = DockHost;
			if ((object)dockHost != null)
			{
				FloatingWindowControl floatingWindowControl = FloatingWindow();
				if ((object)floatingWindowControl != null && floatingWindowControl.WindowState != dockHost.FloatingWindowState)
				{
					floatingWindowControl.WindowState = dockHost.FloatingWindowState;
				}
			}
		}

		protected override void OnHostActivated()
		{
			ApplyBorderlessStyle();
		}

		protected abstract void ApplyBorderlessStyle();

		/// <summary>
		/// Derives size limits from border plus padding plus the host's content limits, and adds 28
		/// vertically when LayoutKind is not Themed. Minimums have floors of 136 by 50, and a
		/// maximum is never below its minimum. Example: border 1, padding 2 and a content min width
		/// of 100 give 106, so MinWidth becomes 136.
		/// </summary>
		protected override void ApplyHostClosed()
		{
			DockHost dockHost = DockHost;
			if ((object)dockHost == null)
			{
				return;
			}
			FloatingWindowControl floatingWindowControl = FloatingWindow();
			if (floatingWindowControl == null)
			{
				return;
			}
			Thickness borderThickness = floatingWindowControl.BorderThickness;
			double num = ((dockHost.LayoutKind != DockLayoutKind.Themed) ? 28.0 : 0.0);
			Size minSize = dockHost.GetMinimumContentSize();
			Size maxSize = dockHost.GetMaximumContentSize();
			Thickness thickness = dockHost.Padding;
			floatingWindowControl.MinWidth = Math.Max(136.0, borderThickness.Left + thickness.Left + minSize.Width + thickness.Right + borderThickness.Right);
			floatingWindowControl.MinHeight = Math.Max(50.0, borderThickness.Top + num + thickness.Top + minSize.Height + thickness.Bottom + borderThickness.Bottom);
			floatingWindowControl.MaxWidth = Math.Max(floatingWindowControl.MinWidth, borderThickness.Left + thickness.Left + maxSize.Width + thickness.Right + borderThickness.Right);
			floatingWindowControl.MaxHeight = Math.Max(floatingWindowControl.MinHeight, borderThickness.Top + num + thickness.Top + maxSize.Height + thickness.Bottom + borderThickness.Bottom);
		}

		protected virtual void UpdateOpacity()
		{
		}

		protected virtual void OnDragEnded(bool dragEnded)
		{
		}

		/// <summary>
		/// Without sizeToContent, OnDockingStarted runs and, when snapToScreen is set and the site
		/// enables snapping, GetFloatingHost pulls the window into the site. The window is attached
		/// in every case.
		/// </summary>
		public override void ApplyState(bool snapToScreen, bool isInitial, bool sizeToContent)
		{
			DockSite? dockSite = DockSite;
			if ((object)dockSite == null)
			{
				return;
			}
			FloatingWindowControl floatingWindowControl = FloatingWindow();
			if ((object)floatingWindowControl == null)
			{
				return;
			}
			if (!sizeToContent)
			{
				OnDockingStarted();
				if (snapToScreen && dockSite.IsFloatingWindowSnapToScreenEnabled)
				{
					GetFloatingHost();
				}
			}
			dockSite.AttachFloatingWindow(floatingWindowControl);
			if (sizeToContent)
			{
				floatingWindowControl.UpdateLayout();
				// Clearing Width/Height and measuring with unlimited space yields the content's
				// natural size, which is rounded up to whole units.
				floatingWindowControl.Width = double.NaN;
				floatingWindowControl.Height = double.NaN;
				floatingWindowControl.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
				floatingWindowControl.Width = Math.Ceiling(floatingWindowControl.DesiredSize.Width);
				floatingWindowControl.Height = Math.Ceiling(floatingWindowControl.DesiredSize.Height);
			}
		}

		/// <summary>
		/// Clamps the window's bounds into a rectangle at the origin the size of the site, using
		/// the site's snap threshold. Only coordinates that moved beyond IsCloseTo are written.
		/// </summary>
		protected override void GetFloatingHost()
		{
			DockSite dockSite = DockSite;
			FloatingWindowControl floatingWindowControl = FloatingWindow();
			if ((object)dockSite == null || (object)floatingWindowControl == null)
			{
				return;
			}
			Rect rectangle = new Rect(new Point(0.0, 0.0), dockSite.Bounds.Size);
			Rect rect = DockHostAdapter.ClampToBounds(floatingWindowControl.LayoutBounds, rectangle, dockSite.FloatingWindowSnapToScreenThreshold);
			if (!floatingWindowControl.Left.IsCloseTo(rect.Left))
			{
				floatingWindowControl.Left = rect.Left;
			}
			if (!floatingWindowControl.Top.IsCloseTo(rect.Top))
			{
				floatingWindowControl.Top = rect.Top;
			}
		}

		public override FloatingWindowControl GetFloatingWindowControl()
		{
			return FloatingWindow();
		}
	}
}
