using QuaneniaSoftware.UI.Avalonia.Themes;
using global::System;
using global::System.Collections;
using global::System.Collections.Generic;
using global::System.ComponentModel;
using global::System.Diagnostics.CodeAnalysis;
using global::System.Linq;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Metadata;
using Avalonia.Styling;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents the base object for all clone services.
/// </summary>
public abstract class CloneServiceBase : ICloneService
{
	/// <summary>
	/// Transfers the specified <see cref="AvaloniaProperty"/> from the source to the target.
	/// </summary>
	/// <param name="source">The source <see cref="AvaloniaObject"/> instance.</param>
	/// <param name="target">The target <see cref="AvaloniaObject"/> instance.</param>
	/// <param name="sourceProperty">The <see cref="AvaloniaProperty"/> whose value should be transferred to the target.</param>
	/// <exception cref="ArgumentNullException">
	///   <para><paramref name="source"/> is <see langword="null"/>.</para>
	///   <para>-or-</para>
	///   <para><paramref name="target"/> is <see langword="null"/>.</para>
	///   <para>-or-</para>
	///   <para><paramref name="sourceProperty"/> is <see langword="null"/>.</para>
	/// </exception>
	[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
	private void TransferAvaloniaProperty(AvaloniaObject source, AvaloniaObject target, AvaloniaProperty sourceProperty)
	{
		// Resolve the target Avalonia property
		var targetProperty = ResolveTargetAvaloniaProperty(source, target, sourceProperty);

		// Confirm we should update the property
		TransferAvaloniaProperty(source, target, sourceProperty, targetProperty);
	}

	/// <summary>
	/// Transfers the specified property from the source to the target.
	/// </summary>
	/// <param name="source">The source object instance.</param>
	/// <param name="target">The target object instance.</param>
	/// <param name="sourcePropertyDescriptor">The <see cref="PropertyDescriptor"/> whose value should be transferred to the target.</param>
	/// <exception cref="ArgumentNullException">
	///   <para><paramref name="source"/> is <see langword="null"/>.</para>
	///   <para>-or-</para>
	///   <para><paramref name="target"/> is <see langword="null"/>.</para>
	///   <para>-or-</para>
	///   <para><paramref name="sourcePropertyDescriptor"/> is <see langword="null"/>.</para>
	/// </exception>
	[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
	private void TransferProperty(object source, object target, PropertyDescriptor sourcePropertyDescriptor)
	{
		// Resolve the target property
		var targetPropertyDescriptor = ResolveTargetProperty(source, target, sourcePropertyDescriptor);

		// Confirm we should update the property
		TransferProperty(source, target, sourcePropertyDescriptor, targetPropertyDescriptor);
	}

	/// <summary>
	/// Returns whether we can clone an Avalonia property.
	/// </summary>
	/// <param name="source">The source <see cref="AvaloniaObject"/>.</param>
	/// <param name="property">The Avalonia property in question.</param>
	/// <returns>
	/// <see langword="true" /> if we can clone and assigned value for the Avalonia property in question; otherwise, <see langword="false" />.
	/// </returns>
	protected virtual bool CanCloneAvaloniaPropertyValue(AvaloniaObject source, AvaloniaProperty property)
	{
		// Direct properties are never copied by this path, whatever their value.
		if (property.IsDirect)
			return false;

		// A property with no base value is left for the target to resolve from its own defaults
		// and styles.
		return IsPropertyExplicitlyAssigned(source, property);
	}

	/// <summary>
	/// Creates and returns a clone of the specified object using default options, optionally respecting derived type casting.
	/// </summary>
	/// <param name="original">The object to be cloned.</param>
	/// <returns>A deep clone of <paramref name="original" />.</returns>
	[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
	public object? CreateClone(object? original)
	{
		return CreateCloneCore(original, null, null);
	}

	/// <summary>
	/// Creates and returns a clone of the specified object, optionally respecting derived type casting.
	/// </summary>
	/// <param name="original">The object to be cloned.</param>
	/// <param name="options">An optional <see cref="CloneOptions" /> instance that provides additional options for the clone operation.</param>
	/// <returns>A deep clone of <paramref name="original" />.</returns>
	[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
	public object? CreateClone(object? original, CloneOptions? options)
	{
		return CreateCloneCore(original, options, null);
	}

	/// <summary>
	/// Creates and returns a clone of the specified object using default options.
	/// </summary>
	/// <typeparam name="T">The type of object returned by the clone operation.</typeparam>
	/// <param name="original">The object to be cloned.</param>
	/// <returns>A deep clone of <paramref name="original" />.</returns>
	[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
	public T? CreateClone<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)] T>(object? original) where T : class
	{
		// The as-cast yields null when the clone is not a T, for example when an ICloneable
		// returns some other type.
		return CreateCloneCore(original, null, typeof(T)) as T;
	}

	/// <summary>
	/// Creats and returns a clone of the specified object.
	/// </summary>
	/// <typeparam name="T">The type of object returned by the clone operation.</typeparam>
	/// <param name="original">The object to be cloned.</param>
	/// <param name="options">An optional <see cref="CloneOptions" /> instance that provides additional options for the clone operation.</param>
	/// <returns>A deep clone of <paramref name="original" />.</returns>
	[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
	public T? CreateClone<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)] T>(object? original, CloneOptions? options) where T : class
	{
		return CreateCloneCore(original, options, typeof(T)) as T;
	}

	/// <summary>
	/// Creates and returns a clone of the specified object.
	/// </summary>
	/// <param name="original">The object to be cloned.</param>
	/// <param name="options">An optional <see cref="CloneOptions" /> instance that provides additional options for the clone operation.</param>
	/// <param name="defaultType">The default type instance from which to create the instance.</param>
	/// <returns>A deep clone of <paramref name="original" />.</returns>
	[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
	protected virtual object? CreateCloneCore(object? original, CloneOptions? options,
		[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)]
		Type? defaultType)
	{
		// If there are no options, use some defaults
		if (options == null)
			options = new CloneOptions();

		// If the original object implements the ICloneable interface, we're done
		var cloneable = original as ICloneable;
		// ICloneable wins over every other option, including CloneType and InstanceFactory. Its
		// result is returned unchanged, with no property transfer.
		if (cloneable != null && !options.IgnoreCloneableObjects)
		{
			var clonedObject = cloneable.Clone();
			return clonedObject;
		}

		// If the original object is not a visual, return either the original object or no clone
		if (original is not Visual)
		{
			// This branch also handles a null original and non-visual values such as brushes,
			// strings or commands. These are either shared by reference or dropped. Nothing else
			// is done to them.
			if (options.UseOriginalObjectWhenCloneUnavailable)
				return original;

			return null;
		}

		// Create the target object
		object? target = CreateInstance(original, options, defaultType);

		// Transfer the Avalonia properties
		AvaloniaProperty[]? avaloniaPropertyArray = null;
		// Avalonia properties are copied only when both ends are AvaloniaObjects. A null or
		// non-Avalonia target skips this pass entirely.
		if (original is AvaloniaObject originalAvaloniaObject && target is AvaloniaObject targetAvaloniaObject)
		{
			// Get the Avalonia object properties for the original object
			avaloniaPropertyArray = GetAvaloniaProperties(originalAvaloniaObject)?.ToArray();

			// Attached properties are yielded before registered ones, so they are transferred
			// first.
			if (avaloniaPropertyArray is { Length: > 0 })
			{
				foreach (var sourceProperty in avaloniaPropertyArray)
				{
					// Only process supported properties
					if (!IsTransferableProperty(original, targetAvaloniaObject, sourceProperty))
						continue;

					TransferAvaloniaProperty(originalAvaloniaObject, targetAvaloniaObject, sourceProperty);
				}
			}
		}

		// A null target from CreateInstance is returned as null with no .NET property pass.
		if (target is not null)
		{
			// Get the .NET properties for the original object
			var propertyArray = GetProperties(original)?.ToArray();

			// Transfer the .NET properties
			if (propertyArray is { Length: > 0 })
			{
				// The skip matches by name against every Avalonia property found, including ones
				// filtered out or not assigned. So a CLR wrapper can never reintroduce a value the
				// Avalonia pass chose not to copy. When the target is not an AvaloniaObject the
				// array stays null and nothing is skipped.
				foreach (var sourcePropertyDescriptor in propertyArray)
				{
					// Skip properties that were already handled as Avalonia properties
					if (avaloniaPropertyArray != null && avaloniaPropertyArray.Any(x => x.Name == sourcePropertyDescriptor.Name))
						continue;

					// Only process supported properties
					if (!IsTransferableProperty(original, sourcePropertyDescriptor))
						continue;

					// A null resolved descriptor makes TransferProperty return without change.
					// This happens when the target is not of the descriptor's component type.
					TransferProperty(original, target, sourcePropertyDescriptor);
				}
			}
		}

		return target;
	}

	/// <summary>
	/// Creates and returns the instance for the clone operation.
	/// </summary>
	/// <param name="original">The object to be cloned.</param>
	/// <param name="options">An optional <see cref="CloneOptions" /> instance that provides additional options for the clone operation.</param>
	/// <param name="defaultType">The default type instance from which to create the instance.</param>
	/// <returns>A new instance of a clone target for the clone operation.</returns>
	protected virtual object? CreateInstance(object original, CloneOptions? options, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)] Type? defaultType)
	{
		// A factory that returns null falls back to type-based creation rather than failing.
		var clone = options?.InstanceFactory?.Invoke();
		if (clone == null)
		{
			// The type is chosen in this order: the options' CloneType, the type argument of the
			// generic overloads, then the original's runtime type. Activator needs a public
			// parameterless constructor on the chosen type.
			var cloneType = options?.CloneType ?? defaultType ?? original?.GetType();
			if (cloneType != null)
				clone = Activator.CreateInstance(cloneType);
		}
		return clone;
	}

