/*
 * Holds a tab group of documents inside a TabbedMdiHost and takes its tab-strip settings from that
 * host. Host is looked up on every read, from the logical ancestors or from the dock host's MDI
 * host, and is accepted only when that host's node tree really contains this container.
 * UpdateHostBindings keeps a single set of one-way bindings from the host's properties onto the
 * template's tab control. It is re-run whenever the template, the logical tree or the dock host
 * may have changed, and `boundHost` turns repeat calls with an unchanged host into no-ops.
 * Selection and activation report this container to the host's UpdatePrimaryWindow, and new-tab
 * clicks are forwarded to the dock site.
 */
namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

using System;
using System.Collections.Generic;
using System.Linq;
using global::Avalonia;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Data;
using global::Avalonia.LogicalTree;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

/// <summary>
/// Represents a container of documents in a <see cref="TabbedMdiHost"/>, a tab group.
/// </summary>
public class TabbedMdiContainer : DockingWindowContainerBase, ContentNode
{
	/// <summary>
	/// Subscriptions made by the last UpdateHostBindings call, disposed before any rebinding.
	/// </summary>
	private readonly List<IDisposable> hostBindings = new();
	/// <summary>
	/// The host the current bindings target; reset to null when a new template is applied.
	/// </summary>
	private TabbedMdiHost? boundHost;

	/// <summary>
	/// Initializes a new instance of the <see cref="TabbedMdiContainer"/> class.
	/// </summary>
	public TabbedMdiContainer()
	{
		// Every tab group is in Document state.
		this.State = DockingWindowState.Document;
	}

	/// <summary>
	/// Gets the tabbed MDI host that contains the container.
	/// </summary>
	internal TabbedMdiHost? Host
	{
		get
		{
			// Looks for a logical ancestor first. If there is none, it falls back to the dock
			// host's MDI host, and the cast gives null when that host is not tabbed.
			var host = this.FindLogicalAncestorOfType<TabbedMdiHost>() ?? (this.DockHost?.MdiHost as TabbedMdiHost);
			// The membership check rejects a host that does not actually hold this container, so
			// Host can be null even when an ancestor exists.
			return ((host != null) && NodeSearch.FindAllNodes<TabbedMdiContainer>(host, c => c == this).Any()) ? host : null;
		}
	}

	/// <inheritdoc/>
	internal override void NotifyDockHostInvalidated()
	{
		base.NotifyDockHostInvalidated();
		// An invalidated dock host can change which host contains this container, so the bindings
		// are checked again.
		this.UpdateHostBindings();
	}

	/// <inheritdoc/>
	private protected override MenuFlyout CreateTabContextMenu(DockSite dockSite, DockingWindow window)
		=> dockSite.CreateWindowContextMenu(window);

	/// <inheritdoc/>
	private protected override bool IsSingleTabHidden()
		=> this.Host?.SingleTabLayoutBehavior == SingleTabLayoutBehavior.Hide;

	/// <inheritdoc/>
	private protected override void OnDockHostChanged() => this.UpdateHostBindings();

	/// <inheritdoc/>
	private protected override void OnSelectedWindowChanged() => this.Host?.UpdatePrimaryWindow(this);

	/// <inheritdoc/>
	private protected override bool SupportsDrop(DockHost? draggedDockHost, bool attach)
	{
		var host = this.Host;
		// With no host, both attaching and docking are allowed; otherwise the host's
		// CanDocumentsAttach or CanDocumentsDock flag decides, depending on `attach`.
		if (!(attach ? (host?.CanDocumentsAttach ?? true) : (host?.CanDocumentsDock ?? true)))
			return false;

		// Every dragged window must be able to become a document; a null dragged host passes.
		return (draggedDockHost == null) || NodeSearch.FindAllNodes<DockingWindow>(draggedDockHost, null).All(n => n.Node().CanBecomeDocumentResolved);
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		// Unsubscribes from the old tab control before the base class replaces the template parts,
		// so the handler is never attached twice.
		if (this.TabControl != null)
			this.TabControl.NewTabRequested -= this.OnNewTabRequested;

		base.OnApplyTemplate(e);

		// Resetting forces UpdateHostBindings to bind the new tab control even when the host has
		// not changed.
		this.boundHost = null;
		if (this.TabControl != null)
			this.TabControl.NewTabRequested += this.OnNewTabRequested;
		this.UpdateHostBindings();
	}

