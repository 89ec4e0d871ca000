/*
 * RegisterNode is the abstract base for register-like nodes that wrap a native node handle. Each
 * property first rejects a disposed node, then reads or writes one integer attribute through
 * Node._GSNGetInfoAsInteger or Node._GSNSetInfoAsInteger, picking the attribute with a
 * Node.NodeInfo selector. A negative return code is turned into a GevServerException that carries
 * that code. The two NodeCollection properties are built once in the constructor and hand back the
 * same instances afterwards.
 */
namespace Ixvevio.GevServer
{

    /// <summary>
    /// IRegister interface of node.
    /// </summary>
    public abstract class RegisterNode : ValueNode, IRegisterNode
    {
        /// <summary>
        /// These fields are assigned only through the private setters, and only in the constructor.
        /// </summary>
        private NodeCollection<INode> _invalidatorNodes;
        private NodeCollection<IInteger> _addressNodes;

        /// <param name="hNode">Node handle</param>
        protected RegisterNode(System.IntPtr hNode)
            : base(hNode)
        {
            // Each collection keeps a reference to this node and the NodeList kind it covers, so
            // it is created after base(hNode) has stored the handle.
            InvalidatorNodes = new NodeCollection<INode>(this, NodeList.Invalidator);
            AddressNodes = new NodeCollection<IInteger>(this, NodeList.Addresses);
        }

        /// <summary>
        /// Get or set access mode for the node.
        /// </summary>
        public AccessMode AccessMode
        {
            /// <hidden/>
            get
            {
                // The Disposed check runs before the native call, so a disposed node throws
                // ObjectDisposedException instead of passing its handle on.
                if (Disposed)
                    throw new System.ObjectDisposedException("Node");

                long mode;
                int code = Node._GSNGetInfoAsInteger(Handle, Node.NodeInfo.AccessMode, out mode);
                // Any negative code counts as failure. FromLastError asks the native side for the
                // last error text; if that text's reported length is 1 or less, the exception has
                // neither message nor code.
                if (code < 0)
                    throw GevServerException.FromLastError(code);

                // Only the native values 2, 3 and 4 map to RO, WO and RW. Any other value, for
                // example 0 or 1, throws InvalidCastException instead of returning a mode.
                switch (mode)
                {
                    case 2L:
                        return AccessMode.RO;
                    case 3L:
                        return AccessMode.WO;
                    case 4L:
                        return AccessMode.RW;
                    default:
                        throw new System.InvalidCastException("Invalid access mode");
                }
            }
            /// <hidden/>
            set
            {
                if (Disposed)
                    throw new System.ObjectDisposedException("Node");

                // The setter uses the same 2, 3 and 4 mapping as the getter. An undefined
                // AccessMode value throws ArgumentException before any native call, so the node
                // stays unchanged.
                long mode = 0;
                switch (value)
                {
                    case AccessMode.RO:
                        mode = 2L;
                        break;
                    case AccessMode.WO:
                        mode = 3L;
                        break;
                    case AccessMode.RW:
                        mode = 4L;
                        break;
                    default:
                        throw new System.ArgumentException("Invalid AccessMode");
                }
                int code = Node._GSNSetInfoAsInteger(Handle, Node.NodeInfo.AccessMode, mode);
                if (code < 0)
                    throw GevServerException.FromLastError(code);
            }
        }

        /// <summary>
        /// Get or set caching mode for the node.
        /// </summary>
        public CachingMode CachingMode
        {
            /// <hidden/>
            get
            {
                if (Disposed)
                    throw new System.ObjectDisposedException("Node");

                long cachingMode;
                int code = Node._GSNGetInfoAsInteger(Handle, Node.NodeInfo.CachingMode, out cachingMode);
                if (code < 0)
                    throw GevServerException.FromLastError(code);

                // The native value is cast straight to the enum without a check, so an unexpected
                // number comes back as an unnamed CachingMode value.
                return (CachingMode)cachingMode;
            }
            /// <hidden/>
            set
            {
                if (Disposed)
                    throw new System.ObjectDisposedException("Node");

                // The enum is cast to int and then widened to the long parameter. For example, a
                // member whose value is 1 is sent as 1L.
                int code = Node._GSNSetInfoAsInteger(Handle, Node.NodeInfo.CachingMode, (int)value);
                if (code < 0)
                    throw GevServerException.FromLastError(code);
            }
        }

        /// <summary>
        /// Get address of the register.
        /// </summary>
        public long Address
        {
            /// <hidden/>
            get
            {
                if (Disposed)
                    throw new System.ObjectDisposedException("Node");

                long address;
                // The address is fetched from the native node on every access and is not cached on
                // the managed side.
                int code = Node._GSNGetInfoAsInteger(Handle, Node.NodeInfo.RegisterAddress, out address);
                if (code < 0)
                    throw GevServerException.FromLastError(code);

                return address;
            }
        }

        /// <summary>
        /// Get length of the register.
        /// </summary>
        public long Length
        {
            /// <hidden/>
            get
            {
                if (Disposed)
                    throw new System.ObjectDisposedException("Node");

                long length;
                // The length also comes from the native node on every read, so it reflects any
                // change made there.
                int code = Node._GSNGetInfoAsInteger(Handle, Node.NodeInfo.RegisterLength, out length);
                if (code < 0)
                    throw GevServerException.FromLastError(code);

                return length;
            }
        }

        /// <summary>
        /// Get or set polling time of the register to detect changes.
        /// </summary>
        public long PollingTime
        {
            /// <hidden/>
            get
            {
                if (Disposed)
                    throw new System.ObjectDisposedException("Node");

                long pollingTime;
                int code = Node._GSNGetInfoAsInteger(Handle, Node.NodeInfo.PollingTime, out pollingTime);
                if (code < 0)
                    throw GevServerException.FromLastError(code);

                return pollingTime;
            }
            /// <hidden/>
            set
            {
                if (Disposed)
                    throw new System.ObjectDisposedException("Node");

                // The value goes to the native side unchanged. Any range checking is left to the
                // native call, and its negative return code surfaces as an exception.
                int code = Node._GSNSetInfoAsInteger(Handle, Node.NodeInfo.PollingTime, value);
                if (code < 0)
                    throw GevServerException.FromLastError(code);
            }
        }

        /// <summary>
        /// NodeCollection of nodes which depend on this node. If this node value changes,<br/>
        /// the values of the nodes is also invalidated.
        /// </summary>
        public NodeCollection<INode> InvalidatorNodes
        {
            /// <hidden/>
            get
            {
                if (Disposed)
                    throw new System.ObjectDisposedException("Node");

                // The getter checks Disposed but hands back the same collection instance on every
                // call.
                return _invalidatorNodes;
            }
            /// <hidden/>
            private set
            {
                _invalidatorNodes = value;
            }
        }

        /// <summary>
        /// NodeCollection of nodes which reference to the address of this node<br/>
        /// to read or write which do not have fixed addresses.
        /// </summary>
        public NodeCollection<IInteger> AddressNodes
        {
            /// <hidden/>
            get
            {
                if (Disposed)
                    throw new System.ObjectDisposedException("Node");

                // This works like InvalidatorNodes: the instance built in the constructor is
                // returned once the disposed check passes.
                return _addressNodes;
            }
            /// <hidden/>
            private set
            {
                _addressNodes = value;
            }
        }
    }
}
