using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Ixvevio.GevServer
{
    /// <summary>
    /// Stores the list of nodes in the server side.
    /// </summary>
    public class ServerNodeDictionary :
        NodeDictionaryBase<INode>
    {
        /// <summary>
        /// Held weakly so the dictionary does not keep the server alive. A collected server throws
        /// ObjectDisposedException.
        /// </summary>
        WeakReference _server;
    
        /// <summary>
        /// Gets the server which contains the list of nodes.
        /// </summary>
        GevServer Server
        {
            get
            {
                GevServer server = _server.Target as GevServer;
                if (server != null)
                {
                    return server;
                }
                throw new ObjectDisposedException("Server");
            }
            set
            {
                _server = new WeakReference(value);
            }
        }

        /// <summary>
        /// Native method for querying a specific node from the GenICam node maps.
        /// </summary>
        /// <param name="server">The GenICam server handle</param>
        /// <param name="nodeName">The name of the node.</param>
        /// <param name="hNode">Returns the handle of the node.</param>
        /// <returns>Less than zero on error.</returns>
        [DllImport("CVGEVServer", EntryPoint = "GSGetNode", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        static extern int _GSGetNode(IntPtr server, [MarshalAs(UnmanagedType.LPStr)] string nodeName, out IntPtr hNode);

        /// <summary>
        /// Native method for adding a new node to the corresponding server.
        /// </summary>
        /// <param name="server">The GenICam server handle.</param>
        /// <param name="node">The node handle will be added.</param>
        /// <returns>Less than zero on error.</returns>
        [DllImport("CVGEVServer", EntryPoint = "GSAddNode")]
        static extern int _GSAddNode(IntPtr server, IntPtr node);

        /// <summary>
        /// Native method for removing a node handle from the corresponding server. This is comparable with the corresponding reverse method for adding a node.
        /// </summary>
        /// <param name="server">The GenICam server handle.</param>
        /// <param name="node">The note handle will be removed.</param>
        /// <returns>Less than zero on error.</returns>
        [DllImport("CVGEVServer", EntryPoint = "GSRemoveNode")]
        static extern int _GSRemoveNode(IntPtr server, IntPtr node);

        /// <summary>
        /// Native method for querying the number of nodes in the GenICam node maps.
        /// </summary>
        /// <param name="server">The GenICam server handle.</param>
        /// <param name="nodeCount">Returns the list of nodes in the GenICam node maps.</param>
        /// <returns>Sign of the value indicates the state:<br/>&lt; 0 failed (use GSGetLastError).<br/> ≥ 0 OK </returns>
        [DllImport("CVGEVServer", EntryPoint = "GSNodeCount")]
        static extern int _GSNodeCount(IntPtr server, out IntPtr nodeCount);

        /// <summary>
        /// Querying the node name by specified index. By retrieving all nodes<br/>
        /// (index incrementally from 0 to GSNodeCount () -1),<br/>
        /// all nodes in the hash table are addressable one by one.
        /// </summary>
        /// <param name="server">The GenICam server handle.</param>
        /// <param name="index">The node index to be queried.</param>
        /// <param name="buffer">String buffer under type of IntPtr that will contain the result.</param>
        /// <param name="size">Size pointer in and out parameter. Out represents the real needed size.</param>
        /// <returns> Sign of the value indicates the state:<br/>&lt; 0 failed (use GSGetLastError).<br/> ≥ 0 OK</returns>
        [DllImport("CVGEVServer", EntryPoint = "GSNodeList")]
        static extern int _GSNodeList(IntPtr server, IntPtr index, IntPtr buffer, ref IntPtr size);

        /// <summary>
        /// Querying the node name by specified index. By retrieving all nodes<br/>
        /// (index incrementally from 0 to GSNodeCount () -1),<br/>
        /// all nodes in the hash table are addressable one by one.
        /// </summary>
        /// <param name="server">The GenICam server handle.</param>
        /// <param name="index">The node index to be queried.</param>
        /// <param name="buffer">String buffer under type of a <see cref="StringBuilder"/> that will contain the result.</param>
        /// <param name="size">Size pointer in and out parameter. Out represents the real needed size.</param>
        /// <returns> Sign of the value indicates the state:<br/>&lt; 0 failed (use GSGetLastError).<br/> ≥ 0 OK</returns>
        [DllImport("CVGEVServer", EntryPoint = "GSNodeList", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        static extern int _GSNodeList(IntPtr server, IntPtr index, [MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer, ref IntPtr size);

        /// <summary>
        /// <b>internal constructor.</b><br/>
        /// Instanciate the <see cref="ServerNodeDictionary"/> object and filled with all nodes.
        /// </summary>
        internal ServerNodeDictionary(GevServer server)
        {
            if (server == null)
            {
                throw new ArgumentNullException("server");
            }
            Server = server;
            // The dictionary is filled eagerly, so every node already present in the native node
            // map gets a managed wrapper.
            FillDictionary();
        }

        /// <summary>
        /// Native method for querying the node name by specified index. By retrieving all nodes
        /// (index incrementally from 0 to GSNodeCount () -1),<br/>
        /// all nodes in the hash table are addressable one by one.)
        /// </summary>
        /// <param name="server">The GenICam server handle.</param>
        /// <param name="index">The node index to be queried.</param>
        /// <param name="name">Name of the queried node.</param>
        /// <returns>Sign of the value indicates the state:<br/>&lt; 0 failed (use GSGetLastError).<br/> ≥ 0 OK</returns>
        static int _GSNodeList(IntPtr server, IntPtr index, out string name)
        {
            // Same two-call pattern as for string values: query the size with a null buffer, then
            // allocate and read.
            IntPtr size = IntPtr.Zero;
            int res = _GSNodeList(server, index, IntPtr.Zero, ref size);
            if (res < 0 || size.ToInt32() == 0)
            {
                name = string.Empty;
                return res;
            }
            StringBuilder buffer = new StringBuilder(size.ToInt32());
            res = _GSNodeList(server, index, buffer, ref size);
            if (res >= 0)
            {
                name = buffer.ToString();
            }
            else
            {
                name = string.Empty;
            }
            return res;
        }

        /// <summary>
        /// Filled the dictionary with all exists nodes.
        /// </summary>
        void FillDictionary()
        {
            IntPtr count;
            IntPtr handle = Server.Handle;
            int res = _GSNodeCount(handle, out count);
            if (res < 0)
            {
                throw GevServerException.FromLastError(res);
            }

            // Each index gives a name, the name gives a handle, and Node.FromHandle wraps that
            // handle. Any failure aborts the whole fill with an exception.
            for (int i = 0; i < count.ToInt32(); i++)
            {
                string name;
                res = _GSNodeList(handle, new IntPtr(i), out name);
                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }
                IntPtr nodeHandle;
                res = _GSGetNode(handle, name, out nodeHandle);
                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }
                INode node = Node.FromHandle(nodeHandle);
                Nodes.Add(name, node);
            }
        }

        /// <summary>
        /// Disposes the dictionary and its nodes.
        /// </summary>
        /// <param name="disposing">False only if is called from a finalizer.</param>
        protected override void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    // Server is cleared before each node is disposed, so node teardown no longer
                    // refers to the server.
                    foreach (Node node in Nodes.Values)
                    {
                        if (node != null)
                        {
                            node.Server = null;
                            node.Dispose();
                        }
                    }
                }
                // The base dispose runs once, guarded by the Disposed flag.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Adds a node to the dictionary.
        /// </summary>
        /// <param name="value">The node object.</param>
        public void Add(INode value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            // The node's own name is used as the key, so the name check in Add(string, INode)
            // always passes here.
            Add(value.Name, value);
        }

        /// <summary>
        /// Gets a node from the server.
        /// </summary>
        /// <param name="key">The name of the node.</param>
        /// <returns>The node with the given name.</returns>
        public override INode Get(string key)
        {
            // A name not yet cached is looked up natively, wrapped and cached. If the native
            // lookup fails, the code falls through to the plain dictionary indexer.
            if (!ContainsKey(key))
            {
                IntPtr handle;
                int res = _GSGetNode(Server.Handle, key, out handle);
                if (res >= 0)
                {
                    INode node = Node.FromHandle(handle);
                    Nodes.Add(key, node);
                    return node;
                }
            }
            return Nodes[key];
        }

        /// <summary>
        /// Adds a node to the dictionary and the corresponding server.
        /// </summary>
        /// <param name="key">The name of the node.</param>
        /// <param name="value">The node object.</param>
        public override void Add(string key, INode value)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // The key must equal the node's Name, because Remove deletes by node.Name.
            if (key != value.Name)
            {
                throw new ArgumentException("The key and node name are different.", "key");
            }

            // An existing entry with a null value may be replaced. A non-null entry may not.
            if (Nodes.ContainsKey(key) && Nodes[key] != null)
            {
                throw new InvalidOperationException("A node with the same name exists in the server.");
            }

            // The native add runs first. Server is set only after it succeeds, so a failed add
            // leaves the node detached.
            int res = _GSAddNode(Server.Handle, value.Handle);
            if (res < 0)
            {
                throw GevServerException.FromLastError(res);
            }

            ((Node)value).Server = Server;
            Nodes[key] = value;
        }

        /// <summary>
        /// Removes a node from the server and the dictionary.
        /// <remarks>
        /// The handle is removed from the server.
        /// </remarks>
        /// </summary>
        /// <param name="key">The name of the node.</param>
        /// <returns>True if the node successful removed. Otherwise False</returns>
        public override bool Remove(string key)
        {
            // Get may first load the node from the native map before it is removed. A name known
            // to neither side is not removed.
            Node node;
            try
            {
                node = (Node)Get(key);
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
            int res = _GSRemoveNode(Server.Handle, node.Handle);
            if (res < 0)
            {
                throw GevServerException.FromLastError(res);
            }
            // The node is detached before the managed entry is dropped, so it can be added to a
            // server again.
            node.Server = null;
            return Nodes.Remove(node.Name);
        }
    }
}
