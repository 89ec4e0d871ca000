namespace Ixvevio.GevServer
{
    /// <summary>
    /// Contains a list of selected nodes.
    /// </summary>
    public interface ISelectorNode :
        IValueNode
    {
        /// <summary>
        /// <b>read-only property.</b><br/>
        /// List of nodes in this selector.
        /// </summary>
        NodeCollection<INode> SelectedNodes
        {
            // These are the nodes whose values depend on this selector's value.
            get;
        }
    }
}
