using System;
namespace Ixvevio.GevServer
{
    /// <summary>
    /// <see cref="INode"/> Value property object.
    /// </summary>
    public interface IValueNode :
        INode
    {
        /// <summary>
        /// Converts the <see cref="IValueNode"/> from a string.
        /// </summary>
        /// <param name="value">The string representation of <see cref="IValueNode"/>.</param>
        void FromString(string value);

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the node's storable ability and to determine whether the value of the register type node is streamable.
        /// </summary>
        bool Streamable
        {
            // This determines whether the value is streamable.
            get;
            set;
        }

        /// <summary>
        /// Occurs in client mode after driver was written the value to the device.
        /// </summary>
        event EventHandler Read;

        /// <summary>
        /// Occurs in client mode before driver provides the value to be written to the device.
        /// </summary>
        event EventHandler Written;
    }
}
