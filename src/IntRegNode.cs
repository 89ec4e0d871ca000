/*
 * Exposes a native integer register node as a managed integer value with range, increment, number
 * representation and sign. The constructor checks the native type and sets up SelectedNodes over
 * the node's Selected list, and that list is refilled whenever the node is given a server. Every
 * property checks for disposal first and converts a negative native return code into a
 * GevServerException. Value reads and writes through IntegerNode's integer calls, while the other
 * properties go through the node info calls. FromString and ToString pass text through Value, so
 * parsing and range checks apply to both.
 */
namespace Ixvevio.GevServer
{
    public class IntRegNode : RegisterNode, IIntRegNode
    {

        private NodeCollection<INode> _selectedNodes;

        internal IntRegNode(System.IntPtr hNode) : base(hNode)
        {
            Node.NodeType type;
            Node._GSNType(Handle, out type);
            if (type != NodeType.IntReg)
            {
                // The node is disposed before the exception leaves the constructor, since the
                // caller never receives a reference it could dispose.
                this.Dispose();
                throw new System.InvalidCastException("Handle is not a IntReg node.");
            }
            // Created after the type check; if the node has no server yet, the collection stays
            // empty until the Server setter refills it.
            SelectedNodes = new NodeCollection<INode>(this, NodeList.Selected);
        }

        public override void FromString(string value)
        {
            // long.Parse throws FormatException or OverflowException on text that is not a 64-bit
            // integer; a parsed number then goes through the Value setter and its range check.
            Value = long.Parse(value);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public NodeCollection<INode> SelectedNodes
        {
            get
            {
                return _selectedNodes;
            }
            private set
            {
                _selectedNodes = value;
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
                base.Server = value;
                // The base server is assigned first because FillListFromNode yields an empty list
                // while the node has no server, and it resolves children through that server's
                // node registry.
                SelectedNodes.FillListFromNode();
            }
        }


        #region IInteger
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

        public long Value
        {
            get
            {
                if (Disposed)
                {
                    throw new System.ObjectDisposedException("Node");
                }
                long val;
                var ret = IntegerNode._GSNGetAsInteger(Handle, out val);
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
                // MinValue and MaxValue are read from the native node on each check. With a
                // minimum of 0 and a maximum of 255, writing 300 passes this test and fails the
                // next with "300 is greater than MaxValue: 255".
                if (value < MinValue)
                {
                    throw new System.OverflowException(value.ToString() + " is less than MinValue: " + MinValue.ToString());
                }
                if (value > MaxValue)
                {
                    throw new System.OverflowException(value.ToString() + " is greater than MaxValue: " + MaxValue.ToString());
                }
                var ret = IntegerNode._GSNSetAsInteger(Handle, value);
                if (ret < 0)
                {
                    throw GevServerException.FromLastError(ret);
                }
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
                // The enum is cast to int before being stored as node info; the getter casts the
                // stored integer straight back to NumberRepresentation.
                var ret = Node._GSNSetInfoAsInteger(Handle, Node.NodeInfo.NumberRepresentation, (int)value);
                if (ret < 0)
                {
                    throw GevServerException.FromLastError(ret);
                }
            }
        }

        public bool Signed
        {
            get
            {
                if (Disposed)
                {
                    throw new System.ObjectDisposedException("Node");
                }

                long val;
                var ret = Node._GSNGetInfoAsInteger(Handle, Node.NodeInfo.Sign, out val);
                if (ret < 0)
                {
                    throw GevServerException.FromLastError(ret);
                }
                // Any nonzero sign info counts as signed; the setter writes 1 or 0.
                return val != 0;
            }
            set
            {
                if (Disposed)
                {
                    throw new System.ObjectDisposedException("Node");
                }
                var ret = Node._GSNSetInfoAsInteger(Handle, Node.NodeInfo.Sign, value ? 1 : 0);
                if (ret < 0)
                {
                    throw GevServerException.FromLastError(ret);
                }
            }
        }
        #endregion
    }
}
