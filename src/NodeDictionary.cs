using System;
using System.Collections.Generic;

namespace Ixvevio.GevServer
{
    /// <summary>
    /// Stores the list of nodes in a <see cref="INode"/> parent node.
    /// <remarks>
    /// Nodes can only be added while the parent node and the added node are added to a server.
    /// </remarks>
    /// </summary>
    /// <typeparam name="_NODE">A <see cref="INode"/> object.</typeparam>
    public class NodeDictionary<_NODE> :
        NodeDictionaryBase<_NODE> where _NODE : INode
    {
        /// <summary>
        /// Held weakly so this dictionary does not keep its parent node alive. Once the parent has
        /// been collected, Node throws ObjectDisposedException.
        /// </summary>
        WeakReference _node;
        NodeList _list;

        /// <summary>
        /// Gets the node which contains the list of nodes.
        /// </summary>
        protected INode Node
        {
            get
            {
                // A collected parent surfaces as ObjectDisposedException. Every later native call
                // that goes through Handle fails the same way.
                INode node = _node.Target as INode;
                if (node != null)
                {
                    return node;
                }
                throw new ObjectDisposedException(_node.ToString());
            }
            private set
            {
                _node = new WeakReference(value);
            }
        }

        /// <summary>
        /// Gets raw node handle which contains the list of nodes.
        /// </summary>
        protected IntPtr Handle
        {
            get
            {
                return Node.Handle;
            }
        }

        /// <summary>
        /// Gets or sets the list type of the nodes (internal used).
        /// </summary>
        internal NodeList ListType
        {
            get
            {
                return _list;
            }
            private set
            {
                _list = value;
            }
        }

        /// <summary>
        /// <b>Constructor</b><br/>
        /// Instanciate the nodes dictionary object.
        /// </summary>
        /// <param name="node">The parent node which contains the list of nodes.</param>
        /// <param name="list">The list type of the nodes.</param>
        internal NodeDictionary(INode node, NodeList list)
        {
            Node = node;
            ListType = list;
            // The native list can only be read, and its paths resolved, through the parent's
            // server. A detached parent starts with an empty dictionary and is filled later
            // through FillListFromNode.
            if (node.Server != null)
            {
                FillListFromNode();
            }
        }

        /// <summary>
        /// Fills the dictionary with nodes which are contained in the node.
        /// </summary>
        internal void FillListFromNode()
        {
            // The dictionary is cleared first, so a refill replaces the entries rather than
            // appending to them. A parent without a server is left empty.
            Nodes.Clear();
            if (Node.Server == null)
            {
                return;
            }
            IntPtr handle = Handle;
            IntPtr count;
            // The native count covers the list kind in ListType, which is one of child, selected,
            // invalidator or address nodes.
            int res = NodeListPInvoke._GSNListCount(handle, ListType, out count);
            if (res < 0)
            {
                throw GevServerException.FromLastError(res);
            }

            // Each index from 0 to count - 1 returns the node's path and its local name. For
            // example, a count of 3 reads indexes 0, 1 and 2.
            for (int i = 0; i < count.ToInt32(); i++)
            {
                string name, path;
                res = NodeListPInvoke._GSNListEx(handle, _list, new IntPtr(i), out path, out name);
                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }
                // The path is resolved through the server dictionary, so this entry holds the same
                // managed object the server holds for that node.
                Nodes.Add(name, Node.Server.Nodes.Get<_NODE>(path));
            }
        }

        /// <summary>
        /// Adds a node to the dictionary.
        /// </summary>
        /// <param name="key">The name of the node.</param>
        /// <param name="value">The node object.</param>
        public override void Add(string key, _NODE value)
        {
            // Both the parent and the added node must belong to a server. Without one, the native
            // list has nothing to link.
            if (Node.Server == null || value.Server == null)
            {
                throw new InvalidOperationException("No nodes can be added while the associated nodes are not added to a server.");
            }
            // The native list is updated first. If the managed add then fails, for example on a
            // duplicate key, the native entry is removed again so both lists stay in step.
            int res = NodeListPInvoke._GSNAddNodeEx(Handle, ListType, key, value.Handle);
            if (res < 0)
            {
                throw GevServerException.FromLastError(res);
            }
            try
            {
                Nodes.Add(key, value);
            }
            catch (Exception)
            {
                // The result of the native removal is ignored so that the original managed
                // exception is the one rethrown.
                NodeListPInvoke._GSNRemoveNodeEx(Handle, ListType, key);
                throw;
            }
        }

        /// <summary>
        /// Removes a node from the dictionary.
        /// </summary>
        /// <param name="key">The name of the node.</param>
        /// <returns>True if the node successful removed. Otherwise False</returns>
        public override bool Remove(string key)
        {
            if (Node.Server == null)
            {
                throw new InvalidOperationException("No nodes can be removed while the associated nodes are not added to a server.");
            }

            // Native removal comes first. When it fails, the exception leaves the managed entry
            // untouched.
            int res = NodeListPInvoke._GSNRemoveNodeEx(Handle, ListType, key);
            if (res < 0)
            {
                throw GevServerException.FromLastError(res);
            }
            // Returns false when the key was not in the managed dictionary, even though the native
            // removal succeeded.
            return Nodes.Remove(key);
        }
    }
}
