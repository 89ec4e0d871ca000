using System;
using System.Runtime.InteropServices;

namespace Ixvevio.GevServer
{
    /// <summary>
    /// Provides an interface to a boolean node.
    /// </summary>
    public class BooleanNode : ValueNode, IBooleanNode
    {
        /// <summary>
        /// Method used to read the boolean value of a disassociated feature node.
        /// </summary>
        /// <param name="node">Handle of the disassociated feature node object.</param>
        /// <param name="value">Boolean value of the node as an output argument.</param>
        /// <returns>Integer information code indicating success or failure.</returns>
        [DllImport(Node.DLL, EntryPoint = "GSNGetAsBoolean", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        internal static extern int _GSNGetAsBoolean(IntPtr node, out bool value);


        /// <summary>
        /// Method used to write the boolean value of a disassociated feature node.
        /// </summary>
        /// <param name="node">Handle of the disassociated feature node object.</param>
        /// <param name="value">Boolean value used to update the node.</param>
        /// <returns>Integer information code indicating success or failure.</returns>
        [DllImport(Node.DLL, EntryPoint = "GSNSetAsBoolean", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        internal static extern int _GSNSetAsBoolean(IntPtr node, bool value);


        /// <summary>
        /// Creates the native node. The returned handle goes through the same type check as handles
        /// wrapped by FromHandle.
        /// </summary>
        [DllImport(DLL, EntryPoint = "CreateGSBooleanNode", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        static extern IntPtr _CreateGSBooleanNode([MarshalAs(UnmanagedType.LPStr)] String nodeName, Namespace nameSpace);


        /// <summary>
        /// This check runs after ValueNode has already registered the read and write callbacks on
        /// the handle.
        /// </summary>
        internal BooleanNode(IntPtr hNode)
            : base(hNode)
        {
            NodeType type;
            _GSNType(hNode, out type);
            if (type != NodeType.Boolean)
            {
                throw new InvalidCastException("Handle is not a Boolean node.");
            }
        }

        /// <summary>
        /// Nodes created by name alone go into Namespace.Custom.
        /// </summary>
        public BooleanNode(string nodeName) : this(_CreateGSBooleanNode(nodeName, Namespace.Custom)) { }

        public BooleanNode(string nodeName, Namespace nameSpace) : this(_CreateGSBooleanNode(nodeName, nameSpace)) { }

        /// <summary>
        /// Sets the value of the node from its string representation.
        /// </summary>
        /// <param name="value">String representation of the value.</param>
        public override void FromString(string value)
        {
            // bool.Parse accepts "True" or "False" in any case, with surrounding whitespace. Other
            // text throws FormatException and null throws ArgumentNullException.
            Value = bool.Parse(value);
        }

        /// <summary>
        /// Returns the string representation of the node.
        /// </summary>
        /// <returns>String representation of the node.</returns>
        public override string ToString()
        {
            // Reads the live native value, so it throws after disposal or on a native error.
            return Value.ToString();
        }


        #region IBooleanNode Implementation

        /// <summary>
        /// Gets or sets the numeric representation of the boolean True value.
        /// </summary>        
        public long OnValue
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                long onValue;
                int res = _GSNGetInfoAsInteger(Handle, NodeInfo.OnValue, out onValue);

                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }

                return onValue;
            }

            set
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                int res = _GSNSetInfoAsInteger(Handle, NodeInfo.OnValue, value);

                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }
            }
        }


        /// <summary>
        /// Gets or sets the numeric representation of the boolean False value.
        /// </summary>
        public long OffValue
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                long offValue;
                int res = _GSNGetInfoAsInteger(Handle, NodeInfo.OffValue, out offValue);

                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }

                return offValue;
            }

            set
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                int res = _GSNSetInfoAsInteger(Handle, NodeInfo.OffValue, value);

                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }
            }
        }


        /// <summary>
        /// Gets or sets the Boolean value of the node.
        /// </summary>
        public bool Value
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                bool value;
                int res = _GSNGetAsBoolean(Handle, out value);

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

                int res = _GSNSetAsBoolean(Handle, value);

                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }
            }
        }


        /// <summary>
        /// Gets or sets a choice describing where the actual value stems from.
        /// This can either be a constant standard value or a value expression.
        /// </summary>        
        public Choice<IInteger, long> ValueConfig
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                var valueNode = _GetInfoAsNode<IInteger>(NodeInfo.Value);

                // Without a linked value node, the constant reported depends on the current state.
                // With OnValue 1, OffValue 0 and Value true, the result holds 1.
                return valueNode != null ?
                    new Choice<IInteger, long>(valueNode) :
                    (Choice<IInteger, long>)(Value ? OnValue : OffValue);
            }

            set
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                // An empty Choice is rejected before anything is written.
                if (!value.IsSet)
                {
                    throw new NullReferenceException("No configuration set.");
                }
                if (value.IsFirst)
                {
                    // If First is not a ValueNode, the cast yields null, which is sent as a zero
                    // handle and clears the link.
                    _SetInfoAsNode<ValueNode>(NodeInfo.Value, value.First as ValueNode);
                }
                else
                {
                    // Constant branch: the number is written directly as the Value info.
                    int res = _GSNSetInfoAsInteger(Handle, NodeInfo.Value, (long)value);

                    if (res < 0)
                    {
                        throw GevServerException.FromLastError(res);
                    }
                }
            }
        }
        #endregion
    }
}
