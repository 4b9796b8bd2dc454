using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Interactivity;
using Avalonia.Threading;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents a button that displays the overflow menu for a ribbon group.
/// </summary>
[ToolboxItem(false)]
public class RibbonGroupOverflowButton : BarPopupButtonBase
{
	/// <summary>
	/// Gets or sets the latest menu bindings.
	/// </summary>
	private List<IDisposable>? _latestMenuBindings;

	/// <summary>
	/// Initializes static members on the <see cref="RibbonGroupOverflowButton"/> class.
	/// </summary>
	static RibbonGroupOverflowButton()
	{
		ScreenTipService.ConfigureScreenTipProperties<RibbonGroupOverflowButton>();
		// Instances of this button report true for IsOverflowMenuItemHost unless the value is set
		// otherwise.
		BarControlService.IsOverflowMenuItemHostProperty.OverrideDefaultValue<RibbonGroupOverflowButton>(true);
	}

	/// <summary>
	/// Gets the owning <see cref="RibbonGroup"/>.
	/// </summary>
	internal RibbonGroup? Owner => TemplatedParent as RibbonGroup;

	/// <summary>
	/// Gets the owning <see cref="Ribbon"/>.
	/// </summary>
	private Ribbon? Ribbon => BarControlService.GetRootBarControl(this) as Ribbon;

	private static void DisposeLatestMenuBindings(List<IDisposable?>? bindings)
	{
		if (bindings is null)
		{
			return;
		}

		foreach (var binding in bindings)
		{
			// Null entries are skipped.
			binding?.Dispose();
		}
	}

	/// <inheritdoc />
	protected override void OnClosed(
		RoutedEventArgs e)
	{
		// Exchange hands the list to one caller only, so a repeated close cannot dispose it twice.
		// Disposal is queued on the UI thread, not run inline.
		var latestMenuBindings = Interlocked.Exchange(ref _latestMenuBindings, null);
		if (latestMenuBindings is not null)
		{
			Dispatcher.UIThread.InvokeAsync(() => DisposeLatestMenuBindings(latestMenuBindings));
		}
		base.OnClosed(e);
	}

	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonGroupOverflowButtonAutomationPeer(this);

	/// <inheritdoc />
	protected override void OnKeyTipOpening(
		KeyTipOpeningEventArgs e)
	{
		if (e.Source == this)
		{
			e.HorizontalAlignment = KeyTipHorizontalAlignment.KeyTipRightAtTargetCenter;
			e.VerticalAlignment = KeyTipVerticalAlignment.KeyTipTopAtTargetBottom;
			e.Handled = true;
		}
	}

	/// <inheritdoc />
	protected override void OnOpening(
		CancelRoutedEventArgs e)
	{
		base.OnOpening(e);

		// A handled opening event leaves the current bindings in place.
		if (e?.Handled != true)
		{
			var latestMenuBindings = Ribbon?.InitializeRibbonGroupOverflowButtonMenu(this);
			// The new bindings, which are null without a Ribbon, replace the stored list, and the
			// previous list is disposed at once.
			DisposeLatestMenuBindings(Interlocked.Exchange(ref _latestMenuBindings, latestMenuBindings));
		}
	}
}
