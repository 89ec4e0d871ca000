namespace Ixvevio.GevServer
{
    /// <summary>
    /// Defines the node implementation for a enumeration type of node. Another node can be the source for a value, but has a entry inside the enumeration node. In a GUI you can see a enumeration
    /// multidimensional with numbers and its symbolic names only. The connection of the enumeration is then shown with numbers and the symbolic name.
    /// </summary>
    public interface IEnumerationNode :
        ISelectorNode
    {
        /// <summary>
        /// Enumeration Nodes stored in GenICam Node map.
        /// </summary>
        NodeCollection<IEnumEntryNode> Entries
        {
            // Entries are held as enumeration entry nodes.
            get;
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the enumeration by value.
        /// </summary>
        EnumValue Value
        {
            get;
            set;
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets value from an integer node e.g. to set the enumeration <see cref="Value"/>.
        /// </summary>
        Choice<IInteger, long> ValueConfig
        {
            // This is the integer source behind the enumeration value.
            get;
            set;
        }
    }
}
