using System;
using System.Runtime.InteropServices;


namespace Ixvevio.GevServer
{
    /// <summary>
    /// Represents an enum value using both symbolic and numeric representation.
    /// </summary>
    public struct EnumValue
    {

        private string _symbolic;

        
        /// <summary>
        /// Nullable so that "no numeric value" stays distinct from 0.
        /// </summary>
        private long? _value;

        
        /// <summary>
        /// Allows to get or set the symbolic value of the enum entry.
        /// </summary>
        public string Symbolic
        {
            get
            {
                return _symbolic;
            }

            set
            {
                _symbolic = value;
            }
        }


        /// <summary>
        /// Allows to get or set the numeric value of the enum entry.
        /// </summary>
        public long? Value
        {
            get
            {
                return _value;
            }

            set
            {
                _value = value;
            }
        }


        /// <summary>
        /// Constructs the <see cref="EnumValue"/> from its symbolic representation.
        /// </summary>
        /// <param name="symbolic">Symbolic value.</param>
        public EnumValue(string symbolic)
        {
            _symbolic = symbolic;
            // Symbolic only. Converting this to long throws.
            _value = null;
        }


        /// <summary>
        /// Constructs the <see cref="EnumValue"/> from its numeric representation.
        /// </summary>
        /// <param name="value">Numeric value.</param>
        public EnumValue(long value)
        {
            // Numeric only. Converting this to string throws.
            _symbolic = null;
            _value = value;
        }


        /// <summary>
        /// Constructs the <see cref="EnumValue"/> from both its representations.
        /// </summary>
        /// <param name="symbolic">Symbolic value.</param>
        /// <param name="value">Numeric value.</param>
        public EnumValue(string symbolic, long value)
        {
            _symbolic = symbolic;
            _value = value;
        }
        
        
        /// <summary>
        /// Defines an implicit conversion from a string to EnumValue.
        /// </summary>
        /// <param name="value">String to convert.</param>
        /// <returns>Resulting EnumValue.</returns>
        public static implicit operator EnumValue(string value)
        {
            // Allows assignments such as Value = "Name". A null string produces a value with
            // neither part set, which the enumeration setter rejects.
            return new EnumValue(value);
        }


        /// <summary>
        /// Defines an implicit conversion from a long to EnumValue.
        /// </summary>
        /// <param name="value">Long to convert.</param>
        /// <returns>Resulting EnumValue.</returns>        
        public static implicit operator EnumValue(long value)
        {
            return new EnumValue(value);
        }


        /// <summary>
        /// Defines an implicit conversion from an EnumValue to string.
        /// </summary>
        /// <param name="value">EnumValue to convert.</param>
        /// <returns>Resulting string.</returns>
        public static implicit operator string(EnumValue value)
        {
            // Only the symbolic part counts; a value holding just a number cannot become a string.
            if(value.Symbolic == null)
            {
                throw new NullReferenceException("No symbolic value set.");
            }
            return value.Symbolic;
        }


        /// <summary>
        /// Defines an implicit conversion from an EnumValue to long.
        /// </summary>
        /// <param name="value">EnumValue to convert.</param>
        /// <returns>Resulting long.</returns>
        public static implicit operator long(EnumValue value)
        {
            // Throws when only the symbolic part is set.
            if (value.Value == null)
            {
                throw new NullReferenceException("No symbolic value set.");
            }
            return value.Value.Value;
        }
    }


