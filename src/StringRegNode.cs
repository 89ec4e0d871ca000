using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Ixvevio.GevServer
{
    /// <summary>
    /// Represents a generic node to support a string variable located in a register on the device side.
    /// </summary>
    public class StringRegNode :
        RegisterNode, IStringNode
    {
        /// <summary>
        /// <remarks>Using internaly for get the length (size) of the string.</remarks><br/>
        /// Gets the value as a string.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="buffer">Buffer that will contain the result.</param>
        /// <param name="size">Size pointer in and out parameter. Out represents the real needed size.</param>
        /// <returns>Less than zero on error.</returns>
        [DllImport("CVGEVServer", EntryPoint = "GSNGetAsString")]
        static extern int _GSNGetAsString(IntPtr node, IntPtr buffer, ref IntPtr size);

        /// <summary>
        /// Gets the value as a string.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="buffer">Buffer that will contain the result.</param>
        /// <param name="size">Size pointer in and out parameter. Out represents the real needed size.</param>
        /// <returns>Less than zero on error.</returns>
        [DllImport("CVGEVServer", EntryPoint = "GSNGetAsString", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        static extern int _GSNGetAsString(IntPtr node, [MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer, ref IntPtr size);

        /// <summary>
        /// Stes the value as string
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="value">The Value.</param>
        /// <returns>Less than zero on error.</returns>
        [DllImport("CVGEVServer", EntryPoint = "GSNSetAsString", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        internal static extern int _GSNSetAsString(IntPtr node, [MarshalAs(UnmanagedType.LPStr)] string value);

        /// <summary>
        /// Creates a generic node to support a string variable located in a register on the device side.
        /// </summary>
        /// <param name="nodeName">Name of the node</param>
        /// <param name="nameSpace">(<see cref="Namespace"/>) The node part of a <see cref="Category"/>.</param>
        /// <param name="address">Defines the register address.</param>
        /// <param name="length">Length of the string in byte. Adds one additional byte because of the string termination</param>
        /// <returns>Handle of the Created node.</returns>
        [DllImport("CVGEVServer", EntryPoint = "CreateGSStringNode", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        static extern IntPtr _CreateGSStringNode([MarshalAs(UnmanagedType.LPStr)] string nodeName, Namespace nameSpace, long address, long length);

        /// <summary>
        /// <b>internal constructor.</b><br/>
        /// Instanciate the <see cref="StringRegNode"/> object with a existing node handle.
        /// </summary>
        /// <param name="hNode">The node handle.</param>
        internal StringRegNode(IntPtr hNode)
            : base(hNode)
        {
            NodeType type;
            _GSNType(Handle, out type);
            if (type != NodeType.StringReg)
            {
                // The native handle is released before throwing, so a rejected handle does not
                // outlive the failed constructor.
                Dispose();
                throw new InvalidCastException("Handle is not a IntReg node.");
            }
        }

        /// <summary>
        /// <b>public constructor.</b><br/>
        /// Instanciate the <see cref="StringRegNode"/> object and creates a new native node handle.
        /// Creates node in custom category.
        /// </summary>
        /// <param name="nodeName">The name of the node.</param>
        /// <param name="length">Length of the string in byte. Adds one additional byte because of the string termination</param>
        public StringRegNode(string nodeName, long length)
            : this(nodeName, length, Namespace.Custom)
        { }

        /// <summary>
        /// <b>public constructor.</b><br/>
        /// Instanciate the <see cref="StringRegNode"/> object and creates a new native node handle.
        /// Creates node in specified namespace.
        /// </summary>
        /// <param name="nodeName">The name of the node.</param>
        /// <param name="nameSpace">(<see cref="Namespace"/>) The node part of a <see cref="Category"/>.</param>
        /// <param name="length">Length of the string in byte. Adds one additional byte because of the string termination</param>
        public StringRegNode(string nodeName, long length, Namespace nameSpace)
            : this(nodeName, length, nameSpace, -1)
        { }

        /// <summary>
        /// <b>public constructor.</b><br/>
        /// Instanciate the <see cref="StringRegNode"/> object and creates a new native node handle.
        /// </summary>
        /// <param name="nodeName">The name of the node.</param>
        /// <param name="nameSpace">(<see cref="Namespace"/>) The node part of a <see cref="Category"/>.</param>
        /// <param name="address">Defines the register address.</param>
        /// <param name="length">Length of the string in byte. Adds one additional byte because of the string termination</param>
        public StringRegNode(string nodeName, long length, Namespace nameSpace, long address)
            : base(_CreateGSStringNode(nodeName, nameSpace, address, length))
        { }

        /// <summary>
        /// <b>internal static method to get nativ string value with a variable size.</b><br/>
        /// Gets the value as a string.
        /// </summary>
        /// <param name="node">The node handle.</param>
        /// <param name="value">Value of the <see cref="INode"/>.</param>
        /// <returns>Less than zero on error.</returns>
        internal static int _GSNGetAsString(IntPtr node, out string value)
        {
            // Two-call pattern: the first call passes a null buffer and a size of zero so the
            // library reports the size it needs. For example, a reported size of 17 creates a
            // builder with a capacity of 17.
            IntPtr size = IntPtr.Zero;
            int res = _GSNGetAsString(node, IntPtr.Zero, ref size);
            // A failure or a zero size gives an empty string. The result code is still returned so
            // the caller can tell the two cases apart.
            if (res < 0 || size.ToInt32() == 0)
            {
                value = string.Empty;
                return res;
            }
            StringBuilder buffer = new StringBuilder(size.ToInt32());
            // The size is passed by reference again, and the library may update it on this second
            // call.
            res = _GSNGetAsString(node, buffer, ref size);
            if (res >= 0)
            {
                value = buffer.ToString();
            }
            else
            {
                value = string.Empty;
            }
            return res;
        }

        /// <summary>
        /// Sets the value of the <see cref="StringRegNode"/> from a string.
        /// </summary>
        /// <param name="value">String value.</param>
        public override void FromString(string value)
        {
            // Goes through Value, so the same length check applies.
            Value = value;
        }

        /// <summary>
        /// Converts the <see cref="NodeInfo.Value"/> to a string representation.
        /// </summary>
        /// <returns>The <see cref="NodeInfo.Value"/> as a string.</returns>
        public override string ToString()
        {
            return Value;
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the string node value.
        /// </summary>
        public string Value
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }
                string value;
                int res = _GSNGetAsString(Handle, out value);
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
                // The check compares the character count with the register Length. With ANSI
                // marshalling, one byte per character is assumed; for example, a Length of 16
                // accepts up to 16 characters.
                if (value.Length > Length)
                {
                    throw new ArgumentOutOfRangeException("The given string length (" + value.Length + ") exceeds the register length (" + Length + ")");
                }
                int res = _GSNSetAsString(Handle, value);
                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }
            }
        }
    }
}
