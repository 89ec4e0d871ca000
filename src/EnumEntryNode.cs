/*
 * Wraps a native enumeration entry node from the CVGEVServer library in a managed Node. The public
 * constructors create the native node by name and pass its handle to the internal constructor. The
 * internal constructor checks that the handle really is an EnumEntry node. Symbolic and Value both
 * address the same NodeInfo.Value field of the native node, one as a string and one as an integer.
 * Each accessor first refuses a disposed node and turns a negative native return code into a
 * GevServerException.
 */
namespace Ixvevio.GevServer
{
    using System.Runtime.InteropServices;

    public class EnumEntryNode : Node, IEnumEntryNode
    {
        [DllImport("CVGEVServer", EntryPoint = "CreateGSEnumEntryNode", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        private static extern System.IntPtr _CreateGSEnumEntryNode([MarshalAs(UnmanagedType.LPStr)] string nodeName,
            Namespace nameSpace);

        internal EnumEntryNode(System.IntPtr hNode)
            : base(hNode)
        {
            Node.NodeType type;
            // The node type reported by the native side decides whether the handle is accepted;
            // any type other than EnumEntry ends construction with InvalidCastException.
            Node._GSNType(hNode, out type);
            if (type != NodeType.EnumEntry)
            {
                throw new System.InvalidCastException("Handle is not an EnumEntry node.");
            }
        }
        /// <summary>
        /// Without a namespace argument the entry is created in Namespace.Custom.
        /// </summary>
        public EnumEntryNode(string nodeName)
            : this(_CreateGSEnumEntryNode(nodeName, Namespace.Custom))
        {
        }

        public EnumEntryNode(string nodeName, Namespace nameSpace)
            : this(_CreateGSEnumEntryNode(nodeName, nameSpace))
        {
        }

        public string Symbolic
        {
            get
            {
                if (Disposed)
                {
                    throw new System.ObjectDisposedException("Node");
                }
                string val;
                // Reads the value info as a string; the Value property below reads the same info
                // as an integer.
                var ret = Node._GSNGetInfoAsString(Handle, Node.NodeInfo.Value, out val);
                if (ret < 0)
                {
                    throw GevServerException.FromLastError(ret);
                }
                return val;
            }
            set
            {
                if (Disposed)
                {
                    throw new System.ObjectDisposedException("Node");
                }
                var ret = Node._GSNSetInfoAsString(Handle, Node.NodeInfo.Value, value);
                if (ret < 0)
                {
                    throw GevServerException.FromLastError(ret);
                }
            }
        }

        public long Value
        {
            get
            {
                if (Disposed)
                {
                    throw new System.ObjectDisposedException("Node");
                }
                long val;
                var ret = Node._GSNGetInfoAsInteger(Handle, Node.NodeInfo.Value, out val);
                if (ret < 0)
                {
                    throw GevServerException.FromLastError(ret);
                }
                return val;
            }
            set
            {
                if (Disposed)
                {
                    throw new System.ObjectDisposedException("Node");
                }
                var ret = Node._GSNSetInfoAsInteger(Handle, Node.NodeInfo.Value, value);
                if (ret < 0)
                {
                    throw GevServerException.FromLastError(ret);
                }
            }
        }
    }
}
