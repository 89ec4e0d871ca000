namespace Ixvevio.GevServer
{
    /// <summary>
    /// The different types of nodes can be grouped in sections. These sections can be thought of as folders in a graphical user interface.
    /// Category nodes are responsible for organizing the grouping of sections and paths to the organized nodes.
 	/// </summary>
    public interface ICategoryNode :
        INode
    {
        /// <summary>
        /// List of nodes in this category.
        /// </summary>
        NodeCollection<INode> Nodes
        {
            // Category members are held in a collection bound to this node.
            get;
        }
    }
}
