namespace Ixvevio.GevServer
{
    /// <summary>
    /// Contains Register information.
    /// </summary>
    public interface IRegisterNode :
        IValueNode
    {
        /// <summary>
        /// <b>read-only property</b><br/>
        /// Gets the start address of the register node.<br/>
        /// <remarks>
        /// If the address is static the value of the startup address is specified.
        /// If the start address is defined by dynamic nodes to the node StartAddressNode and nonzero value at the start address is used.
        /// The address of the device also not restart. Is a change to the node StartAddressNode also necessary.
        /// </remarks>
        /// </summary>
        long Address
        {
            // This address is either static or derived from the address nodes.
            get;
        }

        /// <summary>
        /// <b>read-only property</b><br/>
        /// Gets the length of the register node.
        /// </summary>
        long Length
        {
            // This is the length in bytes. String registers compare their character count against
            // it.
            get;
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the access mode of the register node.
        /// </summary>
        AccessMode AccessMode
        {
            get;
            set;
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the cache mode of the register node.
        /// </summary>
        CachingMode CachingMode
        {
            get;
            // This controls whether reads use a cache and whether writes update it.
            set;
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the polling time in milliseconds which can be used from the consumer to update the <see cref="INode"/>.
        /// </summary>
        long PollingTime
        {
            get;
            set;
        }

        /// <summary>
        /// <b>read-only property</b><br/>
        /// The list of all nodes, which inherit access to another register have to be changed.
        /// Means that except your direct access, all invalidators nodes, indirect access (invalidators nodes) to do certain requirements.
        /// The loaded changed values must be replaced even based on the invalidated values.
        /// <remarks>
        /// However, to do are executed and must not be stopped,
        /// while the immediate command Node defined with another property. Example: Take the height again and invalidate
	    /// the node, which define his address, means that also the start address of the nodes must changed, to change the appropriate values.
        /// </remarks>
        /// </summary>
        NodeCollection<INode> InvalidatorNodes
        {
            // Changes to these nodes invalidate this register's cached value.
            get;
        }

        /// <summary>
        /// <b>read-only property</b><br/>
        /// The node list defines where the register node addresses are retrieved in the device.
        /// </summary>
        NodeCollection<IInteger> AddressNodes
        {
            // These integer nodes provide the register address.
            get;
        }
    }
}
