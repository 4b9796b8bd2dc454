/*
 * Converts a DockSite's live docking layout into a tree of Xml nodes rooted at XmlDockSiteLayout,
 * and applies such a tree back onto a DockSite, on top of the generic XmlSerializerBase. Writing
 * starts at CreateRootNodeFor. It emits tool windows, then document windows (only under
 * DockSiteSerializationBehavior.All), then the primary dock host's content and auto-hide groups,
 * then each floating dock host. Every node is routed through serializeXmlObjectBase_, which picks
 * a per-type serializer that raises ObjectSerialized. Reading starts at ApplyTo, which calls
 * deserializeGlobal_. Inside an updating scope, it matches or creates windows, rebuilds the
 * primary host and the floating hosts, reconciles document windows the layout left out, and then
 * reactivates the most recently active window. A window reference whose window cannot be found
 * becomes a WindowBreadcrumb placeholder that keeps its unique id and docked size.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Serialization;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization
{
  /// <summary>Serializes and deserializes a dock site layout.</summary>
  public class DockSiteLayoutSerializer : XmlSerializerBase<DockSite, XmlDockSiteLayout>
  {
    /// <summary>
    /// Holds the chosen behavior for both directions: on write it is stamped into
    /// XmlDockSiteLayout.SerializationFormat, and on read it decides whether document windows,
    /// workspaces and MDI hosts are rebuilt (All) or reused from the existing dock host.
    /// </summary>
    private DockSiteSerializationBehavior serializationBehavior;

    /// <summary>
    /// Backs CanKeepExistingDocumentWindowsOpen; it is consulted only in the final document-window
    /// reconcile step of deserializeGlobal_.
    /// </summary>
    private bool _canKeepExistingDocumentWindowsOpen;
    /// <summary>
    /// Policy for a document node with no matching window: AutoCreate builds one from the node,
    /// LazyLoad registers the node with the dock site, and any other value skips the node.
    /// </summary>
    private DockingWindowDeserializationBehavior _documentWindowDeserializationBehavior;
    /// <summary>
    /// Same policy as the document field, applied to tool window nodes in deserializeGlobal_.
    /// </summary>
    private DockingWindowDeserializationBehavior _toolWindowDeserializationBehavior;

    /// <summary>
    /// Backs CanSerializeUnusedLazyLoadData. When true, xml windows still registered for lazy
    /// loading are written back out, and breadcrumbs that point only at such registered windows are
    /// kept.
    /// </summary>
    private bool _canSerializeUnusedLazyLoadData;

    /// <summary>
    /// Initializes a new instance of the <see cref="DockSiteLayoutSerializer"/> class.
    /// </summary>
    /// <param name="layout">The <see cref="XmlDockSiteLayout"/> containing the serialization data.</param>
    public DockSiteLayoutSerializer(XmlDockSiteLayout? layout = null) : base(layout) {
      // Configure serializeable/deserializeable types
      this.RegisterType<XmlAutoHideContainers>();
      // Each Xml node class that these methods put into or read from the tree is registered with
      // the base serializer, so a new node kind added to the layout needs its own entry in this
      // list.
      this.RegisterType<XmlAutoHideTabStrip>();
      this.RegisterType<XmlDockSiteLayout>();
      this.RegisterType<XmlDocumentWindow>();
      this.RegisterType<XmlDocumentWindowReference>();
      this.RegisterType<XmlDockHost>();
      this.RegisterType<XmlSplitContainer>();
      this.RegisterType<XmlStandardMdiHost>();
      this.RegisterType<XmlTabbedMdiContainer>();
      this.RegisterType<XmlTabbedMdiHost>();
      this.RegisterType<XmlToolWindow>();
      this.RegisterType<XmlToolWindowContainer>();
      this.RegisterType<XmlToolWindowReference>();
      this.RegisterType<XmlDockingWindowBreadcrumb>();
      this.RegisterType<XmlWorkspace>();
    }
    
    /// <summary>
    /// Applies the dock site's template, then the template of every DockedElement node that is a
    /// Control, so that template-created parts exist before the layout is walked. Both
    /// serializeDockSite_ and deserializeGlobal_ call this first. Nodes whose Node() is not a
    /// Control are skipped.
    /// </summary>
    private static void DispatcherForceProcessApplyDockableTemplate(DockSite dockSite) {
      dockSite.ApplyTemplate();

      using var enumerator = NodeSearch.FindAllNodes<DockedElement>(dockSite, null).GetEnumerator();

      while (enumerator.MoveNext()) {
        if (enumerator.Current.Node() is global::Avalonia.Controls.Control control) {
          control.ApplyTemplate();
        }
      }
    }
    
    /// <summary>
    /// Gets or sets a <see cref="DockSiteSerializationBehavior"/> that specifies how a dock site is serialized.
    /// </summary>
    /// <value>
    /// A <see cref="DockSiteSerializationBehavior"/> that specifies how a dock site is serialized.
    /// </value>
    public DockSiteSerializationBehavior SerializationBehavior {
      // On read, this value is compared against the layout's own SerializationFormat, so a file
      // written with one behavior can be read with another.
      get => this.serializationBehavior;
      set => this.serializationBehavior = value;
    }

    /// <summary>
    /// Occurs when a <see cref="DockingWindow"/> is deserializing.
    /// </summary>
    public event EventHandler<DockingWindowDeserializingEventArgs>? DockingWindowDeserializing;

    /// <summary>
    /// Rebuilds the auto-hide groups of one dock host. For each XmlAutoHideTabStrip, every child
    /// container is built in AutoHide state and kept only if it yields windows. The survivors are
    /// appended to the side collection that matches the strip's Placement. ObjectDeserialized is
    /// raised once for the dock host after all strips are processed, not once per strip.
    /// </summary>
    private void deserializeContainer_(DockSite dockSite, XmlDockSiteLayout? layout, DockHost dockHost, XmlAutoHideContainers obj) {
      using var enumerator = obj.Children.GetEnumerator();
      
      while (enumerator.MoveNext()) {
        var objCurrent = enumerator.Current;
        var childContainers = new ToolWindowContainerCollection();
        using var containerEnumerator = objCurrent.Children.GetEnumerator();

        while (containerEnumerator.MoveNext()) {
          var childContainersNode = containerEnumerator.Current;
          var toolWindowContainer = this.deserializeToolWindowContainer(dockSite, layout, dockHost, childContainersNode, DockingWindowState.AutoHide);
          // A container whose GetWindows yields nothing is discarded rather than added as an empty
          // auto-hide group.
          if (toolWindowContainer.GetWindows().Any()) {
            childContainers.Add(toolWindowContainer);
          }
        }

        // Only the four sides are handled; a strip with any other Placement value builds its
        // containers but adds them nowhere.
        switch (objCurrent.Placement) {
          case global::Avalonia.Controls.Dock.Left:
            dockHost.AutoHideLeftContainers.AddRange(childContainers);
            break;
          
          case global::Avalonia.Controls.Dock.Right:
            dockHost.AutoHideRightContainers.AddRange(childContainers);
            break;
          
          case global::Avalonia.Controls.Dock.Bottom:
            dockHost.AutoHideBottomContainers.AddRange(childContainers);
            break;
          
          case global::Avalonia.Controls.Dock.Top:
            dockHost.AutoHideTopContainers.AddRange(childContainers);
            break;
        }
      }
      
      this.RaiseObjectDeserialized(new ItemSerializationEventArgs(dockHost, obj));
    }

    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "All deserialize methods are passed a dock site for consistency.")]
    private WindowBreadcrumb? deserializeDockingWindowBreadcrumb_(DockSite dockSite, XmlDockingWindowBreadcrumb obj) {
      // An empty Guid means the breadcrumb has no identity. Returning null makes every caller skip
      // adding it.
      if (obj.UniqueId == Guid.Empty) {
        return default;
      }

      var jtem = new WindowBreadcrumb();
      obj.Deserialize(jtem);
      this.RaiseObjectDeserialized(new ItemSerializationEventArgs(jtem, obj));
      return jtem;
    }

    /// <summary>
    /// Rebuilds one floating dock host from its node. GetOrCreateDockHost reuses a host with the
    /// same unique id or makes a new one. Attributes, auto-hide groups and content are applied in
    /// that order. The host is then either removed for being empty, or announced and scheduled for
    /// initialization.
    /// </summary>
    private void deserializeDockHost_(DockSite dockSite, XmlDockSiteLayout? layout, XmlDockHost obj, DateTime timestampOffset) {
      var dockHost = dockSite.GetOrCreateDockHost(obj.UniqueId);
      
      obj.Deserialize(dockHost);
      // The offset comes from deserializeGlobal_. It starts at the current time minus one day and
      // grows by one second per host in file order. For example, the third host in the file is
      // seeded with now − 1 day + 2 s, so hosts get distinct, increasing sort seeds.
      dockHost.SeedForSorting(timestampOffset);
      
      if (obj.AutoHideContainers != null) {
        this.deserializeContainer_(dockSite, layout, dockHost, obj.AutoHideContainers);
      }

      if (obj.Content != null) {
        // Under WindowsOnly, the host's existing workspace and MDI host are passed down so
        // deserializeWorkspace_ and the MDI deserializers reuse them. Under any other behavior
        // they are null, so new instances are built.
        var workspace = this.SerializationBehavior == DockSiteSerializationBehavior.WindowsOnly ? dockHost.Workspace : null;
        var mdiHost = this.SerializationBehavior == DockSiteSerializationBehavior.WindowsOnly ? dockHost.MdiHost : null;
        
        dockHost.Child = this.deserializeXmlObjectBase_(dockSite, layout, dockHost, workspace, mdiHost, obj.Content) as global::Avalonia.Controls.Control;
      }
			
      // This runs before the IsEmpty check, so the pinned container it may add is part of what
      // IsEmpty sees.
      dockHost.EnsureAtLeastOnePinnedContainer();
      
      // An empty host is removed only if none of its breadcrumbs names a window the dock site
      // knows, either as a live window or as registered xml. A single such breadcrumb sets the
      // flag to false and keeps the empty host. A host with no breadcrumbs at all is removed.
      if (dockHost.IsEmpty) {
        var allWindowsDeserialized = true;

        using var enumerator = NodeSearch.FindAllNodes<WindowBreadcrumb>(dockHost, null).GetEnumerator();

        while (enumerator.MoveNext()) {
          var uniqueId = enumerator.Current.Node().UniqueId;

          if ((dockSite.FindWindowByUniqueId(uniqueId) == null) &&
              (!dockSite.HasXmlWindow(uniqueId, null))) {
            continue;
          }

          allWindowsDeserialized = false;
          break;
        }

        if (allWindowsDeserialized) {
          dockSite.RemoveDockHost(dockHost);
        }
      }
      else {
        this.RaiseObjectDeserialized(new ItemSerializationEventArgs(dockHost, obj));

        // The forced-initialization poll is started only while the dock site is visible.
        if (dockSite.IsVisible) {
          dockHost.PollTryForceInitializeTimer(false);
        }
      }
    }

    /// <summary>
    /// Dispatches a content node to its deserializer by runtime type. Any other node type, such as
    /// window references, breadcrumbs or auto-hide nodes, returns null, and every caller discards
    /// null or non-Control results. Tool window containers reached here are always built in Docked
    /// state. The workspace and MDI host are forwarded only to the branches that can reuse them.
    /// </summary>
    private object? deserializeXmlObjectBase_(DockSite dockSite, XmlDockSiteLayout? xmlLayout, DockHost dockHost, Workspace? workspace, DockHostLayout? mdiHost, XmlObjectBase obj) {
      object? item;
      switch (obj) {
        case XmlTabbedMdiContainer xmlTabbedMdiContainer:
          item = this.deserializeTabbedMdiContainer__(dockSite, xmlLayout, dockHost, xmlTabbedMdiContainer);
          break;
        
        case XmlToolWindowContainer xmlToolWindowContainer:
          item = this.deserializeToolWindowContainer(dockSite, xmlLayout, dockHost, xmlToolWindowContainer, DockingWindowState.Docked);
          break;
        
        case XmlSplitContainer xmlSplitContainer:
          item = this.deserializeSplitContainer_(dockSite, xmlLayout, dockHost, workspace, mdiHost, xmlSplitContainer);
          break;
        
        case XmlStandardMdiHost xmlStandardMdiHost:
          item = this.deserializeStandardMdiHost_(dockSite, xmlLayout, workspace, mdiHost, xmlStandardMdiHost);
          break;
        
        case XmlWorkspace xmlWorkspace:
          item = this.deserializeWorkspace_(dockSite, xmlLayout, dockHost, workspace, mdiHost, xmlWorkspace);
          break;
        
        case XmlTabbedMdiHost xmlTabbedMdiHost:
          item = this.deserializeTabbedMdiHost_(dockSite, xmlLayout, dockHost, workspace, mdiHost, xmlTabbedMdiHost);
          break;
        default:
          return null;
      }
      
      return item;
    }

    /// <summary>
    /// Drives the whole read. It first captures activation state and applies templates. Inside
    /// SetIsUpdating(true), it closes existing windows, matches each tool and document window node
    /// to a live window (or creates or lazy-registers it), and rebuilds the primary host's
    /// auto-hide groups and content. It then rebuilds floating hosts and reconciles document
    /// windows the layout did not mention. Afterwards it reactivates a window and raises
    /// ObjectDeserialized for the dock site last.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    private void deserializeGlobal_(DockSite dockSite, XmlDockSiteLayout layout) {
      IEnumerable<DockingWindow>? openingWindowsOpenOrder = null;
      var activeWindow = dockSite.ActiveWindow;
      
      // Activation is restored only if the active window, or a DockHost of this same dock site,
      // had keyboard focus when reading began; otherwise openingWindowsOpenOrder stays null and
      // nothing is activated at the end.
      if (activeWindow != null) {
        var isActiveWindowFocused = VisualExtensions.IsFocusWithin(activeWindow);
        
        if (!isActiveWindowFocused && (FocusHelper.GetFocusedElement(activeWindow) is DockHost dockHost && ReferenceEquals(dockHost.DockSite, dockSite))) {
          isActiveWindowFocused = true;
        }
        
        if (isActiveWindowFocused) {
          // OrderByDescending and Select are deferred, so the recency ordering and the
          // LastActiveDateTime values are read only at the end of this method, after the layout
          // has been rebuilt.
          openingWindowsOpenOrder = NodeSearch.FindAllNodes<DockingWindow>(dockSite, null)
            .OrderByDescending(x => x.Node().LastActiveDateTime)
            .Select(x => x.Node());
        }
      }
      
      // Templates must exist before windows are closed and content is replaced, because later
      // steps walk template-created parts.
      DispatcherForceProcessApplyDockableTemplate(dockSite);

      DockSiteCoordinator? windowManager = null;
      
      try {
        // Paired with SetIsUpdating(false) in the finally block, so the updating flag is cleared
        // even when a deserializer throws.
        dockSite.SetIsUpdating(true);

        // Setup
        var reorderedDocumentWindows = this.SerializationBehavior == DockSiteSerializationBehavior.All ? dockSite.DocumentWindows.Where(x => x.IsCurrentlyOpen).ToList() : null;

        // reorderedDocumentWindows, taken only under All, snapshots the document windows that are
        // currently open. Each window the layout names is removed from it below, so what remains
        // is the set the layout omitted. Document windows are cleared and closed when either the
        // file or this serializer uses All. For example, a WindowsOnly file read with All still
        // sets the flag to true.
        bool canSerializeDocumentWindows = layout.SerializationFormat == DockSiteSerializationBehavior.All || this.SerializationBehavior == DockSiteSerializationBehavior.All;
        // Lazy-load xml registered by a previous read is dropped first, so nodes from this layout
        // replace it instead of accumulating.
        dockSite.ClearXmlToolWindows(canSerializeDocumentWindows);
        // The coordinator is created here and released in the finally block through
        // ResetContainerLayouts; it stays null if an earlier line throws.
        windowManager = dockSite.CreateDockSiteAdapter();
        windowManager.CloseWindowsOfKind(canSerializeDocumentWindows, false);

        // Windows
        foreach (var windowNode in layout.ToolWindows) {
          // Matches by SerializationId first, then by Name; see
          // findDockingWindowToDeserializeXmlObjectInto.
          var window = findDockingWindowToDeserializeXmlObjectInto(dockSite.ToolWindows, windowNode);

          if ((window == null) && (this.ToolWindowDeserializationBehavior == DockingWindowDeserializationBehavior.AutoCreate)) {
            window = windowNode.CreateDockingWindow() as ToolWindow;
          }

          // Handlers of DockingWindowDeserializing may replace or clear the window. The result is
          // cast back to ToolWindow, so a handler that supplies a non-tool window leaves null.
          var eventArgs = new DockingWindowDeserializingEventArgs(window, windowNode);
          this.RaiseDockingWindowDeserializing(eventArgs);
          window = eventArgs.Window as ToolWindow;

          // A node with no window is registered for lazy loading under LazyLoad; otherwise it is
          // dropped and the window is not restored by this layout.
          if (window == null) {
            if (this.ToolWindowDeserializationBehavior == DockingWindowDeserializationBehavior.LazyLoad) {
              dockSite.RegisterSerializedWindow(windowNode);
            }
            continue;
          }

          // A matched window is already in ToolWindows; only an auto-created or handler-supplied
          // one is added, which avoids duplicate entries.
          if (!dockSite.ToolWindows.Contains(window)) {
            dockSite.ToolWindows.Add(window);
          }

          this.deserializeToolWindow_(windowNode, window);
        }

        // Same flow as the tool window loop, except that a handler's result is used only if it is
        // a DocumentWindow, and each applied window is struck from reorderedDocumentWindows.
        foreach (var windowNode in layout.DocumentWindows) {
          var window = findDockingWindowToDeserializeXmlObjectInto(dockSite.DocumentWindows, windowNode);

          if ((window == null) && (this.DocumentWindowDeserializationBehavior == DockingWindowDeserializationBehavior.AutoCreate)) {
            window = windowNode.CreateDockingWindow() as DocumentWindow;
          }

          var eventArgs = new DockingWindowDeserializingEventArgs(window, windowNode);
          this.RaiseDockingWindowDeserializing(eventArgs);

          if (eventArgs.Window is DocumentWindow { } documentWindow) {
            if (!dockSite.DocumentWindows.Contains(documentWindow)) {
              dockSite.DocumentWindows.Add(documentWindow);
            }

            // After this removal, the snapshot holds only windows the layout does not mention; a
            // null snapshot (not All) is left untouched.
            reorderedDocumentWindows?.Remove(documentWindow);

            this.deserializeDocumentWindow_(windowNode, documentWindow);
          }
          else if (this.DocumentWindowDeserializationBehavior == DockingWindowDeserializationBehavior.LazyLoad) {
            dockSite.RegisterSerializedWindow(windowNode);
          }
        }

        // Auto-Hide
        var primaryDockHost = dockSite.PrimaryDockHost;

        // Without a primary dock host, the layout's root auto-hide groups and root content are not
        // applied at all.
        if (primaryDockHost != null) {
          if (layout.AutoHideContainers != null) {
            this.deserializeContainer_(dockSite, layout, primaryDockHost, layout.AutoHideContainers);
          }

          // Make content
          if (layout.Content != null) {
            // Unlike floating hosts, the primary host always passes its existing Workspace and
            // MdiHost down, whatever SerializationBehavior is.
            primaryDockHost.Child = this.deserializeXmlObjectBase_(dockSite, layout, primaryDockHost, primaryDockHost.Workspace, primaryDockHost.MdiHost, layout.Content) as global::Avalonia.Controls.Control;
          }

          // Restore tool windows that were open in the document state
          if (layout.SerializationFormat == DockSiteSerializationBehavior.WindowsOnly && primaryDockHost.MdiHost != null) {
            foreach (var windowNode in layout.ToolWindows) {
              if (windowNode.IsOpen && windowNode.State == DockingWindowState.Document) {
                var restoreWindow = findDockingWindowToDeserializeXmlObjectInto(dockSite.ToolWindows, windowNode);
                if (restoreWindow != null && !restoreWindow.IsOpen) {
                  windowManager.Restore(new SetterList<DockingWindow>(restoreWindow), primaryDockHost, DockingWindowState.Document);
                }
              }
            }
          }
        }

        // The base for SeedForSorting. Each floating host adds one second, so host 0 gets now − 1
        // day, host 1 gets now − 1 day + 1 s, and so on.
        var dockHostTimeOffset = System.DateTime.Now.AddDays(-1d);
        
        // Dock hosts
        foreach (var dockHostNode in layout.DockHosts) {
          this.deserializeDockHost_(dockSite, layout, dockHostNode, dockHostTimeOffset);
          dockHostTimeOffset = dockHostTimeOffset.AddSeconds(1);
        }
        
        // Document windows
        if (reorderedDocumentWindows != null) {
          // Reconciles document windows the layout omitted (All only). A leftover that is no
          // longer open is reopened in the primary host if CanKeepExistingDocumentWindowsOpen is
          // set. Otherwise it is removed if the dock site destroys document windows on close.
          // Otherwise it is left closed. Leftovers that are still open are not touched.
          bool shouldDestroyUnspecifiedDocumentWindows = dockSite.AreDocumentWindowsDestroyedOnClose;
        
          foreach (var documentWindow in reorderedDocumentWindows) {
            if (!documentWindow.IsCurrentlyOpen) {
              if (this.CanKeepExistingDocumentWindowsOpen) {
                windowManager.Restore(new SetterList<DockingWindow>(documentWindow), dockSite.PrimaryDockHost, DockingWindowState.Document);
              }
              else if (shouldDestroyUnspecifiedDocumentWindows) {
                windowManager.RemoveWindow(documentWindow);
              }
            }
          }
        }
        
        // Runs after every host is rebuilt, so each window syncs against its final placement.
        foreach (var dockingWindow in dockSite.GetAllWindows()) {
          dockingWindow.EnsureDepSynced();
        }

        // Floating hosts are restored only after all dock hosts from the layout exist.
        foreach (var floatingDockHost in dockSite.FloatingDockHosts) {
          floatingDockHost.EnsureFloatingWindowRestored(false);
        }
      }

      finally {
        dockSite.SetIsUpdating(false);

        // Null-conditional because the coordinator is absent if the try block failed before
        // creating it.
        windowManager?.ResetContainerLayouts();
      }
      
      // Picks the first window, in recency order, that is both open and selected after the
      // rebuild. If none qualifies, no window is activated.
      var windowToActivate = openingWindowsOpenOrder?.FirstOrDefault(x => x.IsCurrentlyOpen && x.IsSelected);
      
      if (windowToActivate != null) {
        windowToActivate.Activate(true);
      }

      // Raised after the updating flag is cleared and activation is done, so handlers see the
      // finished layout.
      this.RaiseObjectDeserialized(new ItemSerializationEventArgs(dockSite, layout));
    }

    /// <summary>
    /// Applies the node's attributes to an existing document window and announces it; the window
    /// was already matched or created by the caller.
    /// </summary>
    private void deserializeDocumentWindow_(XmlDocumentWindow obj, DocumentWindow dockSite) {
      obj.Deserialize(dockSite);
      this.RaiseObjectDeserialized(new ItemSerializationEventArgs(dockSite, obj));
    }
    
    /// <summary>
    /// Resolves a document reference inside an MDI container. It returns null for an empty id, and
    /// under WindowsOnly it returns null for every reference, so document references are neither
    /// restored nor kept as breadcrumbs. Otherwise it returns the live window with that UniqueId,
    /// or a WindowBreadcrumb carrying the id and the docked size from the matching
    /// XmlDocumentWindow. ObjectDeserialized is raised for either result.
    /// </summary>
    private object? deserializeDocumentWindowReference_(DockSite dockSite, XmlDockSiteLayout? xmlLayout, XmlDocumentWindowReference obj) {
      if (obj.UniqueId == Guid.Empty) {
        return default;
      }
      
      if (this.SerializationBehavior == DockSiteSerializationBehavior.WindowsOnly) {
        return default;
      }

      // References match by UniqueId, unlike top-level window nodes, which match by
      // SerializationId or Name.
      object? item = dockSite.DocumentWindows.FirstOrDefault(x => x?.UniqueId == obj.UniqueId);
      
      // If not found, create a breadcrumb that keeps the docked size of the original window, if found
      if (item == null) {
        var ghostItem = new WindowBreadcrumb();
        ghostItem.UniqueId = obj.UniqueId; // Make sure the unique ID matches what was originally serialized

        var xmlDocumentWindow = xmlLayout?.DocumentWindows.FirstOrDefault(x => x.UniqueId == obj.UniqueId);
        
        if (xmlDocumentWindow != null) {
          ghostItem.ContainerDockedSize = xmlDocumentWindow.ContainerDockedSize;
        }

        item = ghostItem;
      }
      
      this.RaiseObjectDeserialized(new ItemSerializationEventArgs(item, obj));
      return item;
    }

    /// <summary>
    /// Builds a new split container and fills it recursively. A child whose result is not a
    /// Control, such as a window reference placed directly under a split, is skipped, so the split
    /// keeps only container children.
    /// </summary>
    private SplitContainer? deserializeSplitContainer_(DockSite dockSite, XmlDockSiteLayout? layout, DockHost dockHost, Workspace? workspace, DockHostLayout? mdiHost, XmlSplitContainer obj) {
      var item = new SplitContainer();
      obj.Deserialize(item);
      
      foreach (var childNode in obj.Children) {
        var childControl = this.deserializeXmlObjectBase_(dockSite, layout, dockHost, workspace, mdiHost, childNode) as global::Avalonia.Controls.Control;
        if (childControl != null) {
          item.Children.Add(childControl);
        }
      }
      
      this.RaiseObjectDeserialized(new ItemSerializationEventArgs(item, obj));
      return item;
    }

    /// <summary>
    /// Reuses the passed MDI host when it is a StandardMdiHost, and clears the workspace's parent
    /// link if it still points to that host. Otherwise it clones the dock site's host layout when
    /// that is a StandardMdiHost, or creates a new one. A new or cloned host gets auto-cascade
    /// turned off.
    /// </summary>
    private StandardMdiHost? deserializeStandardMdiHost_(DockSite dockSite, XmlDockSiteLayout? layout, Workspace? workspace, DockHostLayout? mdiHost, XmlStandardMdiHost obj) {
      var item = mdiHost as StandardMdiHost;
      
      if (item != null) {
        if ((workspace != null) && (workspace.GetParentMdiHost() == mdiHost)) {
          workspace.SetParentMdiHost(null);
        }
      }
      else {
        if (dockSite.hostLayout is StandardMdiHost) {
          item = dockSite.hostLayout.CloneForFloatingDockHost() as StandardMdiHost;
        }

        item ??= new StandardMdiHost();
        item.IsAutoCascadeEnabled = false;
      }

      // The set prevents the same window from being added twice. Breadcrumb results fail the
      // window casts and are not kept, so a standard MDI host holds only live windows.
      var dockingWindows = new HashSet<DockingWindow>();
      
      foreach (var childNode in obj.Children) {
        var dockingWindow = null as DockingWindow;
        if (childNode is XmlToolWindowReference windowReference) {
          dockingWindow = this.deserializeToolWindowReference_(dockSite, layout, windowReference) as ToolWindow;
          if (dockingWindow != null) {
            dockingWindows.Add(dockingWindow);
          }
        }
        else if (childNode is XmlDocumentWindowReference documentWindowReference) {
          dockingWindow = this.deserializeDocumentWindowReference_(dockSite, layout, documentWindowReference) as DocumentWindow;
          if (dockingWindow != null) {
            dockingWindows.Add(dockingWindow);
          }
        }
      }
      
      if (dockingWindows.Count > 0) {
        // Opening is raised before any window is added and Opened after all are added. Both events
        // are skipped when no live window was resolved.
        dockSite.RaiseWindowsOpening(dockingWindows);
        
        foreach (var window in dockingWindows) {
          item.Windows.Add(window);
        }

        dockSite.RaiseWindowsOpened(dockingWindows);
      }
      
      this.RaiseObjectDeserialized(new ItemSerializationEventArgs(item, obj));
      
      // Applied last, after the windows are added and the deserialized event is raised.
      item.AreWindowsMaximized = obj.AreWindowsMaximized;
      return item;
    }

    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    private TabbedMdiContainer deserializeTabbedMdiContainer__(DockSite dockSite, XmlDockSiteLayout? layout, DockHost dockHost, XmlTabbedMdiContainer obj) {
      // Builds a tabbed MDI container in two passes over the same children. The first pass
      // resolves tool and document references to live windows, rejects any window that is already
      // open, and collects the windows for the opening events. The second pass adds windows and
      // breadcrumbs in file order while window indexing is suspended.
      var container = dockSite.CreateTabbedContainerFor(dockHost);
      obj.Deserialize(container);

      var openingWindows = new HashSet<DockingWindow>();

      foreach (var childNode in obj.Children) {
        if (childNode is XmlToolWindowReference openingToolWindowReference) {
          if (this.deserializeToolWindowReference_(dockSite, layout, openingToolWindowReference) is ToolWindow openingToolWindow) {
            if (openingToolWindow.IsOpen) {
              // Throws before any window is added or any event is raised. The container created
              // above is then abandoned, and the exception leaves deserializeGlobal_ through its
              // finally block.
              throw new ArgumentException($"The docking window '{openingToolWindow.Title}' was already opened in the middle of a layout deserialization, which is not allowed.  When programmatically adding a docking window during layout deserialization, do not open or activate it until after deserialization completes.");
            }

            openingWindows.Add(openingToolWindow);
          }
        }
        else if (childNode is XmlDocumentWindowReference openingDocumentWindowReference) {
          if (this.deserializeDocumentWindowReference_(dockSite, layout, openingDocumentWindowReference) is DocumentWindow openingDocumentWindow) {
            if (openingDocumentWindow.IsOpen) {
              throw new ArgumentException($"The docking window '{openingDocumentWindow.Title}' was already opened in the middle of a layout deserialization, which is not allowed.  When programmatically adding a docking window during layout deserialization, do not open or activate it until after deserialization completes.");
            }

            openingWindows.Add(openingDocumentWindow);
          }
        }
      }

      if (openingWindows.Count > 0) {
        dockSite.RaiseWindowsOpening(openingWindows);
      }

      try {
        // Indexing stays suspended while all tabs are added, and the finally block resumes it even
        // if an add throws.
        container.SuspendWindowIndexing(true);

        foreach (var childNode in obj.Children) {
          if (childNode is XmlToolWindowReference toolWindowReference) {
            var toolItem = this.deserializeToolWindowReference_(dockSite, layout, toolWindowReference);

            if (toolItem is ToolWindow toolWindow) {
              container.Windows.Add(toolWindow);
              // A tab is selected only when its reference id is non-empty and equals
              // SelectedWindowUniqueId; if several references match, the last one added wins.
              if ((toolWindowReference.UniqueId != Guid.Empty) && (toolWindowReference.UniqueId == obj.SelectedWindowUniqueId)) {
                container.SelectedWindow = toolWindow;
              }
            }
            else if (toolItem is WindowBreadcrumb toolBreadcrumb) {
              // A breadcrumb holds the missing window's slot and docked size in the tab order.
              container.AddBreadcrumb(toolBreadcrumb);
            }
          }
          else if (childNode is XmlDocumentWindowReference documentWindowReference) {
            var documentItem = this.deserializeDocumentWindowReference_(dockSite, layout, documentWindowReference);

            if (documentItem is DocumentWindow documentWindow) {
              container.Windows.Add(documentWindow);
              if ((documentWindowReference.UniqueId != Guid.Empty) && (documentWindowReference.UniqueId == obj.SelectedWindowUniqueId)) {
                container.SelectedWindow = documentWindow;
              }
            }
            else if (documentItem is WindowBreadcrumb documentBreadcrumb) {
              container.AddBreadcrumb(documentBreadcrumb);
            }
          }
          else if (childNode is XmlDockingWindowBreadcrumb xmlBreadcrumb) {
            var breadcrumb = this.deserializeDockingWindowBreadcrumb_(dockSite, xmlBreadcrumb);
            if (breadcrumb != null) {
              container.AddBreadcrumb(breadcrumb);
            }
          }
        }
      }
      finally {
        container.SuspendWindowIndexing(false);
      }

      if (openingWindows.Count > 0) {
        dockSite.RaiseWindowsOpened(openingWindows);
      }

      this.RaiseObjectDeserialized(new ItemSerializationEventArgs(container, obj));
      return container;
    }

    /// <summary>
    /// Resolves a tabbed MDI host in the same way as the standard host: reuse the passed host, else
    /// clone the dock site's host layout, else create one. Its single child content is then rebuilt
    /// recursively with the same workspace and MDI host.
    /// </summary>
    private TabbedMdiHost? deserializeTabbedMdiHost_(DockSite dockSite, XmlDockSiteLayout? layout, DockHost dockHost, Workspace? workspace, DockHostLayout? mdiHost, XmlTabbedMdiHost obj) {
      var host = mdiHost as TabbedMdiHost;
      if (host != null) {
        if ((workspace != null) && (workspace.GetParentMdiHost() == mdiHost)) {
          workspace.SetParentMdiHost(null);
        }
      }
      else {
        if (dockSite.hostLayout is TabbedMdiHost) {
          host = dockSite.hostLayout.CloneForFloatingDockHost() as TabbedMdiHost;
        }

        host ??= new TabbedMdiHost();
      }

      if (obj.Content != null) {
        host.Child = this.deserializeXmlObjectBase_(dockSite, layout, dockHost, workspace, mdiHost, obj.Content) as global::Avalonia.Controls.Control;
      }
      
      this.RaiseObjectDeserialized(new ItemSerializationEventArgs(host, obj));
      return host;
    }

    /// <summary>
    /// Applies the node's attributes to a matched or created tool window and announces it.
    /// </summary>
    private void deserializeToolWindow_(XmlToolWindow obj, ToolWindow dockSite) {
      obj.Deserialize(dockSite);
      this.RaiseObjectDeserialized(new ItemSerializationEventArgs(dockSite, obj));
    }

    /// <summary>
    /// Builds a tool window container for the given dock host. The caller's state (Docked from
    /// content, AutoHide from auto-hide strips) is set after Deserialize and overrides whatever the
    /// node carried. It uses the same two-pass pattern as the tabbed container but accepts only
    /// tool references and breadcrumbs; document references are ignored.
    /// </summary>
    private ToolWindowContainer deserializeToolWindowContainer(DockSite dockSite, XmlDockSiteLayout? layout, DockHost dockHost, XmlToolWindowContainer obj, DockingWindowState state) {
      var container = dockSite.CreateToolContainerFor(dockHost);
      
      obj.Deserialize(container);
      container.State = state;

      var restoringWindows = new HashSet<DockingWindow>();
      
      foreach (var childNode in obj.Children) {
        if ((childNode is XmlToolWindowReference xmlToolWindowReference) &&
            (this.deserializeToolWindowReference_(dockSite, layout, xmlToolWindowReference) is ToolWindow restoreWindow)) {
          restoringWindows.Add(restoreWindow);
        }
      }

      if (restoringWindows.Count > 0) {
        dockSite.RaiseWindowsOpening(restoringWindows);
      }
      
      try {
        container.SuspendWindowIndexing(true);

        foreach (var childNode in obj.Children) {
          if (childNode is XmlToolWindowReference toolWindowReference) {
            var deserializedItem = this.deserializeToolWindowReference_(dockSite, layout, toolWindowReference);

            if (deserializedItem is ToolWindow toolWindow) {
              container.Windows.Add(toolWindow);
              if ((toolWindowReference.UniqueId != Guid.Empty) && (toolWindowReference.UniqueId == obj.SelectedWindowUniqueId)) {
                container.SelectedWindow = toolWindow;
              }
            }
            else if (deserializedItem is WindowBreadcrumb breadcrumb) {
              container.AddBreadcrumb(breadcrumb);
            }
          }
          else if (childNode is XmlDockingWindowBreadcrumb xmlBreadcrumb) {
            var xmlBreadcrumbItem = this.deserializeDockingWindowBreadcrumb_(dockSite, xmlBreadcrumb);
            if (xmlBreadcrumbItem != null) {
              container.AddBreadcrumb(xmlBreadcrumbItem);
            }
          }
        }
      }

      finally {
        // Runs even when adding a window throws, so the container never stays with indexing
        // suspended.
        container.SuspendWindowIndexing(false);
      }

      if (restoringWindows.Count > 0) {
        dockSite.RaiseWindowsOpened(restoringWindows);
      }
      
      this.RaiseObjectDeserialized(new ItemSerializationEventArgs(container, obj));
      return container;
    }

    /// <summary>
    /// Resolves a tool reference by UniqueId to a live tool window, or else to a WindowBreadcrumb.
    /// The breadcrumb copies ContainerDockedSize from the matching XmlToolWindow in the layout when
    /// one exists. Unlike document references, this applies under every SerializationBehavior.
    /// </summary>
    private object? deserializeToolWindowReference_(DockSite dockSite, XmlDockSiteLayout? xmlLayout, XmlToolWindowReference obj) {
      if (obj.UniqueId == Guid.Empty) {
        return default;
      }

      object? item = dockSite.ToolWindows.FirstOrDefault(x => x?.UniqueId == obj.UniqueId);

      // If not found, create a breadcrumb that keeps the docked size of the original window, if found
      if (item == null) {
        var ghostItem = new WindowBreadcrumb();
        ghostItem.UniqueId = obj.UniqueId; // Make sure the unique ID matches what was originally serialized

        var xmlWindowBreadcrumbsItem = xmlLayout?.ToolWindows.FirstOrDefault(x => x.UniqueId == obj.UniqueId);
        
        if (xmlWindowBreadcrumbsItem != null) {
          ghostItem.ContainerDockedSize = xmlWindowBreadcrumbsItem.ContainerDockedSize;
        }

        item = ghostItem;
      }
      
      this.RaiseObjectDeserialized(new ItemSerializationEventArgs(item, obj));
      return item;
    }

    /// <summary>
    /// Deserializes a workspace.
    /// </summary>
    /// <param name="dockSite">The dock site being deserialized into.</param>
    /// <param name="xmlLayout">The xml layout providing deserialization data.</param>
    /// <param name="dockHost">The dock host being deserialized into.</param>
    /// <param name="existingWorkspace">The existing workspace (can be <see langword="null"/>) being deserialized into.</param>
    /// <param name="mdiHost">The mdi host being deserialized into.</param>
    /// <param name="obj">The workspace from the xml layout.</param>
    /// <returns>A deserialized <see cref="Workspace"/>.</returns>
    private Workspace? deserializeWorkspace_(DockSite dockSite, XmlDockSiteLayout? xmlLayout, DockHost dockHost, Workspace? existingWorkspace, DockHostLayout? mdiHost, XmlWorkspace obj) {
      // Two paths follow. Under any behavior other than All, only an existing workspace is reused
      // and updated in place. Under All, the workspace is created or cleared, and its content is
      // rebuilt from the node.
      var workspace = existingWorkspace;

      // With no existing workspace this path returns null, so the caller gets no workspace for
      // this node.
      if (this.SerializationBehavior != DockSiteSerializationBehavior.All) {
        if (workspace == null) {
          return default;
        }

        try {
          // Layout is suspended only while the workspace is detached; its content is kept
          // (clearContent false).
          dockHost.SetIsLayoutSuspended(true);
          disconnectMdiHost_(dockHost, workspace, false);
        }
        finally {
          dockHost.SetIsLayoutSuspended(false);
        }

        obj.Deserialize(workspace);

        // When both the live host and the node are tabbed, saved tool window tabs are merged into
        // the existing host instead of replacing it.
        if ((mdiHost != null) && (mdiHost.Kind == MdiKind.Tabbed) && (obj.Content is XmlTabbedMdiHost xmlTabbedMdiHost)) {
          this.makeContentForTabbedMdiHost_(dockSite, xmlLayout, dockHost, mdiHost as TabbedMdiHost, xmlTabbedMdiHost);
        }

        this.RaiseObjectDeserialized(new ItemSerializationEventArgs(workspace, obj));
        return workspace;
      }
      
      // Content that is not a DockHostLayout is remembered so it can be put back if the node's
      // content builds nothing.
      var existingContent = null as object;
      
      if (workspace == null) {
        workspace = dockSite.CreateWorkspace();
      }
      else {
        if (workspace.Content is not DockHostLayout) {
          existingContent = workspace.Content;
        }

        // Detaches the workspace and clears its content and content template, so that the rebuilt
        // MDI host can be set as the new content.
        disconnectMdiHost_(dockHost, workspace, true);
      }

      obj.Deserialize(workspace);
      // existingWorkspace is null when the workspace was just created, so nested MDI deserializers
      // then make new hosts instead of reusing one. This path returns without raising
      // ObjectDeserialized for the workspace.
      workspace.Content = this.deserializeXmlObjectBase_(dockSite, xmlLayout, dockHost, existingWorkspace, mdiHost, obj.Content) ?? existingContent;

      return workspace;
    }

    /// <summary>
    /// Disconnects a <see cref="Workspace"/> from its parent.
    /// </summary>
    /// <param name="dockHost">The dock host that contains the workspace to disconnect.</param>
    /// <param name="item">The workspace to disconnect.</param>
    /// <param name="clearContent"><see langword="true" /> if the content and content template of the workspace should be cleared; otherwise <see langword="false" />.</param>
    /// <exception cref="ArgumentException">Unable to remove the workspace from its parent.</exception>
    private static void disconnectMdiHost_(DockHost dockHost, Workspace? item, bool clearContent) {
      // Detaches the workspace from whichever parent holds it: the dock host's Child, a split
      // container's Children, or a visual-parent Panel. A null workspace or one with no visual
      // parent is a no-op. Any other kind of visual parent throws ArgumentException.
      if (item == null) {
        return;
      }
			
      if (dockHost.Child == item) {
        dockHost.Child = null;
      }
      else {
        var splitContainerAndHostControl = SplitContainer.GetSplitContainerAndHostControl(item);
        
        if ((splitContainerAndHostControl?.Item1 != null) && splitContainerAndHostControl.Item1.Children.Contains(item)) {
          splitContainerAndHostControl.Item1.Children.Remove(item);
        }
        else {
          var parent = global::Avalonia.VisualTree.VisualExtensions.GetVisualParent(item);

          if (parent is global::Avalonia.Controls.Panel panel) {
            panel.Children.Remove(item);
          }
          else if (parent != null) {
            throw new ArgumentException($"Unable to remove the Workspace from parent '{parent}'.");
          }
        }
      }
      
      // Clearing restores the properties' default values rather than assigning null, and
      // UpdateLayout applies the change at once.
      if (clearContent) {
        item.ClearValue(global::Avalonia.Controls.ContentControl.ContentProperty);
        item.ClearValue(global::Avalonia.Controls.ContentControl.ContentTemplateProperty);
        item.UpdateLayout();
      }
    }

    /// <summary>
    /// Finds the live window for a top-level window node. A non-blank SerializationId is tried
    /// first; if that finds nothing and Name is non-blank, the name is tried. The first match wins.
    /// It returns null when both are blank or nothing matches.
    /// </summary>
    private static TResult? findDockingWindowToDeserializeXmlObjectInto<TResult>(IEnumerable<TResult> dockingWindowCollection, XmlDockingWindow xmlDockingWindow) where TResult : DockingWindow {
      TResult? window = null;
      
      if (!String.IsNullOrWhiteSpace(xmlDockingWindow.SerializationId)) {
        window = dockingWindowCollection.FirstOrDefault(x => (x as DockingWindow)?.SerializationId == xmlDockingWindow.SerializationId);
      }
      
      if (window == null && !String.IsNullOrWhiteSpace(xmlDockingWindow.Name)) {
        window = dockingWindowCollection.FirstOrDefault(x => x?.Name == xmlDockingWindow.Name);
      }

      return window;
    }

    /// <summary>
    /// Merges a content node into an existing element instead of building a new one. A tabbed
    /// container node merges tool tabs and a split node recurses into children; any other node does
    /// nothing. If the element's type does not match the node, the cast yields null and the callee
    /// returns at once.
    /// </summary>
    private void makeContentForMdiHost_(DockSite dockSite, XmlDockSiteLayout? layout, DockHost dockHost, global::Avalonia.Controls.Control? existingElement, XmlObjectBase obj) {
      if (obj is XmlTabbedMdiContainer xmlTabbedMdiContainer) {
        this.deserializeExistingTabbedMdiContainerElement_(dockSite, layout, existingElement as TabbedMdiContainer, xmlTabbedMdiContainer);
        return;
      }
      
      if (obj is not XmlSplitContainer xmlSplitContainer) {
        return;
      }
      
      this.deserializeExistingSplitContainerElement_(dockSite, layout, dockHost, existingElement as SplitContainer, xmlSplitContainer);
    }

    /// <summary>
    /// Pairs existing children with node children by index, up to the shorter count, and merges
    /// each pair. Node children beyond the existing count are built fresh without workspace or MDI
    /// host and appended; extra existing children are left alone. Example: 2 existing and 3 node
    /// children merge pairs 0 and 1, then build and append node child 2.
    /// </summary>
    private void deserializeExistingSplitContainerElement_(DockSite dockSite, XmlDockSiteLayout? layout, DockHost dockHost, SplitContainer? element, XmlSplitContainer obj) {
      if (element == null) {
        return;
      }

      var childrenCount = Math.Min(element.Children.Count, obj.Children.Count);
      
      for (int i = 0; i < childrenCount; i++) {
        this.makeContentForMdiHost_(dockSite, layout, dockHost, element.Children[i], obj.Children[i]);
      }
      
      for (int i = element.Children.Count; i < obj.Children.Count; i++) {
        var childElement = this.deserializeXmlObjectBase_(dockSite, layout, dockHost, default, default, obj.Children[i]) as global::Avalonia.Controls.Control;
        if (childElement == null) {
          continue;
        }
        
        element.Children.Add(childElement);
      }
      
      this.RaiseObjectDeserialized(new ItemSerializationEventArgs(element, obj));
    }

    /// <summary>
    /// Reinserts into an existing tabbed container the tool windows that the layout saved as open
    /// in Document state and that are now closed. Each insert index mirrors the saved tab order.
    /// Document references and qualifying tool references advance the index, but tool references
    /// whose saved window is not an open Document tab do not. Example: [Doc A, Tool B (open
    /// Document), Tool C (closed), Tool D (open Document)] gives B index 1 and D index 2.
    /// </summary>
    private void deserializeExistingTabbedMdiContainerElement_(DockSite dockSite, XmlDockSiteLayout? layout, TabbedMdiContainer? element, XmlTabbedMdiContainer obj) {
      if (element == null) {
        return;
      }
      
      var reorderedDictionary = new Dictionary<ToolWindow, int>();
      ToolWindow? selectedToolWindow = null;
      int reorderedSelectedIndex = 0;
      
      foreach (var childNode in obj.Children) {
        if (childNode is XmlToolWindowReference toolWindowReference) {
          var xmlToolWindow = layout?.ToolWindows.FirstOrDefault(x => x.UniqueId == toolWindowReference.UniqueId);

          if ((xmlToolWindow == null) || !xmlToolWindow.IsOpen || (xmlToolWindow.State != DockingWindowState.Document)) {
            continue;
          }

          var toolWindow = findDockingWindowToDeserializeXmlObjectInto(dockSite.ToolWindows, xmlToolWindow);

          if ((toolWindow != null) && !toolWindow.IsOpen) {
            // Dictionary.Add throws if the same tool window is matched by two references in this
            // container.
            reorderedDictionary.Add(toolWindow, reorderedSelectedIndex);

            if ((toolWindowReference.UniqueId != Guid.Empty) && (toolWindowReference.UniqueId == obj.SelectedWindowUniqueId)) {
              selectedToolWindow = toolWindow;
            }
          }

          reorderedSelectedIndex++;
        }
        else if (childNode is XmlDocumentWindowReference) {
          reorderedSelectedIndex++;
        }
      }

      // When nothing is reinserted, no opening or opened events and no ObjectDeserialized are
      // raised for this container.
      if (reorderedDictionary.Count <= 0) {
        return;
      }

      dockSite.RaiseWindowsOpening(reorderedDictionary.Keys);
        
      try {
        element.SuspendWindowIndexing(true);

        // Reinsert tool windows where they belong
        foreach (var kvp in reorderedDictionary) {
          var insertIndex = kvp.Value;
          // The index is clamped to the current tab count, so a saved position past the end
          // appends the window.
          element.Windows.Insert(Math.Min(element.Windows.Count, insertIndex), kvp.Key);
        }

        if (selectedToolWindow != null) {
          element.SelectedWindow = selectedToolWindow;
        }
      }
      finally {
        element.SuspendWindowIndexing(false);
      }

      dockSite.RaiseWindowsOpened(reorderedDictionary.Keys);
      
      this.RaiseObjectDeserialized(new ItemSerializationEventArgs(element, obj));
    }

    /// <summary>
    /// Merges a tabbed MDI host node into an existing host by handing its content to
    /// makeContentForMdiHost_ together with the host's current Child; a null host does nothing.
    /// </summary>
    private void makeContentForTabbedMdiHost_(DockSite dockSite, XmlDockSiteLayout? layout, DockHost dockHost, TabbedMdiHost? element, XmlTabbedMdiHost obj) {
      if (element == null) {
        return;
      }
      
      if (obj.Content != null) {
        // Existing element, if available
        this.makeContentForMdiHost_(dockSite, layout, dockHost, element.Child, obj.Content);
      }
      
      this.RaiseObjectDeserialized(new ItemSerializationEventArgs(element, obj));
    }

    /// <summary>
    /// The virtual hook runs before the event, and both receive the same args instance, so a window
    /// set by an override is what event handlers see and can replace again.
    /// </summary>
    internal void RaiseDockingWindowDeserializing(DockingWindowDeserializingEventArgs e) {
      this.OnDockingWindowDeserializing(e);
      this.DockingWindowDeserializing?.Invoke(this, e);
    }
    
    /// <summary>
    /// Applies the deserialized data to an object.
    /// </summary>
    /// <param name="obj">The <see cref="DockSite"/> to which the data is applied.</param>
    public override void ApplyTo(DockSite obj) {
      // A serializer with no RootNode applies nothing and raises no events.
      if (obj == null)
        throw new ArgumentNullException(nameof(obj));
      var currentLayout = this.RootNode;
      
      if (currentLayout != null)
        deserializeGlobal_(obj, currentLayout);
    }
    
    /// <summary>
    /// Gets or sets a value indicating if document windows that currently appear disconnected from the layout may
    /// remain open if the layout doesn't reference them (regardless of the value of the
    /// <see cref="DockSite.AreDocumentWindowsDestroyedOnClose">DockSite.AreDocumentWindowsDestroyedOnClose</see> property).
    /// </summary>
    /// <value>
    /// <see langword="true" /> if document windows that currently appear disconnected from the layout may
    /// remain open if the layout doesn't reference them (regardless of the value of the
    /// <see cref="DockSite.AreDocumentWindowsDestroyedOnClose">DockSite.AreDocumentWindowsDestroyedOnClose</see> property); otherwise <see langword="false" />. The default is <see langword="false" />.
    /// </value>
    public bool CanKeepExistingDocumentWindowsOpen {
      get => this._canKeepExistingDocumentWindowsOpen;
      set => this._canKeepExistingDocumentWindowsOpen = value;
    }

    /// <summary>
    /// Gets or sets a value indicating what actions should be taken when deserializing a <see cref="DocumentWindow"/> that
    /// is not present in the dock site.
    /// </summary>
    /// <value>A <see cref="DockingWindowDeserializationBehavior"/> indicating the behavior.</value>
    public DockingWindowDeserializationBehavior DocumentWindowDeserializationBehavior {
      // Read by deserializeGlobal_ only for document nodes that matched no existing window.
      get => this._documentWindowDeserializationBehavior;
      set => this._documentWindowDeserializationBehavior = value;
    }

    /// <summary>
    /// Occurs when a <see cref="DockingWindow"/> is deserializing.
    /// </summary>
    /// <param name="eventArgs">A <see cref="DockingWindowDeserializingEventArgs" /> instance containing the event data.</param>
    protected virtual void OnDockingWindowDeserializing(DockingWindowDeserializingEventArgs eventArgs) {
    }
    
    /// <summary>
    /// Gets or sets a value indicating what actions should be taken when deserializing a <see cref="ToolWindow"/> that
    /// is not present in the dock site.
    /// </summary>
    /// <value>A <see cref="DockingWindowDeserializationBehavior"/> indicating the behavior.</value>
    public DockingWindowDeserializationBehavior ToolWindowDeserializationBehavior {
      // Read by deserializeGlobal_ for tool nodes that matched no existing window, both before and
      // after the DockingWindowDeserializing event.
      get => this._toolWindowDeserializationBehavior;
      set => this._toolWindowDeserializationBehavior = value;
    }
    
    /// <summary>
    /// Writes one tab strip per non-empty side, in the order left, top, right, bottom. It always
    /// returns a node, even one with no children, and callers assign it unconditionally.
    /// </summary>
    private XmlAutoHideContainers serializeAutoHideContainers_(DockHost obj) {
      var xmlAutoHideContainers = new XmlAutoHideContainers();

      if (obj.AutoHideLeftContainers.Count > 0) {
        var leftTabStrip = this.serializeAutoHideContainerGroup_(obj.AutoHideLeftContainers, global::Avalonia.Controls.Dock.Left);
        if (leftTabStrip != null) {
          xmlAutoHideContainers.Children.Add(leftTabStrip);
        }
      }

      if (obj.AutoHideTopContainers.Count > 0) {
        var topTabStrip = this.serializeAutoHideContainerGroup_(obj.AutoHideTopContainers, global::Avalonia.Controls.Dock.Top);
        if (topTabStrip != null) {
          xmlAutoHideContainers.Children.Add(topTabStrip);
        }
      }

      if (obj.AutoHideRightContainers.Count > 0) {
        var rightTabStrip = this.serializeAutoHideContainerGroup_(obj.AutoHideRightContainers, global::Avalonia.Controls.Dock.Right);
        if (rightTabStrip != null) {
          xmlAutoHideContainers.Children.Add(rightTabStrip);
        }
      }

      if (obj.AutoHideBottomContainers.Count > 0) {
        var bottomTabStrip = this.serializeAutoHideContainerGroup_(obj.AutoHideBottomContainers, global::Avalonia.Controls.Dock.Bottom);
        if (bottomTabStrip != null) {
          xmlAutoHideContainers.Children.Add(bottomTabStrip);
        }
      }

      this.RaiseObjectSerialized(new ItemSerializationEventArgs(obj, xmlAutoHideContainers));
      return xmlAutoHideContainers;
    }

    /// <summary>
    /// Writes every container of one side, breadcrumbs included, under a strip tagged with the
    /// side. The result is never null, so the null checks in serializeAutoHideContainers_ always
    /// pass.
    /// </summary>
    private XmlAutoHideTabStrip? serializeAutoHideContainerGroup_(ToolWindowContainerCollection containers, global::Avalonia.Controls.Dock placement) {
      var xmlAutoHideTabStrip = new XmlAutoHideTabStrip {Placement = placement};
      
      foreach (var container in containers) {
        var xmlToolWindowContainer = this.serializeToolWindowContainer(container);
        
        if (xmlToolWindowContainer != null) {
          xmlAutoHideTabStrip.Children.Add(xmlToolWindowContainer);
        }
      }
      
      this.RaiseObjectSerialized(new ItemSerializationEventArgs(containers, xmlAutoHideTabStrip));
      
      return xmlAutoHideTabStrip;
    }

    /// <summary>
    /// Copies the breadcrumb's data into a new node; the callers have already filtered out
    /// breadcrumbs with empty or unknown ids.
    /// </summary>
    private XmlDockingWindowBreadcrumb? serializeDockingWindowBreadcrumb_(WindowBreadcrumb obj) {
      var xmlObject = new XmlDockingWindowBreadcrumb();
      xmlObject.Serialize(obj);
      this.RaiseObjectSerialized(new ItemSerializationEventArgs(obj, xmlObject));
      return xmlObject;
    }

    /// <summary>
    /// Used only for floating hosts. The primary host's content and auto-hide groups are written
    /// directly onto the root layout instead.
    /// </summary>
    private XmlDockHost serializeDockHost_(DockHost obj) {
      var xmlDockHost = new XmlDockHost();
      xmlDockHost.Serialize(obj);
      xmlDockHost.Content = this.serializeXmlObjectBase_(obj.Child);
      xmlDockHost.AutoHideContainers = this.serializeAutoHideContainers_(obj);
      this.RaiseObjectSerialized(new ItemSerializationEventArgs(obj, xmlDockHost));
      return xmlDockHost;
    }

    /// <summary>
    /// Maps a live element to its node by runtime type. Any other object, including null, yields
    /// null, which callers drop; so only these six kinds survive as container children.
    /// </summary>
    private XmlObjectBase? serializeXmlObjectBase_(object? obj) {
      XmlObjectBase? xmlObjectBase;
      
      switch (obj) {
        case Workspace workspace:
          xmlObjectBase = this.serializeWorkspace_(workspace);
          break;
        
        case SplitContainer splitContainer:
          xmlObjectBase = this.serializeSplitContainer_(splitContainer);
          break;
        
        case TabbedMdiContainer tabbedMdiContainer:
          xmlObjectBase = this.serializeTabbedMdiContainer_(tabbedMdiContainer);
          break;
        
        case ToolWindowContainer toolWindowContainer:
          xmlObjectBase = this.serializeToolWindowContainer(toolWindowContainer);
          break;
        
        case StandardMdiHost standardMdiHost:
          xmlObjectBase = this.serializeStandardMdiHost_(standardMdiHost);
          break;
        
        case TabbedMdiHost tabbedMdiHost:
          xmlObjectBase = this.serializeTabbedMdiHost_(tabbedMdiHost);
          break;
        
        default:
          xmlObjectBase = null;
          break;
      }
      
      return xmlObjectBase;
    }

    private XmlDockSiteLayout serializeDockSite_(DockSite obj) {
      // Templates are applied first so that the walk below sees template-created containers.
      DispatcherForceProcessApplyDockableTemplate(obj);
      
      // Windows
      var xmlDockSiteLayout = new XmlDockSiteLayout {SerializationFormat = this.SerializationBehavior};
      
      // Null entries and windows whose CanSerialize is false are skipped; the remaining windows
      // keep their collection order.
      for (int i = 0; i < obj.ToolWindows.Count; i++) {
        var toolWindow = obj.ToolWindows[i];
        
        if (toolWindow == null) {
          continue;
        }
        
        var xmlToolWindow = this.serializeToolWindow_(toolWindow);
        
        if (xmlToolWindow != null) {
          xmlDockSiteLayout.ToolWindows.Add(xmlToolWindow);
        }
      }
      
      // Registered lazy-load xml nodes are appended after the live windows, unchanged; the
      // document variant below is written only under All.
      if (this.CanSerializeUnusedLazyLoadData) {
        foreach (var xmlToolWindow in obj.GetXmlWindowsOfType<XmlToolWindow>()) {
          xmlDockSiteLayout.ToolWindows.Add(xmlToolWindow);
        }
      }
      
      // Document window bodies are written only under All, matching the read side, where
      // WindowsOnly leaves document windows as they are.
      if (this.SerializationBehavior == DockSiteSerializationBehavior.All) {
        for (int i = 0; i < obj.DocumentWindows.Count; i++) {
          var documentWindow = obj.DocumentWindows[i];
          
          if (documentWindow == null) {
            continue;
          }
          
          var xmlDocumentWindow = this.serializeDocumentWindow_(documentWindow);
          
          if (xmlDocumentWindow == null) {
            continue;
          }
          
          xmlDockSiteLayout.DocumentWindows.Add(xmlDocumentWindow);
        }
        
        if (this.CanSerializeUnusedLazyLoadData) {
          foreach (var xmlDocumentWindow in obj.GetXmlWindowsOfType<XmlDocumentWindow>()) {
            xmlDockSiteLayout.DocumentWindows.Add(xmlDocumentWindow);
          }
        }
      }
      
      // Content and auto-hide of the primary dock host
      if (obj.PrimaryDockHost != null) {
        xmlDockSiteLayout.Content = this.serializeXmlObjectBase_(obj.PrimaryDockHost.Child);
        xmlDockSiteLayout.AutoHideContainers = this.serializeAutoHideContainers_(obj.PrimaryDockHost);
      }
      
      // Dock Hosts
      using var enumerator = obj.GetFloatingHostsOrdered().GetEnumerator();
      
      while (enumerator.MoveNext()) {
        var dockHost = enumerator.Current;
        var dockHostNode = this.serializeDockHost_(dockHost);
        
        if (dockHostNode != null) {
          xmlDockSiteLayout.DockHosts.Add(dockHostNode);
        }
      }
      
      this.RaiseObjectSerialized(new ItemSerializationEventArgs(obj, xmlDockSiteLayout));
      return xmlDockSiteLayout;
    }

    /// <summary>
    /// Both conditions are required: the behavior must be All and the window must allow
    /// serialization; otherwise the window is omitted.
    /// </summary>
    private XmlDocumentWindow? serializeDocumentWindow_(DocumentWindow obj) {
      var canSerializeWindow = this.SerializationBehavior == DockSiteSerializationBehavior.All && obj.CanSerialize;

      if (!canSerializeWindow) {
        return default!;
      }
      
      var xmlDocumentWindow = new XmlDocumentWindow();
      xmlDocumentWindow.Serialize(obj);
      this.RaiseObjectSerialized(new ItemSerializationEventArgs(obj, xmlDocumentWindow));
      return xmlDocumentWindow;
    }

    /// <summary>
    /// A reference needs only CanSerialize, so under WindowsOnly a reference can be written while
    /// the window body is omitted. On read, deserializeDocumentWindowReference_ drops such
    /// references under WindowsOnly.
    /// </summary>
    private XmlDocumentWindowReference? serializeDocumentWindowReference_(DocumentWindow obj) {
      XmlDocumentWindowReference? xmlDocumentWindowReference;
      
      if (!obj.CanSerialize) {
        return default(XmlDocumentWindowReference);
      }
      
      xmlDocumentWindowReference = new XmlDocumentWindowReference();
      xmlDocumentWindowReference.Serialize(obj);
      this.RaiseObjectSerialized(new ItemSerializationEventArgs(obj, xmlDocumentWindowReference));
      return xmlDocumentWindowReference;
    }

    private XmlSplitContainer serializeSplitContainer_(SplitContainer obj) {
      var xmlSplitContainer = new XmlSplitContainer();
      xmlSplitContainer.Serialize(obj);
      using var enumerator = obj.Children.GetEnumerator();

      while (enumerator.MoveNext()) {
        var child = enumerator.Current;
        var xmlObjectBase = this.serializeXmlObjectBase_(child);
        
        if (xmlObjectBase != null) {
          xmlSplitContainer.Children.Add(xmlObjectBase);
        }
      }
      
      this.RaiseObjectSerialized(new ItemSerializationEventArgs(obj, xmlSplitContainer));
      return xmlSplitContainer;
    }

    /// <summary>
    /// Writes only the live windows of a standard MDI host, plus its maximized flag. Breadcrumbs
    /// are not written, and no selection is stored.
    /// </summary>
    private XmlStandardMdiHost serializeStandardMdiHost_(StandardMdiHost obj) {
      var xmlStandardMdiHost = new XmlStandardMdiHost {AreWindowsMaximized = obj.AreWindowsMaximized};
      
      using var enumerator = obj.Windows.GetEnumerator();

      while (enumerator.MoveNext()) {
        var window = enumerator.Current;
        
        if (window is ToolWindow toolWindow) {
          var xmlToolWindowReference = this.serializeToolWindowReference_(toolWindow);
          
          if (xmlToolWindowReference != null) {
            xmlStandardMdiHost.Children.Add(xmlToolWindowReference);
          }
        }
        else if (window is DocumentWindow documentWindow) {
          var xmlDocumentWindowReference = this.serializeDocumentWindowReference_(documentWindow);
          
          if (xmlDocumentWindowReference != null) {
            xmlStandardMdiHost.Children.Add(xmlDocumentWindowReference);
          }
        }
      }
      
      this.RaiseObjectSerialized(new ItemSerializationEventArgs(obj, xmlStandardMdiHost));
      
      return xmlStandardMdiHost;
    }

    /// <summary>
    /// Writes tabs in GetWindows order: tool and document references, plus breadcrumbs. A
    /// breadcrumb is kept only if its id is non-empty and matches a live tool or document window,
    /// or, when CanSerializeUnusedLazyLoadData is set, a registered xml window of any kind. A
    /// breadcrumb in a container with no dock site is dropped.
    /// </summary>
    private XmlTabbedMdiContainer? serializeTabbedMdiContainer_(TabbedMdiContainer obj) {
      var xmlTabbedMdiContainer = new XmlTabbedMdiContainer();
      xmlTabbedMdiContainer.Serialize(obj);
      
      using var enumerator = obj.GetWindows().GetEnumerator();

      while (enumerator.MoveNext()) {
        var dockingWindow = enumerator.Current;
        switch (dockingWindow) {
          case ToolWindow toolWindow: {
            var xmlToolWindowReference = this.serializeToolWindowReference_(toolWindow);
            
            if (xmlToolWindowReference != null) {
              xmlTabbedMdiContainer.Children.Add(xmlToolWindowReference);
            }
            
            break;
          }
          
          case DocumentWindow documentWindow: {
            var xmlDocumentWindowReference = this.serializeDocumentWindowReference_(documentWindow);
            
            if (xmlDocumentWindowReference != null) {
              xmlTabbedMdiContainer.Children.Add(xmlDocumentWindowReference);
            }
            
            break;
          }
          
          case WindowBreadcrumb xmlBreadcrumbItem when xmlBreadcrumbItem.UniqueId != Guid.Empty: {
            var dockSite = obj.DockSite;
            
            if (dockSite == null) {
              break;
            }
            
            // Only keep breadcrumbs of windows that are known to the dock site
            if (dockSite.ToolWindows.Any(x => x?.UniqueId == xmlBreadcrumbItem.UniqueId) ||
                dockSite.DocumentWindows.Any(x => x?.UniqueId == xmlBreadcrumbItem.UniqueId) ||
                (this.CanSerializeUnusedLazyLoadData && dockSite.HasXmlWindow(xmlBreadcrumbItem.UniqueId, null))) {
              var xmlBreadcrumb = this.serializeDockingWindowBreadcrumb_(xmlBreadcrumbItem);
              
              if (xmlBreadcrumb != null) {
                xmlTabbedMdiContainer.Children.Add(xmlBreadcrumb);
              }
            }
            
            break;
          }
        }
      }

      // Guid.Empty marks no selection; the read side never selects on an empty id.
      xmlTabbedMdiContainer.SelectedWindowUniqueId = obj.SelectedWindow?.UniqueId ?? Guid.Empty;
      
      this.RaiseObjectSerialized(new ItemSerializationEventArgs(obj, xmlTabbedMdiContainer));
      return xmlTabbedMdiContainer;
    }

    /// <summary>
    /// A tabbed MDI host has no attributes of its own here; only its single child content is
    /// written, and Content stays unset when that child maps to nothing.
    /// </summary>
    private XmlTabbedMdiHost? serializeTabbedMdiHost_(TabbedMdiHost obj) {
      var xmlTabbedMdiHost = new XmlTabbedMdiHost();
      var serializedContent = this.serializeXmlObjectBase_(obj.Child);
      
      if (serializedContent != null) {
        xmlTabbedMdiHost.Content = serializedContent;
      }

      this.RaiseObjectSerialized(new ItemSerializationEventArgs(obj, xmlTabbedMdiHost));
      return xmlTabbedMdiHost;
    }

    private XmlToolWindow? serializeToolWindow_(ToolWindow obj) {
      if (!obj.CanSerialize) {
        return default!;
      }
      
      var xmlToolWindow = new XmlToolWindow();
      xmlToolWindow.Serialize(obj);
      this.RaiseObjectSerialized(new ItemSerializationEventArgs(obj, xmlToolWindow));
      return xmlToolWindow;
    }

    /// <summary>
    /// Same as the tabbed container, but document windows are not written, and breadcrumbs must
    /// match a live tool window or, with lazy data enabled, a registered xml window of the Tool
    /// kind.
    /// </summary>
    private XmlToolWindowContainer serializeToolWindowContainer(ToolWindowContainer obj) {
      XmlToolWindowContainer xmlToolWindowContainer = new XmlToolWindowContainer();
      xmlToolWindowContainer.Serialize(obj);
      
      using var enumerator = obj.GetWindows().GetEnumerator();
      
      while (enumerator.MoveNext()) {
        var window = enumerator.Current;
        
        if (window is ToolWindow toolWindow) {
          var xmlToolWindowReference = this.serializeToolWindowReference_(toolWindow);
          
          if (xmlToolWindowReference != null) {
            xmlToolWindowContainer.Children.Add(xmlToolWindowReference);
          }
          
          continue;
        }
        
        if ((window is not WindowBreadcrumb xmlWindowBreadcrumbsItem) || (xmlWindowBreadcrumbsItem.UniqueId == Guid.Empty)) {
          continue;
        }
        
        var dockSite = obj.DockSite;
        
        if (dockSite == null) {
          continue;
        }
        
        // Only keep breadcrumbs of tool windows that are known to the dock site
        if (dockSite.ToolWindows.Any(x => x?.UniqueId == xmlWindowBreadcrumbsItem.UniqueId) ||
            (this.CanSerializeUnusedLazyLoadData && dockSite.HasXmlWindow(xmlWindowBreadcrumbsItem.UniqueId, DockingWindowItemKind.Tool))) {
          var xmlBreadcrumb = this.serializeDockingWindowBreadcrumb_(xmlWindowBreadcrumbsItem);
          
          if (xmlBreadcrumb != null) {
            xmlToolWindowContainer.Children.Add(xmlBreadcrumb);
          }
        }
      }

      xmlToolWindowContainer.SelectedWindowUniqueId = obj.SelectedWindow?.UniqueId ?? Guid.Empty;
      this.RaiseObjectSerialized(new ItemSerializationEventArgs(obj, xmlToolWindowContainer));
      return xmlToolWindowContainer;
    }

    /// <summary>
    /// Windows that opt out of serialization yield null, and each caller then leaves no slot for
    /// them in the container.
    /// </summary>
    private XmlToolWindowReference? serializeToolWindowReference_(ToolWindow obj) {
      if (!obj.CanSerialize) {
        return default(XmlToolWindowReference);
      }
      
      XmlToolWindowReference? xmlToolWindowReference;
      xmlToolWindowReference = new XmlToolWindowReference();
      xmlToolWindowReference.Serialize(obj);
      this.RaiseObjectSerialized(new ItemSerializationEventArgs(obj, xmlToolWindowReference));
      return xmlToolWindowReference;
    }

    /// <summary>
    /// The workspace's nested content is taken from its parent MDI host, not from its Content
    /// property. Under All, deserializeWorkspace_ puts the rebuilt host back as Content.
    /// </summary>
    private XmlWorkspace serializeWorkspace_(Workspace obj) {
      var xmlWorkspace = new XmlWorkspace();
      xmlWorkspace.Serialize(obj);
      xmlWorkspace.Content = this.serializeXmlObjectBase_(obj.GetParentMdiHost());
      
      this.RaiseObjectSerialized(new ItemSerializationEventArgs(obj, xmlWorkspace));
      return xmlWorkspace;
    }

    /// <summary>
    /// Gets or sets a value indicating if lazy load collections should be serialized.
    /// </summary>
    /// <value>Whether lazy load collections should be serialized.</value>
    public bool CanSerializeUnusedLazyLoadData {
      // Read on write by serializeDockSite_ and by both breadcrumb filters.
      get => this._canSerializeUnusedLazyLoadData;
      set => this._canSerializeUnusedLazyLoadData = value;
    }

    /// <summary>
    /// Creates a serializable root node for the specified object.
    /// </summary>
    /// <param name="obj">The <see cref="DockSite"/> from which to create the root node.</param>
    /// <returns>
    /// The newly created <see cref="XmlDockSiteLayout"/> root node.
    /// </returns>
    public override XmlDockSiteLayout? CreateRootNodeFor(DockSite obj) {
      // Builds a fresh layout tree on each call; SerializationBehavior at the time of the call
      // decides which parts are written.
      return serializeDockSite_(obj);
    }
  }
}
