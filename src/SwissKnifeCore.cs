/*
 * Holds the state shared by SwissKnife node wrappers: a weak reference to the owning node, a
 * NodeDictionary of variables over its Child list, and the Formula string read from and written to
 * the native node.
 */
namespace Ixvevio.GevServer
{
    using System;
    internal class SwissKnifeCore<_NODE> where _NODE : IValueNode
    {
        private WeakReference _node;
        protected INode Node
        {
            get
            {
                // An owner that has been collected is reported as ObjectDisposedException instead
                // of as a null node.
                if (!_node.IsAlive)
                {
                    throw new ObjectDisposedException(_node.ToString());
                }
                return (INode)_node.Target;
            }
            private set
            {
                _node = new WeakReference(value);
            }
        }

        protected IntPtr Handle
        {
            get
            {
                return Node.Handle;
            }
        }

        private NodeDictionary<_NODE> _variables;

        internal SwissKnifeCore(INode node)
        {
            Node = node;
            // The dictionary is bound to the same node as the core and works on that node's Child
            // list.
            Variables = new NodeDictionary<_NODE>(node, NodeList.Child);
        }

        public NodeDictionary<_NODE> Variables
        {
            get
            {
                return _variables;
            }
            private set
            {
                _variables = value;
            }
        }

        public string Formula
        {
            get
            {
                string val;
                var ret = Ixvevio.GevServer.Node._GSNGetInfoAsString(Handle, Ixvevio.GevServer.Node.NodeInfo.Formula, out val);
                if (ret < 0)
                {
                    throw GevServerException.FromLastError(ret);
                }
                return val;
            }
            set
            {
                // A negative native return becomes a GevServerException; the managed side does no
                // check of its own on the formula text.
                var ret = Ixvevio.GevServer.Node._GSNSetInfoAsString(Handle, Ixvevio.GevServer.Node.NodeInfo.Formula, value);
                if (ret < 0)
                {
                    throw GevServerException.FromLastError(ret);
                }
            }
        }
    }
}
