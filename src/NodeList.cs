namespace Ixvevio.GevServer
{
    /// <summary>
    /// Contains the kinds of node lists a node can hold (internal used).
    /// </summary>
    internal enum NodeList :
        int
    {
        /// <summary>
        /// The child nodes of a node.
        /// </summary>
        Child = 0,

        /// <summary>
        /// The nodes selected by a selector node.
        /// </summary>
        Selected = 1,

        /// <summary>
        /// The nodes invalidating a register node.
        /// </summary>
        Invalidator = 2,

        /// <summary>
        /// The nodes defining the address of a register node.
        /// </summary>
        Addresses = 3,
    }
}