	/// <summary>
	/// Returns a collection of properties for the specified source.
	/// </summary>
	/// <param name="source">The source object instance.</param>
	/// <returns>A collection of properties for the specified source.</returns>
	protected virtual IEnumerable<AvaloniaProperty> GetAvaloniaProperties(AvaloniaObject source)
	{
		// Loop through attached properties
		foreach (var avaloniaProperty in AvaloniaPropertyRegistry.Instance.GetRegisteredAttached(source.GetType()))
			yield return avaloniaProperty;

		// Loop through registered properties
		foreach (var avaloniaProperty in AvaloniaPropertyRegistry.Instance.GetRegistered(source))
			yield return avaloniaProperty;
	}

	/// <summary>
	/// Returns a collection of properties for the specified source.
	/// </summary>
	/// <param name="source">The source object instance.</param>
	/// <returns>A collection of properties for the specified source.</returns>
	[RequiresUnreferencedCode("PropertyDescriptor's PropertyType cannot be statically discovered.")]
	protected virtual IEnumerable<PropertyDescriptor> GetProperties(object source)
	{
		return TypeDescriptor.GetProperties(source)
			.OfType<PropertyDescriptor>();
	}

	/// <summary>
	/// Returns whether an Avalonia property has been explicitly assigned on a given source.
	/// </summary>
	/// <param name="source">The source <see cref="AvaloniaObject"/> instance.</param>
	/// <param name="property">The Avalonia property in question.</param>
	/// <returns>
	/// <see langword="true" /> if the specified Avalonia property has been explicitly assigned; otherwise, <see langword="false" />.
	/// </returns>
	protected virtual bool IsPropertyExplicitlyAssigned(AvaloniaObject source, AvaloniaProperty property)
	{
		// Return whether the value has been locally assigned
		return source.GetBaseValue(property) is not UnsetValueType;
	}

