namespace Ixvevio.GevServer
{
    /// <summary>
    /// Defines the node implementation for a enumeration type of node.
    /// Another node can be the source for a value, but has a entry inside the enumeration node.
    /// In a GUI you can see a enumeration multidimensional with numbers and its symbolic names only.
    /// The connection of the enumeration is then shown with numbers and the symbolic name.
    /// </summary>
    public interface IEnumEntryNode :
        INode
    {
        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the symbolic name value node to be written into the enumeration node.
        /// Defines the symbolic name that is to be written into the enumeration node.
        /// </summary>
        string Symbolic
        {
            // This is the symbolic name shown for the entry.
            get;
            set;
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the value of an enum to be written into the enumeration node.
        /// </summary>
        long Value
        {
            // This is the integer that selects this entry.
            get;
            set;
        }
    }
}
