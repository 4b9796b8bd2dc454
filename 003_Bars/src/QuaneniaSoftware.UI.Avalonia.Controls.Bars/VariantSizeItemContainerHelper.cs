namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using System;
using global::Avalonia;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

/// <summary>
/// Assists with managing measurement and size variants.
/// </summary>
internal class VariantSizeItemContainerHelper {

	/// <summary>
	/// This holds the smallest extent measured just before a shrink step. It tells a later pass
	/// whether growing could help.
	/// </summary>
	private double? cachedExtent;
	private ReadOnlyCollection<SizeVariantInternal>? cachedVariantsInternal;
	private IVariantSizeItemContainer container;
	/// <summary>
	/// It starts true, so the first ApplyVariantSizing resets the variant index and applies sizes.
	/// </summary>
	private bool updatingCachedValues = true;
	private int variant1Index = -1;

	private static readonly QuaneniaSoftware.Logging.Logger Logger = QuaneniaSoftware.Logging.LoggerFactory.DefaultInstance.CreateLogger<VariantSizeItemContainerHelper>();

	/// <summary>Initializes a new instance of the <see cref="VariantSizeItemContainerHelper"/> class.</summary>
	/// <param name="container">The container.</param>
	public VariantSizeItemContainerHelper(IVariantSizeItemContainer container) => this.Container = container ?? throw new ArgumentNullException(nameof(container));

	/// <summary>
	/// Applies sizes to <see cref="IVariantSizeItem"/> anything that uses this helper from constraints and steps defined by the <see cref="SizeVariant"/> logic.
	/// </summary>
	internal virtual void ApplyResolvedItemSizes() {
		using var scope = Logger?.BeginScope();
		var items = this.Container.Items.ToArray();
		if (items.Length == 0) return;

		// These are the variants applied so far (index at or below VariantIndex), newest first.
		// FirstOrDefault then picks the latest one per item. For example, if item 2 has variants 0
		// (Medium) and 3 (Small) and VariantIndex is 4, item 2 gets Small.
		var maxVariant = this.VariantIndex != -1
			? this.VariantsInternal.Where(n => n.VariantIndex <= this.VariantIndex).OrderByDescending(x => x.VariantIndex).ToList()
			: null;

		// An item with no applied variant gets its largest supported size and last step.
		for (var i = items.Length - 1; i >= 0; i--) {
			var thisVariant = maxVariant?.FirstOrDefault(x => x.TargetItemIndex == i);
			var item = items[i];
			if (thisVariant == null) {
				item.VariantSize = GetMaxVariantSize(this.Container, item);
				var variantStepCount = Math.Max(1, item.GetVariantStepCount(item.VariantSize));
				if (variantStepCount > 0) item.VariantStepIndex = variantStepCount - 1;
			}
			else {
				item.VariantSize = thisVariant.Size;
				item.VariantStepIndex = thisVariant.StepIndex;
			}
		}

		// Update HasOverFlowedItems to ensure proper visibility
		this.UpdateHasOverFlowedItems(items);
	}

	/// <summary>
	/// Performs a basic measure of the items in this container and returns the desired <see cref="Size"/>.
	/// </summary>
	/// <param name="availableSize">The available size that has been given to the helper.</param>
	/// <returns></returns>
	internal Size BasicMeasure(Size availableSize) {
		var result = 0d;
		var crossSize = 0d;
		foreach (var item in this.Container.Items) {
			var resultSize = item.MeasureDesiredSize(this.Container, availableSize);
			// Extents along the orientation add up; the cross size is the largest item's.
			result += this.Container.GetSizeExtent(resultSize);
			crossSize = Math.Max(crossSize, this.Container.GetSizeAscent(resultSize));
		}

		return this.Container.CreateSize(result, crossSize);
	}

	/// <summary>Gets a value indicating whether it's possible to move to the next larger variant.</summary>
	internal bool CanMoveToNextLargerVariantItem {
		get {
			// Any applied variant (index not -1) can step back. From 0 the index goes to -1, which
			// means no variant is applied.
			if (this.VariantsInternal.Any()) return this.VariantIndex != -1;
			return false;
		}
	}

