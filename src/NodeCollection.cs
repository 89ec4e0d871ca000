/*
 * Mirrors one native list of an owning node, chosen by a NodeList value, as a managed IList of
 * node wrappers. All native calls are made on the owner's handle through NodeListPInvoke.
 * FillListFromNode rebuilds the managed list from the native one, reusing nodes registered on the
 * server and wrapping the rest. Wrappers it creates and attaches to the server count as owned and
 * are disposed with the collection. Add, Remove and the indexer setter change the native list
 * first and the managed list second. Add and the setter undo the native change if a later step
 * fails.
 */
namespace Ixvevio.GevServer
{
    using System.Collections;
    using System.Collections.Generic;
    public class NodeCollection<_NODE> : IList<_NODE>, System.IDisposable where _NODE : INode
    {
        private System.WeakReference _node;
        protected INode Node
        {
            get
            {
                // The owner is held weakly so this collection does not keep it alive; once the
                // owner has been collected, every access through Node or Handle throws
                // ObjectDisposedException.
                INode node = (INode)_node.Target;
                if (node == null)
                {
                    throw new System.ObjectDisposedException(_node.ToString());
                }
                return node;
            }
        }
        protected System.IntPtr Handle
        {
            get
            {
                return Node.Handle;
            }
        }
        private List<_NODE> _nodes = new List<_NODE>();
        /// <summary>
        /// Holds the wrappers created by FillListFromNode that had no server of their own; only
        /// these are disposed by Dispose(true), while nodes taken from the server registry or
        /// passed to Add are not.
        /// </summary>
        private List<INode> _ownedNodes = new List<INode>();
        private NodeList _list;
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
        /// Constructs an object of type NodeCollection.
        /// </summary>
        /// <param name="node">The node whose list shall be handled.</param>
        /// <param name="list">Type of list on the node to be returned.</param>
        internal NodeCollection(INode node, NodeList list)
        {
            _node = new System.WeakReference(node);
            ListType = list;
            // Without a server the list starts empty; IntRegNode's Server setter, for example,
            // refills it once a server is assigned.
            if (node.Server != null)
            {
                FillListFromNode();
            }
        }

        internal void FillListFromNode()
        {
            _nodes.Clear();
            if (Node.Server == null)
            {
                return;
            }
            System.IntPtr hNode = Node.Handle;
            System.IntPtr size;
            int ret = NodeListPInvoke._GSNListCount(hNode, ListType, out size);
            if (ret < 0)
            {
                throw GevServerException.FromLastError(ret);
            }
            for (int i = 0; i < size.ToInt32(); ++i)
            {
                string name;
                ret = NodeListPInvoke._GSNList(hNode, _list, new System.IntPtr(i), out name);
                if (ret < 0)
                {
                    throw GevServerException.FromLastError(ret);
                }
                _NODE owned = default(_NODE);
                INode registered = null;
                Node.Server.Nodes.TryGetValue(name, out registered);
                System.IntPtr hChild = System.IntPtr.Zero;
                // hChild starts at IntPtr.Zero and keeps that value if the native call writes
                // nothing, which the test below treats like a matching handle.
                NodeListPInvoke._GSNGetNode(hNode, _list, name, ref hChild);
                // A node already registered on the server under the same name is reused when its
                // handle matches or no child handle came back; otherwise a new wrapper is built
                // from the child handle.
                if (registered != null && (registered.Handle == hChild || hChild == System.IntPtr.Zero))
                {
                    owned = (_NODE)registered;
                    // FromHandle builds a second wrapper for the same child; it is disposed at
                    // once so that only the registered node stays in use.
                    Ixvevio.GevServer.Node.FromHandle(hChild).Dispose();
                }
                else
                {
                    owned = (_NODE)(object)Ixvevio.GevServer.Node.FromHandle(hChild);
                    // A wrapper without a server is attached to the owner's server and recorded as
                    // owned, so this collection disposes it later.
                    if (owned.Server == null)
                    {
                        ((Ixvevio.GevServer.Node)(object)owned).Server = Node.Server;
                        _ownedNodes.Add(owned);
                    }
                }
                _nodes.Add(owned);
            }
        }

