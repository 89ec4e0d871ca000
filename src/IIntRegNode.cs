namespace Ixvevio.GevServer
{
    /// <summary>
    /// Represents a generic node to support integer variables located in a register on the device side.
    /// </summary>
    public interface IIntRegNode :
        IInteger,
        IRegisterNode,
        ISelectorNode
    {
        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets whether the integer variable is signed or not.
        /// </summary>
        bool Signed
        {
            // This determines whether the register bits are read as a signed integer.
            get;
            set;
        }
    }
}