	/// <summary>Gets a value indicating whether it's possible to move to the next smaller variant.</summary>
	internal bool CanMoveToNextSmallerVariantItem {
		get {
			if (this.VariantsInternal.Any()) {
				var variantIndex = this.VariantIndex;
				if (variantIndex == -1) return true;
				if (variantIndex < 0) return false;
				return variantIndex < this.MaxVariantIndex;
			}
			return false;
		}
	}

	/// <summary>Gets the container participating in sizing.</summary>
	internal virtual IVariantSizeItemContainer Container { get; private set; }

	/// <summary>
	/// Creates the internal variants.
	/// </summary>
	/// <returns></returns>
	internal virtual ReadOnlyCollection<SizeVariantInternal> CreateVariantsInternal() {
		List<SizeVariantInternal> result = [];

		var items = this.Container.Items.ToList();
		var variantIndex = 0;

		// Iterate backwards to make sure things get collapsed at least once regardless what order they're in
		var itemMaximumVariants = new Dictionary<int, VariantSize>();

		// Track subcontainer items and their start and end indices
		Dictionary<int, HashSet<string>> subContainerIndexAndLastContainedItemKeysDictionary = [];
		HashSet<string>? lastContainedItemKeysForCurrentSubContainer = [];
		// Items are walked from last to first, so later items get lower variant indices and shrink
		// first.
		for (var i = items.Count - 1; i >= 0; i--) {
			var item = items[i];
			var maximumVariant = GetMaxVariantSize(this.Container, item);
			var variantSteps = Math.Max(1, item.GetVariantStepCount(maximumVariant));
			itemMaximumVariants[i] = maximumVariant;

			// Progressive steps
			for (var j = variantSteps - 2; j >= 0; j--) {
				result.Add(new SizeVariantInternal(variantIndex++, maximumVariant, j, i, item.Key));
			}

			// When we run into a subcontainer we'll remove the collected children from our dictionary of values
			if (item is ISubContainerVariantSizeItem subItem) {
				// Check to see if we can collapse the subcontainer
				if (item.IsVariantSizeSupported(this.Container, VariantSize.Collapsed))
					subContainerIndexAndLastContainedItemKeysDictionary[i] = lastContainedItemKeysForCurrentSubContainer;

				// Create a new set for the sub container
				lastContainedItemKeysForCurrentSubContainer = [];
			}
			else if (maximumVariant > VariantSize.Collapsed && item.Key != null)
				lastContainedItemKeysForCurrentSubContainer.Add(item.Key);
		}

		// Grab any defined size variants or variant sets
		var definedVariants = this.Container.Variants?.ToArray();
		var preStepCount = result.Count;
		if (definedVariants != null) {
			foreach (var variant in definedVariants) {
				switch (variant) {
					case ISizeVariant sizeVariant when sizeVariant.TargetKey is not null: {
						// We want to add in reverse so we get the proper orders
						var index = items.FindIndex(x => x.Key == sizeVariant.TargetKey);
						// A TargetKey that matches no item is skipped.
						if (index < 0) continue;
						var item = items[index];
						for (var i = Math.Max(1, item.GetVariantStepCount(sizeVariant.Size)) - 1; i >= 0; i--) {
							result.Add(new SizeVariantInternal(variantIndex++, sizeVariant.Size, i, index, sizeVariant.TargetKey));
						}

						break;
					}
					case IVariantSet variantSet:
						int? setVariantIndex = null;
						List<ISizeVariant>? progressiveVariants = null;

						// This is really targeting all the item and the last one should we order backwards before adding in to the result
						foreach (var subVariant in variantSet.SizeVariants) {
							if (subVariant is ISizeVariant sizeVariant) {
								var index = items.FindIndex(x => x.Key == sizeVariant.TargetKey);
								if (index < 0) continue;

								var item = items[index];
								var stepCount = Math.Max(1, item.GetVariantStepCount(sizeVariant.Size));
								var step = Math.Max(0, stepCount - 1);

								if (stepCount > 1) {
									progressiveVariants ??= [];
									progressiveVariants.Add(sizeVariant);
								}

								// All members of a set share one variant index, so they change
								// together at their last step. Steps below that follow afterwards,
								// each with its own index.
								setVariantIndex ??= variantIndex++;
								result.Add(new SizeVariantInternal(setVariantIndex.Value, sizeVariant.Size, step, index, sizeVariant.TargetKey));
							}
							else Logger?.LogWarning("{0} defines unsupported child {1} and will be ignored.", variantSet.GetType().Name, subVariant.GetType().Name);
						}

						if (progressiveVariants is not null) {
							foreach (var progressive in progressiveVariants) {
								// Only members whose key was found were added, so this index is
								// never -1.
								var index = items.FindIndex(x => x.Key == progressive.TargetKey);
								var item = items[index];
								for (var i = Math.Max(1, item.GetVariantStepCount(progressive.Size)) - 2; i >= 0; i--) {
									result.Add(new SizeVariantInternal(variantIndex++, progressive.Size, i, index, progressive.TargetKey));
								}
							}
						}

						break;
				}
			}
		}

		VariantSize[] defaultVariants;
		bool hasCustomVariants;
		// If predefined variants were added, ignore other item sizing variants except Collapsed
		if (result.Count > preStepCount) {
			defaultVariants = [VariantSize.Collapsed];
			hasCustomVariants = true;
		}
		else {
			defaultVariants = [VariantSize.Medium, VariantSize.Small, VariantSize.Collapsed];
			hasCustomVariants = false;
		}

		// With size variants fully determined, we can now build up the steps that involve items
		foreach (var size in defaultVariants) {
			for (var i = items.Count - 1; i >= 0; i--) {
				// Skip subcontainers and items without 'size' provider to ensure it's collapsed and made available as an option at least once
				if (((items[i] as ISubContainerVariantSizeItem)?.IsSubContainer == true) || !items[i].IsVariantSizeSupported(this.Container, size) || size >= itemMaximumVariants[i] || (hasCustomVariants && result.Any(x => x.TargetItemIndex == i && x.Size == size))) continue;
				for (var j = Math.Max(1, items[i].GetVariantStepCount(size)) - 1; j >= 0; j--) {
					result.Add(new SizeVariantInternal(variantIndex++, size, j, i, items[i].Key));
				}
			}
		}

		if (subContainerIndexAndLastContainedItemKeysDictionary.Any())
			AddCollapsedSubContainerVariants(result, items, subContainerIndexAndLastContainedItemKeysDictionary);

		return result.AsReadOnly();
	}