	/// <inheritdoc/>
	protected override void OnAttachedToLogicalTree(LogicalTreeAttachmentEventArgs e)
	{
		base.OnAttachedToLogicalTree(e);
		// Joining the logical tree can bring a new ancestor host.
		this.UpdateHostBindings();
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer()
		=> new TabbedMdiContainerAutomationPeer(this);

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);

		// Only becoming active updates the host's primary window; losing activation does not.
		if ((change.Property == IsActiveProperty) && change.GetNewValue<bool>())
			this.Host?.UpdatePrimaryWindow(this);
	}

	/// <summary>
	/// Does nothing when the container is not in a dock site.
	/// </summary>
	private void OnNewTabRequested(object? sender, EventArgs e)
		=> this.DockSite?.RaiseNewWindowRequested();

	/// <summary>
	/// Binds the tab control to the tab settings of the host.
	/// </summary>
	private void UpdateHostBindings()
	{
		var tabControl = this.TabControl;
		var host = this.Host;
		// Skips the work when there is no tab control yet or when the host has not changed, so
		// bindings are rebuilt only when the host changes or after a template reset.
		if ((tabControl == null) || (host == this.boundHost))
			return;

		// Disposing the old bindings stops the previous host from driving this tab control.
		foreach (var binding in this.hostBindings)
			binding.Dispose();
		this.hostBindings.Clear();

		this.boundHost = host;
		// With no host, the tab control is left without host bindings.
		if (host == null)
			return;

		// Each binding copies one host setting onto the tab control one way, so the host stays the
		// single place these settings are changed.
		this.hostBindings.Add(tabControl.BindToProperty(AdvancedTabControl.HasNewTabButtonProperty, host, TabbedMdiHost.ContainersHaveNewTabButtonsProperty, BindingMode.OneWay));
		this.hostBindings.Add(tabControl.BindToProperty(AdvancedTabControl.HasTabCloseButtonsProperty, host, TabbedMdiHost.HasTabCloseButtonsProperty, BindingMode.OneWay));
		this.hostBindings.Add(tabControl.BindToProperty(AdvancedTabControl.HasTabIconsProperty, host, TabbedMdiHost.HasTabIconsProperty, BindingMode.OneWay));
		this.hostBindings.Add(tabControl.BindToProperty(AdvancedTabControl.CanTabsPinProperty, host, TabbedMdiHost.HasTabPinButtonsProperty, BindingMode.OneWay));
		this.hostBindings.Add(tabControl.BindToProperty(AdvancedTabControl.CanTabsPromoteProperty, host, TabbedMdiHost.HasTabPromoteButtonsProperty, BindingMode.OneWay));
		this.hostBindings.Add(tabControl.BindToProperty(AdvancedTabControl.CanTabsCloseOnMiddleClickProperty, host, TabbedMdiHost.CanDocumentsCloseOnMiddleClickProperty, BindingMode.OneWay));
		this.hostBindings.Add(tabControl.BindToProperty(AdvancedTabControl.CanTabsDragProperty, host, TabbedMdiHost.CanDocumentTabsDragProperty, BindingMode.OneWay));
		this.hostBindings.Add(tabControl.BindToProperty(AdvancedTabControl.MinTabExtentProperty, host, TabbedMdiHost.MinTabExtentProperty, BindingMode.OneWay));
		this.hostBindings.Add(tabControl.BindToProperty(AdvancedTabControl.MaxTabExtentProperty, host, TabbedMdiHost.MaxTabExtentProperty, BindingMode.OneWay));
		this.hostBindings.Add(tabControl.BindToProperty(AdvancedTabControl.TabOverflowBehaviorProperty, host, TabbedMdiHost.TabOverflowBehaviorProperty, BindingMode.OneWay));
		this.hostBindings.Add(tabControl.BindToProperty(global::Avalonia.Controls.TabControl.TabStripPlacementProperty, host, TabbedMdiHost.TabStripPlacementProperty, BindingMode.OneWay));
		// The themes are assigned once rather than bound, and only when the host has one. A later
		// theme change on the same host is not picked up, and a null host theme keeps the tab
		// control's current theme.
		if (host.TabControlTheme is { } tabControlTheme)
			tabControl.Theme = tabControlTheme;
		if (host.TabItemContainerTheme is { } tabItemContainerTheme)
			tabControl.ItemContainerTheme = tabItemContainerTheme;
	}

	#region Interface Implementations

	/// <inheritdoc/>
	DockHostLayout? ContentNode.MdiHost => this.Host;

	#endregion
}
