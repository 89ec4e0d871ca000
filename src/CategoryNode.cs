using System;
using System.Runtime.InteropServices;

namespace Ixvevio.GevServer
{
    /// <summary>
    /// Provides an interface to a category node.
    /// </summary>
    public class CategoryNode : Node, ICategoryNode
    {
        /// <summary>
        /// Creates the native node. The returned handle goes through the same type check as handles
        /// wrapped by FromHandle.
        /// </summary>
        [DllImport(DLL, EntryPoint = "CreateGSCategoryNode", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        static extern IntPtr _CreateGSCategoryNode([MarshalAs(UnmanagedType.LPStr)] String nodeName, Namespace nameSpace);

                                
        internal CategoryNode(IntPtr hNode)
            : base(hNode)
        {
            NodeType type;
            _GSNType(hNode, out type);
            if (type != NodeType.Category)
            {
                throw new InvalidCastException("Handle is not a Category node.");
            }

            // Child list, left empty until the node gets a server.
            Nodes = new NodeCollection<INode>(this, NodeList.Child);
        }

        /// <summary>
        /// Nodes created by name alone go into Namespace.Custom.
        /// </summary>
        public CategoryNode(string nodeName) : this(nodeName, Namespace.Custom) { }

        public CategoryNode(string nodeName, Namespace nameSpace) : this(_CreateGSCategoryNode(nodeName, nameSpace)) { }

        /// <summary>
        /// Allows implementation of the Dispose-Pattern.
        /// </summary>
        /// <param name="disposing">True if the methode is called through <see cref="Dispose()"/>. Otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    // Only on an explicit Dispose, and before the base class releases the handle.
                    Nodes.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns the string representation of the node.
        /// </summary>
        /// <returns>String representation of the node.</returns>
        public override string ToString()
        {
            // Reads the name from the native node, so it throws ObjectDisposedException after
            // disposal.
            return Name;
        }


        #region ICategoryNode implementation

        /// <summary>
        /// Gets the child nodes of the node.
        /// </summary>
        public NodeCollection<INode> Nodes
        {
            get { return _childNodes; }

            private set { _childNodes = value; }
        }


        /// <summary>
        /// Gets or sets the server the node is registered to.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Server is tried to be set more than once to a node.
        /// Register an existing node instead.
        /// </exception>
        public override GevServer Server
        {
            get
            {
                return base.Server;
            }

            internal set
            {
                base.Server = value;
                // The server is stored first, then the child list is refilled from the native
                // node.
                Nodes.FillListFromNode();
            }
        }
        private NodeCollection<INode> _childNodes;
        #endregion
    }
}