    /// <summary>
    /// Provides an interface to an enumeration node.
    /// </summary>
    public class EnumerationNode : ValueNode, IEnumerationNode
    {
        [DllImport(DLL, EntryPoint = "CreateGSEnumerationNode", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        static extern IntPtr _CreateGSEnumerationNode([MarshalAs(UnmanagedType.LPStr)] String nodeName, Namespace nameSpace);


        /// <summary>
        /// Both collections are created empty here and filled only when the node gets a server.
        /// </summary>
        internal EnumerationNode(IntPtr hNode) : base(hNode)
        {
            NodeType type;
            _GSNType(hNode, out type);
            if (type != NodeType.Enumeration)
            {
                throw new InvalidCastException("Handle is not an Enumeration node.");
            }

            // Entries are the node's child list; SelectedNodes is its selected list.
            Entries = new NodeCollection<IEnumEntryNode>(this, NodeList.Child);
            SelectedNodes = new NodeCollection<INode>(this, NodeList.Selected);
        }

        public EnumerationNode(string nodeName) : this(_CreateGSEnumerationNode(nodeName, Namespace.Custom)) { }

        public EnumerationNode(string nodeName, Namespace nameSpace) : this(_CreateGSEnumerationNode(nodeName, nameSpace)) { }

        /// <summary>
        /// Allows implementation of the Dispose-Pattern.
        /// </summary>
        /// <param name="disposing">True if the methode is called through <see cref="Dispose()"/>. Otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                // The collections are disposed only on an explicit Dispose, never from the
                // finalizer. This happens before the base class releases the handle.
                if (disposing)
                {
                    Entries.Dispose();
                    SelectedNodes.Dispose();
                }
            }

            base.Dispose(disposing);
        }


        /// <summary>
        /// Sets the value of the node from its symbolic representation.
        /// </summary>
        /// <param name="value">Symbolic value.</param>
        public override void FromString(string value)
        {
            // Converts through the implicit string operator, so the value is always set by its
            // symbolic name.
            Value = value;
        }


        /// <summary>
        /// Returns the string representation of the node.
        /// </summary>
        /// <returns>String representation of the node.</returns>
        public override string ToString()
        {
            // Uses the implicit string conversion, that is, the symbolic part of Value.
            return Value;
        }


        #region IEnumerationNode implementation

        /// <summary>
        /// Gets the entry nodes representing the possible values of the enumeration.
        /// </summary>
        public NodeCollection<IEnumEntryNode> Entries
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }
                return _entries;
            }
            private set { _entries = value; }
        }
        private NodeCollection<IEnumEntryNode> _entries;


        /// <summary>
        /// Gets or sets the server the node is registered to.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Server is tried to be set more than once to a node.
        /// Register an existing node instead.
        /// </exception>
        public override GevServer Server
        {
            get
            {
                return base.Server;
            }

            internal set
            {
                // The server is stored first, then both lists are refilled from the native node.
                // Registration is therefore what populates Entries and SelectedNodes.
                base.Server = value;
                Entries.FillListFromNode();
                SelectedNodes.FillListFromNode();
            }
        }


        /// <summary>
        /// Gets or sets the enumeration value.
        /// </summary>
        public EnumValue Value
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                string symbolic;
                // Reads the same handle through both the string and integer accessors. A value
                // read here always has both parts set.
                int res = StringRegNode._GSNGetAsString(Handle, out symbolic);

                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }

                long value;
                res = IntegerNode._GSNGetAsInteger(Handle, out value);

                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }

                return new EnumValue(symbolic, value);
            }

            set
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                // The symbolic part wins when both are set. new EnumValue("Off", 5) writes "Off",
                // and 5 is never sent.
                if (value.Symbolic != null)
                {
                    int res = StringRegNode._GSNSetAsString(Handle, value.Symbolic);

                    if (res < 0)
                    {
                        throw GevServerException.FromLastError(res);
                    }
                }
                else if(value.Value != null)
                {
                    int res = IntegerNode._GSNSetAsInteger(Handle, value.Value.Value);

                    if (res < 0)
                    {
                        throw GevServerException.FromLastError(res);
                    }
                }
                else
                {
                    // Reached with default(EnumValue) or a null string, where neither part is set.
                    throw new ArgumentException("At least one of the symbolic or numerical values must be set.");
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

                return valueNode != null ?
                    new Choice<IInteger, long>(valueNode) :
                    (Choice<IInteger, long>)Value.Value.Value;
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
                    // If First is not a ValueNode, the cast yields null, which is sent as a zero
                    // handle and clears the link.
                    _SetInfoAsNode<ValueNode>(NodeInfo.Value, value.First as ValueNode);
                }
                else
                {
                    int res = _GSNSetInfoAsInteger(Handle, NodeInfo.Value, (long)value);

                    if (res < 0)
                    {
                        throw GevServerException.FromLastError(res);
                    }
                }
            }
        }


        /// <summary>
        /// Gets the collection of the nodes selected by this node.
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
            private set { _selectedNodes = value; }
        }
        private NodeCollection<INode> _selectedNodes;


        #endregion
    }
}
