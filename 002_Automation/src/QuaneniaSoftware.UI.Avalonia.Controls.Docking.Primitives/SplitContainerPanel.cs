using System;
using System.Collections.Specialized;
using System.Linq;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// Represents a panel that lays out its slotted content elements in a
/// single-oriented grid with an optional splitter between the elements.
public class SplitContainerPanel : Panel, IOrientedElement {
	
	private readonly DeferrableObservableCollection<Control> slotElements = new();
	
	/// Identifies the  styled attached property.
	public static readonly AttachedProperty<double> SlotLengthProperty = AvaloniaProperty.RegisterAttached<Control, double>("SlotLength", typeof(SplitContainerPanel), 200);
	/// Identifies the  dependency property.
	public static readonly StyledProperty<Orientation> OrientationProperty = AvaloniaProperty.Register<SplitContainerPanel, Orientation>("Orientation", Orientation.Horizontal);
	
	static SplitContainerPanel() {
		// Keeps existing splitters oriented like the panel whenever Orientation changes.
		OrientationProperty.Changed.AddClassHandler<SplitContainerPanel>((x, _) => x.OnOrientationChanged());
	}
	
	/// Gets the orientation of the stacked elements.
	public Orientation Orientation {
		get => GetValue(OrientationProperty);
		set => SetValue(OrientationProperty, value);
	}

	private readonly System.Collections.Generic.List<SplitContainerSplitter> splitters = new();
	
	/// Gets the collection of slotted elements.
	public DeferrableObservableCollection<Control> SlotElements => slotElements;

	/// Initializes a new instance of the  class.
	public SplitContainerPanel() {
		slotElements.CollectionChanged += SlotElements_CollectionChanged;
	}

	private void MeasureSplitContainers(Size availableSize) {
		foreach (var child in SlotElements.OfType<SplitContainer>()) {
			// Nested split containers without an inner panel are measured with the full available
			// size first.
			if (child.InnerPanel == null) {
				child.Measure(availableSize);
			}
		}
	}

	/// Gets the owning split container.
	/// The owning split container.
	internal SplitContainer? GetParentSplitContainer() => this.FindAncestorOfType<SplitContainer>();

	/// Gets the number of splitters that are needed between the docking slot elements.
	internal int GetSplitterCount() => Math.Max(0, DockingSlotElementCount - 1);

	/// Gets the size of a single splitter.
	/// The size of a splitter.
	internal double GetSplitterSize() {
		var owningContainer = GetParentSplitContainer();
		if (owningContainer == null) { return 5; }

		var dockSite = owningContainer.DockSite;
		if (dockSite == null) { return 5; }
		
		var result = (double?)dockSite.SplitterSize;
		
		// Splitter size is a whole number of at least 1, and 5 when no dock site or size is
		// available.
		return Math.Round(Math.Max(1, result ?? 5));
	}
	
	/// Gets the total docked size of all docking slot elements.
	/// The total docked size of all docking slot elements.
	internal Size GetTotalDockedSize() {
		var elements = GetDockingSlotElements().ToArray();
		if (elements.Length == 0) {
			// With no docking elements, a fixed 200 by 200 is reported.
			return new Size(200, 200);
		}

		var splitterLength = GetSplitterSize();
		var length = GetSplitterCount() * splitterLength;
		// The docked ascent is never reported below 50.
		var ascent = 50.0;
		foreach (var element in elements.OfType<QuaneniaSoftware.Internal.DockedElement>()) {
			var elementDockedSize = element.DockedSize;
			length += OrientedElementExtensions.GetSizeExtent(this, elementDockedSize);
			ascent = Math.Max(ascent, OrientedElementExtensions.GetSizeAscent(this, elementDockedSize));
		}
		
		return OrientedElementExtensions.CreateSize(this, length, ascent);
	}
	
	/// Gets the maximum size of all division areas.
	/// The maximum size of all division areas.
	internal Size GetMaxSize() {
		var elements = GetDockingSlotElements().ToArray();
		if (elements.Length == 0) {
			// No docking elements means no upper bound.
			return new Size(Double.PositiveInfinity, Double.PositiveInfinity);
		}

		var splitterLength = GetSplitterSize();
		var length = GetSplitterCount() * splitterLength;
		// Ascent is the smallest element maximum, and stays infinite only if every maximum is.
		var ascent = Double.PositiveInfinity;
		foreach (var element in elements.OfType<QuaneniaSoftware.Internal.DockedElement>()) {
			var elementMaximumSize = element.MaxSize;
			length += OrientedElementExtensions.GetSizeExtent(this, elementMaximumSize);
			ascent = Math.Min(ascent, OrientedElementExtensions.GetSizeAscent(this, elementMaximumSize));
		}
		
		return OrientedElementExtensions.CreateSize(this, length, ascent);
	}
	