        ~NodeCollection()
        {
            // Finalization only marks the collection disposed; owned wrappers are not touched
            // because they may already have been finalized themselves.
            Dispose(false);
        }
        
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        private bool _disposed;
        public bool Disposed
        {
            get
            {
                return _disposed;
            }
            private set
            {
                _disposed = value;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    foreach (var node in _ownedNodes)
                    {
                        node.Dispose();
                    }
                    _ownedNodes.Clear();
                }

                Disposed = true;
            }
        }

        public int IndexOf(_NODE item)
        {
            return _nodes.IndexOf(item);
        }

        public void Insert(int index, _NODE item)
        {
            throw new System.NotSupportedException("The method or operation is not supported.");
        }

        public void RemoveAt(int index)
        {
            // Removal goes through Remove with the node at that index, so the native list is
            // changed by handle, not by position.
            Remove(_nodes[index]);
        }

        public _NODE this[int index]
        {
            get
            {
                return _nodes[index];
            }
            set
            {
                // The native list only appends: the new node is added there and the old one
                // removed, so it holds the same nodes as the managed list, the new one last.
                _NODE old = _nodes[index];
                int ret = NodeListPInvoke._GSNAddNode(Handle, ListType, value.Handle);
                if (ret < 0)
                {
                    throw GevServerException.FromLastError(ret);
                }
                ret = NodeListPInvoke._GSNRemoveNode(Handle, ListType, old.Handle);
                if (ret < 0)
                {
                    // The new node was already appended natively; removing it again puts the
                    // native list back as it was before the exception is thrown.
                    NodeListPInvoke._GSNRemoveNode(Handle, ListType, value.Handle);
                    throw GevServerException.FromLastError(ret);
                }
                _nodes[index] = value;
            }
        }


        public void Add(_NODE item)
        {
            // Enumeration entries get the owner's server before the check below, so an entry that
            // is not yet on a server can still be added; other nodes must already be on one.
            if (item is IEnumEntryNode)
            {
                ((Ixvevio.GevServer.Node)(object)item).Server = Node.Server;
            }
            if (Node.Server == null || item.Server == null)
            {
                throw new System.InvalidOperationException("No nodes can be added while the associated nodes are not added to a server.");
            }
            System.IntPtr hNode = Handle,
                       hChild = item.Handle;
            int ret = NodeListPInvoke._GSNAddNode(hNode, ListType, hChild);
            if (ret < 0)
            {
                throw GevServerException.FromLastError(ret);
            }
            try
            {
                if (Node is EnumerationNode && item is EnumEntryNode)
                {
                    ((Ixvevio.GevServer.Node)(object)item).Server = Node.Server;
                }
                // If anything in this block throws, the catch removes the child from the native
                // list again so both lists stay in step.
                _nodes.Add(item);
            }
            catch (System.Exception)
            {
                NodeListPInvoke._GSNRemoveNode(hNode, ListType, hChild);
                throw;
            }
        }

        public void Clear()
        {
            // Walks backwards so each RemoveAt takes the last element and the remaining indices
            // stay valid.
            for (int i = Count - 1; i >= 0; --i)
            {
                RemoveAt(i);
            }
        }

        public bool Contains(_NODE item)
        {
            return _nodes.Contains(item);
        }

        public void CopyTo(_NODE[] array, int arrayIndex)
        {
            throw new System.NotSupportedException("The method or operation is not supported.");
        }

        public int Count
        {
            get
            {
                return _nodes.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                // The collection is read-only when the owner is gone, has no server, or its server
                // has acquisition enabled. The IsAlive test comes first so the Node getter is
                // never reached for a collected owner.
                return (!_node.IsAlive || Node.Server == null || Node.Server.AcquisitionEnabled);
            }
        }

        public bool Remove(_NODE item)
        {
            if (Node.Server == null || item.Server == null)
            {
                throw new System.InvalidOperationException("No nodes can be removed while the associated nodes are not added to a server.");
            }
            int ret = NodeListPInvoke._GSNRemoveNode(Handle, ListType, item.Handle);
            if (ret < 0)
            {
                throw GevServerException.FromLastError(ret);
            }
            return _nodes.Remove(item);
        }

        public IEnumerator<_NODE> GetEnumerator()
        {
            return _nodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _nodes.GetEnumerator();
        }
    }
}