	/// <summary>
	/// Gets the maximum <see cref="VariantSize"/> that an item supports.
	/// </summary>
	/// <param name="container">The container that will contain the item.</param>
	/// <param name="item">The item to retrieve its max size for.</param>
	/// <returns></returns>
	internal static VariantSize GetMaxVariantSize(IVariantSizeItemContainer container, IVariantSizeItem item) {
		if (item is null) return VariantSize.Collapsed;

		return item.IsVariantSizeSupported(container, VariantSize.Large) ? VariantSize.Large :
			item.IsVariantSizeSupported(container, VariantSize.Medium) ? VariantSize.Medium :
			item.IsVariantSizeSupported(container, VariantSize.Small) ? VariantSize.Small : VariantSize.Collapsed;
	}

	/// <summary>
	/// When the Collapsed variant of the last remaining contained key is reached, the
	/// sub-container's Collapsed variant is inserted right after it with the same variant index.
	/// The sub-container therefore collapses in the same step as its last child. The key sets are
	/// emptied along the way.
	/// </summary>
	private static void AddCollapsedSubContainerVariants(IList<SizeVariantInternal> variants, IList<IVariantSizeItem> items, Dictionary<int, HashSet<string>> subContainers) {
		if (subContainers.Any()) {
			for (var i = 0; i < variants.Count; i++) {
				var variant = variants[i];
				if (variant.Size != VariantSize.Collapsed) continue;

				foreach (KeyValuePair<int, HashSet<string>> kvp in subContainers) {
					var lastContainedItemKeys = kvp.Value;
					if (variant.TargetKey == null || !lastContainedItemKeys.Contains(variant.TargetKey)) continue;

					lastContainedItemKeys.Remove(variant.TargetKey);
					if (lastContainedItemKeys.Any()) break;

					var subContainerIndex = kvp.Key;
					// The pre-increment skips over the inserted entry.
					variants.Insert(++i, new SizeVariantInternal(variant.VariantIndex, VariantSize.Collapsed, 0, subContainerIndex, items[subContainerIndex].Key));
					break;
				}
			}
		}
	}