	/// <summary>
	/// Returns a value indicating whether the specified Avalonia property should be transferred during cloning.
	/// </summary>
	/// <param name="source">The source object instance.</param>
	/// <param name="target">The target object instance.</param>
	/// <param name="property">The <see cref="AvaloniaProperty" /> whose value should be transferred to the target.</param>
	/// <returns>
	/// <see langword="true" /> if the property should be transferred during cloning; otherwise, <see langword="false" />.
	/// </returns>
	protected virtual bool IsTransferableProperty(object source, object target, AvaloniaProperty property)
	{
		// Do not transfer the content of user controls and windows
		if (property == ContentControl.ContentProperty && (source is UserControl || source is Window))
			return false;

		// Check Avalonia properties
		if (property == ComboBox.IsDropDownOpenProperty) return false;
		// These properties are excluded for every source and target type, even when both are the
		// same type.
		if (property == DataValidationErrors.ErrorsProperty) return false;
		if (property == KeyboardNavigation.TabIndexProperty) return false;
		if (property == KeyboardNavigation.TabOnceActiveElementProperty) return false;
		if (property == MenuItem.IsSubMenuOpenProperty) return false;
		if (property == ThemeProperties.CopyClassesFromProperty) return false;

		// Skip based on property relationships
		if (source.GetType() == target.GetType())
			return true;

		// Past this point the target is of a different type. It keeps its own layout, template,
		// theme and font values instead of taking the source's.
		if (property == Layoutable.HorizontalAlignmentProperty 
			|| property == Layoutable.VerticalAlignmentProperty
			|| property == Layoutable.WidthProperty
			|| property == Layoutable.HeightProperty
			|| property == Layoutable.MinWidthProperty
			|| property == Layoutable.MinHeightProperty
			|| property == Layoutable.MaxWidthProperty
			|| property == Layoutable.MaxHeightProperty
			|| property == Layoutable.MarginProperty
			|| property == StyledElement.ThemeProperty
			|| property == TemplatedControl.TemplateProperty
			|| property == TemplatedControl.PaddingProperty
			|| property == TemplatedControl.BackgroundProperty
			|| property == TemplatedControl.BorderBrushProperty
			|| property == TemplatedControl.BorderThicknessProperty
			|| property == TemplatedControl.CornerRadiusProperty
			|| property == TemplatedControl.ForegroundProperty
			|| property == TemplatedControl.FontFamilyProperty
			|| property == TemplatedControl.FontSizeProperty
			|| property == TemplatedControl.FontStyleProperty
			|| property == TemplatedControl.FontWeightProperty
			|| property == TemplatedControl.FontStretchProperty
			|| property == TemplatedControl.FontFeaturesProperty)
				return false;

		// These are also left at the target's own values when the types differ.
		if (property == ContentControl.HorizontalContentAlignmentProperty
			|| property == ContentControl.VerticalContentAlignmentProperty
			|| property == Visual.ZIndexProperty
			|| property == Visual.OpacityProperty
			|| property == Visual.OpacityMaskProperty
			|| property == ThemeProperties.IsAnimationEnabledProperty)
				return false;

		// Every other property is transferred, including to a target of a different type.
		return true;
	}

