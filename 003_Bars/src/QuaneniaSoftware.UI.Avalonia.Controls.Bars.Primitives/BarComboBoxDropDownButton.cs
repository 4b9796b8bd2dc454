using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Interactivity;
using Avalonia.Metadata;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Input;
using System;
using System.ComponentModel;
using Avalonia.Controls;
using System.Collections.Specialized;
using Avalonia.Data;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents the drop-down button within a <see cref="BarComboBox"/> instance.
/// </summary>
[ToolboxItem(false)]
public class BarComboBoxDropDownButton : BarPopupButtonBase
{
	/// <summary>
	/// Gets or sets the first menu gallery.
	/// </summary>
	internal BarMenuGallery? FirstGallery
	{
		// Caches the first item container weakly; a dead target is cleared and the lookup repeats.
		// A first container that is not a BarMenuGallery yields null and caches nothing, so every
		// call looks again.
		get
		{
			if (_firstGallery != null)
			{
				if (_firstGallery.IsAlive)
					return _firstGallery.Target as BarMenuGallery;
				_firstGallery = null;
			}

			if (this.Items.Count > 0 && this.ContainerFromIndex(0) is BarMenuGallery firstGallery)
			{
				this.FirstGallery = firstGallery;
				return firstGallery;
			}

			return null;
		}
		// Weak, so a gallery dropped from Items is not kept alive by this cache.
		private set => _firstGallery = value == null ? null : new WeakReference(value);
	}

	private WeakReference? _firstGallery;

	private bool _isChangingOpenState;

	#region Constructors and Destructor

	/// <summary>
	/// Initializes a new instance of the <see cref="BarComboBoxDropDownButton"/> class.
	/// </summary>
	public BarComboBoxDropDownButton()
	{
		// Any change to Items clears the cached first gallery, since index 0 may now hold another
		// container.
		Items.CollectionChanged += Items_CollectionChanged;
	}

	#endregion

	#region Methods

	/// <summary>
	/// Synchronizes the <see cref="BarPopupButtonBase.ItemsSource"/> property with the main <see cref="BarComboBox.MenuItemsSource"/> property.
	/// </summary>
	private void Synchronize()
	{
		ItemsSource = Owner?.MenuItemsSource;
	}

	/// <summary>
	/// Updates internal tracking of first galleries.
	/// </summary>
	private void UpdateFirstGallery()
	{
		this.FirstGallery = null; // Make sure the reference is released
	}

	/// <summary>
	/// Opening through a key tip counts as keyboard opening. The popup content becomes the key tip
	/// scope, and leaving that scope runs OnCloseAction.
	/// </summary>
	internal void InvokeKeyTip(KeyTipInvokedEventArgs e)
	{
		this.WasPopupOpenedWithKeyboard = true;
		this.Open();
		e.Handled = true;
		e.TargetScope = this.Popup?.Child;
		e.PopScopeAction = OnCloseAction;
	}

	#endregion

	#region Event Handlers

	/// <summary>
	/// Called when this is closed.
	/// </summary>
	/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
	protected override void OnClosed(RoutedEventArgs e)
	{
		// A nested call, raised while the owner's IsPopupOpen is being cleared, returns here, so
		// base.OnClosed runs only once, from the outer call.
		if (_isChangingOpenState)
			return;

		// Set a flag to track that we're closing so the owner's open state change doesn't re-enter
		try
		{
			_isChangingOpenState = true;
			if (Owner is { } owner)
			{
				owner.Focus(global::Avalonia.Input.NavigationMethod.Pointer);
				// SetCurrentValue keeps any binding on the owner's IsPopupOpen instead of
				// replacing it with a local value.
				owner.SetCurrentValue(BarComboBox.IsPopupOpenProperty, false);
			}
		}
		finally
		{
			_isChangingOpenState = false;
		}

		base.OnClosed(e);
	}

	/// <summary>
	/// When implemented in a derived class, returns class-specific <see cref="T:Avalonia.Automation.Peers.AutomationPeer"/> subclass to associate with the derived class.
	/// </summary>
	/// <returns>
	/// The <see cref="T:Avalonia.Automation.Peers.AutomationPeer"/> subclass to return.
	/// </returns>
	protected override AutomationPeer OnCreateAutomationPeer()
	{
		return new Automation.Peers.BarComboBoxDropDownButtonAutomationPeer(this);
	}

	/// <summary>
	/// Called when this is opened.
	/// </summary>
	/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
	protected override void OnOpened(RoutedEventArgs e)
	{
		if (_isChangingOpenState)
			return;

		// Set a flag to track that we're in middle of opening so the owner's open state change doesn't re-enter
		try
		{
			_isChangingOpenState = true;
			if (Owner is { } owner)
				owner.IsPopupOpen = true;
		}
		finally
		{
			_isChangingOpenState = false;
		}

		// Runs after the owner's open state is updated and the guard is cleared.
		base.OnOpened(e);

		// Only highlight the item if the Owner is editable.
		if (Owner?.IsEditable == true)
			this.Owner.HighlightItemFromTextAndPerformCompletion(null);
	}

	/// <summary>
	/// Sets focus when the popup toggle button is pressed.
	/// </summary>
	/// <returns>A value of <c>true</c> if focus was sucessfully set; otherwise, <c>false</c>.</returns>
	protected override bool SetFocusForPopupTogglePointerPressed()
	{
		// Without an owner, or when it is not editable or is read-only, default focus applies.
		// Otherwise the owner's text box takes focus, and the result is false if there is none.
		if (IsReadOnly())
			return base.SetFocusForPopupTogglePointerPressed();

		return Owner?.TextBox?.Focus() ?? false;
	}

	/// <summary>
	/// Updates the state of internal control logic involved with positioning the pop-up.
	/// </summary>
	protected override void UpdatePopupPlacement()
	{
		// ItemsSource is refreshed from the owner whenever placement is updated.
		Synchronize();
		base.UpdatePopupPlacement();
		// Position the popup directly below the owning BarComboBox
		if (Owner is { } owner && Popup != null)
		{
			// Set after the base call so these values win.
			Popup.PlacementTarget = owner;
			Popup.Placement = PlacementMode.Bottom;
		}
	}

	/// <summary>
	/// A missing owner counts as read-only.
	/// </summary>
	private bool IsReadOnly()
	{
		var owner = Owner;
		if (owner == null)
			return true;
		if (!owner.IsEditable)
			return true;

		return owner.IsReadOnly;
	}

	#endregion

	/// <summary>
	/// Gets the owning <see cref="BarComboBox"/>.
	/// </summary>
	internal BarComboBox? Owner => TemplatedParent as BarComboBox;

	/// <summary>
	/// Gets the maximum height of the popup the control will display.
	/// </summary>
	protected override double MaxPopupHeight => Owner?.MaxPopupHeight ?? base.MaxPopupHeight;

	/// <summary>
	/// Gets the minimum width of the popup the control will display.
	/// </summary>
	protected override double MinPopupWidth => Owner is { } owner ? owner.Bounds.Width : base.MinPopupWidth;

	private void Items_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
	{
		UpdateFirstGallery();
	}

	private void OnCloseAction()
	{
		Close();
		if (Owner is { } p)
			p.Focus(global::Avalonia.Input.NavigationMethod.Tab);
	}
}
