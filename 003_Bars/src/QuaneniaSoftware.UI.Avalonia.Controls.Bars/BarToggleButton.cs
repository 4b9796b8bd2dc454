using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
	/// <summary>
	/// Represents a button that can be toggled between two states.
	/// </summary>
	[PseudoClasses(":checked", ":unchecked")]
	public class BarToggleButton : BarButton {
		
		/// <summary>
		/// Identifies the <c>IsChecked</c> avalonia property.
		/// </summary>
		public static readonly StyledProperty<bool> IsCheckedProperty =
			BarControlService.IsCheckedProperty.AddOwner<BarToggleButton>();

		/// <summary>
		/// Identifies the <c>IsCheckedChanged</c> routed event.
		/// </summary>
		public static readonly RoutedEvent<RoutedEventArgs> IsCheckedChangedEvent =
			RoutedEvent.Register<BarToggleButton, RoutedEventArgs>(
				nameof(IsCheckedChanged),
				RoutingStrategies.Bubble);

		#pragma warning disable 618

		/// <summary>
		/// Occurs when the <see cref="IsChecked"/> property has changed.
		/// </summary>
		public event EventHandler<RoutedEventArgs>? IsCheckedChanged {
			add => AddHandler(IsCheckedChangedEvent, value);
			remove => RemoveHandler(IsCheckedChangedEvent, value);
		}
		#pragma warning restore 618

		/// <summary>
		/// Static constructor.
		/// </summary>
		static BarToggleButton() {
			// Registered once per type; runs for every change, whether from SetValue,
			// SetCurrentValue or a binding.
			IsCheckedProperty.Changed.AddClassHandler<BarToggleButton>((x, e) => x.OnIsCheckedPropertyChanged());
		}

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		public BarToggleButton() {
			// The Changed class handler fires only on a change, so the initial pseudo classes must
			// be set here; the default false yields :unchecked.
			UpdateCheckedState();
		}

		/// <summary>
		/// Handles a change to the <see cref="IsChecked"/> property.
		/// </summary>
		private void OnIsCheckedPropertyChanged() {
			// Pseudo classes are updated before the event is raised, so handlers see styling that
			// matches the new value.
			UpdateCheckedState();
			OnIsCheckedChanged();
		}

		/// <summary>
		/// Updates the pseudo class based on the value of the IsChecked property.
		/// </summary>
		private void UpdateCheckedState() {
			var isChecked = IsChecked;
			// Exactly one of :checked and :unchecked is set at any time.
			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":checked", isChecked);
			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":unchecked", !isChecked);
		}

		/// <summary>
		/// Gets or sets whether the toggle button is checked.
		/// </summary>
		public bool IsChecked {
			get => GetValue(IsCheckedProperty);
			set => SetValue(IsCheckedProperty, value);
		}

		/// <summary>
		/// This is called when button is clicked.
		/// </summary>
		protected override void OnClick() {
			// Toggle runs first so Click handlers and any command see the new IsChecked value.
			Toggle();
			base.OnClick();
		}

		/// <summary>
		/// Returns an <see cref="BarToggleButtonAutomationPeer"/> for this instance.
		/// </summary>
		/// <returns>An <see cref="BarToggleButtonAutomationPeer"/> for this instance.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() => new BarToggleButtonAutomationPeer(this);

		/// <summary>
		/// Called when the <see cref="IsChecked"/> property is changed.
		/// </summary>
		protected virtual void OnIsCheckedChanged() {
			// Raise IsCheckedChanged
			var e = new RoutedEventArgs(IsCheckedChangedEvent, this);
			RaiseEvent(e);
		}

		/// <summary>
		/// Gets the type used as the style key, which is <see cref="BarButton"/>.
		/// </summary>
		protected override Type StyleKeyOverride => typeof(BarButton);

		/// <summary>
		/// When this method implemented in a derived class, executes some toggle functionality.
		/// </summary>
		protected internal virtual void Toggle() {
			var newValue = !IsChecked;
			// SetCurrentValue changes the value without replacing its source, so a binding or
			// style on IsChecked survives a click.
			SetCurrentValue(IsCheckedProperty, newValue);
		}
	}
}
