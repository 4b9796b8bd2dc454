/*
 * Moves a window to follow the pointer. Construction restores a maximized window, captures the
 * pointer (on the element that already holds it, or else on the owner window) and subscribes to
 * pointer events and tunnelling key events. Each pointer move places the window at its start
 * position plus the pointer's offset from its start point, and calls DragMoveCallback before
 * applying the position. Releasing the pointer ends the drag normally. Losing capture, pressing
 * Escape or disposing cancels it and puts the window back where it started. Both paths end with
 * DragCompleteCallback.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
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
	internal class WindowDragOperation : DragOperationBase
	{
		/// <summary>
		/// The element whose pointer events are followed: either the pointer's existing capture
		/// target or the owner window.
		/// </summary>
		private Avalonia.Input.InputElement captureElement;

		private Avalonia.Input.IPointer capturedPointer;

		/// <summary>
		/// The last pointer screen point, which CurrentPointerScreenPosition returns.
		/// </summary>
		private System.Nullable<Avalonia.PixelPoint> currentPointerScreenPosition;

		/// <summary>
		/// Class-wide key handlers, which StopCapture disposes.
		/// </summary>
		private System.IDisposable keyDownSubscription;

		private System.IDisposable keyUpSubscription;

		private bool isDragging;

		/// <summary>
		/// The left and right keys are tracked separately, so releasing one Ctrl key while the
		/// other is still held leaves IsCtrlKeyDown true.
		/// </summary>
		private bool isLeftCtrlDown;

		private bool isRightCtrlDown;

		private bool isLeftShiftDown;

		private bool isRightShiftDown;

		/// <summary>
		/// The pointer anchor for offsets. It comes from the constructor argument, from the initial
		/// pointer args or from the first move.
		/// </summary>
		private System.Nullable<Avalonia.PixelPoint> startPointerScreenPosition;

		private System.Nullable<Avalonia.PixelPoint> startWindowScreenPosition;

		internal WindowDragOperation(Avalonia.Controls.Window window, Avalonia.Input.PointerPressedEventArgs e, System.Nullable<Avalonia.PixelPoint> pointerScreenPosition) : base(window, e)
		{
			// Leaving the maximized state first means StartDrag records the position of the
			// normal-size window.
			if (window.WindowState == Avalonia.Controls.WindowState.Maximized)
			{
				window.WindowState = Avalonia.Controls.WindowState.Normal;
			}
			startPointerScreenPosition = pointerScreenPosition;
			StartDrag();
		}

		private void StartCapture()
		{
			capturedPointer = GetInitialPointerArgs().Pointer;
			// Reuses the element that already holds the capture. If there is none, the owner
			// window captures the pointer.
			captureElement = capturedPointer.Captured as InputElement;
			if (captureElement == null)
			{
				Window window = OwnerWindow;
				if (window != null)
				{
					captureElement = window;
					capturedPointer.Capture(window);
				}
			}

			if (captureElement != null)
			{
				captureElement.PointerCaptureLost += OnCaptureElementPointerCaptureLost;
				captureElement.PointerMoved += OnCaptureElementPointerMoved;
				captureElement.PointerReleased += OnCaptureElementPointerReleased;
			}

			// These handlers are registered for all InputElements with handledEventsToo set to
			// true, so Ctrl, Shift and Escape are seen even after another element has handled
			// them.
			keyDownSubscription = InputElement.KeyDownEvent.AddClassHandler<InputElement>(OnKeyDown, RoutingStrategies.Tunnel, true);
			keyUpSubscription = InputElement.KeyUpEvent.AddClassHandler<InputElement>(OnKeyUp, RoutingStrategies.Tunnel, true);
		}

		private void UpdateDrag(Avalonia.Input.PointerEventArgs e)
		{
			// A move with no screen position is ignored.
			PixelPoint? pointerPosition = UpdatePointerScreenPosition(e);
			if (!pointerPosition.HasValue)
				return;

			PixelPoint currentPointer = pointerPosition.GetValueOrDefault();
			if (!startPointerScreenPosition.HasValue)
				startPointerScreenPosition = currentPointer;

			if (!isDragging || !startPointerScreenPosition.HasValue)
				return;

			PixelPoint startPointer = startPointerScreenPosition.GetValueOrDefault();
			if (!startWindowScreenPosition.HasValue)
				return;

			PixelPoint startWindow = startWindowScreenPosition.GetValueOrDefault();
			Window window = OwnerWindow;
			if (window == null)
				return;

			// Example: with the window starting at (100,200), the pointer starting at (500,300)
			// and the pointer now at (530,290), the offset is (30,-10) and the new position is
			// (130,190).
			int deltaX = currentPointer.X - startPointer.X;
			int deltaY = currentPointer.Y - startPointer.Y;
			PixelPoint newPosition = new PixelPoint(startWindow.X + deltaX, startWindow.Y + deltaY);
			// An unchanged position skips the callback.
			if (window.Position.Equals(newPosition))
				return;

			CurrentWindowScreenPosition = newPosition;
			DragMoveCallback?.Invoke(this);
			// The value is read after the callback, so a callback that changes
			// CurrentWindowScreenPosition decides where the window goes. If the callback sets it
			// to null, newPosition is used.
			window.Position = CurrentWindowScreenPosition.GetValueOrDefault(newPosition);
		}

		private void OnCaptureElementPointerCaptureLost(System.Object sender, Avalonia.Input.PointerCaptureLostEventArgs e)
		{
			// Losing capture cancels the drag.
			EndDrag(true);
		}

		private void OnCaptureElementPointerMoved(System.Object sender, Avalonia.Input.PointerEventArgs e)
		{
			UpdateDrag(e);
		}

		private void OnCaptureElementPointerReleased(System.Object sender, Avalonia.Input.PointerReleasedEventArgs e)
		{
			EndDrag(false);
		}

		private void OnKeyDown(Avalonia.Input.InputElement sender, Avalonia.Input.KeyEventArgs e)
		{
			bool wasCtrlKeyDown = IsCtrlKeyDown;
			bool wasShiftKeyDown = IsShiftKeyDown;

			// Escape is marked as handled and cancels the drag, which also restores the start
			// position.
			if (e.Key == Key.Escape)
			{
				e.Handled = true;
				EndDrag(true);
			}
			else if (e.Key == Key.LeftCtrl)
				isLeftCtrlDown = true;
			else if (e.Key == Key.RightCtrl)
				isRightCtrlDown = true;
			else if (e.Key == Key.LeftShift)
				isLeftShiftDown = true;
			else if (e.Key == Key.RightShift)
				isRightShiftDown = true;

			// The callback runs only when the combined Ctrl or Shift state flips, not on every key
			// press.
			if (wasCtrlKeyDown != IsCtrlKeyDown || wasShiftKeyDown != IsShiftKeyDown)
				DragMoveCallback?.Invoke(this);
		}

		private void OnKeyUp(Avalonia.Input.InputElement sender, Avalonia.Input.KeyEventArgs e)
		{
			bool wasCtrlKeyDown = IsCtrlKeyDown;
			bool wasShiftKeyDown = IsShiftKeyDown;

			if (e.Key == Key.LeftCtrl)
				isLeftCtrlDown = false;
			else if (e.Key == Key.RightCtrl)
				isRightCtrlDown = false;
			else if (e.Key == Key.LeftShift)
				isLeftShiftDown = false;
			else if (e.Key == Key.RightShift)
				isRightShiftDown = false;

			if (wasCtrlKeyDown != IsCtrlKeyDown || wasShiftKeyDown != IsShiftKeyDown)
				DragMoveCallback?.Invoke(this);
		}

		private void StopCapture()
		{
			// Disposing the subscriptions removes the class-wide key handlers.
			keyDownSubscription?.Dispose();
			keyUpSubscription?.Dispose();

			if (captureElement != null)
			{
				captureElement.PointerCaptureLost -= OnCaptureElementPointerCaptureLost;
				captureElement.PointerMoved -= OnCaptureElementPointerMoved;
				captureElement.PointerReleased -= OnCaptureElementPointerReleased;
			}

			// The capture-lost handler has already been detached, so releasing the capture here
			// does not call EndDrag again.
			if (capturedPointer != null)
			{
				capturedPointer.Capture(null);
				capturedPointer = null;
			}
		}

		private void StartDrag()
		{
			// Guards against starting a drag twice.
			if (isDragging)
				return;

			isDragging = true;
			Canceled = false;
			StartCapture();

			Window window = OwnerWindow;
			// If there is no owner window, this stays null, so UpdateDrag never moves the window
			// and EndDrag has nothing to restore.
			startWindowScreenPosition = window?.Position;

			if (!startPointerScreenPosition.HasValue)
				startPointerScreenPosition = GetPointerScreenPosition(GetInitialPointerArgs());
		}

		private void EndDrag(bool cancel)
		{
			// After the first call, later calls do nothing. For example, Dispose after a normal
			// release leaves that result as it was.
			if (!isDragging)
				return;

			isDragging = false;
			Canceled = cancel;
			StopCapture();

			Window window = OwnerWindow;
			// Only a canceled drag restores the start position.
			if (window != null && cancel && startWindowScreenPosition.HasValue)
				window.Position = startWindowScreenPosition.GetValueOrDefault();

			// Runs after Canceled is set and any restore is done, so the callback sees the final
			// state.
			DragCompleteCallback?.Invoke(this);
		}

		private System.Nullable<Avalonia.PixelPoint> UpdatePointerScreenPosition(Avalonia.Input.PointerEventArgs e)
		{
			currentPointerScreenPosition = GetPointerScreenPosition(e);
			return currentPointerScreenPosition;
		}

		public override System.Nullable<Avalonia.PixelPoint> CurrentPointerScreenPosition => currentPointerScreenPosition;

		protected override void Dispose(bool disposing)
		{
			// Disposing during an active drag cancels it.
			if (disposing)
				EndDrag(true);

			base.Dispose(disposing);
		}

		public override bool IsCtrlKeyDown => isLeftCtrlDown || isRightCtrlDown;

		public override bool IsShiftKeyDown => isLeftShiftDown || isRightShiftDown;
	}
}
