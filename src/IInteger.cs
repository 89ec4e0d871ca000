namespace Ixvevio.GevServer
{
    /// <summary>
    /// Defines an integer value node.
    /// </summary>
    public interface IInteger :
        IValueNode
    {
        /// <summary>
        /// <b>read-only property</b><br/>
        /// The smallest representable value of the integer node.<br/>
        /// Defines the lower limit VALUE.
        /// If the min or max of GenICamIntegerNode is requested an integer of the last configured value is returned.
        /// </summary>
        long MinValue
        {
            // This is the lower limit. After reconfiguration, it reflects the last configured
            // value.
            get;
        }

        /// <summary>
        /// <b>read-only property</b><br/>
        /// The largest representable value of the integer node.<br/>
        /// Defines the upper limit VALUE.
        /// If the min or max of GenICamIntegerNode is requested an integer of the last configured value is returned.
        /// </summary>
        long MaxValue
        {
            // This is the upper limit. After reconfiguration, it reflects the last configured
            // value.
            get;
        }

        /// <summary>
        /// <b>read-only property</b><br/>
        /// Gets the Increment value of the node.<br/>
        /// <remarks>
        /// Defines the increment for VALUE. That means a VALUE has these rules:<br/>
        ///   1. VALUE == (MIN + (n * INC))<br/>
        ///   2. VALUE &lt;= MAX<br/>
        /// If n is a non negative integer.
        /// </remarks>
        /// </summary>
        long Increment
        {
            // Valid values are Min + n * Increment with n ≥ 0, up to Max. For example, with Min 0,
            // Increment 4 and Max 10, the valid values are 0, 4 and 8.
            get;
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the Value from an integer node.<br/>
        /// <remarks>
        /// Actually you can also get the value from the node VALUE(INTEGER).
        /// If value is not set the node use the node value VALUE.
        /// If VALUE is not set, the value can also be read from an external source,
        /// for example a static register.<br/>
        /// Setting the value can also influence other parameters such as limits in the integer
        /// nodes. Therefore the Min <see cref="MinValue"/> for filter VALUE <see cref="Value"/>.<br/>
        /// A changed integer node MIN <see cref="MinValue"/> value at VALUE<see cref="Value"/> does not affect
        /// the current configuration.
        /// </remarks>
        /// </summary>
        long Value
        {
            // Changing this value can change the limits or values of dependent nodes.
            get;
            set;
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the numeric representation (as linear, logarithmic, or hexadecimal) of the integer type node.
        /// Defines the numeric represenation of value and can be used as a <see cref="NumberRepresentation">hint</see> for widgets how to
        /// present the values. It has no influence on the values themselves or the representation in the GenICam backend.
        /// </summary>
        NumberRepresentation Representation
        {
            // This is only a display hint and does not change the stored value.
            get;
            set;
        }
    }
}
