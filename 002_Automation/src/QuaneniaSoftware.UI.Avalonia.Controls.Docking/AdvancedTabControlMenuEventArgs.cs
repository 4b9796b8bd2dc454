using System;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Provides arguments for a tab control menu event.
/// </summary>
public class AdvancedTabControlMenuEventArgs : EventArgs
{
	private MenuFlyout? menu;
	private readonly AdvancedTabItem tabItem;

	/// <summary>
	/// Gets or sets the tab control's menu.
	/// </summary>
	public MenuFlyout? Menu
	{
		get => this.menu;
		set
		{
			this.menu = value;
		}
	}

	/// <summary>
	/// Gets the <see cref="AdvancedTabItem"/> that was the currently selected tab.
	/// </summary>
	public AdvancedTabItem TabItem
	{
		get => this.tabItem;
		// The tab can only be set by this assembly during object initialization, so event handlers
		// always receive a fixed value.
		internal init
		{
			this.tabItem = value;
		}
	}
}
