using QuaneniaSoftware.UI.Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking
{
    /// <summary>
    /// Represents a collection of <see cref="DockingWindow"/> objects.
    /// </summary>
    public class DockingWindowCollection : DeferrableObservableCollection<DockingWindow>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DockingWindowCollection"/> class.
        /// </summary>
        public DockingWindowCollection() : base(null, false)
        {
        }
    }

    /// <summary>
    /// Represents a collection of <see cref="DocumentWindow"/> objects.
    /// </summary>
    public class DocumentWindowCollection : DeferrableObservableCollection<DocumentWindow>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentWindowCollection"/> class.
        /// </summary>
        public DocumentWindowCollection() : base(null, false)
        {
        }
    }

    /// <summary>
    /// Represents a collection of <see cref="ToolWindow"/> objects.
    /// </summary>
    public class ToolWindowCollection : DeferrableObservableCollection<ToolWindow>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolWindowCollection"/> class.
        /// </summary>
        public ToolWindowCollection() : base(null, false)
        {
        }
    }

    /// <summary>
    /// Represents a collection of <see cref="ToolWindowContainer"/> objects.
    /// </summary>
    public class ToolWindowContainerCollection : DeferrableObservableCollection<ToolWindowContainer>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolWindowContainerCollection"/> class.
        /// </summary>
        public ToolWindowContainerCollection() : base(null, false)
        {
        }

        /// <summary>
        /// Replaces the contents of this collection with the items of the specified source collection, which is emptied.
        /// </summary>
        internal void ReplaceAll(ToolWindowContainerCollection sourceCollection)
        {
            // A null source leaves this collection untouched instead of clearing it.
            if (sourceCollection == null) return;
            
            // Remove all from this collection
            for (int index = this.Count - 1; index >= 0; index--) 
            {
                // Removing from the last index down keeps each remaining index valid while the
                // count shrinks; the source is emptied the same way below.
                this.RemoveAt(index);
            }

            // Add everything from the source
            this.AddRange(sourceCollection);

            // Remove all from the source collection
            for (int index = sourceCollection.Count - 1; index >= 0; index--) 
            {
                // The source is emptied only after its items were added here, so the containers
                // end up held by this collection alone. Passing this collection as its own source
                // leaves it empty, since it was cleared before the copy.
                sourceCollection.RemoveAt(index);
            }
        }
    }
}
