using System;
using System.Runtime.InteropServices;

namespace Ixvevio.GevServer
{
    /// <summary>
    /// Represents a generic node to support simple integer variables such as COMMAND, FLAG or SELECTOR.
    /// The type of integer interpretation of the node <see cref="NodeInfo.Representation"/> can be influenced, for example, in a GUI.
    /// </summary>
    public class IntegerNode : ValueNode, IIntegerNode
    {
        NodeCollection<INode> _selectedNodes;

        /// <summary>
        /// Gets the value as unsigned 64 bit integer.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="value">Value of the <see cref="IntegerNode"/>.</param>
        /// <returns>Less than zero on error.</returns>
        [DllImport("CVGEVServer", EntryPoint = "GSNGetAsInteger")]
        internal static extern int _GSNGetAsInteger(IntPtr node, out long value);

        /// <summary>
        /// Sets the value as unsigned 64 bit integer.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="value">Value of the <see cref="IntegerNode"/>.</param>
        /// <returns>Less than zero on error.</returns>
        [DllImport("CVGEVServer", EntryPoint = "GSNSetAsInteger")]
        internal static extern int _GSNSetAsInteger(IntPtr node, long value);

        /// <summary>
        /// Creates a generic node to support simple integer variables such as COMMAND, FLAG or SELECTOR.
        /// </summary>
        /// <param name="nodeName">Name of the node</param>
        /// <param name="nameSpace">(<see cref="Namespace"/>) The node part of a <see cref="Category"/>.</param>
        /// <returns>Handle of the Created node.</returns>
        [DllImport("CVGEVServer", EntryPoint = "CreateGSIntegerNode", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        static extern IntPtr _CreateGSIntegerNode([MarshalAs(UnmanagedType.LPStr)] string nodeName, Namespace nameSpace);

        /// <summary>
        /// <b>internal constructor</b><br/>
        /// Instanciate the <see cref="IntegerNode"/> object with a existing node handle.
        /// </summary>
        /// <param name="hNode">The node handle.</param>
        internal IntegerNode(IntPtr hNode)
            : base(hNode)
        {
            NodeType type;
            _GSNType(hNode, out type);
            switch (type)
            {
                // Both plain integer and integer swissknife handles are accepted.
                case NodeType.Integer:
                case NodeType.IntSwissKnife:
                    // The selected list is created here. It stays empty until the node is attached
                    // to a server.
                    SelectedNodes = new NodeCollection<INode>(this, NodeList.Selected);
                    break;
                default:
                    throw new InvalidCastException("Handle is not an Integer node.");
            }
        }

        /// <summary>
        /// <b>public constructor</b><br/>
        /// Instanciate the <see cref="IntegerNode"/> object and creates a new native node handle.
        /// Creates node in custom category.
        /// </summary>
        /// <param name="nodeName">The name of the node.</param>
        public IntegerNode(string nodeName)
            : this(_CreateGSIntegerNode(nodeName, Namespace.Custom))
        { }

        /// <summary>
        /// <b>public constructor</b><br/>
        /// Instanciate the <see cref="IntegerNode"/> object and creates a new native node handle.
        /// Creates node in specified namespace.
        /// </summary>
        /// <param name="nodeName">The name of the node.</param>
        /// <param name="nameSpace">(<see cref="Namespace"/>) The node part of a <see cref="Category"/>.</param>
        public IntegerNode(string nodeName, Namespace nameSpace)
            : this(_CreateGSIntegerNode(nodeName, nameSpace))
        { }

        /// <summary>
        /// Disposes the user managed resources.
        /// </summary>
        /// <param name="disposing">False only if is called from a finalizer.</param>
        protected override void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    // SelectedNodes is disposed only on an explicit dispose, not from the
                    // finalizer.
                    SelectedNodes.Dispose();
                }
            }
            // The base dispose is called on every path, including when the node is already
            // disposed.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the value of the <see cref="IntegerNode"/> from a string.
        /// </summary>
        /// <param name="value">String value.</param>
        public override void FromString(string value)
        {
            // long.Parse throws FormatException or OverflowException on bad input, so Value is not
            // touched.
            Value = long.Parse(value);
        }

