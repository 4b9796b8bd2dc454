namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Data;

/// <summary>
/// Represents a window listed by the <see cref="StandardSwitcher"/>: its title.
/// </summary>
public class StandardSwitcherItem : ContentControl
{
	/// <summary>
	/// Identifies the <see cref="IsSelected"/> styled property.
	/// </summary>
	public static readonly StyledProperty<bool> IsSelectedProperty = AvaloniaProperty.Register<StandardSwitcherItem, bool>(nameof(IsSelected));

	/// <summary>
	/// Initializes a new instance of the <see cref="StandardSwitcherItem"/> class.
	/// </summary>
	/// <param name="window">The listed window.</param>
	internal StandardSwitcherItem(DockingWindow window)
	{
		this.Window = window;
		this.BindToProperty(ContentProperty, window, DockingWindow.TitleProperty, BindingMode.OneWay);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the item is the selected one.
	/// </summary>
	public bool IsSelected
	{
		get => this.GetValue(IsSelectedProperty);
		set => this.SetValue(IsSelectedProperty, value);
	}

	/// <summary>
	/// Gets the listed window.
	/// </summary>
	internal DockingWindow? Window { get; }

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);

		if (change.Property == IsSelectedProperty)
			this.PseudoClasses.Set(":selected", change.GetNewValue<bool>());
	}
}