	/// <summary>Gets the maximum found variant index.</summary>
	internal virtual int MaxVariantIndex {
		get {
			if (!this.VariantsInternal.Any()) return -1;
			return this.VariantsInternal.Max(x => x.VariantIndex);
		}
	}

	/// <summary>Attempts to move to the next group <see cref="SizeVariantInternal"/> should we be able to.</summary>
	/// <returns><see langword="true"/> if it was able to; otherwise <see langword="false"/>.</returns>
	internal bool MoveToNextLargerGroupVariant() {
		if (!this.CanMoveToNextLargerVariantItem) return false;

		var variantIndex = this.VariantIndex;
		// The VariantIndex setter reapplies the item sizes.
		this.VariantIndex = --variantIndex;
		return true;
	}

	/// <summary>Attempts to move to the next group <see cref="SizeVariantInternal"/> should we be able to.</summary>
	/// <returns><see langword="true"/> if it was able to; otherwise <see langword="false"/>.</returns>
	internal bool MoveToNextSmallerGroupVariant() {
		if (this.CanMoveToNextSmallerVariantItem) {
			var variantIndex = this.VariantIndex;
			this.VariantIndex = ++variantIndex;
			return true;
		}

		return false;
	}

	/// <summary>When the variant index is updated we should re compute our available steps.</summary>
	private void OnSizeVariantChanged() => this.ApplyResolvedItemSizes();

	/// <summary>When the container is updated we should re compute our available steps.</summary>
	private void OnContainerChanged() {
		// The setter already reapplies sizes when the index changes, so returning here avoids
		// applying them twice.
		if (this.VariantIndex != -1) {
			this.VariantIndex = -1;
			return;
		}
		this.ApplyResolvedItemSizes();
	}

	/// <summary>
	/// Updates HasOverFlowedItems flags to ensure proper visibility.
	/// </summary>
	/// <param name="items">The items with the <see cref="ISubContainerVariantSizeItem"/> the main items that contain things that should be resized.</param>
	private void UpdateHasOverFlowedItems(IList<IVariantSizeItem>? items) {
		var overflows = false;
		var foundCollapsed = false;
		if (items != null) {
			// A collapsed item marks the nearest sub-container before it. That sub-container shows
			// the overflow itself when OverflowsToSelf is set; otherwise the container's flag is
			// set. Collapsed items before the first sub-container set no flag.
			for (var i = items.Count - 1; i >= 0; i--) {
				var item = items[i];
				if (item is ISubContainerVariantSizeItem subContainer) {
					if (foundCollapsed) {
						if (subContainer.OverflowsToSelf) subContainer.HasOverflowedItems = true;
						else {
							subContainer.HasOverflowedItems = false;
							overflows = true;
						}
						foundCollapsed = false;
					}
					else subContainer.HasOverflowedItems = false;
				}
				else if (item.VariantSize == VariantSize.Collapsed)
					foundCollapsed = true;
			}
		}
		this.Container.HasOverflowedItems = overflows;
	}

