namespace Ixvevio.GevServer
{
    /// <summary>
    /// Defines the base contact for the swissknife type node.<br/>
    /// It is used to describe the expression, which results in a value. for example, a calculated image width based on a model.
    /// </summary>
    public interface ISwissKnifeNode<_NODE> :
        IValueNode
            where _NODE : IValueNode
    {
        /// <summary>
        /// List of variables used by this swissknife node.
        /// </summary>
        NodeDictionary<_NODE> Variables
        {
            // These are the variables keyed by the names used in Formula.
            get;
        }

        /// <summary>
        /// <b>read-write property</b><br/>
        /// Gets or sets the mathematical formula of the node.
        /// </summary>
        string Formula
        {
            get;
            // This is the expression evaluated over Variables.
            set;
        }
    }
}
