using System;

namespace QuaneniaSoftware.UI.Avalonia;

/// <summary>
/// Listens to an event for an instance without keeping the instance alive.
/// </summary>
/// <typeparam name="TInstance">The type of the listening instance.</typeparam>
/// <typeparam name="TEventArgs">The type of the event data.</typeparam>
public class WeakEventListener<TInstance, TEventArgs>
	where TInstance : class
{
	private readonly WeakReference<TInstance> instanceReference;
	private readonly Action<TInstance, object?, TEventArgs> onEvent;
	private Action<WeakEventListener<TInstance, TEventArgs>>? onDetach;

	/// <summary>
	/// Initializes a new instance of the <see cref="WeakEventListener{TInstance, TEventArgs}"/> class.
	/// </summary>
	/// <param name="instance">The listening instance, held weakly.</param>
	/// <param name="onEvent">Called with the instance when the event occurs.</param>
	/// <param name="onDetach">Called to unsubscribe <see cref="OnEvent"/> from the event.</param>
	public WeakEventListener(TInstance instance, Action<TInstance, object?, TEventArgs> onEvent, Action<WeakEventListener<TInstance, TEventArgs>> onDetach)
	{
		this.instanceReference = new WeakReference<TInstance>(instance);
		this.onEvent = onEvent;
		this.onDetach = onDetach;
	}

	/// <summary>
	/// Unsubscribes the listener from the event.
	/// </summary>
	public void Detach()
	{
		var detach = this.onDetach;
		this.onDetach = null;
		detach?.Invoke(this);
	}

	/// <summary>
	/// Handles the event: passes it on to the instance, or detaches if the instance no longer exists.
	/// </summary>
	/// <param name="source">The source of the event.</param>
	/// <param name="e">The event data.</param>
	public void OnEvent(object? source, TEventArgs e)
	{
		if (this.instanceReference.TryGetTarget(out var instance))
			this.onEvent(instance, source, e);
		else
			this.Detach();
	}
}
