/*
 * Specializes a general cloning pipeline so that bar controls can be copied into menu items and
 * menu items back into bar controls. CreateCloneCore first lets the base build the clone. When a
 * gallery host becomes a BarMenuItem, it then rebuilds that item's children as above items, a
 * BarMenuGallery clone and below items, and it gives toggle sources cloned into a MenuItem a check
 * box. The three property overrides choose which properties are copied, map each one to its
 * counterpart on the target type, and convert icon values between Image controls and IImage
 * sources. The options object is mutated for a moment during gallery cloning and then restored.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
	/// <summary>
	/// Provides services for cloning <see cref="AvaloniaObject"/>s with Bars' special cloning understanding.
	/// </summary>
	public class BarsCloneService : CloneServiceBase {
		
		[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
		protected override object? CreateCloneCore(object original, CloneOptions? options, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)] Type? defaultType) {
			// A null options is replaced with a fresh instance so the CloneType swap below has an
			// object to change; the caller never sees this instance.
			if (options == null)
				options = new CloneOptions();

			// The base clone is made first, and everything below only adjusts or extends it.
			var result = base.CreateCloneCore(original, options, defaultType);

			if (original is BarMenuGalleryHostBase templatedOriginal) {
				// Only a gallery host cloned into a BarMenuItem is restructured; a host cloned
				// into any other type falls through and is returned as the base built it.
				if (result is BarMenuItem menuItem) {
					// Clearing these lets the Items collection be filled directly below, since
					// Avalonia's Items cannot be modified while ItemsSource is in use.
					menuItem.ItemsSource = null;
					menuItem.ItemTemplate = null;

					// Clone the host as a menu gallery
					var originalCloneType = options.CloneType;
					// CloneType is swapped so the same original is cloned a second time as a
					// BarMenuGallery, then restored so the caller's setting is kept.
					options.CloneType = typeof(BarMenuGallery);
					var cloneGallery = base.CreateCloneCore(original, options, null) as BarMenuGallery;
					options.CloneType = originalCloneType;

					// cloneGallery is null when the base produced something other than a
					// BarMenuGallery; the gallery is then neither configured nor added to the
					// menu.
					if (cloneGallery != null) {
						// Transfer the values of properties that were not explicitly assigned
						foreach (var property in new AvaloniaProperty[]{ BarMenuGalleryHostBase.MaxMenuColumnCountProperty }) {
							// Explicitly assigned values are left to the normal property mapping;
							// this loop makes sure the gallery still receives the host's current
							// MaxMenuColumnCount when it was never set.
							if (!IsPropertyExplicitlyAssigned(templatedOriginal, property)) {
								// Resolution maps MaxMenuColumnCountProperty to
								// BarMenuGallery.MaxColumnCountProperty; a null result skips the
								// copy.
								if (ResolveTargetAvaloniaProperty(templatedOriginal, cloneGallery, property) is AvaloniaProperty targetProperty) {
									cloneGallery.SetValue(targetProperty, templatedOriginal.GetValue(property));
								}
							}
						}
					}

					// Only Visual entries are cloned, and null clones are skipped, so the final
					// menu order is above items, then the gallery, then below items.
					if (templatedOriginal.AboveMenuItems != null)
						foreach (var visual in templatedOriginal.AboveMenuItems.OfType<Visual>()) {
							var clone = base.CreateCloneCore(visual, null, null);
							if (clone != null)
								menuItem.Items.Add(clone);
						}
					if (cloneGallery != null)
						menuItem.Items.Add(cloneGallery);
					if (templatedOriginal.BelowMenuItems != null)
						foreach (var visual in templatedOriginal.BelowMenuItems.OfType<Visual>()) {
							var clone = base.CreateCloneCore(visual, null, null);
							if (clone != null)
								menuItem.Items.Add(clone);
						}
					// Returning here skips the toggle check-box step below.
					return result;
				}
			}

			// For example, a BarToggleButton cloned into a MenuItem becomes a check-box item, and
			// its IsChecked maps to MenuItem.IsCheckedProperty through
			// ResolveTargetAvaloniaProperty.
			if ((original is BarToggleButton) || (original is ToggleButton)) {
				if (result is MenuItem mi) {
					// Show a check box for toggle buttons
					mi.ToggleType = MenuItemToggleType.CheckBox;
				}
			}
			return result;
		}
		
		/// <inheritdoc />
		protected override bool IsTransferableProperty(object? source, object? target, AvaloniaProperty property) {
			// Properties that return false are not copied to the clone; the last three are matched
			// by name rather than by property identifier.
			if (property == BarControlService.HasLabelProperty)
				return false;
			else if (property == ExternalHeaderPresenter.ExternalHeaderPresenterProperty)
				return false;
			else if (property == Ribbon.LayoutModeProperty)
				return false;
			else if (property == ExternalHeaderPresenter.SourceElementProperty)
				return false;
			else if (property == BarControlService.VariantSizeProperty)
				return false;
			else if (property == BarControlService.RootBarControlProperty)
				return false;
			else if (property.Name == "TargetBounds")
				return false;
			else if (property.Name == "CurrentAnimatedBounds")
				return false;
			else if (property.Name == "AnimationRunner")
				return false;
			// All remaining properties are decided by the base rules.
			return base.IsTransferableProperty(source, target, property);
		}

		/// <inheritdoc />
		protected override AvaloniaProperty? ResolveTargetAvaloniaProperty(AvaloniaObject source, AvaloniaObject target, AvaloniaProperty sourceProperty) {
			// First, resolve special case of moving from BarControlService to MenuItem and back
			bool IsTransformableRibbonControl(object? item) {
				// BarButton, BarPopupButton and BarMenuItem count as bar-style controls for the
				// label and icon remapping.
				if (item is BarButton || item is BarPopupButton)
					return true;
				return item is BarMenuItem;
			}
			bool isTransformableSource = IsTransformableRibbonControl(source);
			bool isTransformableTarget = IsTransformableRibbonControl(target);
			// Label and icon are remapped only when crossing between bar-style and other objects;
			// between two objects of the same kind they fall through.
			if (!isTransformableSource && isTransformableTarget) {
				// From MenuItem to BarControlService?
				if ((sourceProperty == HeaderedItemsControl.HeaderProperty) && (source.GetValue(HeaderedItemsControl.HeaderProperty) is string))
					return BarControlService.LabelProperty;
				// For example, a MenuItem whose Header is the string "Open" and whose Icon is an
				// Image with a Source yields a bar Label and SmallIcon; a non-string header or a
				// sourceless icon is not remapped here.
				if ((sourceProperty == MenuItem.IconProperty) && ((source.GetValue(MenuItem.IconProperty) as Image)?.Source != null))
					return BarControlService.SmallIconProperty;
			}
			else if (isTransformableSource && !isTransformableTarget && (target is MenuItem)) {
				// From BarControlService to MenuItem?
				if (sourceProperty == BarControlService.LabelProperty)
					return HeaderedItemsControl.HeaderProperty;
				// The reverse direction also requires the target to be a MenuItem.
				if (sourceProperty == BarControlService.SmallIconProperty)
					return MenuItem.IconProperty;
			}

			// Input gesture and checked state are mapped by target type alone, whatever the source
			// is.
			if ((sourceProperty == MenuItem.InputGestureProperty) && !(target is MenuItem))
				return BarControlService.InputGestureProperty;
			if ((sourceProperty == BarControlService.InputGestureProperty) && (target is MenuItem))
				return MenuItem.InputGestureProperty;
			if ((sourceProperty == MenuItem.IsCheckedProperty) && !(target is MenuItem))
				return BarControlService.IsCheckedProperty;
			if ((sourceProperty == BarControlService.IsCheckedProperty) && (target is MenuItem))
				return MenuItem.IsCheckedProperty;

			// Special cases for ribbon menu gallery host and menu gallery
			if (target is BarMenuItem) {
				// Returning null gives no target property, so the host's Content is dropped; the
				// BarMenuItem's children are rebuilt in CreateCloneCore instead.
				if ((source is ContentControl) && (sourceProperty == ContentControl.ContentProperty))
					return null;
			}
			else if ((target is BarMenuGallery) && (source is BarMenuGalleryHostBase)) {
				// Menu-specific host settings map to gallery settings with the same meaning, such
				// as MinMenuColumnCount becoming MinColumnCount.
				if (sourceProperty == BarMenuGalleryHostBase.MaxMenuColumnCountProperty)
					return BarMenuGallery.MaxColumnCountProperty;
				else if (sourceProperty == BarMenuGalleryHostBase.MinMenuColumnCountProperty)
					return BarMenuGallery.MinColumnCountProperty;
				else if (sourceProperty == BarMenuGalleryHostBase.MenuResizeModeProperty)
					return BarMenuGallery.ResizeModeProperty;
				else if (sourceProperty == BarMenuGalleryHostBase.CanFilterOnMenuProperty)
					return BarMenuGallery.CanFilterProperty;
				else if (sourceProperty == BarMenuGalleryHostBase.SelectedFilterCategoryProperty)
					return BarMenuGallery.SelectedFilterCategoryProperty;
				else if (sourceProperty == BarMenuGalleryHostBase.HasCategoryHeadersOnMenuProperty)
					return BarMenuGallery.HasCategoryHeadersProperty;
				else if (sourceProperty == BarMenuGalleryHostBase.CategoryHeaderTemplateProperty)
					return BarMenuGallery.CategoryHeaderTemplateProperty;
				else if (sourceProperty == BarMenuGalleryHostBase.CanCategorizeOnMenuProperty)
					return BarMenuGallery.CanCategorizeProperty;
				else if (sourceProperty == BarMenuGalleryHostBase.AreSurroundingSeparatorsAllowedOnMenuProperty)
					return BarMenuGallery.AreSurroundingSeparatorsAllowedProperty;
				else if (sourceProperty == BarMenuGalleryHostBase.UseMenuItemAppearanceProperty)
					return BarMenuGallery.UseMenuItemAppearanceProperty;
				else if (sourceProperty == BarMenuGalleryHostBase.UseMenuItemIndentProperty)
					return BarMenuGallery.UseMenuItemIndentProperty;
				else if (sourceProperty == BarMenuGalleryHostBase.ItemTemplateSelectorProperty)
					return BarMenuGallery.ItemTemplateSelectorProperty;
			}

			// Use base implementation
			return base.ResolveTargetAvaloniaProperty(source, target, sourceProperty);
		}

		#pragma warning disable 618

		/// <inheritdoc />
		[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
		protected override void TransferAvaloniaProperty(AvaloniaObject source, AvaloniaObject target, AvaloniaProperty sourceProperty, AvaloniaProperty targetProperty) {
			// The special conversions apply only when the value can be cloned; otherwise the base
			// transfer handles it.
			if (CanCloneAvaloniaPropertyValue(source, sourceProperty)) {
				if (sourceProperty.OwnerType == typeof(BarControlService)) {
					if (sourceProperty == BarControlService.DefaultKeyProperty) {
						// The clone answers to the key generated for the original
						target.SetValue(targetProperty, source.GetValue(sourceProperty));
						// After the default key is copied, KeyProperty is coerced so the clone's
						// key is derived again from that copied default.
						target.CoerceValue(BarControlService.KeyProperty);
						return;
					}
					// A SmallIcon IImage is wrapped in a new Image control, because MenuItem.Icon
					// holds a control; values that are not IImage fall through to the base
					// transfer.
					if ((sourceProperty == BarControlService.SmallIconProperty) && (targetProperty == MenuItem.IconProperty)) {
						if (source.GetValue(sourceProperty) is IImage icon) {
							var image = new Image() { Source = icon };
							target.SetValue(targetProperty, image);
							return;
						}
					}
				}
				else if ((sourceProperty.OwnerType == typeof(MenuItem))
					&& (sourceProperty == MenuItem.IconProperty)
					&& (targetProperty == BarControlService.SmallIconProperty)
				) {
					// In the reverse direction the Image's Source is unwrapped; an Image with no
					// Source, or an icon that is not an Image, falls through to the base transfer.
					if (source.GetValue(sourceProperty) is Image image) {
						if (image.Source != null) {
							target.SetValue(targetProperty, image.Source);
							return;
						}
					}
				}
			}
			// Every case not handled above uses the default transfer.
			base.TransferAvaloniaProperty(source, target, sourceProperty, targetProperty);
		}
		#pragma warning restore 618
	}
}