	/// <summary>
	/// Returns whether the specified property should be transferred during cloning.
	/// </summary>
	/// <param name="source">The source object instance.</param>
	/// <param name="property">The property in question.</param>
	/// <returns>
	/// <see langword="true" /> if the property should be transferred during cloning; otherwise, <see langword="false" />.
	/// </returns>
	protected virtual bool IsTransferableProperty(object source, PropertyDescriptor property)
	{
		// Do not clone the list of resources
		if (source is StyledElement && property.Name == nameof(StyledElement.Resources))
			return false;

		// Only transfer Items when the items are not supplied by ItemsSource
		if (source is ItemsControl itemsControl && property.Name == nameof(ItemsControl.Items) && typeof(ItemCollection).IsAssignableFrom(property.PropertyType))
			return itemsControl.ItemsSource == null;

		return true;
	}

	/// <summary>
	/// Resolves the target <see cref="AvaloniaProperty"/> to use for the specified source and target for a given source property.
	/// </summary>
	/// <param name="source">The source object instance.</param>
	/// <param name="target">The target object instance.</param>
	/// <param name="sourceProperty">The source <see cref="AvaloniaProperty" /> for the clone operation.</param>
	/// <returns>The <see cref="AvaloniaProperty" /> instance to use when transferring values.</returns>
	protected virtual AvaloniaProperty ResolveTargetAvaloniaProperty(AvaloniaObject source, AvaloniaObject target, AvaloniaProperty sourceProperty)
	{
		// Check whether the object types are the same
		if (source.GetType().IsAssignableFrom(target.GetType()))
			return sourceProperty;

		// Correct property matching between common elements

		// Between Button/ToggleButton and MenuItem
		if (sourceProperty.Name == Button.CommandProperty.Name)
		{
			// The source and target hold separate registrations of a property with this name, so
			// the registration that belongs to the target is returned. A target that is neither
			// type falls through to the source property.
			if (target is Button)
				return Button.CommandProperty;
			if (target is MenuItem)
				return MenuItem.CommandProperty;
		}
		else if (sourceProperty.Name == Button.CommandParameterProperty.Name)
		{
			if (target is Button)
				return Button.CommandParameterProperty;
			if (target is MenuItem)
				return MenuItem.CommandParameterProperty;
		}
		else if (sourceProperty.Name == ToggleButton.IsCheckedProperty.Name)
		{
			if (target is ToggleButton)
				return ToggleButton.IsCheckedProperty;
			if (target is MenuItem)
				return MenuItem.IsCheckedProperty;
		}

		// From ContentControl to MenuItem
		if (target is MenuItem && source is ContentControl sourceContentControl)
		{
			// Only Content is remapped when a ContentControl becomes a MenuItem. Other properties
			// keep the source registration.
			if (sourceProperty == ContentControl.ContentProperty)
			{
				// A Button whose content is an Image yields a MenuItem with that image as its
				// Icon. Any other content becomes the Header.
				if (sourceContentControl.Content is Image)
					return MenuItem.IconProperty;
				else
					return HeaderedItemsControl.HeaderProperty;
			}
		}

		// Otherwise, just use the source property
		return sourceProperty;
	}

