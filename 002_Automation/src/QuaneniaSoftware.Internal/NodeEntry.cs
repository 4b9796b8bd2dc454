using System;

namespace QuaneniaSoftware.Internal
{
	/// <summary>
	/// Provides information about a node and its parent.
	/// </summary>
	/// <typeparam name="T">The type of node with which the information is associated.</typeparam>
	internal class NodeEntry<T> where T : class, IDockSiteCore
	{
		/// <summary>
		/// Depth is not validated. The node searches give a root's direct children depth 1.
		/// </summary>
		private readonly Int32 depth;
        private readonly T node;
        private readonly IDockSiteCore parentNode;

		/// <summary>
		/// Initializes a new instance of the <c>NodeEntry</c> class.
		/// </summary>
		/// <param name="depth">The depth of the node in the layout hierarchy.</param>
		/// <param name="parentNode">The parent node.</param>
		/// <param name="node">The node.</param>
		public NodeEntry(Int32 depth, IDockSiteCore parentNode, T node)
		{
			this.depth = depth;
			// Both the parent and the node are required, and a null value for either throws.
			this.parentNode = parentNode ?? throw new ArgumentNullException(nameof(parentNode));
			
			T checkParamNode = node ?? throw new ArgumentNullException(nameof(node));
			this.node = checkParamNode;
		}

		/// <summary>
		/// Gets the depth of the node in the layout hierarchy.
		/// </summary>
		public Int32 Depth
		{
			get => this.depth;
		}

		/// <summary>
		/// Gets the node.
		/// </summary>
		public T Node()
		{
			return this.node;
		}

		/// <summary>
		/// Gets the parent node.
		/// </summary>
		public IDockSiteCore ParentNode()
		{
			return this.parentNode;
		}
	}
}
