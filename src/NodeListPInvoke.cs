/*
 * Declares the native CVGEVServer calls that read and change node lists, and wraps the
 * string-returning ones in a two-call pattern. Each entry point takes the owner handle and a
 * NodeList selector. Negative return values signal errors and are passed back unchanged for
 * callers to turn into exceptions. The raw GSNList and GSNListEx imports are private. Their
 * overload with IntPtr buffers asks for the needed sizes, and the StringBuilder overload fetches
 * the text.
 */
namespace Ixvevio.GevServer
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;
    internal static class NodeListPInvoke
    {
        [DllImport("CVGEVServer", EntryPoint = "GSNAddNode")]
        internal static extern int _GSNAddNode(IntPtr node, NodeList cmd, IntPtr toAdd);

        [DllImport("CVGEVServer", EntryPoint = "GSNRemoveNode")]
        internal static extern int _GSNRemoveNode(IntPtr node, NodeList cmd, IntPtr toRemove);

        /// <summary>
        /// childNode is passed by reference, so whatever value the caller puts in remains whenever
        /// the native side writes nothing.
        /// </summary>
        [DllImport("CVGEVServer", EntryPoint = "GSNGetNode", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        internal static extern int _GSNGetNode(IntPtr node, NodeList cmd, [MarshalAs(UnmanagedType.LPStr)] String childName, ref IntPtr childNode);

        [DllImport("CVGEVServer", EntryPoint = "GSNListCount")]
        internal static extern int _GSNListCount(IntPtr node, NodeList cmd, out IntPtr nodeCount);

        [DllImport("CVGEVServer", EntryPoint = "GSNList")]
        private static extern int _GSNList(IntPtr node, NodeList cmd, IntPtr index, IntPtr buffer, ref IntPtr size);

        [DllImport("CVGEVServer", EntryPoint = "GSNList", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        private static extern int _GSNList(IntPtr node, NodeList cmd, IntPtr index, [MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer, ref IntPtr size);

        [DllImport("CVGEVServer", EntryPoint = "GSNAddNodeEx", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        internal static extern int _GSNAddNodeEx(IntPtr node, NodeList cmd, [MarshalAs(UnmanagedType.LPStr)] string key, IntPtr toAdd);

        [DllImport("CVGEVServer", EntryPoint = "GSNRemoveNodeEx", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        internal static extern int _GSNRemoveNodeEx(IntPtr node, NodeList cmd, [MarshalAs(UnmanagedType.LPStr)] string key);

        [DllImport("CVGEVServer", EntryPoint = "GSNListEx")]
        private static extern int _GSNListEx(IntPtr node, NodeList cmd, IntPtr index, IntPtr nameBuffer, ref IntPtr nameSize, IntPtr keyBuffer, ref IntPtr keySize);

        [DllImport("CVGEVServer", EntryPoint = "GSNListEx", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        private static extern int _GSNListEx(IntPtr node, NodeList cmd, IntPtr index, [MarshalAs(UnmanagedType.LPStr)] StringBuilder nameBuffer, ref IntPtr nameSize, [MarshalAs(UnmanagedType.LPStr)] StringBuilder keyBuffer, ref IntPtr keySize);

        internal static int _GSNList(IntPtr node, NodeList cmd, IntPtr index, out string name)
        {
            IntPtr size = IntPtr.Zero;
            // The first call passes IntPtr.Zero as the buffer with a size of 0, so that size comes
            // back with the length to allocate.
            var ret = _GSNList(node, cmd, index, IntPtr.Zero, ref size);
            // An error or a reported size of 0 ends here with an empty name; in the second case
            // the return code can still be non-negative, so callers see success with an empty
            // name.
            if ((ret < 0) || (size.ToInt32() == 0))
            {
                name = string.Empty;
                return ret;
            }
            // The builder gets the reported size as its capacity, for example 12 for a size of 12,
            // and is passed back with that size in the second call.
            var buffer = new StringBuilder(size.ToInt32());
            ret = _GSNList(node, cmd, index, buffer, ref size);
            if (ret >= 0)
            {
                name = buffer.ToString();
            }
            else
            {
                name = string.Empty;
            }
            return ret;
        }

        internal static int _GSNListEx(IntPtr node, NodeList cmd, IntPtr index, out string name, out string key)
        {
            IntPtr size = IntPtr.Zero;
            IntPtr keySize = IntPtr.Zero;
            var ret = _GSNListEx(node, cmd, index, IntPtr.Zero, ref size, IntPtr.Zero, ref keySize);
            // If either the name size or the key size is 0, both outputs are empty, even when the
            // other string exists.
            if ((ret < 0) || (size.ToInt32() == 0) || (keySize.ToInt32() == 0))
            {
                name = string.Empty;
                key = string.Empty;
                return ret;
            }
            var buffer = new StringBuilder(size.ToInt32());
            var keyBuffer = new StringBuilder(keySize.ToInt32());
            ret = _GSNListEx(node, cmd, index, buffer, ref size, keyBuffer, ref keySize);
            if (ret >= 0)
            {
                name = buffer.ToString();
                key = keyBuffer.ToString();
            }
            else
            {
                name = string.Empty;
                key = string.Empty;
            }
            return ret;
        }
    }
}