	/// <summary>
	/// Resolves the target <see cref="PropertyDescriptor"/> to use for the specified source and target for a given source property.
	/// </summary>
	/// <param name="source">The source object instance.</param>
	/// <param name="target">The target object instance.</param>
	/// <param name="sourceProperty">The source <see cref="PropertyDescriptor" /> for the clone operation.</param>
	/// <returns>The <see cref="PropertyDescriptor" /> instance to use when transferring values.</returns>
	protected virtual PropertyDescriptor? ResolveTargetProperty(object source, object target, PropertyDescriptor sourceProperty)
	{
		// Check whether the object types are the same
		if (sourceProperty.ComponentType.IsAssignableFrom(target.GetType()))
			return sourceProperty;

		// Otherwise, we didn't match a property
		return null;
	}

	/// <summary>
	/// Transfers the specified <see cref="AvaloniaProperty"/> from the source to the target.
	/// </summary>
	/// <param name="source">The source <see cref="AvaloniaObject"/> instance.</param>
	/// <param name="target">The target <see cref="AvaloniaObject"/> instance.</param>
	/// <param name="sourceProperty">The <see cref="AvaloniaProperty"/> whose value should be transferred to the target.</param>
	/// <param name="targetProperty">The <see cref="AvaloniaProperty"/> whose value should be transferred from the specified source property.</param>
	/// <exception cref="ArgumentNullException">
	///   <para><paramref name="source"/> is <see langword="null"/>.</para>
	///   <para>-or-</para>
	///   <para><paramref name="target"/> is <see langword="null"/>.</para>
	///   <para>-or-</para>
	///   <para><paramref name="sourceProperty"/> is <see langword="null"/>.</para>
	/// </exception>
	[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
	protected virtual void TransferAvaloniaProperty(AvaloniaObject source, AvaloniaObject target, AvaloniaProperty sourceProperty, AvaloniaProperty? targetProperty)
	{
		// Validate arguments
		if (source == null)
			throw new ArgumentNullException(nameof(source));
		if (target == null)
			throw new ArgumentNullException(nameof(target));
		if (sourceProperty == null)
			throw new ArgumentNullException(nameof(sourceProperty));

		// Do not transfer if the current object state doesn't allow transferring the value
		if (!CanCloneAvaloniaPropertyValue(source, sourceProperty))
			return;

		// The source-side check above runs first. A target that resolves to nothing or to a
		// read-only property then gets no value.
		if (targetProperty == null || targetProperty.IsReadOnly)
			return;

		// Check if the source is really the target first
		object? sourceValue = source.GetValue(sourceProperty);
		// The source value is read before cloning so the self-reference case can be caught.
		if (ReferenceEquals(source, sourceValue))
		{
			// A property whose value is the source object itself would make CreateClone clone the
			// source again, which hits the same property and recurses without end. The target is
			// pointed at itself instead, keeping the self-reference.
			target.SetValue(targetProperty, target, BindingPriority.Style);
			return;
		}

		// Clone the value itself
		object? clonedValue = CreateClone(sourceValue);

		// Set that value on the target
		target.SetValue(targetProperty, clonedValue, BindingPriority.Style);
	}

	/// <summary>
	/// Transfers the specified property from the source to the target.
	/// </summary>
	/// <param name="source">The source object instance.</param>
	/// <param name="target">The target object instance.</param>
	/// <param name="sourcePropertyDescriptor">The <see cref="PropertyDescriptor"/> whose value should be transferred to the target.</param>
	/// <param name="targetPropertyDescriptor">The <see cref="PropertyDescriptor"/> whose value should be transferred from the specified source property.</param>
	/// <exception cref="ArgumentNullException">
	///   <para><paramref name="source"/> is <see langword="null"/>.</para>
	///   <para>-or-</para>
	///   <para><paramref name="target"/> is <see langword="null"/>.</para>
	///   <para>-or-</para>
	///   <para><paramref name="sourcePropertyDescriptor"/> is <see langword="null"/>.</para>
	/// </exception>
	[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
	protected virtual void TransferProperty(object source, object target, PropertyDescriptor? sourcePropertyDescriptor, PropertyDescriptor? targetPropertyDescriptor)
	{
		// Ignore properties that are not supported
		if (targetPropertyDescriptor == null)
			return;

		// Check if the target property is marked as content
		if (targetPropertyDescriptor.Attributes.OfType<ContentAttribute>().Any())
		{
			// Get the source value as IList
			var sourceValueList = sourcePropertyDescriptor?.GetValue(source) as IList;

			// If it's a valid IList object...
			if (sourceValueList != null)
			{
				// Get the target value as IList
				var targetList = targetPropertyDescriptor.GetValue(target) as IList;
				// Content lists are filled by appending clones of each item, never by replacing
				// the list. If the target list exists but is read-only, the method still returns,
				// so the setter below is never tried for that property. A null target list falls
				// through to the later paths.
				if (targetList != null)
				{
					// Add clones of each value to the target list if it's modifiable
					if (!targetList.IsReadOnly)
					{
						// Each item goes through CreateClone, so an item that cannot be cloned is
						// added as whatever that returns, which may be the original item or null.
						foreach (var sourceValue in sourceValueList)
						{
							object? clonedValue = CreateClone(sourceValue);
							targetList.Add(clonedValue);
						}
					}

					return;
				}
			}
		}

		// Handle classes transferred to a StyledElement like Border
		if (source is StyledElement sourceStyledElement &&
			target is StyledElement targetStyledElement &&
			sourcePropertyDescriptor?.Name == "Classes" && 
			targetPropertyDescriptor.Name == "Classes")
		{
			// Names starting with ':' are pseudo-classes, which a control sets from its own state.
			// Only ordinary style classes are added, and they are appended to any classes the new
			// target already has.
			targetStyledElement.Classes.AddRange(
				sourceStyledElement.Classes.Where(x => !x.StartsWith(":")));
			return;
		}

		// If the target property is not read only, clone the source value and transfer to
		// the target object
		if (!targetPropertyDescriptor.IsReadOnly)
		{
			// The source descriptor may be null here, in which case a null value is cloned and
			// set.
			object? sourceValue = sourcePropertyDescriptor?.GetValue(source);
			// Nested values are cloned with default options, not the caller's.
			// IgnoreCloneableObjects, CloneType and InstanceFactory therefore apply only to the
			// top-level object, and each property value follows the default rules.
			object? clonedValue = CreateClone(sourceValue);
			targetPropertyDescriptor.SetValue(target, clonedValue);
		}
	}
}
