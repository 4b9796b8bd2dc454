#region Imports

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Metadata;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Themes;

#endregion

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives {
	/// <summary>
	/// Represents a panel that manages the operation of menus.
	/// </summary>
	[ToolboxItem(false)]
	public class BarMenuPanel : Panel, ICustomKeyboardNavigation, INavigableContainer, IRenderingControl {
		#region Fields

		private readonly List<double> separatorVerticalPositions = new List<double>();

		#endregion

		#region Constructors

		/// <summary>
		/// Static constructor for <see cref="BarMenuPanel"/>.
		/// </summary>
		static BarMenuPanel() {
			// Focusable but not a tab stop. Focus reaches the panel in other ways, and Tab does
			// not stop on it.
			FocusableProperty.OverrideDefaultValue<BarMenuPanel>(true);
			IsTabStopProperty.OverrideDefaultValue<BarMenuPanel>(false);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the resizable popup content host that contains this panel.
		/// </summary>
		/// <value>
		/// The resizable popup content host, if any.
		/// </value>
		private ResizablePopupContentHost? PopupContentHost {
			get => this.FindAncestorOfType<ResizablePopupContentHost>(false);
		}

		#endregion

		#region Methods

		#region ICustomKeyboardNavigation / INavigableControl Methods

		(bool handled, IInputElement? next) ICustomKeyboardNavigation.GetNext(IInputElement element, NavigationDirection direction) {
			var next = this.GetControl(element, direction);
			// Handled only when a target is found, otherwise default navigation continues.
			return (next != null, next);
		}

		IInputElement? INavigableContainer.GetControl(NavigationDirection direction, IInputElement? from, bool wrap) {
			return this.GetControl(from!, direction);
		}

		void IRenderingControl.Render(DrawingContext context) {
			if (this.separatorVerticalPositions.Any()) {
				var app = Application.Current;
				// Nothing is drawn if the resource is missing or is not a brush.
				if ((app != null)&&app.TryGetResource(ThemeResourceKind.MenuGallerySeparatorLineBrush.ToResourceKey(), this.ActualThemeVariant, out object? value)) {
					if (value is IBrush brush) {
						foreach (var position in this.separatorVerticalPositions)
							context.DrawRectangle(brush, null, new Rect(0, position, this.Bounds.Width, 1));
					}
				}
			}
		}

		#endregion
		
		/// <summary>
		/// Gets the element to navigate to, wrapping to the last or first element when moving up or down past the ends.
		/// </summary>
		/// <param name="relatedTo">The item currently related to.</param>
		/// <param name="direction">The direction.</param>
		/// <returns>The item to navigate to.</returns>
		private IInputElement? GetControl(IInputElement relatedTo, NavigationDirection direction) {
			var result = KeyboardNavigationHelper.GetNext(relatedTo, direction, this);
			// Only Up and Down wrap around. Other directions that find nothing return null.
			if (result == null) {
				if (direction == NavigationDirection.Up)
					result = KeyboardNavigationHelper.GetNext(relatedTo, NavigationDirection.Last, this);
				else if (direction == NavigationDirection.Down)
					result = KeyboardNavigationHelper.GetNext(relatedTo, NavigationDirection.First, this);
			}
			return result;
		}
		
		/// <summary>
		/// Gets the visible child controls to lay out, removing separators that should be hidden.
		/// </summary>
		/// <param name="children">The child controls.</param>
		/// <param name="firstGallery">The topmost gallery among the child controls.</param>
		/// <param name="autoHiddenChildElements">A <see cref="List{T}"/> of child elements that automatically hide.</param>
		private void GetVerticalChildElementPositions(out IList<Control> children, out BarMenuGallery? firstGallery, out IList<Control>? autoHiddenChildElements) {
			children = this
				.Children
				.Where(c => c.IsVisible)
				.ToList();
			firstGallery = null;
			autoHiddenChildElements = null;

			var hideSeparator = true;
			// Walks from the bottom up so each separator knows what lies below it. Starting true
			// drops a trailing separator. Because the walk overwrites firstGallery, it ends up
			// holding the topmost gallery.
			for (var i = children.Count - 1; i >= 0; i--) {
				var c = children[i];

				if (c is BarMenuGallery gallery) {
					// A separator directly below a gallery that draws its own surrounding lines is
					// dropped unless a regular item follows it, so only the drawn line remains.
					if (hideSeparator && gallery.AreSurroundingSeparatorsAllowed && (i + 1 < children.Count) && (children[i + 1] is BarMenuSeparator nextSeparator)) {
						children.RemoveAt(i + 1);
						if (autoHiddenChildElements == null)
							autoHiddenChildElements = new List<Control>();
						autoHiddenChildElements.Add(nextSeparator);
					}
					firstGallery = gallery;
					hideSeparator = gallery.AreSurroundingSeparatorsAllowed;
				}
				else if (c is BarMenuSeparator) {
					// A separator is dropped when nothing follows it, another separator follows
					// it, or a gallery with surrounding separators follows it.
					if (hideSeparator) {
						children.RemoveAt(i);
						if (autoHiddenChildElements == null)
							autoHiddenChildElements = new List<Control>();
						autoHiddenChildElements.Add(c);
					}
					hideSeparator = true;
				}
				else {
					hideSeparator = false;
				}
			}

			// The bottom-up walk never removes a leading separator that has items below it, so it
			// is removed here.
			if (children.FirstOrDefault() is BarMenuSeparator topSeparator) {
				children.RemoveAt(0);
				if (autoHiddenChildElements == null)
					autoHiddenChildElements = new List<Control>();
				autoHiddenChildElements.Add(topSeparator);
			}
		}
		
		/// <summary>
		/// When implemented in a derived class, returns class-specific arrangement behavior.
		/// </summary>
		/// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
		/// <returns>The actual size that is used after the element is arranged in layout.</returns>
		protected override Size ArrangeOverride(Size finalSize) {
			this.GetVerticalChildElementPositions(out var children, out var firstGallery, out var autoHiddenChildElements);

			if (autoHiddenChildElements != null)
				foreach (var child in autoHiddenChildElements)
					child.Arrange(new Rect(-100, -100, 0, 0));

			var childTotalHeight = 0d;
			var isSeparatorAddedBefore = false;
			foreach (var child in children) {
				var gallery = child as BarMenuGallery;
				var isSeparatorAllowed = gallery is not null && gallery.AreSurroundingSeparatorsAllowed;
				
				// A 3-pixel gap goes after every separator-allowing gallery, and before one unless
				// it is at the top. This must match MeasureOverride and the second loop below.
				if (isSeparatorAddedBefore || (isSeparatorAllowed && childTotalHeight > 0d)) {
					childTotalHeight += 3d;
				}
				
				isSeparatorAddedBefore = isSeparatorAllowed;

				if (child != firstGallery)
					childTotalHeight += child.DesiredSize.Height;
			}
			// The topmost gallery takes whatever height the other items leave. For example, 400
			// minus 250 gives 150, and it is never negative.
			var firstGalleryHeight = Math.Max(0, finalSize.Height - childTotalHeight);
			var totalHeight = 0d;
			isSeparatorAddedBefore = false;
			this.separatorVerticalPositions.Clear();
			foreach (var child in children) {
				var gallery = child as BarMenuGallery;
				var isSeparatorAllowed = gallery is not null && gallery.AreSurroundingSeparatorsAllowed;
				
				if (isSeparatorAddedBefore || (isSeparatorAllowed && totalHeight > 0d)) {
					// The 1-pixel line sits in the middle of the 3-pixel gap.
					this.separatorVerticalPositions.Add(totalHeight + 1);
					totalHeight += 3d;
				}
				
				isSeparatorAddedBefore = isSeparatorAllowed;

				var rect = (child == firstGallery)
					? new Rect( 0, totalHeight, Math.Max(0, finalSize.Width), firstGalleryHeight )
					: new Rect( 0, totalHeight, Math.Max(0, finalSize.Width), child.DesiredSize.Height );

				child.Arrange(rect);
				totalHeight += rect.Height;
			}
			
			return finalSize;
		}

		/// <summary>
		/// When implemented in a derived class, returns class-specific layout behavior.
		/// </summary>
		/// <param name="constraint">An upper limit that should not be exceeded.</param>
		/// <returns>The size that this object determines it needs during layout, based on its calculations of child object allotted sizes.</returns>
		protected override Size MeasureOverride(Size constraint) {
			this.GetVerticalChildElementPositions(out var children, out var firstGallery, out var autoHiddenChildElements);
			
			var desiredWidth = 0d;
			var fixedHeight = 0d;
			var desiredMenuHeight = 0d;
			
			var isSeparatorAddedBefore = false;
			foreach (var child in children) {
				var gallery = child as BarMenuGallery;
				var isSeparatorAllowed = gallery is not null && gallery.AreSurroundingSeparatorsAllowed;
				
				if (isSeparatorAddedBefore || (isSeparatorAllowed && desiredMenuHeight > 0d)) {
					desiredMenuHeight += 3d;
				}
				
				isSeparatorAddedBefore = isSeparatorAllowed;
				
				// Galleries are measured only after this loop, once the widest regular item is
				// known. Their gaps are still counted above.
				if (child is BarMenuGallery) {
                    continue;
                }

                child.Measure(constraint);
				desiredWidth = Math.Max(desiredWidth, child.DesiredSize.Width);
				desiredMenuHeight += child.DesiredSize.Height;
			}
			
			// The topmost gallery is limited to the height left by the regular items. For example,
			// 400 minus 250 gives 150, floored at 0. An unbounded height stays unbounded.
			var maximumFirstGalleryHeight = Double.IsPositiveInfinity(constraint.Height) ? Double.PositiveInfinity : Math.Max(0, constraint.Height - desiredMenuHeight);
			if (firstGallery != null) {
				foreach (var child in children) {
					if (child is not BarMenuGallery gallery)
						continue;

					var size = new Size(constraint.Width, child == firstGallery ? maximumFirstGalleryHeight : constraint.Height);
					
					// Galleries learn the regular items' width before their own measure.
					gallery.SurroundingMenuItemMaxWidth = desiredWidth;
					gallery.Measure(size);
					
					desiredWidth = Math.Max(desiredWidth, child.DesiredSize.Width);
				}
			}

			isSeparatorAddedBefore = false;
			foreach (var child in children) {
				var gallery = child as BarMenuGallery;
				var isSeparatorAllowed = gallery is not null && gallery.AreSurroundingSeparatorsAllowed;
				
				if (isSeparatorAddedBefore || (isSeparatorAllowed && fixedHeight > 0d)) {
					fixedHeight += 3d;
				}

				isSeparatorAddedBefore = isSeparatorAllowed;
				
				fixedHeight += child.DesiredSize.Height;
			}
			
			// For example, 120.5 becomes 121.
			desiredWidth = Math.Round(desiredWidth, MidpointRounding.AwayFromZero);
			fixedHeight = Math.Round(fixedHeight, MidpointRounding.AwayFromZero);

			if (!double.IsPositiveInfinity(constraint.Width))
				desiredWidth = Math.Min(constraint.Width, desiredWidth);

			if (!double.IsPositiveInfinity(constraint.Height))
				fixedHeight = Math.Min(constraint.Height, fixedHeight);
			
			var popupHost = this.PopupContentHost;

			// Assigned only when it changes, so each measure pass does not trigger another
			// invalidation. The ancestor invalidation is queued on the dispatcher rather than run
			// during this measure.
			if (popupHost is not null && !ReferenceEquals(popupHost.DragResizableControl, firstGallery)) {
				popupHost.DragResizableControl = firstGallery;
				Dispatcher.UIThread.InvokeAsync(this.InvalidateMeasureForVisualAncestorPath, DispatcherPriority.Send);
			}
			
			return new Size(desiredWidth, fixedHeight);
		}

		
		/// <summary>
		/// Invalidates measure of the visual ancestor path.
		/// </summary>
		private void InvalidateMeasureForVisualAncestorPath() {
			this.InvalidateMeasureForVisualAncestorPath<ResizablePopupContentHost>(true);
		}
		
		#endregion

	}

}
