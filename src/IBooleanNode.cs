namespace Ixvevio.GevServer
{
    /// <summary>
    /// Defines a node that represents a boolean value by integer on and off values.
    /// </summary>
    public interface IBooleanNode :
        IValueNode
    {
        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the value to write to 1 or true.
        /// </summary>
        long OnValue
        {
            // This is the integer written when the boolean is set to true.
            get;
            set;
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the value to write to 0 or false.
        /// </summary>
        long OffValue
        {
            // This is the integer written when the boolean is set to false.
            get;
            set;
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets value from a integer node e.g. register value.
        /// </summary>
        Choice<IInteger, long> ValueConfig
        {
            // Either an integer node holds the raw value or a constant does.
            get;
            set;
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the boolean value representated of the node.
        /// </summary>
        bool Value
        {
            get;
            set;
        }
    }
}
