/*
 * Carries the details of a pointer press on a tab item as a cancelable routed event argument,
 * through plain get/set pairs. Each setter only stores its value, so whatever raises the event
 * must fill the fields before handlers read them.
 */
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using Avalonia;
using Avalonia.Input;
using System;

namespace QuaneniaSoftware.Internal
{
    internal class TabItemPressEventArgs : AdvancedTabItemEventArgs
    {
        private PointerPressedEventArgs pointerPressedArgs;
        /// <summary>
        /// Nullable, so it stays null until SetPressPoint stores a point.
        /// </summary>
        private PixelPoint? pressPoint;
        private Vector dragOffset;
        /// <summary>
        /// Only stored here, never invoked; null until SetPressCallback is called.
        /// </summary>
        private Action pressCallback;
        /// <summary>
        /// Starts true, so dragging stays allowed unless SetIsDragEnabled(false) is called.
        /// </summary>
        private bool isDragEnabled = true;

        internal PointerPressedEventArgs GetPointerPressedArgs()
        {
            return pointerPressedArgs;
        }

        internal void SetPointerPressedArgs(PointerPressedEventArgs value)
        {
            pointerPressedArgs = value;
        }

        internal PixelPoint? GetPressPoint()
        {
            return pressPoint;
        }

        internal void SetPressPoint(PixelPoint? value)
        {
            pressPoint = value;
        }

        public Vector GetDragOffset()
        {
            return dragOffset;
        }

        public void SetDragOffset(Vector value)
        {
            dragOffset = value;
        }

        public Action GetPressCallback()
        {
            return pressCallback;
        }

        public void SetPressCallback(Action value)
        {
            pressCallback = value;
        }

        public bool GetIsDragEnabled()
        {
            return isDragEnabled;
        }

        public void SetIsDragEnabled(bool value)
        {
            isDragEnabled = value;
        }
    }
}
