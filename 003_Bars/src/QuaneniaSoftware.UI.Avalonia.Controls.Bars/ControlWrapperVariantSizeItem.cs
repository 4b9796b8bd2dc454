/*
 * Adapts any layoutable element to IVariantSizeItem so it can take part in variant-size layout
 * while offering only the Small size with a single step. Its key and measured size both come from
 * the wrapped element, which must be non-null.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

internal class ControlWrapperVariantSizeItem : IVariantSizeItem {

	private Layoutable wrappedElement;
	private VariantSize variantSize = VariantSize.Small;

	public ControlWrapperVariantSizeItem(Layoutable wrappedElement) {
		this.WrappedElement = wrappedElement ?? throw new ArgumentNullException(nameof(wrappedElement));
	}

	int IVariantSizeItem.GetVariantStepCount(VariantSize variantSize) {
		return 1;
	}

	bool IVariantSizeItem.IsVariantSizeSupported(IVariantSizeItemContainer container, VariantSize variantSize) {
		return variantSize == VariantSize.Small;
	}

	string IVariantSizeItem.Key => BarControlService.GetKey(this.WrappedElement);

	Size IVariantSizeItem.MeasureDesiredSize(IVariantSizeItemContainer container, Size availableSize) {
		if (container == null) throw new ArgumentNullException(nameof(container));
		
		// The element is measured with unlimited space along CreateSize's first axis and the
		// container's ascent extent on the other, so it reports its natural length there.
		this.WrappedElement.Measure(container.CreateSize(double.PositiveInfinity, container.GetSizeAscent(availableSize)));
		return this.WrappedElement.DesiredSize;
	}

	VariantSize IVariantSizeItem.VariantSize {
		get => this.variantSize;
		set => this.variantSize = value;
		
	}

	/// <summary>
	/// Always zero, matching the single step reported above. Assigned values are discarded.
	/// </summary>
	int IVariantSizeItem.VariantStepIndex {
		get => 0;
		set { }
	}

	public static bool IsSupported(Layoutable element) {
		switch (element) {
			case null:
			case RibbonControlGroup:
			case Separator:
				return false;
			default: 
				return element is not RibbonMultiRowControlGroup;
		}
	}
	
	public Layoutable WrappedElement {
		get => this.wrappedElement;
		private set => this.wrappedElement = value;
	}

}
