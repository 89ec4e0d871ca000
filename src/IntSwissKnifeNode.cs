/*
 * Wraps a native integer SwissKnife node that carries a formula string and a dictionary of
 * variable nodes. A SwissKnifeCore holds the formula access and the Variables dictionary built on
 * the node's Child list. This class forwards to the core and refreshes the variables when a server
 * is assigned. The value is read-only from managed code: writing Value or calling FromString
 * throws NotSupportedException. Min, Max, Increment and Representation go through node info calls
 * guarded by a disposal check.
 */
namespace Ixvevio.GevServer
{
    using System.Runtime.InteropServices;

    public class IntSwissKnifeNode : ValueNode, IInteger, ISwissKnifeNode<IInteger>
    {
        private SwissKnifeCore<IInteger> _intCore;

        [DllImport("CVGEVServer", EntryPoint = "CreateGSIntSwissKnifeNode", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        private static extern System.IntPtr _CreateGSIntSwissKnifeNode([MarshalAs(UnmanagedType.LPStr)] string nodeName,
            Namespace nameSpace);

        internal IntSwissKnifeNode(System.IntPtr hNode)
            : base(hNode)
        {
            Node.NodeType type;
            Node._GSNType(hNode, out type);
            // Only an IntSwissKnife handle is accepted; for any other type the exception is thrown
            // before the core is created.
            if (type != NodeType.IntSwissKnife)
            {
                throw new System.InvalidCastException("Handle is not an IntSwissKnife node.");
            }
            // The core keeps only a weak reference to this node, so it does not keep the node
            // alive; its Variables dictionary works on the native Child list.
            _intCore = new SwissKnifeCore<IInteger>(this);
        }
        /// <summary>
        /// Without a namespace argument the node is created in Namespace.Custom.
        /// </summary>
        public IntSwissKnifeNode(string nodeName)
            : this(_CreateGSIntSwissKnifeNode(nodeName, Namespace.Custom))
        {
        }

        public IntSwissKnifeNode(string nodeName, Namespace nameSpace)
            : this(_CreateGSIntSwissKnifeNode(nodeName, nameSpace))
        {
        }

        public NodeDictionary<IInteger> Variables
        {
            get
            {
                return _intCore.Variables;
            }
        }

        public override GevServer Server
        {
            get
            {
                return base.Server;
            }
            internal set
            {
                // base.Server is set before the refill so that Variables.FillListFromNode runs
                // with the new server already attached to this node.
                base.Server = value;
                Variables.FillListFromNode();
            }
        }

        public string Formula
        {
            get
            {
                // Forwarded to the core, which reads and writes the native Formula info as a
                // string and throws GevServerException on a negative return.
                return _intCore.Formula;
            }
            set
            {
                _intCore.Formula = value;
            }
        }

        #region IInteger
        public long Value
        {
            get
            {
                if (Disposed)
                {
                    throw new System.ObjectDisposedException("Node");
                }
                long val;
                // Each read asks the native node anew; nothing is cached on the managed side.
                var ret = IntegerNode._GSNGetAsInteger(Handle, out val);
                if (ret < 0)
                {
                    throw GevServerException.FromLastError(ret);
                }
                return val;
            }
            set
            {
                // Any write throws, whether it is made through this class or through the IInteger
                // interface.
                throw new System.NotSupportedException("Set operations are not supported on SwissKnife nodes.");
            }
        }

        public long MinValue
        {
            get
            {
                if (Disposed)
                {
                    throw new System.ObjectDisposedException("Node");
                }
                long val;
                var ret = Node._GSNGetInfoAsInteger(Handle, Node.NodeInfo.Min, out val);
                if (ret < 0)
                {
                    throw GevServerException.FromLastError(ret);
                }
                return val;
            }
        }

        public long MaxValue
        {
            get
            {
                if (Disposed)
                {
                    throw new System.ObjectDisposedException("Node");
                }
                long val;
                var ret = Node._GSNGetInfoAsInteger(Handle, Node.NodeInfo.Max, out val);
                if (ret < 0)
                {
                    throw GevServerException.FromLastError(ret);
                }
                return val;
            }
        }

        public long Increment
        {
            get
            {
                if (Disposed)
                {
                    throw new System.ObjectDisposedException("Node");
                }
                long val;
                var ret = Node._GSNGetInfoAsInteger(Handle, Node.NodeInfo.Increment, out val);
                if (ret < 0)
                {
                    throw GevServerException.FromLastError(ret);
                }
                return val;
            }
        }
        #endregion

        #region INumber
        public NumberRepresentation Representation
        {
            get
            {
                if (Disposed)
                {
                    throw new System.ObjectDisposedException("Node");
                }
                long val;
                var ret = Node._GSNGetInfoAsInteger(Handle, Node.NodeInfo.NumberRepresentation, out val);
                if (ret < 0)
                {
                    throw GevServerException.FromLastError(ret);
                }
                return (NumberRepresentation)val;
            }
            set
            {
                if (Disposed)
                {
                    throw new System.ObjectDisposedException("Node");
                }
                // The enum is passed to the native side as an int, and the getter reads it back by
                // casting the stored integer.
                var ret = Node._GSNSetInfoAsInteger(Handle, Node.NodeInfo.NumberRepresentation, (int)value);
                if (ret < 0)
                {
                    throw GevServerException.FromLastError(ret);
                }
            }
        }
        #endregion

        public override void FromString(string value)
        {
            throw new System.NotSupportedException("Set operations are not supported on SwissKnife nodes.");
        }
    }
}
