// Stand-in for the managed image library Ixvevio.Image, which can't be had here: only the members
// that Ixvevio.GevServer calls (OBJ, IMG and IMG.Create), over the native CreateImage in CVCImg.
using System;
using System.Runtime.InteropServices;

namespace Ixvevio.Image
{
    /// <summary>
    /// A native image library object, known by its handle.
    /// </summary>
    public class OBJ
    {
        private readonly IntPtr _handle;

        /// <summary>
        /// Wraps the given native handle.
        /// </summary>
        protected OBJ(IntPtr handle)
        {
            _handle = handle;
        }

        /// <summary>
        /// Gets the native handle.
        /// </summary>
        public IntPtr ToIntPtr()
        {
            return _handle;
        }

        /// <summary>
        /// Gets the native handle of the object.
        /// </summary>
        public static explicit operator IntPtr(OBJ obj)
        {
            return obj.ToIntPtr();
        }
    }

    /// <summary>
    /// An image object. It never releases its handle.
    /// </summary>
    public class IMG : OBJ
    {
        [DllImport("CVCImg", EntryPoint = "CreateImage")]
        private static extern IntPtr _CreateImage(int width, int height, byte[] pixels);

        private IMG(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Wraps a native image handle; a zero handle gives null.
        /// </summary>
        public static explicit operator IMG(IntPtr handle)
        {
            return handle == IntPtr.Zero ? null : new IMG(handle);
        }

        /// <summary>
        /// Creates an 8-bit mono image of width × height pixels, copied row after row from pixels.
        /// </summary>
        public static IMG Create(int width, int height, byte[] pixels)
        {
            if (pixels == null) throw new ArgumentNullException("pixels");
            if (width <= 0 || height <= 0 || pixels.Length < width * height) throw new ArgumentException("pixels must hold width * height bytes");
            IntPtr handle = _CreateImage(width, height, pixels);
            if (handle == IntPtr.Zero) throw new OutOfMemoryException("CreateImage failed");
            return new IMG(handle);
        }
    }
}
