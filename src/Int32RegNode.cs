/*
 * Wraps native integer register nodes whose register is 4 bytes long; the public constructors
 * chain to the native create call, defaulting the namespace to Custom and the address to -1.
 */
namespace Ixvevio.GevServer
{
    using System.Runtime.InteropServices;

    public class Int32RegNode : IntRegNode
    {
        [DllImport("CVGEVServer", EntryPoint = "CreateGSInt32Node", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        private static extern System.IntPtr _CreateGSInt32Node([MarshalAs(UnmanagedType.LPStr)] string nodeName, Namespace nameSpace, long address);

        internal Int32RegNode(System.IntPtr hNode)
            : base(hNode)
        {
            // Runs after the base constructor has accepted the IntReg type; a register of any
            // other length, say 8, is disposed and rejected.
            if (base.Length != 4)
            {
                Dispose();
                throw new System.InvalidCastException("Handle is not a Int32Reg node.");
            }
        }

        public Int32RegNode(string nodeName)
            : this(nodeName, Namespace.Custom)
        {
        }

        public Int32RegNode(string nodeName, Namespace nameSpace)
            : this(nodeName, nameSpace, -1)
        {
        }

        public Int32RegNode(string nodeName, Namespace nameSpace, long address)
            : this(_CreateGSInt32Node(nodeName, nameSpace, address))
        {
        }
    }
}