        /// <summary>
        /// Converts the <see cref="IntegerNode"/> to a string.
        /// </summary>
        /// <returns>The string representation of <see cref="IntegerNode"/>.</returns>
        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// <b>read-only property</b><br/>
        /// The smallest representable value of the integer node.<br/>
        /// Defines the lower limit <see cref="NodeInfo.Value"/>.
        /// <remarks>
        /// If max or min value are compared with current value an overflow or underflow exception can be thrown in the client
        /// If the min or max of GenICamIntegerNode is requested an integer of the last configured value is returned.
        /// </remarks>
        /// </summary>
        public long MinValue
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }
                long value;
                int res = _GSNGetInfoAsInteger(Handle, NodeInfo.Min, out value);
                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }
                return value;
            }
        }

        /// <summary>
        /// <b>read-only property</b><br/>
        /// The largest representable value of the integer node.<br/>
        /// Defines the upper limit <see cref="NodeInfo.Value"/>.
        /// <remarks>
        /// If max or min value are compared with current value an overflow or underflow exception can be thrown in the client
        /// If the min or max of GenICamIntegerNode is requested an integer of the last configured value is returned.
        /// </remarks>
        /// </summary>
        public long MaxValue
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }
                long value;
                int res = _GSNGetInfoAsInteger(Handle, NodeInfo.Max, out value);
                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }
                return value;
            }
        }

        /// <summary>
        /// <b>read-only property</b><br/>
        /// Gets the Increment value of the node.<br/>
        /// <remarks>
        /// Defines the increment for value. That means a <see cref="NodeInfo.Value"/> has these rules:<br/>
        ///   1. VALUE == (MIN + (n * INC))<br/>
        ///   2. VALUE &lt;= MAX<br/>
        /// If n is a non negative integer.
        /// </remarks>
        /// </summary>
        public long Increment
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }
                long value;
                int res = _GSNGetInfoAsInteger(Handle, NodeInfo.Increment, out value);
                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }
                return value;
            }
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the Value from an integer node.<br/>
        /// <remarks>
        /// Actually you can also get the value from the node <see cref="NodeInfo.ValueConfig"/>.
        /// If value is not set the node use the node value <see cref="NodeInfo.ValueConfig"/>.
        /// If <see cref="NodeInfo.ValueConfig"/> is not set, the value can also be read from an external source, for example a static register.
        /// Setting the value can also influence other parameters such as limits in the integer nodes. For example,
        /// range <see cref="NodeInfo.Min"/> for filter <see cref="NodeInfo.Value"/>.
        /// A changed integer node <see cref="NodeInfo.Min"/> value at <see cref="NodeInfo.Value"/> does not affect the current configuration.
        /// </remarks>
        /// </summary>
        public virtual long Value
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }
                long value;
                int res = _GSNGetAsInteger(Handle, out value);
                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }
                return value;
            }
            set
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                // The setter checks only Min and Max, each read natively, and not Increment. For
                // example, with Min 0 and Max 100, a value of 101 throws.
                if (value < MinValue)
                {
                    throw new OverflowException(value + " is less than MinValue: " + MinValue);
                }
                if (value > MaxValue)
                {
                    throw new OverflowException(value + " is greater than MaxValue: " + MaxValue);
                }
                int res = _GSNSetAsInteger(Handle, value);
                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }
            }
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the numeric representation (as linear, logarithmic, or hexa decimal) of the integer type node.
        /// Defines the numeric representation of value and can be used as a hint for widgets how to present the values.
        /// It has no influence on the values themselves or the representation in the GenICam backend.
        /// </summary>
        public NumberRepresentation Representation
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }
                long value;
                int res = _GSNGetInfoAsInteger(Handle, NodeInfo.NumberRepresentation, out value);
                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }
                return (NumberRepresentation)value;
            }
            set
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }
                // The representation enum is stored as integer node info.
                int res = _GSNSetInfoAsInteger(Handle, NodeInfo.NumberRepresentation, (int)value);
                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }
            }
        }

        /// <summary>
        /// <b>read-only property.</b><br/>
        /// List of nodes in this selector.
        /// </summary>
        public NodeCollection<INode> SelectedNodes
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }
                return _selectedNodes;
            }
            private set
            {
                _selectedNodes = value;
            }
        }

        /// <summary>
        /// <b>Override property</b><br/>
        /// Gets or sets the server which contain this nodemap.
        /// <remarks>
        /// Updates the <see cref="SelectedNodes"/> property and fills it with all exists nodes.
        /// </remarks>
        /// </summary>
        public override GevServer Server
        {
            get
            {
                return base.Server;
            }
            internal set
            {
                // The base server is set first, because FillListFromNode returns an empty list
                // while Server is null. Setting null therefore clears the list.
                base.Server = value;
                SelectedNodes.FillListFromNode();
            }
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the Maximum value of the node.<br/>
        /// </summary>
        public Choice<IInteger, long> MaxConfig
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }
                // A linked integer node takes precedence. Otherwise the current effective maximum
                // is returned as a constant.
                IInteger value = _GetInfoAsNode<IInteger>(NodeInfo.Max);
                if (value != null)
                {
                    return new Choice<IInteger, long>(value);
                }
                return MaxValue;
            }
            set
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }
                if (!value.IsSet)
                {
                    throw new NullReferenceException("No configuration set.");
                }
                // A node reference links the limit to that node. Otherwise the constant is stored
                // natively.
                if (value.IsFirst)
                {
                    _SetInfoAsNode(NodeInfo.Max, value.First as ValueNode);
                }
                else
                {
                    int res = _GSNSetInfoAsInteger(Handle, NodeInfo.Max, value);
                    if (res < 0)
                    {
                        throw GevServerException.FromLastError(res);
                    }
                }
            }
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the Minimum value of the node.<br/>
        /// </summary>
        public Choice<IInteger, long> MinConfig
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }
                // A linked node takes precedence. Otherwise the effective minimum is returned.
                IInteger value = _GetInfoAsNode<IInteger>(NodeInfo.Min);
                if (value != null)
                {
                    return new Choice<IInteger, long>(value);
                }
                return MinValue;
            }
            set
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }
                if (!value.IsSet)
                {
                    throw new NullReferenceException("No configuration set.");
                }
                if (value.IsFirst)
                {
                    _SetInfoAsNode(NodeInfo.Min, value.First as ValueNode);
                }
                else
                {
                    int res = _GSNSetInfoAsInteger(Handle, NodeInfo.Min, value);
                    if (res < 0)
                    {
                        throw GevServerException.FromLastError(res);
                    }
                }
            }
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the Increment value of the node.<br/>
        /// </summary>
        public Choice<IInteger, long> IncrementConfig
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }
                // A linked node takes precedence. Otherwise the effective increment is returned.
                IInteger value = _GetInfoAsNode<IInteger>(NodeInfo.Increment);
                if (value != null)
                {
                    return new Choice<IInteger, long>(value);
                }
                return Increment;
            }
            set
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }
                if (!value.IsSet)
                {
                    throw new NullReferenceException("No configuration set.");
                }
                if (value.IsFirst)
                {
                    _SetInfoAsNode(NodeInfo.Increment, value.First as ValueNode);
                }
                else
                {
                    int res = _GSNSetInfoAsInteger(Handle, NodeInfo.Increment, value);
                    if (res < 0)
                    {
                        throw GevServerException.FromLastError(res);
                    }
                }
            }
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the Value from an integer node.<br/>
        /// The integer value passed will be checked by some rules. The value can also be read from an external source, for example a static register.
        /// Setting the value can also influence other parameters such as limits in the integer nodes. For example, range <see cref="NodeInfo.ValueConfig"/> for filter <see cref="NodeInfo.Value"/>. An external integer node which is in a valid state before (<see cref="NodeInfo.ValueConfig"/> unchanged) could already be incompatible. This also results for example from the change of cached integer values in the filter, in the case of a <see cref="GevServer"/> without internal caching. Setting integer configuration, can also cause the values of other nodes change. For example, there may be repercussions in the configuration of a nodes by a <see cref="ISelectorNode"/> or more complex scenarios such as dependencies <see cref="IRegisterNode.InvalidatorNodes"/>. Issues of such as value changes have to be taken into consideration by the user in the application.
        /// </summary>
        public Choice<IInteger, long> ValueConfig
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }
                // A linked node takes precedence. Otherwise the current Value is returned as a
                // constant.
                IInteger value = _GetInfoAsNode<IInteger>(NodeInfo.Value);
                if (value != null)
                {
                    return new Choice<IInteger, long>(value);
                }
                return Value;
            }
            set
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }
                if (!value.IsSet)
                {
                    throw new NullReferenceException("No configuration set.");
                }
                if (value.IsFirst)
                {
                    _SetInfoAsNode(NodeInfo.Value, value.First as ValueNode);
                }
                else
                {
                    int res = _GSNSetInfoAsInteger(Handle, NodeInfo.Value, value);
                    if (res < 0)
                    {
                        throw GevServerException.FromLastError(res);
                    }
                }
            }
        }
    }
}