	/// Gets the minimum size of all division areas.
	/// The minimum size of all division areas.
	internal Size GetMinSize() {
		var elements = GetDockingSlotElements().ToArray();
		if (elements.Length == 0) {
			return new Size(0, 0);
		}
		
		var splitterLength = GetSplitterSize();
		var length = GetSplitterCount() * splitterLength;
		var ascent = 0.0;
		foreach (var element in elements.OfType<QuaneniaSoftware.Internal.DockedElement>()) {
			var elementMinimumSize = element.MinSize;
			length += OrientedElementExtensions.GetSizeExtent(this, elementMinimumSize);
			ascent = Math.Max(ascent, OrientedElementExtensions.GetSizeAscent(this, elementMinimumSize));
		}
		
		return OrientedElementExtensions.CreateSize(this, length, ascent);
	}
	
	/// Gets the number of docking slot elements.
	/// The number of docking slot elements.
	private int DockingSlotElementCount => GetDockingSlotElements().Count();

	/// Gets the slot elements that contain docking windows or a workspace.
	/// The docking slot elements.
	internal System.Collections.Generic.IEnumerable<Control> GetDockingSlotElements() => SlotElements.Where(IsDockingSlotElement);
	
	/// Gets a value indicating whether the specified control is a docked element that contains docking windows or a workspace.
	/// The control.
	/// 
	///   true if the specified control contains docking windows or a workspace; otherwise, false.
	/// 
	private static bool IsDockingSlotElement(Control e) {
		if (e is QuaneniaSoftware.Internal.DockedElement elementContainer) {
			return elementContainer.ContainsDockingWindows || elementContainer.ContainsWorkspace;
		}
		return false;
	}

	/// Raised when the  dependency property has changed.
	private void OnOrientationChanged() {
		foreach (var splitter in splitters) {
			splitter.Orientation = this.Orientation;
		}
		
		InvalidateMeasure();
		InvalidateArrange();
	}

