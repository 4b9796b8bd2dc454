namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using System;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Interactivity;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>Represents a menu event.</summary>
public class BarMenuEventArgs : CancelRoutedEventArgs
{
	private readonly BarMenuKind kind;
	/// <summary>
	/// Items comes from Menu. A MenuFlyout or ItemsControl yields its Items, and any other object
	/// or null yields null.
	/// </summary>
	private AvaloniaObject? menu;
	private Object? owner;

	/// <summary>
	/// Initializes a new instance of the <see cref="BarMenuEventArgs"/> class.
	/// </summary>
	/// <param name="kind">The <see cref="BarMenuKind"/>.</param>
	public BarMenuEventArgs(BarMenuKind kind)
	{
		this.kind = kind;
	}

	/// <summary>
	/// Gets the <see cref="ItemCollection"/>, depending on the Kind.
	/// </summary>
	public ItemCollection? Items =>
		(Menu as MenuFlyout)?.Items ??
		(Menu as ItemsControl)?.Items;

	/// <summary>
	/// Gets the <see cref="BarMenuKind"/> describing the type of menu.
	/// </summary>
	public BarMenuKind Kind { get => this.kind; }

	/// <summary>
	/// Gets or sets the menu.
	/// </summary>
	public AvaloniaObject? Menu
	{
		get => this.menu;
		set => this.menu = value;
	}

	/// <summary>
	/// Gets or sets the menu's owner.
	/// </summary>
	public Object? Owner
	{
		get => this.owner;
		set => this.owner = value;
	}
}
