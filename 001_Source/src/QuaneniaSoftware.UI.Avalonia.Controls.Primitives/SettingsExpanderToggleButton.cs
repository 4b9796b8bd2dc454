using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents the ToggleButton used for expanding and collapsing the SettingsExpander
/// </summary>
public class SettingsExpanderToggleButton : ToggleButton
{
  /// <summary>
  /// Defaults to true, so the expander toggles unless this is turned off.
  /// </summary>
  public static readonly StyledProperty<bool> CanToggleExpansionProperty = AvaloniaProperty.Register<SettingsExpanderToggleButton, bool>(
        nameof(CanToggleExpansion),
        defaultValue: true);

  /// <summary>
  /// Gets or sets a value indicating whether the SettingsExpander can toggle its expansion.
  /// </summary>
  /// <value>True if the user is allowed to collapse and expand the SettingsExpander; otherwise false.</value>
  public bool CanToggleExpansion
  {
    get => this.GetValue(CanToggleExpansionProperty);
    set => this.SetValue(CanToggleExpansionProperty, value);
  }

  /// <inheritdoc />
  protected override void OnKeyDown(KeyEventArgs e)
  {
    // Key events that bubble up from a focused child are ignored, so only keys aimed at this
    // button can toggle it.
    if (this.IsFocused)
      base.OnKeyDown(e);
  }

  /// <inheritdoc />
  protected override void OnKeyUp(KeyEventArgs e)
  {
    if (!base.IsFocused)
      return;

    base.OnKeyUp(e);
  }

  /// <summary>
  /// The toggling logic, we only want to toggle if the flag is set
  /// </summary>
  protected override void Toggle()
  {
    // When false, the base toggle is skipped and IsChecked stays as it is; setting IsChecked
    // directly is not affected.
    if (this.CanToggleExpansion)
      base.Toggle();
  }

}
