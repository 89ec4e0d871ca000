namespace Ixvevio.GevServer
{
    /// <summary>
    /// Contains a string node.
    /// </summary>
    public interface IStringNode :
        IValueNode
    {
        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the string value from node.
        /// </summary>
        string Value
        {
            get;
            // For string registers, writes are limited to the register length.
            set;
        }
    }
}
