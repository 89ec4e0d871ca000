/*
 * Wraps native integer register nodes whose register is 8 bytes long; the public constructors
 * chain to the native create call, defaulting the namespace to Custom and the address to -1.
 */
namespace Ixvevio.GevServer
{
    using System.Runtime.InteropServices;

    public class Int64RegNode : IntRegNode
    {
        [DllImport("CVGEVServer", EntryPoint = "CreateGSInt64Node", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        private static extern System.IntPtr _CreateGSInt64Node([MarshalAs(UnmanagedType.LPStr)] string nodeName, Namespace nameSpace, long address);

        internal Int64RegNode(System.IntPtr hNode)
            : base(hNode)
        {
            // Runs after the base constructor has accepted the IntReg type; a register of any
            // other length, say 4, is disposed and rejected.
            if (base.Length != 8)
            {
                Dispose();
                throw new System.InvalidCastException("Handle is not a Int64Reg node.");
            }
        }

        public Int64RegNode(string nodeName)
            : this(nodeName, Namespace.Custom)
        {
        }

        public Int64RegNode(string nodeName, Namespace nameSpace)
            : this(nodeName, nameSpace, -1)
        {
        }

        public Int64RegNode(string nodeName, Namespace nameSpace, long address)
            : this(_CreateGSInt64Node(nodeName, nameSpace, address))
        {
        }
    }
}
