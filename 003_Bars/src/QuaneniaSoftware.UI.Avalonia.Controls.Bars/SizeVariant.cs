using Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a size variant.
/// </summary>
public class SizeVariant : VariantBase, ISizeVariant {

	/// <summary>
	/// Identifies the <see cref="Size" /> property.
	/// </summary>
	public static readonly StyledProperty<VariantSize> SizeProperty = AvaloniaProperty.Register<SizeVariant, VariantSize>(nameof(Size), VariantSize.Small);

	/// <summary>
	/// Identifies the <see cref="TargetKey" /> property.
	/// </summary>
	public static readonly StyledProperty<string?> TargetKeyProperty = AvaloniaProperty.Register<SizeVariant, string?>(nameof(TargetKey));

	/// <summary>
	/// Initializes a new instance.
	/// </summary>
	public SizeVariant() {
	}
		
	/// <summary>
	/// Initializes a new instance.
	/// </summary>
	public SizeVariant(string targetKey, VariantSize size) : this() {
		// These go through the styled properties as local values, which take precedence over style
		// setters.
		this.TargetKey = targetKey;
		this.Size = size;
	}

	/// <summary>
	/// Gets or sets the size.
	/// </summary>
	public VariantSize Size {
		// Returns Small when no value has been set.
		get => this.GetValue(SizeProperty);
		set => this.SetValue(SizeProperty, value);
	}
	
	/// <summary>
	/// Gets or sets the target item key.
	/// </summary>
	public string? TargetKey {
		// Returns null when no key has been set.
		get => this.GetValue(TargetKeyProperty);
		set => this.SetValue(TargetKeyProperty, value);
	}
	
}
