using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Threading;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

public partial class DockSite : TemplatedControl, IDockTarget, IDockSiteCore
    {
    /// <summary>
    /// Clears the serialized windows that were loaded from a layout.
    /// </summary>
    /// <param name="clearAll">Whether all serialized windows are cleared; otherwise only the serialized tool windows are removed.</param>
    internal void ClearXmlToolWindows(bool clearAll)
        {
        // Setting xmlWindows to null counts as empty everywhere else: FindXmlWindow returns null,
        // HasXmlWindow returns false and GetXmlWindowsOfType yields nothing.
        if (xmlWindows != null)
            {
            if (clearAll)
                xmlWindows = null;
            else
                {
                // The loop runs backwards so that RemoveAt does not shift entries that have not
                // been visited yet.
                for (var index = xmlWindows.Count - 1; index >= 0; index--)
                    {
                    if (xmlWindows[index] is XmlToolWindow)
                        xmlWindows.RemoveAt(index);
                    }
                }
            }
        }

    /// <summary>
    /// Registers a <see cref="DockingWindow"/> with this DockSite.
    /// </summary>
    /// <param name="dockingWindow">The <see cref="DockingWindow"/> instance to register.</param>
    /// <param name="isDockOwnershipTransition">Whether the dock ownership is transitioning to this DockSite.</param>
    internal void RegisterWindow(DockingWindow dockingWindow, bool isDockOwnershipTransition)
        {
        if (isDockOwnershipTransition && CanUpdateItemsSourceOnUnregister)
            {
            // The previous flag value is restored in the finally block, so a throwing TryAddItem
            // or a nested call cannot leave the window marked as updating.
            var isUpdatingItemsSource = dockingWindow.IsUpdatingItemsSource;
            dockingWindow.IsUpdatingItemsSource = true;
            try
                {
                // IsContainerForItem is set only when the item was really added. UnregisterWindow
                // reads it later to decide whether the item is removed from the source again.
                if (TryAddItem(dockingWindow, dockingWindow.DataContext))
                    dockingWindow.IsContainerForItem = true;
                }
            finally
                {
                dockingWindow.IsUpdatingItemsSource = isUpdatingItemsSource;
                }
            }

        if (dockingWindow is ToolWindow toolWindow)
            {
            // Adding to the collection runs OnWindowsCollectionChanged, which checks unique IDs
            // and assigns DockSite. The Contains check keeps a second registration from adding a
            // duplicate. A window that is neither a tool nor a document is added to no collection,
            // but it still raises the registered event.
            if (!ToolWindows.Contains(toolWindow))
                ToolWindows.Add(toolWindow);
            }
        else if (dockingWindow is DocumentWindow documentWindow)
            {
            if (!DocumentWindows.Contains(documentWindow))
                DocumentWindows.Add(documentWindow);
            }

        RaiseWindowRegistered(dockingWindow);
        SyncWindowState(dockingWindow);
        }

    /// <summary>
    /// Unregisters the specified <see cref="DockingWindow"/> from this DockSite.
    /// </summary>
    /// <param name="dockingWindow">The <see cref="DockingWindow"/> instance to unregister.</param>
    /// <returns><see langword="true"/> if the window was registered and was the container for an item; otherwise, <see langword="false"/>.</returns>
    internal bool UnregisterWindow(DockingWindow dockingWindow)
        {
        // Removing from a collection runs OnWindowsCollectionChanged first, which destroys the
        // window if this site owns it. The unregistered event is raised after that.
        var isRemoved = false;

        ToolWindow? toolWindow = dockingWindow as ToolWindow;
        if (toolWindow != null)
            isRemoved = ToolWindows.Remove(toolWindow);
        else
            {
            DocumentWindow? documentWindow = dockingWindow as DocumentWindow;
            if (documentWindow != null)
                isRemoved = DocumentWindows.Remove(documentWindow);
            }

        // A window found in neither collection raises no event.
        if (!isRemoved)
            return false;

        RaiseWindowUnregistered(dockingWindow);

        // A window that was registered but held no item has already raised the event, and still
        // returns false.
        if (!dockingWindow.IsContainerForItem)
            return false;

        // The flag is cleared even when the items source is not updated, so a second unregister
        // cannot remove the item twice.
        dockingWindow.IsContainerForItem = false;
        if (CanUpdateItemsSourceOnUnregister)
            CanRemoveItemFromSource(dockingWindow, dockingWindow.DataContext);

        return true;
        }

    /// <summary>
    /// Loads the layout if it has not been loaded yet.
    /// </summary>
    private void EnsureLoaded()
        {
        // LoadLayout sets isClosing to true. Later calls skip the rebuild until RequestLoad clears
        // the flag again.
        if (!isClosing)
            LoadLayout();
        }

    /// <summary>
    /// Returns the registered <see cref="DockingWindow"/> with the specified unique ID, or <see langword="null"/>.
    /// </summary>
    /// <param name="uniqueId">The ID that uniquely identifies a window.</param>
    /// <returns>The matching <see cref="DockingWindow"/>, if any.</returns>
    internal DockingWindow? FindWindowByUniqueId(Guid uniqueId)
        {
        // Guid.Empty never identifies a window, so no search is made.
        if (uniqueId == Guid.Empty)
            return null;

        DockingWindow? dockingWindow = ToolWindows.FirstOrDefault(w => w.UniqueId == uniqueId);
        if (dockingWindow == null)
            dockingWindow = DocumentWindows.FirstOrDefault(w => w.UniqueId == uniqueId);

        return dockingWindow;
        }

    /// <summary>
    /// Returns the floating dock hosts ordered by when they were last active.
    /// </summary>
    /// <returns>The ordered floating dock hosts.</returns>
    internal IEnumerable<DockHost> GetFloatingHostsOrdered()
        {
        // The order is ascending, so the host that was active longest ago comes first. The
        // sequence is evaluated only when it is enumerated.
        return FloatingDockHosts.OrderBy(DelegateCache.Default.GetHostLastActive);
        }

    /// <summary>
    /// Returns the <see cref="XmlDockingWindow"/> that exists for an actual <see cref="DockingWindow"/> or returns <see langword="null"/>.
    /// </summary>
    /// <param name="dockingWindow">The <see cref="DockingWindow"/> to test.</param>
    /// <returns>The <see cref="XmlDockingWindow"/> that exists for an actual <see cref="DockingWindow"/> or <see langword="null"/>.</returns>
    private XmlDockingWindow? FindXmlWindow(DockingWindow dockingWindow)
        {
        if (xmlWindows == null || !xmlWindows.Any() || dockingWindow == null)
            return null;

        for (int index = 0; index < xmlWindows.Count; index++)
            {
            XmlDockingWindow xmlDockingWindow = xmlWindows[index];
            if (xmlDockingWindow == null)
                continue;

            // A matching serialization ID or a matching name associates the two docking windows
            var isMatch = (!string.IsNullOrEmpty(xmlDockingWindow.SerializationId) && dockingWindow.SerializationId == xmlDockingWindow.SerializationId)
                || (!string.IsNullOrEmpty(xmlDockingWindow.Name) && dockingWindow.Name == xmlDockingWindow.Name);
            if (!isMatch)
                continue;

            // A name or ID match of the wrong kind keeps the search going. For example, a tool
            // window and a document both named "Output" each find only their own kind of entry.
            if (dockingWindow is DocumentWindow && xmlDockingWindow is XmlDocumentWindow)
                return xmlDockingWindow;
            if (dockingWindow is ToolWindow && xmlDockingWindow is XmlToolWindow)
                return xmlDockingWindow;
            }

        return null;
        }

    /// <summary>
    /// Checks the specified type to ensure it derives from <see cref="XmlDockingWindow"/> and returns it as an IEnumerable.
    /// </summary>
    /// <typeparam name="TSerialized">The desired serialized type.</typeparam>
    /// <returns>Returns an IEnumerable of the given type.</returns>
    internal IEnumerable<TSerialized> GetXmlWindowsOfType<TSerialized>()
        where TSerialized : XmlDockingWindow
        {
        // A null list yields an empty array, so callers can enumerate without a null check.
        return (xmlWindows?.OfType<TSerialized>()) ?? Array.Empty<TSerialized>();
        }

    /// <summary>
    /// Returns a value indicating whether serialization data exists for the specified window.
    /// </summary>
    /// <param name="uniqueId">The ID that uniquely identifies a window.</param>
    /// <param name="dockingWindowItemKind">An enum value indicated the type of window the serialization data must be for.  This is optional.  The default is <see langword="null"/>.</param>
    /// <returns><see langword="true"/> if the docking window is contained; otherwise, <see langword="false"/>.</returns>
    internal bool HasXmlWindow(Guid uniqueId, DockingWindowItemKind? dockingWindowItemKind)
        {
        if (xmlWindows != null && xmlWindows.Any())
            {
            for (int index = 0; index < xmlWindows.Count; index++)
                {
                XmlDockingWindow? xmlDockingWindow = xmlWindows[index];
                // The first entry with a matching ID decides the result. A later entry of the
                // requested kind is never considered. A null kind accepts any entry.
                if (xmlDockingWindow != null && xmlDockingWindow.UniqueId == uniqueId)
                    {
                    return dockingWindowItemKind switch
                        {
                        DockingWindowItemKind.Document => xmlDockingWindow is XmlDocumentWindow,
                        DockingWindowItemKind.Tool => xmlDockingWindow is XmlToolWindow,
                        _ => true,
                        };
                    }
                }
            }

        return false;
        }

    /// <summary>
    /// Requests that the layout be loaded again after a delay.
    /// </summary>
    internal void RequestLoad()
        {
        // The flag is cleared before the action is queued, so the next EnsureLoaded rebuilds the
        // layout. InvokeAsync returns at once, and the action runs later on the UI thread.
        isClosing = false;
        Dispatcher.UIThread.InvokeAsync(RunDeferredAction, DispatcherPriority.Normal);
        }

    /// <summary>
    /// Returns a value indicating whether the current instance is linked to the specified <see cref="DockSite"/>.
    /// </summary>
    /// <param name="dockSite">The <see cref="DockSite"/> to test.</param>
    /// <returns><see langword="true"/> if the specified instance is linked; otherwise <see langword="false"/>.</returns>
    internal bool IsLinkedDockSite(DockSite dockSite)
        {
        // An entry whose target has been collected never matches.
        return (linkedSiteRefs is {} siteRefs) && siteRefs.Any(w => w.TryGetTarget(out DockSite? linkedDockSite) && linkedDockSite == dockSite);
        }

    /// <summary>
    /// Gets a value indicating which <see cref="DockHost"/> is currently active.
    /// </summary>
    internal DockHost? ActiveDockHost => GetAllDockHosts().Where(DelegateCache.Default.IsHostOpen).OrderByDescending(DelegateCache.Default.GetHostActiveTime).FirstOrDefault() ?? PrimaryDockHost;

    /// <summary>
    /// Notifies every docking window managed by the DockSite.
    /// </summary>
    internal void DestroyWindows()
        {
        foreach (var dockingWindow in GetAllWindows())
            dockingWindow?.UpdateResolvedValues();
        }

    private void OnToolWindowsChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
        OnWindowsCollectionChanged(e);
        }

    private void OnDocumentWindowsChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
        OnWindowsCollectionChanged(e);
        }

    /// <summary>
    /// Gets or sets the layout of the primary dock host.
    /// </summary>
    internal DockHostLayout? hostLayout
        {
        // Without a primary dock host, the getter returns null and the setter does nothing.
        get => dockHost?.MdiHost;
        private set
            {
            if (dockHost != null)
                {
                dockHost.MdiHost = value;
                }
            }
        }

    /// <summary>
    /// Called when the tool or document window collections change.
    /// </summary>
    /// <param name="e">A <see cref="NotifyCollectionChangedEventArgs"/> instance that contains the event data.</param>
    private void OnWindowsCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
        // Every change is validated, including removals. A duplicate ID throws before any DockSite
        // is assigned.
        ValidateUniqueIds();

        switch (e.Action)
            {
            case NotifyCollectionChangedAction.Add:
                // Add the DockSite property
                if (e.NewItems?.OfType<DockingWindow>() is IEnumerable<DockingWindow> newItems)
                    {
                    foreach (DockingWindow newItem in newItems)
                        {
                        if (newItem != null && newItem.DockSite != this)
                            {
                            // A window that belongs to another DockSite is rejected and must be
                            // unregistered there first.
                            if (newItem.DockSite != null)
                                throw new InvalidOperationException("The docking window '" + newItem.Title + "' is already registered with another DockSite.");
                            newItem.DockSite = this;
                            }
                        }
                    }
                break;
            case NotifyCollectionChangedAction.Remove:
                if (e.OldItems?.OfType<DockingWindow>() is IEnumerable<DockingWindow> oldItems)
                    {
                    foreach (DockingWindow oldItem in oldItems)
                        {
                        // Only windows owned by this site are destroyed on removal.
                        if (oldItem?.DockSite == this)
                            oldItem.Destroy();
                        }
                    }
                break;
            case NotifyCollectionChangedAction.Reset:
                // Outside design mode, a Reset or Replace change throws, so windows must be added
                // and removed one at a time.
                if (Design.IsDesignMode)
                    break;
                throw new NotSupportedException();
            case NotifyCollectionChangedAction.Replace:
                if (Design.IsDesignMode)
                    break;
                throw new NotSupportedException();
            }
        }

    /// <summary>
    /// Rebuilds the collection of documents from all dock hosts.
    /// </summary>
    internal void LoadLayout()
        {
        // EndUpdate runs in the finally block, so the batch is closed even if collecting documents
        // throws.
        allWindows.BeginUpdate();
        try
            {
            allWindows.Clear();

            foreach (var host in GetAllDockHosts())
                {
                var documents = host?.MdiHost?.GetDocuments();
                if (documents != null)
                    allWindows.AddRange(documents);
                }

            // This marks the layout as loaded for EnsureLoaded.
            isClosing = true;
            }
        finally
            {
            allWindows.EndUpdate();
            }

        // This runs after EndUpdate, so command states see the rebuilt list.
        RaiseCommandsCanExecuteChanged();
        }

    /// <summary>
    /// Refreshes the dock hosts and the tool window containers within them.
    /// </summary>
    private void RefreshDockHosts()
        {
        foreach (var host in floatingDockHosts)
            {
            if (host == null)
                continue;

            host.RefreshLayout();

            // FindAllNodes can return null, and such a host is skipped after its layout has been
            // refreshed.
            var entries = NodeSearch.FindAllNodes<ToolWindowContainer>(host, null);
            if (entries == null)
                continue;

            foreach (var entry in entries)
                entry.Node().RefreshState();
            }
        }

    /// <summary>
    /// Ensures that no two registered windows share a unique ID.
    /// </summary>
    /// <exception cref="InvalidOperationException">Two windows have the same unique ID.</exception>
    private void ValidateUniqueIds()
        {
        // One set covers both collections, so a tool window and a document cannot share an ID
        // either.
        var uniqueIds = new HashSet<Guid>();

        foreach (var toolWindow in ToolWindows)
            {
            if (uniqueIds.Contains(toolWindow.UniqueId))
                throw new InvalidOperationException($"Registry already contains a DockingWindow with Unique ID '{toolWindow.UniqueId}'.");
            uniqueIds.Add(toolWindow.UniqueId);
            }

        foreach (var documentWindow in DocumentWindows)
            {
            if (uniqueIds.Contains(documentWindow.UniqueId))
                throw new InvalidOperationException($"Registry already contains a DockingWindow with Unique ID '{documentWindow.UniqueId}'.");
            uniqueIds.Add(documentWindow.UniqueId);
            }
        }

    #region Public Properties

    /// <summary>
    /// Gets a collection of all the document <see cref="DockingWindow"/> instances currently managed by the <see cref="DockSite"/>.
    /// </summary>
    public ReadOnlyObservableCollection<DockingWindow> Documents
        {
        get
            {
            // Reading Documents triggers the lazy load. HasDocuments and the command checks built
            // on it do the same.
            EnsureLoaded();
            return documentsView;
            }
        }

    /// <summary>
    /// Gets a collection of all the <see cref="DocumentWindow"/> instances currently managed by the <see cref="DockSite"/>.
    /// </summary>
    public DocumentWindowCollection DocumentWindows => documentWindows;

    /// <summary>
    /// Gets a collection of the floating dock hosts.
    /// </summary>
    public ReadOnlyObservableCollection<DockHost> FloatingDockHosts => dockHosts;

    /// <summary>
    /// Gets a value indicating whether any documents are open.
    /// </summary>
    public bool HasDocuments => Documents.Any();

    #endregion

    #region Public Methods

    #region LinkDockSite

    /// <summary>
    /// Links to a <see cref="DockSite"/> to allow windows to be shared.
    /// </summary>
    /// <param name="dockSite">The <see cref="DockSite"/> to which to link.</param>
    /// <exception cref="ArgumentNullException">dockSite is null.</exception>
    public void LinkDockSite(DockSite dockSite)
        {
        if (dockSite == null)
            throw new ArgumentNullException(nameof(dockSite));

        // Dead references are pruned first so that stale entries are not counted as links.
        PruneDeadSiteReferences();

        if (dockSite == this)
            return;
        // This check stops the mutual recursion. When the other site calls back, it finds this
        // link already present and returns.
        if (IsLinkedDockSite(dockSite))
            return;

        if (linkedSiteRefs == null)
            linkedSiteRefs = new();
        // The reference is added before the reverse call, which is what lets that call end at the
        // check above.
        linkedSiteRefs.Add(new WeakReference<DockSite>(dockSite));

        // Ensure the other dock site is linked back to this one
        dockSite.LinkDockSite(this);
        }
    #endregion

    #region LinkedDockSites

    /// <summary>
    /// Gets a collection of <see cref="DockSite"/> instances that are currently linked to this <see cref="DockSite"/>.
    /// </summary>
    public IEnumerable<DockSite> LinkedDockSites
        {
        get
            {
            if (linkedSiteRefs != null)
                {
                foreach (WeakReference<DockSite> wr in linkedSiteRefs)
                    {
                    // Sites that have been collected are skipped. The sequence is evaluated lazily
                    // on each enumeration.
                    if (wr.TryGetTarget(out DockSite? linkedDockSite) && linkedDockSite != null)
                        yield return linkedDockSite;
                    }
                }
            }
        }
    #endregion

    #region PrimaryDockHost

    /// <summary>
    /// Gets the dock host for the main window.
    /// </summary>
    public DockHost? PrimaryDockHost
        {
        get => dockHost;
        private set
            {
            if (dockHost == value)
                return; // nothing to do

            if (dockHost != null)
                {
                // Remove from old parent
                dockHost.DockSite = null;
                UpdateLogicalChild(dockHost, false);
                // The old host's auto-hide containers are copied into the site's own lists before
                // the host is detached. This lets them carry over to the new host below.
                autoHideLeftContainers.ReplaceAll(dockHost.AutoHideLeftContainers);
                autoHideTopContainers.ReplaceAll(dockHost.AutoHideTopContainers);
                autoHideRightContainers.ReplaceAll(dockHost.AutoHideRightContainers);
                autoHideBottomContainers.ReplaceAll(dockHost.AutoHideBottomContainers);
                }

            dockHost = value;

            if (dockHost != null)
                {
                // Add to new parent
                dockHost.DockSite = this;
                UpdateLogicalChild(dockHost, true);
                dockHost.AutoHideLeftContainers.ReplaceAll(autoHideLeftContainers);
                dockHost.AutoHideTopContainers.ReplaceAll(autoHideTopContainers);
                dockHost.AutoHideRightContainers.ReplaceAll(autoHideRightContainers);
                dockHost.AutoHideBottomContainers.ReplaceAll(autoHideBottomContainers);
                }

            // This also runs when the new host is null.
            RefreshMdiState();
            }
        }
    #endregion

    #region ToolWindows

    /// <summary>
    /// Gets a collection of all the <see cref="ToolWindow"/> instances currently managed by the <see cref="DockSite"/>.
    /// </summary>
    public ToolWindowCollection ToolWindows => toolWindows;

    #endregion

    #region UnlinkDockSite

    /// <summary>
    /// Removes the link to the specified <see cref="DockSite"/>.
    /// </summary>
    /// <param name="dockSite">The <see cref="DockSite"/> from which to unlink.</param>
    /// <exception cref="ArgumentNullException">dockSite is null.</exception>
    public void UnlinkDockSite(DockSite dockSite)
        {
        if (dockSite == null)
            throw new ArgumentNullException(nameof(dockSite));
        if (linkedSiteRefs == null)
            return;

        PruneDeadSiteReferences();

        // The reference is removed before the reverse call. The other site then finds no match
        // here and the recursion ends. Only the first match is removed.
        for (int index = linkedSiteRefs.Count - 1; index >= 0; index--)
            {
            WeakReference<DockSite>? wr = linkedSiteRefs[index];
            if (wr != null && wr.TryGetTarget(out DockSite? linkedDockSite) && linkedDockSite == dockSite)
                {
                linkedSiteRefs.RemoveAt(index);

                // Ensure the other dock site is unlinked from this one
                dockSite.UnlinkDockSite(this);
                break;
                }
            }

        // An empty list becomes null, so the link checks short-circuit. LinkDockSite creates a new
        // list when needed.
        if (linkedSiteRefs != null && linkedSiteRefs.Count == 0)
            linkedSiteRefs = null;
        }
    #endregion
    #endregion

    #region Private Methods

    #region EnsurePrimaryDocument

    /// <summary>
    /// Makes sure there is a valid primary document.
    /// </summary>
    private void EnsurePrimaryDocument()
        {
        // An existing primary document is kept as is.
        if (PrimaryDocument != null)
            return;

        DockingWindow? newPrimaryWindow = hostLayout?.PrimaryWindow;
        // The layout's primary window is used only if it is among the filtered windows. Otherwise
        // the most recently active one is chosen.
        if (newPrimaryWindow == null || !GetFilteredWindows().Contains(newPrimaryWindow))
            newPrimaryWindow = GetFilteredWindows().OrderByDescending(DelegateCache.Default.GetLastActiveDateTime).FirstOrDefault();

        // With no candidate, PrimaryDocument is left unchanged, which is still null.
        if (newPrimaryWindow != null)
            PrimaryDocument = newPrimaryWindow;
        }
    #endregion

    #region Command Handlers

    private void ExecuteActivateNextDocument(object? parameter)
        {
        ActivateNextDocument();
        }

    private bool CanExecuteActivateNextDocument(object? parameter)
        {
        return HasDocuments;
        }

    private void ExecuteActivateNextTab(object? parameter)
        {
        ActivateNextTab();
        }

    private bool CanExecuteActivateNextTab(object? parameter)
        {
        // Falls back to the primary document, as CanExecuteActivatePreviousTab does.
        return (ActiveWindow ?? PrimaryDocument) != null;
        }

    private void ExecuteActivatePreviousDocument(object? parameter)
        {
        ActivatePreviousDocument();
        }

    private bool CanExecuteActivatePreviousDocument(object? parameter)
        {
        return HasDocuments;
        }

    private void ExecuteActivatePreviousTab(object? parameter)
        {
        ActivatePreviousTab();
        }

    private bool CanExecuteActivatePreviousTab(object? parameter)
        {
        DockingWindow? dockingWindow = ActiveWindow;
        if (dockingWindow == null)
            dockingWindow = PrimaryDocument;
        return dockingWindow != null;
        }

    private void ExecuteActivatePrimaryDocument(object? parameter)
        {
        ActivatePrimaryDocument();
        }

    private bool CanExecuteActivatePrimaryDocument(object? parameter)
        {
        return PrimaryDocument != null;
        }

    private void ExecuteCascadeDocuments(object? parameter)
        {
        CascadeDocuments();
        }

    private bool CanExecuteCascadeDocuments(object? parameter)
        {
        // Without a layout, cascading is unavailable.
        return hostLayout?.CanCascade ?? false;
        }

    private void ExecuteCloseAllDocuments(object? parameter)
        {
        CloseAllDocuments();
        }

    private bool CanExecuteCloseAllDocuments(object? parameter)
        {
        // The command is enabled only if at least one window can be closed.
        return GetFilteredWindows().Any(DelegateCache.Default.CanCloseWindowResolved);
        }

    #endregion

    #endregion
    }
