/*
 * Defines the shared base for drag operations started from a pointer press on a window. It keeps
 * the owner window only through a weak reference and keeps the initial pressed-pointer arguments
 * for subclasses. Callers register move and completion handlers by chaining OnDragMove and
 * OnDragComplete. Subclasses supply the current pointer position and modifier-key state, and can
 * use GetPointerScreenPosition to turn pointer events into screen pixels. Dispose drops every
 * registered handler.
 */
namespace QuaneniaSoftware.Internal;

using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using QuaneniaSoftware.Logging;

internal abstract class DragOperationBase : DisposableObjectBase, DragListener, IDisposable
{
    // Fields
    internal Logger Logger;

    /// <summary>
    /// Held weakly so an ongoing drag does not keep the window alive; OwnerWindow turns into null
    /// once the window has been collected.
    /// </summary>
    private WeakReference<Window>? ownerWindowReference;
    private Action<DragListener>? dragCompleteCallback;
    private Action<DragListener>? dragMoveCallback;
    private PixelPoint? windowScreenPosition;
    private readonly PointerPressedEventArgs initialPointerArgs;
    private bool canceled;

    protected DragOperationBase(Window window, PointerPressedEventArgs pointerEventArgs)
    {
        this.Logger = LoggerFactory.DefaultInstance.CreateLogger(this.GetType());
        this.OwnerWindow = window;
        this.initialPointerArgs = pointerEventArgs;
    }

    /// <summary>
    /// Resolves the TopLevel from the event source, or from the owner window when the source is not
    /// a Visual; if neither yields a TopLevel, null is returned instead of a position.
    /// </summary>
    protected PixelPoint? GetPointerScreenPosition(PointerEventArgs e)
    {
        var topLevel = TopLevel.GetTopLevel(e.Source as Visual ?? this.OwnerWindow);
        if (topLevel != null)
        {
            // The position is first taken relative to the TopLevel, because PointToScreen expects
            // coordinates in that TopLevel's space.
            var position = e.GetPosition(topLevel);
            return topLevel.PointToScreen(position);
        }
        return null;
    }

    // Properties
    public abstract PixelPoint? CurrentPointerScreenPosition { get; }
    protected Action<DragListener>? DragCompleteCallback { get => this.dragCompleteCallback; private set => this.dragCompleteCallback = value; }
    protected Action<DragListener>? DragMoveCallback { get => this.dragMoveCallback; private set => this.dragMoveCallback = value; }
    protected PointerPressedEventArgs GetInitialPointerArgs() => this.initialPointerArgs;
    protected Window? OwnerWindow {
        get {
            // TryGetTarget fails after the window is collected, and the getter then reports null
            // rather than throwing.
            return this.ownerWindowReference?.TryGetTarget(out var target) == true ? target : null;
        }
        // Assigning null clears the reference instead of wrapping a null target.
        private set => this.ownerWindowReference = value == null ? null : new WeakReference<Window>(value);
    }
    public bool Canceled { get => this.canceled; protected set => this.canceled = value; }
    public PixelPoint? CurrentWindowScreenPosition { get => this.windowScreenPosition; set => this.windowScreenPosition = value; }
    public abstract bool IsCtrlKeyDown { get; }
    public abstract bool IsShiftKeyDown { get; }

    /// <summary>
    /// Clearing both delegates releases the subscribers so that later moves or completions invoke
    /// nothing.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        this.DragCompleteCallback = null;
        this.DragMoveCallback = null;
    }

    public DragListener OnDragComplete(Action<DragListener> callback)
    {
        // Delegate.Combine appends to any earlier handlers; combining with a null current value
        // yields just the new callback, and registering the same callback twice makes it run
        // twice.
        this.DragCompleteCallback = (Action<DragListener>)Delegate.Combine(this.DragCompleteCallback, callback);
        return this;
    }

    public DragListener OnDragMove(Action<DragListener> callback)
    {
        this.DragMoveCallback = (Action<DragListener>)Delegate.Combine(this.DragMoveCallback, callback);
        return this;
    }
    
}
