using System;

namespace Ixvevio.GevServer
{
    /// <summary>
    /// Defines the base contact for the mandatory parameters of a node.
    /// </summary>
    public interface INode :
        IDisposable
    {
        /// <summary>
        /// <b>read-only property</b><br/>
        /// Gets the GenICamServer which contains the nodemap.
        /// </summary>
        GevServer Server
        {
            // This is null while the node is not attached to a server.
            get;
        }

        /// <summary>
        /// <b>read-only property</b><br/>
        /// Gets the raw native node handle.
        /// </summary>
        IntPtr Handle
        {
            // This is the native handle used by every native call on the node.
            get;
        }

        /// <summary>
        /// <b>read-only property</b><br/>
        /// Gets the name of the node.
        /// </summary>
        string Name
        {
            // This name is also the key in the server dictionary.
            get;
        }

        /// <summary>
        /// <b>read-only property</b><br/>
        /// Gets the namespace of the node.
        /// </summary>
        Namespace Namespace
        {
            get;
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the text is used in the place of the node's name.
        /// </summary>
        string DisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the text appears when the user rests the pointer over the feature.
        /// </summary>
        string ToolTip
        {
            get;
            set;
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets a short description of the node. 
        /// </summary>
        string Description
        {
            get;
            set;
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the node visibility.<br/>
        /// Visible user interface of the node, for example, on a viewer.
        /// </summary>
        Visibility Visibility
        {
            get;
            set;
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the access mode of the node.<br/>
        /// Has different value when the node are available.
        /// </summary>
        AccessMode ImposedAccessMode
        {
            // This access mode is imposed on the node regardless of its own access.
            get;
            set;
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the alias node thats identified with this node.
        /// </summary>
        INode AliasNode
        {
            // This is the alias node identified with this node.
            get;
            set;
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets a <see cref="IInteger"/> value that determines whether the node is currently implemented.
        /// </summary>
        IInteger IsImplementedNode
        {
            // This integer node decides whether the feature is implemented.
            get;
            set;
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets a <see cref="IInteger"/> value that determines whether the node or access is available.
        /// </summary>
        IInteger IsAvailableNode
        {
            // This integer node decides whether the feature is available.
            get;
            set;
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets a <see cref="IInteger"/> value that determines whether the node is currently locked (internal use only).
        /// </summary>
        IInteger IsLockedNode
        {
            // This integer node decides whether the feature is locked.
            get;
            set;
        }
    }
}