	private void SlotElements_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) {
		// Reset clears Children, which also drops every splitter. The splitter list is cleared
		// too, so the loops below recreate the right number.
		if (e.Action == NotifyCollectionChangedAction.Reset) {
			Children.Clear();
			splitters.Clear();
			foreach (var element in slotElements) {
				if (element != null) Children.Add(element);
			}
		}
		else {
			if (e.OldItems != null) {
				foreach (var element in e.OldItems.OfType<Control>()) {
					if (element != null && Children.Contains(element)) Children.Remove(element);
				}
			}
			if (e.NewItems != null) {
				foreach (var element in e.NewItems.OfType<Control>()) {
					// New elements go to the front of Children, and splitters are appended at the
					// end, so splitters draw above the elements. Layout order comes from
					// SlotElements, not Children.
					if (element != null && !Children.Contains(element)) Children.Insert(0, element);
				}
			}
		}
		
		// One splitter is kept per gap between all slot elements, including those that hold no
		// docking windows or workspace. Any surplus beyond the docking gaps is hidden and given an
		// empty rectangle when the splitters are synchronized.
		var visibleElementCounter = Math.Max(0, slotElements.Count - 1);
		while (splitters.Count > visibleElementCounter) {
			// Surplus splitters are removed from the front, both from Children and the list.
			var splitter = splitters[0];
			Children.Remove(splitter);
			splitters.Remove(splitter);
		}
		while (splitters.Count < visibleElementCounter) {
			var splitter = new SplitContainerSplitter { Orientation = Orientation };
			Children.Add(splitter);
			splitters.Add(splitter);
		}
	}
	
	/// Updates the docked sizes of all docking slot elements from their slot lengths.
	internal void UpdateDockedSizes() {
		var elements = GetDockingSlotElements().ToArray();

		for (var counter = 0; counter < elements.Length; ++counter) {
			if (elements[counter] is not QuaneniaSoftware.Internal.DockedElement element) { continue; }

			// The extent comes from the slot length and the ascent is kept from the current docked
			// size.
			element.DockedSize = OrientedElementExtensions.CreateSize(this, GetSlotLength(elements[counter]!), OrientedElementExtensions.GetSizeAscent(this, element.DockedSize));
			if (element is not SplitContainer splitContainer) { continue; }

			// In a nested container laid out across this panel, each child spans the container's
			// full extent along this axis. Their extents are copied from it, keeping their own
			// ascents.
			if (splitContainer.Orientation == Orientation) { continue; }

			var splitContainerPanel = splitContainer.InnerPanel;
			if (splitContainerPanel == null) { continue; }
			foreach (var subElement in splitContainerPanel.GetDockingSlotElements().ToArray().OfType<QuaneniaSoftware.Internal.DockedElement>()) {
				subElement.DockedSize = OrientedElementExtensions.CreateSize(this, OrientedElementExtensions.GetSizeExtent(this, element.DockedSize), OrientedElementExtensions.GetSizeAscent(this, subElement.DockedSize));
			}
		}
	}
	
	/// Distributes the available length over the slot elements and optionally positions the splitters.
	/// The length available in the orientation of the panel.
	/// if set to true, the splitters are positioned between the elements.
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	private void SynchronizeSplitters(double splittingLength, bool synchronizeSplitters) {
		var splitterLength = GetSplitterSize();
		var totalElements = GetDockingSlotElements().ToArray();

		if (totalElements.Length > 0) {
			// Splitters take their fixed share first. Elements split what is left, which is never
			// negative.
			var availableLength = Math.Max(0, splittingLength - GetSplitterCount() * splitterLength);
			var relativeDistributionElements = new System.Collections.Generic.List<SplitterSlot>();
			var totalLength = 0.0;
			var totalMinLength = 0.0;
			QuaneniaSoftware.Internal.DockedElement? workspaceElement = null;
			Control? workspaceControl = null;

			// Collect the current lengths of the elements
			foreach (var control in totalElements) {
				if (control is not QuaneniaSoftware.Internal.DockedElement elementContainer) { continue; }

				if (elementContainer.ContainsWorkspace) {
					workspaceElement = elementContainer;
					workspaceControl = control;
					continue;
				}

				var elementMinSize = Math.Ceiling(OrientedElementExtensions.GetSizeExtent(this, elementContainer.MinSize));
				var elementMaxSize = Math.Ceiling(OrientedElementExtensions.GetSizeExtent(this, elementContainer.MaxSize));
				// The extent is clamped to the element's range, with the minimum winning over the
				// maximum. It is kept at least 1 and rounded up to whole pixels, e.g. 120.3 with
				// range 50..100 gives 100.
				var roundedElementLength = Math.Ceiling(Math.Max(1, Math.Max(elementMinSize, Math.Min(elementMaxSize, OrientedElementExtensions.GetSizeExtent(this, elementContainer.DockedSize)))));
				totalLength += roundedElementLength;
				totalMinLength += elementMinSize;

				relativeDistributionElements.Add(new SplitterSlot(control) {
					MinLength = elementMinSize,
					MaxLength = elementMaxSize,
					InitialLength = roundedElementLength,
					Length = roundedElementLength
				});
			}

			if (workspaceElement != null && workspaceControl != null) {
				var workspaceMinLength = Math.Ceiling(OrientedElementExtensions.GetSizeExtent(this, workspaceElement.MinSize));
				// The workspace absorbs the leftover only if it still gets at least its minimum.
				// E.g. 500 available, 300 for the others and a minimum of 100 gives the workspace
				// 200.
				if (totalLength <= availableLength - workspaceMinLength) {
					// The workspace takes the remaining space
					SetSlotLength(workspaceControl, availableLength - totalLength);
				}
				else if (totalMinLength <= availableLength - workspaceMinLength) {
					// The workspace gets its minimum length and the other elements are shrunk
					SetSlotLength(workspaceControl, workspaceMinLength);
					if (relativeDistributionElements.Count > 0) {
						// Takes the overflow off the other elements evenly. Each pass gives every
						// shrinkable element up to ceil(delta / count), capped at its slack above
						// its minimum. E.g. a delta of 10 over 3 elements gives 4, 4 and 2. The
						// loop stops once nothing can shrink or a pass frees nothing.
						var deltaLength = Math.Ceiling(Math.Max(0, totalLength - (availableLength - workspaceMinLength)));
						while (deltaLength > 0) {
							var relativeResizeableElements = relativeDistributionElements.Where(x => x.Length > x.MinLength);
							var resizeableCount = relativeResizeableElements.Count();
							if (resizeableCount == 0) { break; }

							var reducedLength = 0.0;
							var maxDelta = Math.Ceiling(deltaLength / resizeableCount);
							foreach (var element in relativeResizeableElements) {
								var relativeElementDelta = Math.Min(Math.Max(0, element.Length - element.MinLength), Math.Min(maxDelta, deltaLength));
								element.Length -= relativeElementDelta;
								reducedLength += relativeElementDelta;
								deltaLength -= relativeElementDelta;
							}
							if (reducedLength == 0) { break; }
						}
					}
				}
				else {
					// Not enough space, so distribute it equally
					var equalLength = Math.Floor(availableLength / totalElements.Length);
					SetSlotLength(workspaceControl, availableLength - relativeDistributionElements.Count * equalLength);
					foreach (var element in relativeDistributionElements) {
						element.Length = equalLength;
					}
				}
			}
			else {
				foreach (var element in relativeDistributionElements) {
					// The ratio is each element's share of the initial total, e.g. 100 and 300
					// give 0.25 and 0.75. It weights how much each element gives up or gains
					// below.
					element.Ratio = Math.Max(element.MinLength, element.InitialLength) / totalLength;
				}

				// Even the minimums do not fit, so minimums are ignored. Lengths are split evenly
				// and the last element takes the floor remainder, e.g. 100 over 3 gives 33, 33 and
				// 34.
				if (totalMinLength > availableLength) {
					// Not enough space, so distribute it equally and give the rest to the last element
					var remainingLength = availableLength;
					var equalLength = Math.Floor(remainingLength / totalElements.Length);
					for (var index = 0; index < relativeDistributionElements.Count; ++index) {
						if (index >= relativeDistributionElements.Count - 1) {
							relativeDistributionElements[index].Length = remainingLength;
							remainingLength = 0;
						}
						else {
							relativeDistributionElements[index].Length = equalLength;
							remainingLength = Math.Max(0, remainingLength - equalLength);
						}
					}
				}
				else if (relativeDistributionElements.Count > 0) {
					SplitterSlot? lastAdjustedElement = null;
					var deltaLength = totalLength - availableLength;

					if (deltaLength > 0) {
						// Too little space, so decrease the lengths by ratio
						deltaLength = Math.Ceiling(deltaLength);
						while (deltaLength > 0) {
							var relativeResizeableElements = relativeDistributionElements.Where(x => x.Length > x.MinLength);
							if (!relativeResizeableElements.Any()) { break; }

							var totalRatio = relativeResizeableElements.Sum(x => x.Ratio);
							var reducedLength = 0.0;
							foreach (var element in relativeResizeableElements) {
								// Each element moves at least 1 so every pass makes progress
								// despite rounding. The inner break stops the pass once the delta
								// is covered.
								var relativeElementDelta = Math.Min(Math.Max(0, element.Length - element.MinLength), Math.Max(1, Math.Round(element.Ratio / totalRatio * deltaLength)));
								element.Length -= relativeElementDelta;
								reducedLength += relativeElementDelta;
								lastAdjustedElement = element;
								if (deltaLength - reducedLength <= 0) { break; }
							}
							if (reducedLength == 0) { break; }
							deltaLength -= reducedLength;
						}
					}
					else if (deltaLength < 0) {
						// Too much space, so increase the lengths by ratio
						deltaLength = Math.Ceiling(Math.Abs(deltaLength));
						while (deltaLength > 0) {
							var relativeResizeableElements = relativeDistributionElements.Where(x => x.Length < x.MaxLength);
							if (!relativeResizeableElements.Any()) { break; }

							var totalRatio = relativeResizeableElements.Sum(x => x.Ratio);
							var increasedLength = 0.0;
							foreach (var element in relativeResizeableElements) {
								// Rounding per element can add more than the remaining delta. Any
								// negative remainder is handled after the loops.
								var relativeElementDelta = Math.Min(Math.Max(0, element.MaxLength - element.Length), Math.Max(1, Math.Round(element.Ratio / totalRatio * deltaLength)));
								element.Length += relativeElementDelta;
								increasedLength += relativeElementDelta;
								lastAdjustedElement = element;
							}
							if (increasedLength == 0) { break; }
							deltaLength -= increasedLength;
						}
					}

					// Correct any overshoot on the last adjusted element
					if (deltaLength < 0 && lastAdjustedElement != null) {
						lastAdjustedElement.Length = Math.Max(0, lastAdjustedElement.Length + deltaLength);
					}
				}
			}

			foreach (var element in relativeDistributionElements) {
				SetSlotLength(element.Control, element.Length);
			}
		}

		// Measure passes false, so splitter positions and neighbours are only set during arrange.
		if (!synchronizeSplitters) { return; }

		var position = 0.0;
		for (var index = 0; index < splitters.Count; ++index) {
			var splitter = splitters[index];
			// Positions accumulate slot lengths plus splitter sizes. E.g. slots of 100 and 150
			// with 5-wide splitters put splitters at 100 and 255.
			if (index < totalElements.Length - 1) {
				position += GetSlotLength(totalElements[index]);
				splitter.SetSplitterPosition(position);
				splitter.ElementBefore = totalElements[index];
				splitter.ElementAfter = totalElements[index + 1];
				splitter.IsHitTestVisible = true;
				position += splitterLength;
			}
			else {
				// Splitters with no docking gap to sit in cannot be hit and are later arranged
				// with an empty rectangle.
				splitter.IsHitTestVisible = false;
			}
		}
	}
	
	/// Measures the slot elements and splitters.
	/// A maximum size that the element should not exceed.
	/// The desired size of the panel.
	protected override Size MeasureOverride(Size availableSize) {
		var splitterLength = GetSplitterSize();
		var desiredSize = OrientedElementExtensions.CreateSize(this, GetSplitterCount() * splitterLength, 0);
		// Lengths are floored to whole pixels to match the ceiling-rounded element lengths.
		var size = Math.Floor(OrientedElementExtensions.GetSizeExtent(this, availableSize));
		var orthogonalSize = Math.Floor(OrientedElementExtensions.GetSizeAscent(this, availableSize));

		MeasureSplitContainers(availableSize);
		// Slot lengths must be distributed before the elements below are measured with them.
		SynchronizeSplitters(size, false);

		foreach (var element in slotElements) {
			if (element == null) { continue; }
			
			var slotLength = GetSlotLength(element);
			element.Measure(OrientedElementExtensions.CreateSize(this, slotLength, orthogonalSize));
			// Non-docking elements are measured but add nothing to the desired size, and they are
			// skipped in arrange.
			if (!IsDockingSlotElement(element)) { continue; }

			desiredSize = OrientedElementExtensions.CreateSize(this, OrientedElementExtensions.GetSizeExtent(this, desiredSize) + OrientedElementExtensions.GetSizeExtent(this, element.DesiredSize), Math.Max(OrientedElementExtensions.GetSizeAscent(this, desiredSize), OrientedElementExtensions.GetSizeAscent(this, element.DesiredSize)));
		}

		foreach (var splitter in splitters) {
			splitter.Measure(OrientedElementExtensions.CreateSize(this, splitterLength, orthogonalSize));
		}

		return desiredSize;
	}
	
	/// Arranges the slot elements and splitters.
	/// The final area within the parent that this object should use to
	/// arrange itself and its children.
	/// The actual size that is used after the element is arranged in layout.
	protected override Size ArrangeOverride(Size finalSize) {
		var size = Math.Floor(OrientedElementExtensions.GetSizeExtent(this, finalSize));
		var arg = Math.Floor(OrientedElementExtensions.GetSizeAscent(this, finalSize));
		SynchronizeSplitters(size, true);
		var num = 0.0;
		var splitterLength = GetSplitterSize();
		for (var index = 0; index < SlotElements.Count; ++index) {
			// Only docking elements take space; each is followed by one splitter length.
			if (SlotElements[index] is not { } element || !IsDockingSlotElement(element)) {
				continue;
			}

			var elementSize = GetSlotLength(element);
			var rect = Orientation == Orientation.Horizontal ? new Rect(num, 0, elementSize, arg) : new Rect(0, num, arg, elementSize);
			element.Arrange(rect);
			num += elementSize + splitterLength;
		}

		foreach (var splitter in splitters) {
			if (splitter.IsHitTestVisible) {
				if (Orientation == Orientation.Horizontal)
					splitter.Arrange(new Rect(splitter.GetSplitterPosition(), 0, splitterLength, arg));
				else
					splitter.Arrange(new Rect(0, splitter.GetSplitterPosition(), arg, splitterLength));
			}
			else {
				splitter.Arrange(new Rect());
			}
		}

		return finalSize;
	}

	/// The element's slot length.
	/// The object on which to set the attached property.
	/// The length of the slot for the element.
	public static double GetSlotLength(AvaloniaObject obj) => obj.GetValue(SlotLengthProperty);

	/// The element's slot length.
	/// The object on which to set the attached property.
	/// The value of the attached property.
	public static void SetSlotLength(AvaloniaObject obj, double value) => obj.SetValue(SlotLengthProperty, value);

	private class SplitterSlot {
		private readonly Control element;

		public SplitterSlot(Control element) {
			this.element = element ?? throw new ArgumentNullException(nameof(element));
		}

		public double InitialLength { get; set; }

		public double Ratio { get; set; }

		public Control Control => element;

		public double Length { get; set; }

		public double MaxLength { get; set; }

		public double MinLength { get; set; }
	}
}
