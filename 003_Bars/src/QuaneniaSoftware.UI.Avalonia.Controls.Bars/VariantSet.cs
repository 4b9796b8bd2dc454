using System.Collections.Generic;
using Avalonia;
using Avalonia.Data;
using Avalonia.Metadata;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a variant set.
/// </summary>
public class VariantSet : VariantBase, IVariantSet {

	/// <summary>
	/// Identifies the <see cref="SizeVariants" /> property.
	/// </summary>
	public static readonly StyledProperty<SizeVariantCollection?> SizeVariantsProperty = AvaloniaProperty.Register<VariantSet, SizeVariantCollection?>(nameof(SizeVariants));

	/// <summary>
	/// Initializes a new instance.
	/// </summary>
	public VariantSet() {
		// Initialize the collections
		this.SizeVariants = new();
	}
	
	/// <summary>
	/// Initializes a new instance.
	/// </summary>
	/// <param name="variants">The variants that are members of the set.</param>
	public VariantSet(IEnumerable<SizeVariant>? variants) : this() {
		if (variants != null) {
			// This relies on the chained parameterless constructor having already created the
			// collection. A null argument leaves the set empty.
			foreach (var item in variants) this.SizeVariants.Add(item);
		}
	}

	/// <summary>
	/// Initializes a new instance.
	/// </summary>
	/// <param name="variants">The variants that are members of the set.</param>
	public VariantSet(params SizeVariant[]? variants) : this((IEnumerable<SizeVariant>?) variants) {
	}

	/// <summary>
	/// This returns the current property value, so it is null if SizeVariants has been set to null.
	/// </summary>
	IEnumerable<ISizeVariant> IVariantSet.SizeVariants => this.SizeVariants;

	/// <summary>
	/// Gets the collection of size variants in the set.
	/// </summary>
	[Content]
	public SizeVariantCollection? SizeVariants {
		get => this.GetValue(SizeVariantsProperty);
		// Replacing the collection drops the items added by a constructor.
		set => this.SetValue(SizeVariantsProperty, value);
	}

}
