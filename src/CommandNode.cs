using System;
using System.Runtime.InteropServices;

namespace Ixvevio.GevServer
{
    /// <summary>
    /// Represents a generic command node to support some simple change operations on a camera.
    /// The transition of a command is made in two steps. You will find the status of the command in the IsDone property.
    /// First is the Execute command where the command will be transmitted to the camera with this the camera is instructed to store the command parameter.
    /// Request the IsDone property for a successful transition and to determine that the camera has processed the command correctly.
    /// Normally this happens immediately - but some cameras need a short time to do so.
    /// This means that the IsDone property is false for a short period of time.
    /// Some cameras also require that commands be rendered successively. In this case, the IsDone property is false, as long as the camera the command cannot process.
    /// It is NOT recommended to use Execute() to iteratively call to check if commands have been handled successfully,IsDone for this should be used.
    /// <br/>
    /// The Command only triggers the access on the camera to set the bit. The image capturing thread is normally the right place to call the Execute method.
    /// <br/>
    /// </summary>
    public class CommandNode :
        Node, ICommandNode
    {
        /// <summary>
        /// Creates a generic command node.
        /// </summary>
        /// <param name="nodeName">Name of the node</param>
        /// <param name="nameSpace">(<see cref="Namespace"/>) The node part of a <see cref="Category"/>.</param>
        /// <returns>Handle of the Created node.</returns>
        [DllImport("CVGEVServer", EntryPoint = "CreateGSCommandNode", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        static extern IntPtr _CreateGSCommandNode([MarshalAs(UnmanagedType.LPStr)] string nodeName, Namespace nameSpace);

        /// <summary>
        /// <b>internal constructor.</b><br/>
        /// Instanciate the <see cref="CommandNode"/> object with a existing node handle.
        /// </summary>
        /// <param name="hNode">The node handle.</param>
        internal CommandNode(IntPtr hNode)
            : base(hNode)
        {
            // The base constructor has already taken the handle. The type check then rejects
            // handles of any other node type.
            NodeType type;
            _GSNType(hNode, out type);
            if (type != NodeType.Command)
            {
                throw new InvalidCastException("Handle is not a Boolean node.");
            }
        }

        /// <summary>
        /// <b>public constructor.</b><br/>
        /// Instanciate the <see cref="CommandNode"/> object and creates a new native node handle.
        /// Creates node in custom category.
        /// </summary>
        /// <param name="nodeName">The name of the node.</param>
        public CommandNode(string nodeName)
            : this(_CreateGSCommandNode(nodeName, Namespace.Custom))
        { }

        /// <summary>
        /// <b>public constructor.</b><br/>
        /// Instanciate the <see cref="CommandNode"/> object and creates a new native node handle.
        /// Creates node in specified namespace.
        /// </summary>
        /// <param name="nodeName">The name of the node.</param>
        /// <param name="nameSpace">The category or namespace of the node.</param>
        public CommandNode(string nodeName, Namespace nameSpace)
            : this(_CreateGSCommandNode(nodeName, nameSpace))
        { }

        /// <summary>
        /// <b>read-only property</b><br/>
        /// Checks if a command was processed correctly.
        /// Command completion should be requested immediately using Execute() but some cameras need some time.
        /// This method checks if a command was processed correctly.
        /// Command completion should be requested immediately using <see cref="Execute"/> but some cameras need some time
        /// </summary>
        public bool IsDone
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }
                bool isDone;
                // IsDone reads the node through the boolean accessor of the native library.
                int res = BooleanNode._GSNGetAsBoolean(Handle, out isDone);
                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }
                return isDone;
            }
        }

        /// <summary>
        /// Execute a command of the command node type.
        /// This method writes a value to the associated address.
        /// The value is the value of the Execute > OnValue.
        /// Further information via command nodes see <see cref="IsDone"/> document.
        /// </summary>
        public void Execute()
        {
            if (Disposed)
            {
                throw new ObjectDisposedException("Node");
            }
            // Execute writes true. The value that actually reaches the address is configured
            // through CommandValueConfig.
            int res = BooleanNode._GSNSetAsBoolean(Handle, true);
            if (res < 0)
            {
                throw GevServerException.FromLastError(res);
            }
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the polling time in milliseconds which can be used from the consumer to update the Node.
        /// Defines the polling time of the command node to update, if it has no own access to resources.
        /// </summary>
        public long PollingTime
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }
                long value;
                // The polling time is stored as node info in milliseconds. No range check is made
                // on the managed side.
                int res = _GSNGetInfoAsInteger(Handle, NodeInfo.PollingTime, out value);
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
                int res = _GSNSetInfoAsInteger(Handle, NodeInfo.PollingTime, value);
                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }
            }
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the current runtime setting of the configuration of CommandValue (CommandValueConfig).
        /// CommandValue can be an integer with a constant value, or it can be the address to an integer node,
        /// This is particularly useful when trying to use the command node interface as a multiplexer / enumerator.
        /// </summary>
        public Choice<IInteger, long> CommandValueConfig
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }
                // A linked integer node takes precedence. The constant is only read when no node
                // is linked.
                IInteger value = _GetInfoAsNode<IInteger>(NodeInfo.OnValue);
                if (value != null)
                {
                    return new Choice<IInteger, long>(value);
                }
                long constValue;
                int res = _GSNGetInfoAsInteger(Handle, NodeInfo.OnValue, out constValue);
                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }
                return constValue;
            }
            set
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }
                // An unset Choice is rejected before any native call, so the node's configuration
                // stays unchanged.
                if (!value.IsSet)
                {
                    throw new NullReferenceException("No configuration set.");
                }
                if (value.IsFirst)
                {
                    // First is cast to ValueNode. An IInteger that is not a ValueNode is passed on
                    // as null.
                    _SetInfoAsNode(NodeInfo.OnValue, value.First as ValueNode);
                }
                else
                {
                    // This branch passes the constant through the Choice's conversion to long.
                    int res = _GSNSetInfoAsInteger(Handle, NodeInfo.OnValue, value);
                    if (res < 0)
                    {
                        throw GevServerException.FromLastError(res);
                    }
                }
            }
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the current runtime setting of the configuration of Value (ValueConfig).
        /// Value can be an integer with a constant value, or it can be the address to an integer node,
        /// </summary>
        public Choice<IInteger, long> ValueConfig
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }
                // A linked integer node takes precedence over the constant value.
                IInteger value = _GetInfoAsNode<IInteger>(NodeInfo.Value);
                if (value != null)
                {
                    return new Choice<IInteger, long>(value);
                }
                long constValue;
                int res = _GSNGetInfoAsInteger(Handle, NodeInfo.Value, out constValue);
                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }
                return constValue;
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
                // A node reference links the value to that node. Otherwise the constant is stored
                // natively.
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