	/// <summary>Gets the internal variants.</summary>
	internal virtual ReadOnlyCollection<SizeVariantInternal> VariantsInternal => this.cachedVariantsInternal ??= this.CreateVariantsInternal();

	/// <summary>
	/// Applies cached variant sizing.
	/// </summary>
	/// <param name="availableSize">The maximum available <see cref="Size"/>.</param>
	/// <returns>The resulting <see cref="Size"/>.</returns>
	public Size ApplyVariantSizing(Size availableSize) {

		// This throws only when both dimensions are non-positive; one positive dimension is enough
		// to pass.
		if (availableSize.Height <= 0 && availableSize.Width <= 0) throw new ArgumentException("Available size must define a positive non-zero height and width.", nameof(availableSize));

		// Recompute the steps after the cache was invalidated
		if (this.updatingCachedValues) {
			this.updatingCachedValues = false;
			this.OnContainerChanged();
		}

		// Get a baseline size
		var desiredSize = this.BasicMeasure(availableSize);
		var availableExtent = this.Container.GetSizeExtent(availableSize);

		// Each shrink step records the extent it left behind in cachedExtent, keeping the minimum.
		if (this.Container.GetSizeExtent(desiredSize) > availableExtent) {
			// Shrink until the items fit
			while (this.Container.GetSizeExtent(desiredSize) > availableExtent) {
				using (Logger?.BeginScope()) {
					if (!this.MoveToNextSmallerGroupVariant()) break;
					this.cachedExtent = Math.Min(this.cachedExtent ?? double.PositiveInfinity, this.Container.GetSizeExtent(desiredSize));
					desiredSize = this.BasicMeasure(availableSize);
				}
			}
		}
		else if (this.Container.GetSizeExtent(desiredSize) < availableExtent && (!this.cachedExtent.HasValue || this.cachedExtent.Value <= availableExtent)) {
			// Grow: a larger variant is not always wider, so start again from the largest one (cachedExtent, the smallest
			// extent of the variants before the current one, says whether one of them fits)
			this.cachedExtent = null;
			// Resetting to -1 reapplies the largest sizes before the items are measured again.
			this.VariantIndex = -1;
			desiredSize = this.BasicMeasure(availableSize);

			// Step back until the items fit
			while (this.Container.GetSizeExtent(desiredSize) > availableExtent) {
				using (Logger?.BeginScope()) {
					if (!this.MoveToNextSmallerGroupVariant()) break;
					this.cachedExtent = Math.Min(this.cachedExtent ?? double.PositiveInfinity, this.Container.GetSizeExtent(desiredSize));
					desiredSize = this.BasicMeasure(availableSize);
				}
			}
		}

		return desiredSize;
	}

	public virtual void InvalidateCache() {
		this.updatingCachedValues = true;
		this.cachedExtent = null;
		this.cachedVariantsInternal = null;
		this.VariantIndex = -1;
	}

	/// <summary>Gets or sets the index of the <see cref="SizeVariantInternal"/>.</summary>
	public virtual int VariantIndex {
		get => this.variant1Index;
		set {
			// Assigning the same value does not reapply sizes. -1 is always accepted; other values
			// must lie within 0..MaxVariantIndex, which builds the variants if needed.
			if (value == this.variant1Index) return;
			if (value == -1 || (0 <= value && value <= this.MaxVariantIndex)) this.variant1Index = value;
			else throw new ArgumentOutOfRangeException(nameof(value));

			this.OnSizeVariantChanged();
		}
	}

	/// <summary>
	/// Several entries may share a VariantIndex: members of a set, and a sub-container's Collapsed
	/// entry alongside its last child's.
	/// </summary>
	internal class SizeVariantInternal(int variantIndex, VariantSize size, int stepIndex, int targetItemIndex, string? targetKey = null) : ISizeVariant {
		public VariantSize Size { get; } = size;
		public int StepIndex { get; } = stepIndex;
		public int TargetItemIndex { get; } = targetItemIndex;
		public string? TargetKey { get; } = targetKey;
		public int VariantIndex { get; } = variantIndex;
	}
}
