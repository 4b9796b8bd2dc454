/*
 * Decides, while a floating dock window is dragged, which dock host lies under the pointer, and
 * handles the keys that change that choice. A lazily built map links each reachable dock host to
 * its dock site and, for hosts inside a floating window, to that window. Activate discards the map
 * so the next lookup rebuilds it. FindDockHostAt hit-tests the sites and the topmost floating
 * window, collects the nested candidates and picks one by nesting depth; holding Shift moves the
 * pick one level. Key handlers are attached to the top level when the drag begins and removed when
 * it ends, and Escape drops the window at the position recorded in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.Internal
{
    internal class DockDragHandler : FloatingWindowDragController
    {
        /// <summary>
        /// Cache behind DockHostMap; null means it must be rebuilt on the next access.
        /// </summary>
        private Dictionary<DockHost, Tuple<DockSite, FloatingWindowControl>> dockHostMap;

        /// <summary>
        /// Top level that currently carries the tunnelling key handlers, or null when none are
        /// attached.
        /// </summary>
        private TopLevel keyTopLevel;

        /// <summary>
        /// Dock site whose DragPreview was last set by ShowPreview, so that it can be cleared
        /// again.
        /// </summary>
        private DockSite previewDockSite;

        private readonly FloatingWindowControl floatingWindow;

        /// <summary>
        /// Left/Top of the dragged window at construction; Escape completes the drop here.
        /// </summary>
        private readonly Point initialLocation;

        /// <summary>
        /// Maps each dock host below the base DockSite, except FloatingDockHost, to its own site
        /// and its containing floating window. A site's primary host gets a null window. Any other
        /// host is kept only if it has a FloatingWindowControl ancestor that its site contains.
        /// </summary>
        private Dictionary<DockHost, Tuple<DockSite, FloatingWindowControl>> DockHostMap
        {
            get
            {
                DockSite dockSite = base.DockSite;
                if (dockHostMap == null)
                {
                    dockHostMap = new Dictionary<DockHost, Tuple<DockSite, FloatingWindowControl>>();
                    DockHost floatingDockHost = FloatingDockHost;
                    if (dockSite != null)
                    {
                        foreach (DockHost item in dockSite.EnumerateDockHosts())
                        {
                            if (item == null || item == floatingDockHost)
                            {
                                continue;
                            }
                            DockSite hostDockSite = item.DockSite;
                            if (hostDockSite != null)
                            {
                                if (hostDockSite.PrimaryDockHost == item)
                                {
                                    dockHostMap[item] = Tuple.Create(hostDockSite, (FloatingWindowControl)null);
                                    continue;
                                }
                                FloatingWindowControl floatingWindowControl = item.FindAncestorOfType<FloatingWindowControl>();
                                if (floatingWindowControl != null && hostDockSite.ContainsFloatingWindow(floatingWindowControl))
                                {
                                    dockHostMap[item] = Tuple.Create(hostDockSite, floatingWindowControl);
                                }
                            }
                        }
                    }
                }
                return dockHostMap;
            }
        }

        /// <summary>
        /// Captures the dragged window's starting position before anything moves it, then brings
        /// that window to the front of its site.
        /// </summary>
        public DockDragHandler(DockSite dockSite, DockTargetBase target)
            : base(dockSite, target)
        {
            floatingWindow = target?.GetFloatingWindowControl();
            if (floatingWindow != null)
            {
                initialLocation = new Point(floatingWindow.Left, floatingWindow.Top);
                dockSite.BringFloatingWindowToFront(floatingWindow);
            }
        }

        /// <summary>
        /// Moves the Escape/Shift/Ctrl handlers from the old top level to the new one; passing null
        /// only detaches. Returning early on the same top level keeps a handler from being
        /// registered twice.
        /// </summary>
        private void SetKeyTopLevel(TopLevel topLevel)
        {
            if (keyTopLevel == topLevel)
            {
                return;
            }
            if (keyTopLevel != null)
            {
                keyTopLevel.RemoveHandler<KeyEventArgs>(InputElement.KeyDownEvent, OnTopLevelKeyDown);
                keyTopLevel.RemoveHandler<KeyEventArgs>(InputElement.KeyUpEvent, OnTopLevelKeyUp);
            }
            keyTopLevel = topLevel;
            if (keyTopLevel != null)
            {
                // Tunnel routing lets these handlers see and mark the keys before the focused
                // descendants receive them.
                keyTopLevel.AddHandler<KeyEventArgs>(InputElement.KeyDownEvent, OnTopLevelKeyDown, RoutingStrategies.Tunnel);
                keyTopLevel.AddHandler<KeyEventArgs>(InputElement.KeyUpEvent, OnTopLevelKeyUp, RoutingStrategies.Tunnel);
            }
        }

        private void OnTopLevelKeyDown(object sender, KeyEventArgs e)
        {
            Key key = e.Key;
            switch (key)
            {
                case Key.Escape:
                    e.Handled = true;
                    CompleteDrop(initialLocation);
                    break;
                default:
                    // Shift turns on suppression, which makes FindDockHostAt pick a neighbouring
                    // nesting level instead of the default one.
                    if (key == Key.LeftShift || key == Key.RightShift)
                    {
                        e.Handled = true;
                        SetIsSuppressed(true);
                    }
                    else
                    {
                        if (key != Key.LeftCtrl && key != Key.RightCtrl)
                        {
                            break;
                        }
                        e.Handled = true;
                        // Ctrl toggles the drag session, and the preview is synced at once so it
                        // matches the new state without waiting for pointer movement.
                        SetDragSessionActive(true);
                        SyncDragPreview();
                    }
                    break;
            }
        }

        private void OnTopLevelKeyUp(object sender, KeyEventArgs e)
        {
            Key key = e.Key;
            if (key == Key.LeftShift || key == Key.RightShift)
            {
                e.Handled = true;
                SetIsSuppressed(false);
            }
            else if (key == Key.RightCtrl || key == Key.LeftCtrl)
            {
                e.Handled = true;
                SetDragSessionActive(false);
                SyncDragPreview();
            }
        }

        /// <summary>
        /// Detaches the overlay from the site it was shown on before the base class does its own
        /// cleanup.
        /// </summary>
        protected override void ClearDragPreview()
        {
            if (previewDockSite != null)
            {
                previewDockSite.DragPreview = null;
                previewDockSite = null;
            }
            base.ClearDragPreview();
        }

        /// <summary>
        /// Converts a point from previewDockSite coordinates into the overlay's own coordinates;
        /// with no preview, or no transform, the point is returned unchanged.
        /// </summary>
        protected override Point ToHostPoint(Control control, Point point)
        {
            if (previewDockSite != null)
            {
                DockGuideOverlay dragPreview = previewDockSite.DragPreview;
                if (dragPreview != null)
                {
                    Matrix? val = previewDockSite.TransformToVisual(dragPreview);
                    point = (val.HasValue ? val.GetValueOrDefault().Transform(point) : point);
                }
            }
            return point;
        }

        /// <summary>
        /// Maps a point from the base DockSite into targetDockSite coordinates; the same site, a
        /// null site or a missing transform leaves it unchanged.
        /// </summary>
        protected override Point ComputeDropPoint(DockSite targetDockSite, Point point)
        {
            DockSite dockSite = base.DockSite;
            if (dockSite != null && targetDockSite != null && dockSite != targetDockSite)
            {
                Matrix? val = dockSite.TransformToVisual(targetDockSite);
                return (val.HasValue ? val.GetValueOrDefault().Transform(point) : point);
            }
            return point;
        }

        protected override void ShowPreview(DockGuideOverlay dockGuidePanel)
        {
            if (dockGuidePanel == null)
            {
                throw new ArgumentNullException("dockGuidePanel");
            }
            // Only one site shows the overlay at a time, so the previous site is cleared before
            // the overlay is assigned to the current host's site.
            if (previewDockSite != null)
            {
                previewDockSite.DragPreview = null;
                previewDockSite = null;
            }
            DockHost dockHost = GetCurrentDockHost();
            if (dockHost != null)
            {
                previewDockSite = dockHost.DockSite;
                if (previewDockSite != null)
                {
                    previewDockSite.DragPreview = dockGuidePanel;
                }
            }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        protected override DockHost FindDockHostAt(Point point)
        {
            List<Tuple<Rect, DockHost>> list = null;
            FloatingWindowControl hitWindow = null;
            Rect rect;

            // Entries are visited by floating-window ZIndex, highest first; primary-site entries
            // count as 0. The first floating window that is hit stops the scan, so only entries
            // visited earlier have been collected.
            IOrderedEnumerable<Tuple<DockSite, FloatingWindowControl>> orderedEnumerable = DockHostMap.Values?.OrderByDescending(delegate (Tuple<DockSite, FloatingWindowControl> x)
            {
                return x?.Item2?.ZIndex ?? 0;
            });
            if (orderedEnumerable != null)
            {
                foreach (Tuple<DockSite, FloatingWindowControl> item in orderedEnumerable)
                {
                    DockSite itemDockSite = item.Item1;
                    if (itemDockSite == null)
                    {
                        continue;
                    }
                    Point sitePoint = ComputeDropPoint(itemDockSite, point);
                    FloatingWindowControl floatingWindowControl = item.Item2;
                    if (floatingWindowControl == null)
                    {
                        // A primary site is hit-tested against its own size in its own
                        // coordinates; for example, a site 800 wide matches points with X from 0
                        // to 800.
                        rect = new Rect(0.0, 0.0, itemDockSite.Bounds.Width, itemDockSite.Bounds.Height);
                        if (!rect.Contains(sitePoint))
                        {
                            continue;
                        }
                        if (list == null)
                        {
                            list = new List<Tuple<Rect, DockHost>>();
                        }
                        list.Add(Tuple.Create(rect, itemDockSite.PrimaryDockHost));
                        continue;
                    }

                    // The window's rectangle is moved into its site's coordinates so it can be
                    // compared with the drop point computed for that site.
                    rect = new Rect(0.0, 0.0, floatingWindowControl.Bounds.Width, floatingWindowControl.Bounds.Height);
                    Matrix? val = floatingWindowControl.TransformToVisual(itemDockSite);
                    Point position = (val.HasValue ? val.GetValueOrDefault().Transform(rect.Position) : rect.Position);
                    rect = new Rect(position, rect.Size);
                    if (rect.Contains(sitePoint))
                    {
                        hitWindow = floatingWindowControl;
                        break;
                    }
                }
            }

            if (hitWindow != null)
            {
                // Every host inside the hit window whose rectangle contains the point becomes a
                // candidate, so nested hosts all appear in the list.
                foreach (KeyValuePair<DockHost, Tuple<DockSite, FloatingWindowControl>> entry in DockHostMap)
                {
                    DockSite entryDockSite = entry.Value.Item1;
                    if (entryDockSite == null || entry.Value.Item2 != hitWindow)
                    {
                        continue;
                    }
                    Point sitePoint = ComputeDropPoint(entryDockSite, point);
                    DockHost dockHost = entry.Key;
                    Matrix? val = dockHost.TransformToVisual(entryDockSite);
                    Point position = (val.HasValue ? val.GetValueOrDefault().Transform(default(Point)) : default(Point));
                    rect = new Rect(position, dockHost.Bounds.Size);
                    if (!rect.Contains(sitePoint))
                    {
                        continue;
                    }
                    if (list == null)
                    {
                        list = new List<Tuple<Rect, DockHost>>();
                    }
                    list.Add(Tuple.Create(rect, dockHost));
                }
            }

            if (list == null)
            {
                return null;
            }
            if (list.Count == 1)
            {
                return list[0].Item2;
            }
            // Rectangles that contain another sort before it, which puts outer hosts first and
            // inner hosts later in the list.
            list.Sort(delegate (Tuple<Rect, DockHost> x, Tuple<Rect, DockHost> y)
            {
                return x.Item1.Contains(y.Item1) ? (-1) : 1;
            });
            // By default the candidate chosen is the innermost one that belongs to the dragging
            // DockSite.
            int num = list.FindLastIndex(IsOwnDockSiteEntry);
            if (num == -1)
            {
                num = 0;
                // Without such a candidate, the index becomes the number of enclosing DockHosts of
                // the base DockSite that are in the map; for example, two mapped ancestors and
                // three candidates give index 2.
                for (DockHost ancestor = base.DockSite.FindAncestorOfType<DockHost>(); ancestor != null; ancestor = ancestor.FindAncestorOfType<DockHost>())
                {
                    if (DockHostMap.ContainsKey(ancestor))
                    {
                        num++;
                    }
                }
                // Clamps the index to the list; for example, three ancestors but two candidates
                // give index 1.
                num = Math.Min(list.Count - 1, num);
            }
            if (!GetIsSuppressed())
            {
                return list[num].Item2;
            }
            // With Shift held the pick moves one step deeper. At the last entry it moves one step
            // outward instead; for example, with three candidates and index 2 it returns index 1.
            if (num != list.Count - 1)
            {
                return list[Math.Min(list.Count - 1, num + 1)].Item2;
            }
            return list[Math.Max(0, num - 1)].Item2;
        }

        /// <summary>
        /// Dropping the cache makes the next DockHostMap access re-enumerate the hosts, picking up
        /// windows or hosts that were added or removed since the last build.
        /// </summary>
        public override void Activate()
        {
            dockHostMap = null;
        }

        protected override void OnDragBegun()
        {
            base.OnDragBegun();
            // Keys are taken from the top level of FloatingDockHost. When that host has none, the
            // top level of its DockSite is used instead.
            TopLevel topLevel = TopLevel.GetTopLevel(FloatingDockHost);
            if (topLevel == null)
            {
                DockSite dockSite = FloatingDockHost.DockSite;
                if (dockSite != null)
                {
                    topLevel = TopLevel.GetTopLevel(dockSite);
                }
            }
            SetKeyTopLevel(topLevel);
        }

        protected override void OnDragEnded()
        {
            // Handlers are detached before the base class ends the drag, so no key arrives during
            // or after teardown.
            SetKeyTopLevel(null);
            base.OnDragEnded();
        }

        /// <summary>
        /// When the dragged window moves over a host that sits inside another floating window, the
        /// site is asked to reorder those two windows. Nothing happens when no floating window is
        /// being dragged, or when the host is in the dragged window itself.
        /// </summary>
        protected override void OnDockHostChanged()
        {
            if (floatingWindow == null)
            {
                return;
            }
            DockHost dockHost = GetCurrentDockHost();
            if (dockHost == null)
            {
                return;
            }
            DockSite dockSite = dockHost.DockSite;
            if (dockSite != null && DockHostMap.TryGetValue(dockHost, out var value))
            {
                FloatingWindowControl floatingWindowControl = ((value != null) ? value.Item2 : null);
                if (floatingWindowControl != null && floatingWindowControl != floatingWindow)
                {
                    dockSite.ReorderFloatingWindow(floatingWindowControl, floatingWindow);
                }
            }
        }

        /// <summary>
        /// Used by FindLastIndex to find the innermost candidate whose host belongs to the same
        /// DockSite as this handler.
        /// </summary>
        private bool IsOwnDockSiteEntry(Tuple<Rect, DockHost> x)
        {
            return x.Item2?.DockSite == base.DockSite;
        }
    }
}
