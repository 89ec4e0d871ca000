using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Ixvevio.GevServer
{
    /// <summary>
    /// Abstract base class for all nodes.
    /// </summary>
    public abstract class Node : INode, IDisposable
    {
        /// <summary>
        /// Name of the native library.
        /// </summary>
        internal const string DLL = "CVGEVServer";


        /// <summary>
        /// Native handle of the node.
        /// </summary>
        private IntPtr _hNode;


        /// <summary>
        /// Weak reference to the server the node is registered to.
        /// </summary>
        private WeakReference _server = new WeakReference(null);


        [DllImport(DLL, EntryPoint = "GSNType", CallingConvention = CallingConvention.StdCall)]
        internal static extern int _GSNType(IntPtr node, out NodeType type);


        [DllImport(DLL, EntryPoint = "GSNGetInfoAsInteger", CallingConvention = CallingConvention.StdCall)]
        internal static extern int _GSNGetInfoAsInteger(IntPtr node, NodeInfo cmd, out long info);


        [DllImport(DLL, EntryPoint = "GSNSetInfoAsInteger", CallingConvention = CallingConvention.StdCall)]
        internal static extern int _GSNSetInfoAsInteger(IntPtr node, NodeInfo cmd, long info);


        /// <summary>
        /// Size-query overload. A zero buffer asks the native side for the length, which comes back
        /// through size.
        /// </summary>
        [DllImport(DLL, EntryPoint = "GSNGetInfoAsString", CallingConvention = CallingConvention.StdCall)]
        private static extern int _GSNGetInfoAsString(IntPtr node, NodeInfo cmd, IntPtr buffer, ref IntPtr size);


        /// <summary>
        /// Fill overload. The buffer is marshalled as ANSI, and a character with no ANSI mapping
        /// throws instead of being replaced.
        /// </summary>
        [DllImport(DLL, EntryPoint = "GSNGetInfoAsString", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        private static extern int _GSNGetInfoAsString(IntPtr node, NodeInfo cmd, [MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer, ref IntPtr size);


        [DllImport(DLL, EntryPoint = "GSNGetInfoAsNode", CallingConvention = CallingConvention.StdCall)]
        private static extern int _GSNGetInfoAsNode(IntPtr node, NodeInfo cmd, out IntPtr valueNode);


        [DllImport(DLL, EntryPoint = "GSNSetInfoAsNode", CallingConvention = CallingConvention.StdCall)]
        private static extern int _GSNSetInfoAsNode(IntPtr node, NodeInfo cmd, IntPtr valueNode);


        [DllImport(DLL, EntryPoint = "GSNSetInfoAsString", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        internal static extern int _GSNSetInfoAsString(IntPtr node, NodeInfo cmd, [MarshalAs(UnmanagedType.LPStr)] string info);


        /// <summary>
        /// Takes over the native handle. Dispose later passes it to GevServer._ReleaseObject, so
        /// the caller must not release it as well.
        /// </summary>
        protected Node(IntPtr hNode)
        {
            Handle = hNode;
        }


        /// <summary>
        /// Finalizes an instance of the <see cref="Node"/>.
        /// </summary>
        ~Node()
        {
            // Runs only when Dispose was never called. It releases the native handle but does not
            // touch other managed objects.
            Dispose(false);
        }


        /// <summary>
        /// Method required by the <see cref="IDisposable"/> interface. Implements the Dispose-Pattern.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The handle is already released, so the finalizer would only repeat a no-op.
            GC.SuppressFinalize(this);
        }


        public bool Disposed
        {
            // A zero handle is the only disposed marker. A node built around a zero handle
            // therefore counts as disposed from the start.
            get { return (_hNode == IntPtr.Zero); }
        }


        /// <summary>
        /// Gets the native handle of the node.
        /// </summary>
        public IntPtr Handle
        {
            get { return _hNode; }
            private set { _hNode = value; }
        }


        /// <summary>
        /// Allows implementation of the Dispose-Pattern.
        /// </summary>
        /// <param name="disposing">True if the methode is called through <see cref="Dispose()"/>. Otherwise, false.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Serialises an explicit Dispose against the finalizer or another thread, so the
            // handle is released at most once.
            lock (this)
            {
                if (!Disposed)
                {
                    GevServer._ReleaseObject(ref _hNode);
                    // Zeroing the field makes later Dispose calls no-ops and makes every accessor
                    // throw ObjectDisposedException.
                    _hNode = IntPtr.Zero;
                }
            }
        }


        /// <summary>
        /// Creates a new <see cref="Node"/> instance using the specified handle.
        /// </summary>
        /// <param name="hNode">Handle of the node.</param>
        /// <returns>New instance of a <see cref="Node"/> derived class.</returns>
        internal static INode FromHandle(IntPtr hNode)
        {
            // Picks the wrapper class from the native node type. A zero handle is rejected before
            // any native call.
            if (hNode == IntPtr.Zero)
            {
                throw new ArgumentException("Native node handle is zero.");
            }

            NodeType type;
            _GSNType(hNode, out type);

            switch (type)
            {
                case NodeType.Invalid: throw new ArgumentException("Native node handle is not a valid node.");
                case NodeType.Category: return new CategoryNode(hNode);
                case NodeType.Integer: return new IntegerNode(hNode);
                case NodeType.IntReg:
                    // first check register length
                    long registerLength;
                    // Integer registers are split by register length. 4 and 8 match the widths of
                    // Int32 and Int64; any other length gets the generic IntRegNode.
                    _GSNGetInfoAsInteger(hNode, NodeInfo.RegisterLength, out registerLength);
                    switch (registerLength)
                    {
                        case 4: return new Int32RegNode(hNode);
                        case 8: return new Int64RegNode(hNode);
                        default: return new IntRegNode(hNode);
                    }
                case NodeType.StringReg: return new StringRegNode(hNode);
                case NodeType.Boolean: return new BooleanNode(hNode); 
                case NodeType.Command: return new CommandNode(hNode);
                case NodeType.Enumeration: return new EnumerationNode(hNode);
                case NodeType.EnumEntry: return new EnumEntryNode(hNode);
                case NodeType.IntSwissKnife: return new IntSwissKnifeNode(hNode);
                // Unknown and any type not listed here are wrapped without type-specific members.
                default: return new DefaultNode(hNode);
            }
        }
        
        
        #region INode implementation

        /// <summary>
        /// Gets or sets the server the node is registered to.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Server is tried to be set more than once to a node.
        /// Register an existing node instead.
        /// </exception>
        public virtual GevServer Server
        {
            // Null before the node is registered, and null again once the server has been
            // collected.
            get { return (_server.IsAlive && _server.Target != null) ? _server.Target as GevServer : null; }
            // Held weakly so a registered node never keeps its server alive.
            internal set { _server = new WeakReference(value); }
        }


        /// <summary>
        /// Gets the name of the feature node.
        /// </summary>
        public string Name
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                string name;
                // Goes through the two-call string helper. A name of zero length comes back as
                // String.Empty.
                int res = _GSNGetInfoAsString(Handle, NodeInfo.Name, out name);

                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }

                return name;
            }
        }


        /// <summary>
        /// Gets the namespace of the feature node.
        /// </summary>
        public Namespace Namespace
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                long ns;
                int res = _GSNGetInfoAsInteger(Handle, NodeInfo.Namespace, out ns);

                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }

                return (Namespace)ns;
            }
        }


        /// <summary>
        /// Gets or sets the display name of the node.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                string name;
                int res = _GSNGetInfoAsString(Handle, NodeInfo.DisplayName, out name);

                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }

                return name;
            }

            set
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                int res = _GSNSetInfoAsString(Handle, NodeInfo.DisplayName, value);

                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }
            }
        }


        /// <summary>
        /// Gets or sets the tooltip of the node.
        /// </summary>
        public string ToolTip
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                string tooltip;
                int res = _GSNGetInfoAsString(Handle, NodeInfo.Tooltip, out tooltip);

                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }

                return tooltip;
            }

            set
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                int res = _GSNSetInfoAsString(Handle, NodeInfo.Tooltip, value);

                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }
            }
        }


        /// <summary>
        /// Gets or sets the description of the node.
        /// </summary>
        public string Description
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                string description;
                int res = _GSNGetInfoAsString(Handle, NodeInfo.Description, out description);

                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }

                return description;
            }

            set
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                int res = _GSNSetInfoAsString(Handle, NodeInfo.Description, value);

                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }
            }
        }


        /// <summary>
        /// Gets or sets the visibility of a node to a certain user level.
        /// </summary>
        public Visibility Visibility
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                long visibility;
                int res = _GSNGetInfoAsInteger(Handle, NodeInfo.Visibility, out visibility);

                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }

                return (Visibility)visibility;
            }

            set
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                // The enum's numeric value is passed unchanged, so Visibility members must keep
                // the native numbering.
                int res = _GSNSetInfoAsInteger(Handle, NodeInfo.Visibility, (int)value);

                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }
            }
        }


        /// <summary>
        /// The access mode of the feature node can be imposed by the logic of a second feature node, such as
        /// a boolean node. In this case, you can use this property to retrieve the imposed access mode.
        /// </summary>        
        /// <exception cref="InvalidCastException">ImposedAccessMode returned a invalid value.</exception>
        public AccessMode ImposedAccessMode
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                long imposedAccessMode;
                int res = _GSNGetInfoAsInteger(Handle, NodeInfo.ImposedAccessMode, out imposedAccessMode);

                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }

                // Native codes 4, 3, 2 and -1 map to RW, WO, RO and None. Any other code throws,
                // and the setter below uses the same table, so the two must change together.
                switch (imposedAccessMode)
                {
                    case 4: return AccessMode.RW;
                    case 3: return AccessMode.WO;
                    case 2: return AccessMode.RO;
                    case -1: return AccessMode.None;
                }

                throw new InvalidCastException("Invalid access mode");
            }

            set
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                // The 0 is never sent; every unlisted AccessMode throws in the default branch.
                long nativeMode = 0;

                switch (value)
                {
                    case AccessMode.RW: nativeMode = 4; break;
                    case AccessMode.WO: nativeMode = 3; break;
                    case AccessMode.RO: nativeMode = 2; break;
                    case AccessMode.None: nativeMode = -1; break;
                    default: throw new ArgumentException("Invalid AccessMode");
                }

                int res = _GSNSetInfoAsInteger(Handle, NodeInfo.ImposedAccessMode, nativeMode);

                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }
            }
        }


        /// <summary>
        /// Gets or sets the alias node of this node. This node will provide a view
        /// on the contents of the alias node.
        /// </summary>
        public INode AliasNode
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                // Needs a registered node, because the result is looked up in the server's node
                // collection.
                return _GetInfoAsNode<INode>(NodeInfo.Alias);
            }

            set
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                _SetInfoAsNode<INode>(NodeInfo.Alias, value);
            }
        }


        /// <summary>
        /// Gets or sets the node representing information if this node is implemented.
        /// </summary>
        public IInteger IsImplementedNode
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                return _GetInfoAsNode<IInteger>(NodeInfo.IsImplemented);
            }

            set
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                _SetInfoAsNode<IInteger>(NodeInfo.IsImplemented, value);
            }
        }


        /// <summary>
        /// Gets or sets the node representing information if this node is currently available.
        /// </summary>
        public IInteger IsAvailableNode
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                return _GetInfoAsNode<IInteger>(NodeInfo.IsAvailable);
            }

            set
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                _SetInfoAsNode<IInteger>(NodeInfo.IsAvailable, value);
            }
        }


        /// <summary>
        /// Gets or sets the node representing if this node is currently locked or unlocked.
        /// </summary>
        public IInteger IsLockedNode
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                return _GetInfoAsNode<IInteger>(NodeInfo.IsLocked);
            }

            set
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                _SetInfoAsNode<IInteger>(NodeInfo.IsLocked, value);
            }
        }

        #endregion

        #region Additional Getters and Setters

        /// <summary>
        /// Retrieves the string value of the specified node info.
        /// </summary>
        /// <param name="node">Handle of the node.</param>
        /// <param name="cmd">Node info type.</param>
        /// <param name="info">Receives the info.</param> 
        /// <returns>Integer information code indicating success or failure.</returns>
        internal static int _GSNGetInfoAsString(IntPtr node, NodeInfo cmd, out string info)
        {
            // First call, with no buffer, only asks for the required length.
            IntPtr size = IntPtr.Zero;
            int res = _GSNGetInfoAsString(node, cmd, IntPtr.Zero, ref size);

            // On an error the code is still returned so callers can throw. A reported length of
            // zero yields String.Empty without a second call.
            if (res < 0 || size.ToInt32() == 0)
            {
                info = String.Empty;
                return res;
            }

            // Capacity comes from the first call. IntPtr.ToInt32 throws OverflowException if a
            // 64-bit size exceeds Int32.MaxValue.
            StringBuilder result = new StringBuilder(size.ToInt32());
            res = _GSNGetInfoAsString(node, cmd, result, ref size);

            if (res >= 0)
            {
                info = result.ToString();
            }
            else
            {
                info = String.Empty;
            }

            return res;
        }


        /// <summary>
        /// Reads a NodeProperty of type Node.
        /// </summary>
        /// <typeparam name="_Node">Type of the node to return.</typeparam>
        /// <param name="cmd">Node info type.</param>
        /// <returns>The specified info or null if the info is not set.</returns>
        /// <exception cref="InvalidOperationException">If node is not registered for a server.</exception>
        internal _Node _GetInfoAsNode<_Node>(NodeInfo cmd) where _Node : INode
        {
            // A linked node is resolved through Server.Nodes. Without a server there is nothing to
            // look it up in.
            if (Server == null)
            {
                throw new InvalidOperationException("This operation can only be performed on registered feature nodes");
            }

            IntPtr value;
            int res = _GSNGetInfoAsNode(Handle, cmd, out value);

            if (res < 0)
            {
                throw GevServerException.FromLastError(res);
            }

            // A zero handle means the property is not set. default(_Node) is null for the
            // interface types used here.
            if(value == IntPtr.Zero)
            {
                return default(_Node);
            }

            // A temporary wrapper exists only to read the linked node's name. Leaving the using
            // block passes that handle to GevServer._ReleaseObject.
            using (var valueNode = new DefaultNode(value))
            {
                // Returns the instance already held by the server's collection, not a new wrapper,
                // so events and state stay on one object per node.
                return Server.Nodes.Get<_Node>(valueNode.Name);
            }
        }


        /// <summary>
        /// Writes a NodeProperty of type Node.
        /// </summary>
        /// <typeparam name="_Node">Type of the node to set.</typeparam>
        /// <param name="cmd">Node info type.</param>
        /// <param name="valueNode">The value node to set or null to suppress the property.</param>
        /// <exception cref="InvalidOperationException">If node or value is not registered for a server.</exception>
        internal void _SetInfoAsNode<_Node>(NodeInfo cmd, _Node valueNode) where _Node : INode
        {
            // Both ends must be registered. A null value is allowed and is sent as a zero handle.
            if (Server == null || valueNode != null && valueNode.Server == null)
            {
                throw new InvalidOperationException("This operation can only be performed on registered feature nodes");
            }

            int res = _GSNSetInfoAsNode(Handle, cmd, valueNode != null ? valueNode.Handle : IntPtr.Zero);

            if (res < 0)
            {
                throw GevServerException.FromLastError(res);
            }
        }
        #endregion


        /// <summary>
        /// Node used for nodes without a specific implementation.
        /// </summary>
        internal class DefaultNode : Node
        {
            /// <summary>
            /// Does no type check, so it can wrap a handle of any node type.
            /// </summary>
            internal DefaultNode(IntPtr hNode)
                : base(hNode)
            {
            }
        }


        /// <summary>
        /// Node information identifier.
        /// </summary>
        internal enum NodeInfo
        {
            /// <summary>
            /// These numbers are passed to the native library as they are and must not be
            /// renumbered.
            /// </summary>
            Name = 0,
            DisplayName = 1,
            AccessMode = 2,
            Max = 3,
            Min = 4,
            Increment = 5,
            NumEnumEntries = 6,
            Streamable = 7,
            CachingMode = 8,
            Tooltip = 9,
            Description = 10,
            Visibility = 11,
            PollingTime = 12,
            EventID = 13,
            Namespace = 14,
            RegisterLength = 15,
            RegisterAddress = 16,
            NumberRepresentation = 17,
            Value = 18,
            OnValue = 19,
            OffValue = 20,
            Formula = 21,
            ImposedAccessMode = 22,
            IsImplemented = 23,
            IsAvailable = 24,
            IsLocked = 25,
            Alias = 26,
            Sign = 27,
        }


        /// <summary>
        /// Node type identifier.
        /// </summary>
        internal enum NodeType
        {
            /// <summary>
            /// Passed through the native type query unchanged. Invalid is rejected by FromHandle;
            /// Unknown falls through to DefaultNode.
            /// </summary>
            Invalid = -1,
            Unknown = 0,
            Category = 1,
            IntReg = 2,
            StringReg = 3,
            Integer = 4,
            Boolean = 5,
            Command = 6,
            Enumeration = 7,
            EnumEntry = 8,
            IntSwissKnife = 9,
        }
    }
}
