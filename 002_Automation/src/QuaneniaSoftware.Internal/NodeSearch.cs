using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using Avalonia;
using Avalonia.Controls;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.Internal
{
	/// <summary>
	/// Provides methods that are useful when walking a tree and collecting or referencing particular node types.
	/// </summary>
	internal abstract class NodeSearch
	{
		/// <summary>
		/// Recursively finds the <see cref="IDockGuideHost"/> containing the <see cref="Point"/>.
		/// </summary>
		private static IDockGuideHost? FindDockGuideHostAtPoint(DockHost dockHost, Point point, DockedElement? element)
		{
		    // Recursion stops at null, which includes children that are not DockedElement
		    // instances.
		    if (element == null)
		    {
		        return null;
		    }

		    // If the element provides dock guides, check if the point falls within its coordinates
		    var dockGuideHost = element as IDockGuideHost;
		    // An element without dock guides, or one that is not a Control, is not hit-tested
		    // itself, but its children still are.
		    if ((dockGuideHost != null) && (dockGuideHost.HasDockGuides))
		    {
		        var control = element as Control;
		        if (control != null)
		        {
		            // An invisible or detached guide host returns null for its whole subtree, and
		            // its children are not searched.
		            if (!control.IsVisible)
		            {
		                return null;
		            }

		            if (control.GetVisualParent() == null)
		            {
		                return null;
		            }
		
		            // Transform the point so that it's relative to the Control
		            var transform = dockHost.TransformToVisual(control);
		            // The point is converted from dockHost coordinates into control-local
		            // coordinates, where the bounds start at 0,0.
		            var adjustedPoint = transform?.Transform(point) ?? default;
		
		            // Check if the adjusted point falls within the bounds of the Control
		            var bounds = new Rect(0, 0, control.Bounds.Width, control.Bounds.Height);
		            // A guide host that contains the point wins over its descendants. Children are
		            // searched depth-first, and the first match in child order is returned.
		            if (bounds.Contains(adjustedPoint))
		            {
		                return dockGuideHost;
		            }
		        }
		    }
		
		    // Recursively check children
		    foreach (var childNode in element.ChildNodes)
		    {
		        var returnValue = FindDockGuideHostAtPoint(dockHost, point, childNode as DockedElement);
		        if (returnValue != null)
		        {
		            return returnValue;
		        }
		    }
		
		    return null;
		}

        /// <summary>
        /// Recursively returns a list of all <see cref="IDockSiteCore"/> objects that match the specified condition.
        /// </summary>
        /// <typeparam name="T">The type of <see cref="IDockSiteCore"/> to find.</typeparam>
        /// <param name="results">The list of results to populate.</param>
        /// <param name="condition">The condition that must be met for a <see cref="IDockSiteCore"/> to be included in the result set.</param>
        /// <param name="depth">The depth being recursed.</param>
        /// <param name="node">The <see cref="IDockSiteCore"/> in which to search recursively.</param>
        private static void InitializeNodesList<T>(List<NodeEntry<T>> results, Predicate<T>? condition, Int32 depth, IDockSiteCore? node) where T : class, IDockSiteCore
        {
            if (results == null)
            {
                throw new ArgumentNullException(nameof(results));
            }

            if (node != null)
            {
                foreach (var childNode in node.ChildNodes)
                {
                    // Nodes are added in pre-order, with depth one more than their parent's.
                    // Non-matching nodes are still descended into.
                    if (childNode is T t)
                    {
                        if ((condition == null) || (condition(t)))
                        {
                            results.Add(new NodeEntry<T>(depth, node, t));
                        }
                    }
                    InitializeNodesList(results, condition, depth + 1, childNode);
                }

                // This check also passes when T is any type WindowBreadcrumb derives from or
                // implements. Because results is shared, the sort runs at each recursion level,
                // and the outermost call leaves FlashIndex descending, for example 3, 2, 0.
                if ((results.Count > 1) && (typeof(WindowBreadcrumb).IsAssignableFrom(typeof(T))))
                {
                    // Sort by the FlashIndex value in descending order
                    results.Sort((x, y) =>
                    {
                        var xAsBreadcrumb = x.Node() as WindowBreadcrumb;
                        if (xAsBreadcrumb != null)
                        {
                            var yAsBreadcrumb = y.Node() as WindowBreadcrumb;
                            if (yAsBreadcrumb != null)
                            {
                                return yAsBreadcrumb.FlashIndex.CompareTo(xAsBreadcrumb.FlashIndex);
                            }
                        }

                        // Any pair involving a non-breadcrumb compares as equal. List.Sort is
                        // unstable, so the relative order of such pairs is not kept.
                        return 0;
                    });
                }
            }
        }

        /// <summary>
        /// Recursively returns a list of all <see cref="IDockSiteCore"/> objects that match the specified condition.
        /// </summary>
        /// <typeparam name="T">The type of <see cref="IDockSiteCore"/> to find.</typeparam>
        /// <param name="rootNode">The <see cref="IDockSiteCore"/> in which to search recursively.</param>
        /// <param name="condition">The condition that must be met for a <see cref="IDockSiteCore"/> to be included in the result set.</param>
        public static IList<NodeEntry<T>> FindAllNodes<T>(IDockSiteCore rootNode, Predicate<T>? condition = null) where T : class, IDockSiteCore
        {
            // The root node itself is never in the results.
            if (rootNode == null)
            {
                throw new ArgumentNullException(nameof(rootNode));
            }

            // Create resulting list
            var results = new List<NodeEntry<T>>();

            // Collect the results
            InitializeNodesList(results, condition, 1, rootNode);

            // Return the results
            return results;
        }

        /// <summary>
        /// Recursively returns a list of all <see cref="IDockSiteCore"/> objects that match the specified condition.
        /// </summary>
        /// <typeparam name="T">The type of <see cref="IDockSiteCore"/> to find.</typeparam>
        /// <param name="condition">The condition that must be met for a <see cref="IDockSiteCore"/> to be included in the result set.</param>
        /// <param name="rootNodes">A sequence of <see cref="IDockSiteCore"/> objects to search recursively.</param>
        public static IList<NodeEntry<T>> FindAllNodesInRoots<T>(IEnumerable<IDockSiteCore> rootNodes, Predicate<T>? condition = null) where T : class, IDockSiteCore
        {
            if (rootNodes == null)
            {
                throw new ArgumentNullException(nameof(rootNodes));
            }

            // Create resulting list
            var results = new List<NodeEntry<T>>();

            // Collect the results
            foreach (var node in rootNodes)
            {
                // All roots share one list, and each root's direct children start again at depth
                // 1.
                InitializeNodesList(results, condition, 1, node);
            }

            // Return the results
            return results;
        }

        /// <summary>
        /// Returns the <see cref="IDockGuideHost"/> containing the specified <see cref="Point"/>.
        /// </summary>
        /// <param name="dockHost">The <see cref="DockHost"/> to examine.</param>
        /// <param name="point">The <see cref="Point"/> to use for comparison.</param>
        public static IDockGuideHost? HitTestDockHost(DockHost dockHost, Point point)
        {
            // The search starts at Child rather than at the DockHost itself. A Child that is not a
            // DockedElement yields null.
            return FindDockGuideHostAtPoint(dockHost, point, dockHost.Child as DockedElement);
        }

        public static string DescribeDockSite(DockSite dockSite)
        {
            if (dockSite == null)
            {
                throw new ArgumentNullException(nameof(dockSite));
            }

            IList<NodeEntry<IDockSiteCore>> nodes = FindAllNodes<IDockSiteCore>(dockSite);
            var sb = new StringBuilder();
            sb.AppendLine("DockSite");
            foreach (var nodeInfo in nodes)
            {
                var node = nodeInfo.Node();
                if (node != null)
                {
                    // Each depth level adds one tab, so depth 2 gives two tabs.
                    var nodeIndent = new string('\t', nodeInfo.Depth);
                    // Cases are tested in order, so a node matching several types uses the first
                    // matching case. A node that matches no case produces no line.
                    switch (node)
                    {
                        case DockHost dockHost:
                            // The primary host is labelled "primary". Any other host is labelled
                            // hidden or floating, followed by its bounds.
                            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}DockHost ({1})", nodeIndent, dockHost == dockSite.PrimaryDockHost ? "primary" : string.Format(CultureInfo.InvariantCulture, (dockHost.IsHidden ? "hidden" : "floating") + " at {0}", dockHost.Bounds)));
                            break;

                        case SplitContainer splitContainer:
                            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}SplitContainer ({1}) - {2}x{3}", nodeIndent, splitContainer.Orientation.ToString().ToLowerInvariant(), splitContainer.Bounds.Width, splitContainer.Bounds.Height));
                            break;

                        case ToolWindowContainer toolWindowContainer:
                            Dock? toolWindowContainerDock = null;
                            // The dock side is looked up only for auto-hide containers. The format
                            // then uses either {1} or {2}x{3}, and string.Format ignores the
                            // unused arguments.
                            if (toolWindowContainer.State == DockingWindowState.AutoHide)
                            {
                                toolWindowContainerDock = toolWindowContainer.DockHost?.GetToolWindowContainerDock(toolWindowContainer);
                            }
                            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}ToolWindowContainer" + ((toolWindowContainerDock != null) ? " (auto-hide {1})" : " - {2}x{3}"), nodeIndent, (toolWindowContainerDock != null) ? toolWindowContainerDock.ToString().ToLowerInvariant() : null, toolWindowContainer.Bounds.Width, toolWindowContainer.Bounds.Height));
                            break;

                        case DockingWindow window:
                            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}{1} ({2})", nodeIndent, window.GetType().Name, window.Title));
                            break;

                        case WindowBreadcrumb breadcrumb:
                            // The breadcrumb is resolved through the dock site by UniqueId. If no
                            // window is found, only a generic label is written.
                            DockingWindow? breadcrumbWindow = dockSite.FindWindowByUniqueId(breadcrumb.UniqueId);
                            if (breadcrumbWindow != null)
                            {
                                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}Breadcrumb for {1} ({2})", nodeIndent, breadcrumbWindow.GetType().Name, breadcrumbWindow.Title));
                            }
                            else
                            {
                                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}Breadcrumb", nodeIndent));
                            }
                            break;

                        case Workspace workspace:
                            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}Workspace - {1}x{2}", nodeIndent, workspace.Bounds.Width, workspace.Bounds.Height));
                            break;

                        case DockHostLayout dockHostLayout:
                            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}{1}", nodeIndent, dockHostLayout.GetType().Name));
                            break;

                        case TabbedMdiContainer tabbedMdiContainer:
                            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}TabbedMdiContainer - {1}x{2}", nodeIndent, tabbedMdiContainer.Bounds.Width, tabbedMdiContainer.Bounds.Height));
                            break;

                        case ContentNode contentNode:
                            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}{1}", nodeIndent, contentNode.GetType().Name));
                            break;
                    }
                }
            }

            return sb.ToString();
        }
    }
}
