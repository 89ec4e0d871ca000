namespace Ixvevio.GevServer
{

    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Represents errors that occur during unmanaged iCVGEVServer operations.
    /// </summary>
    public class GevServerException : ExternalException
    {
        /// <summary>
        /// Initializes a new instance of the GevServerException class.
        /// </summary>
        public GevServerException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the GevServerException class with a specified error message.
        /// </summary>
        public GevServerException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the GevServerException class with a specified error message and a specified error code.
        /// </summary>
        public GevServerException(string message, int errorCode)
            : base(message, errorCode)
        {
        }

        internal static GevServerException FromLastError()
        {
            return FromLastError(0);
        }

        /// <summary>
        /// The code passed in is only attached to the exception; the message always comes from the
        /// library's last-error state.
        /// </summary>
        internal static GevServerException FromLastError(int code)
        {
            IntPtr length = IntPtr.Zero;
            // The first call passes a null buffer so the library reports the required length in
            // characters.
            GevServer._GSGetLastErrorString(IntPtr.Zero, ref length);
            // A length of 0 or 1 leaves no room for text, so an exception without a message is
            // returned.
            if (length.ToInt32() <= 1)
                return new GevServerException();

            StringBuilder message = new StringBuilder(length.ToInt32());
            // The second call fills a buffer of exactly the reported size.
            GevServer._GSGetLastErrorString(message, ref length);

            return new GevServerException(message.ToString(), code);
        }
    }
}
