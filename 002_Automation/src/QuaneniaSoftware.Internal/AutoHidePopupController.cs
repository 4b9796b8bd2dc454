/*
 * Delays the opening and closing of a DockHost's auto-hide popup with two DispatcherTimers.
 * ActivatePopup stores the requested tool window in pendingToolWindow and starts the open timer,
 * whose tick activates that window. DeactivatePopup clears the pending window and may start the
 * close timer, whose tick checks the host's current state before closing. Pinning skips the first
 * close branch, and every Activate or Deactivate call unpins.
 */
using System;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using Avalonia.Threading;

namespace QuaneniaSoftware.Internal;

internal class AutoHidePopupController
{
    private readonly DockHost dockHost;

    private bool isPinned;

    /// <summary>
    /// Created on first use in StartCloseTimer. Each tick stops the timer, so one start gives at
    /// most one close check.
    /// </summary>
    private DispatcherTimer closeTimer;

    private DispatcherTimer openTimer;

    /// <summary>
    /// Window waiting out the open delay. Both ticks read it, and a non-null value blocks the first
    /// close branch.
    /// </summary>
    private ToolWindow pendingToolWindow;

    public AutoHidePopupController(DockHost dockHost)
    {
        this.dockHost = dockHost ?? throw new ArgumentNullException("dockHost");
    }

    private void OnCloseTimerTick(object sender, object e)
    {
        StopCloseTimer();
        // An open, unpinned popup with no waiting window closes. Otherwise the popup closes only
        // if its shown window differs from the pending one and the popup is not active.
        if (dockHost.IsAutoHidePopupOpen && !isPinned && pendingToolWindow == null)
        {
            dockHost.CloseAutoHidePopup(false, false);
            return;
        }
        if (dockHost.AutoHidePopupToolWindow != pendingToolWindow && !dockHost.IsAutoHidePopupActive())
        {
            dockHost.CloseAutoHidePopup(false, false);
        }
    }

    private void OnOpenTimerTick(object sender, object e)
    {
        StopOpenTimer();
        pendingToolWindow?.Activate(false);
    }

    /// <summary>
    /// The close delay has a 100 ms floor and falls back to 500 ms without a DockSite. A configured
    /// 50 yields 100.
    /// </summary>
    private double GetCloseDelay()
    {
        double num = 100.0;
        DockSite dockSite = dockHost.DockSite;
        return Math.Max(num, (dockSite != null) ? dockSite.AutoHidePopupCloseDelay : 500.0);
    }

    private double GetOpenDelay()
    {
        double num = 100.0;
        // Same 100 ms floor; the delay falls back to 200 ms when there is no DockSite.
        return Math.Max(num, dockHost.DockSite?.AutoHidePopupOpenDelay ?? 200.0);
    }

    private void StartCloseTimer()
    {
        if (closeTimer == null)
        {
            closeTimer = new DispatcherTimer();
            closeTimer.Tick += OnCloseTimerTick;
        }
        // A running close timer is left alone, so repeated starts keep the first deadline instead
        // of postponing it.
        if (closeTimer.IsEnabled)
        {
            return;
        }
        closeTimer.Interval = TimeSpan.FromMilliseconds(GetCloseDelay());
        closeTimer.Start();
    }

    private void StartOpenTimer()
    {
        if (openTimer == null)
        {
            openTimer = new DispatcherTimer();
            openTimer.Tick += OnOpenTimerTick;
        }
        else
        {
            // Unlike the close timer, the open timer restarts, so the most recently requested
            // window gets the full delay.
            StopOpenTimer();
        }
        openTimer.Interval = TimeSpan.FromMilliseconds(GetOpenDelay());
        openTimer.Start();
    }

    private void StopCloseTimer()
    {
        closeTimer?.Stop();
    }

    private void StopOpenTimer()
    {
        openTimer?.Stop();
    }

    public void PinPopup()
    {
        isPinned = true;
        if (dockHost.IsAutoHidePopupOpen)
        {
            StopCloseTimer();
        }
    }

    public void UnpinPopup()
    {
        isPinned = false;
        // A close is scheduled only for an open, inactive popup that has a DockSite.
        if (!dockHost.IsAutoHidePopupOpen || dockHost.DockSite == null)
        {
            return;
        }
        if (!dockHost.IsAutoHidePopupActive())
        {
            StartCloseTimer();
        }
    }

    public void ActivatePopup(ToolWindow toolWindow, bool force)
    {
        isPinned = false;
        // Returning to the window already shown cancels a pending close. An open is scheduled only
        // for a different window, and only when forced or when hover-opening is enabled.
        if (toolWindow != null && dockHost.AutoHidePopupToolWindow == toolWindow)
        {
            StopCloseTimer();
        }
        if (toolWindow != null && dockHost.DockSite != null && (force || dockHost.DockSite.AutoHidePopupOpensOnMouseHover))
        {
            if (dockHost.AutoHidePopupToolWindow != toolWindow)
            {
                pendingToolWindow = toolWindow;
                StartOpenTimer();
            }
        }
        else
        {
            pendingToolWindow = null;
            StopOpenTimer();
        }
    }

    public void DeactivatePopup(ToolWindow toolWindow, bool force)
    {
        isPinned = false;
        pendingToolWindow = null;
        StopOpenTimer();
        if (!dockHost.IsAutoHidePopupOpen || dockHost.DockSite == null || dockHost.IsAutoHidePopupActive())
        {
            return;
        }
        // When forced or in hover mode, leaving starts the close timer; otherwise it starts only
        // when the given window is not active.
        if (force || dockHost.DockSite.AutoHidePopupOpensOnMouseHover)
        {
            StartCloseTimer();
        }
        else if (toolWindow != null && !toolWindow.IsActive)
        {
            StartCloseTimer();
        }
    }
}
