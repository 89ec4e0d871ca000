using System;
using System.Runtime.InteropServices;

namespace Ixvevio.GevServer
{
    /// <summary>
    /// Abstract base class for all nodes containing a value.
    /// </summary>
    public abstract class ValueNode : Node, IValueNode
    {
        /// <summary>
        /// Contains the event arguments of all events of type <see cref="EventArgs"/>.
        /// </summary>
        private static readonly EventArgs DEFAULTEVENTARGS = new EventArgs();


        /// <summary>
        /// Method used to register a callback function for an event in the event module.
        /// </summary>
        /// <param name="node">Handle of the disassociated feature node object.</param>
        /// <param name="eventID">ID of the event within the event module.</param>
        /// <param name="callback">Callback function pointer to register.</param>
        /// <param name="pPrivate">User-defined pointer passed back in callback.</param>
        /// <param name="callbackID">Unique ID that identifies the callback-event combination.</param>
        /// <returns>Integer information code indicating success or failure.</returns>
        [DllImport(Node.DLL, EntryPoint = "GSNRegisterEvent", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        private static extern int _GSNRegisterEvent(IntPtr node, EventID eventID, EventDelegate callback,
            IntPtr pPrivate, out IntPtr callbackID);


        /// <summary>
        /// Method used to unregister a callback function for an event in the event module.
        /// </summary>
        /// <param name="node">Handle of the disassociated feature node object.</param>
        /// <param name="eventID">ID of the event within the event module.</param>
        /// <param name="callbackID">Unique ID that identifies the callback-event combination.</param>
        /// <returns>Integer information code indicating success or failure.</returns>
        [DllImport(Node.DLL, EntryPoint = "GSNUnregisterEvent", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        private static extern int _GSNUnregisterEvent(IntPtr node, EventID eventID, IntPtr callbackID);


        /// <summary>
        /// Type of method that is used to represent event handlers.
        /// </summary>
        /// <param name="pPrivate">User-defined pointer that the caller passed during callback registration.</param>
        private delegate void EventDelegate(IntPtr pPrivate);


        /// <summary>
        /// Event identifier.
        /// </summary>
        private enum EventID
        {
            /// <summary>
            /// Implicitly 0 and 1, and these numbers are what the native library receives, so the
            /// order must stay.
            /// </summary>
            Read, Write,
        }


        /// <summary>
        /// Storage for the read event callback ID.
        /// </summary>
        private IntPtr _readCallbackID;


        /// <summary>
        /// Storage for the read event callback method delegate.
        /// </summary>
        private EventDelegate _read;


        /// <summary>
        /// Storage for the write event callback ID.
        /// </summary>
        private IntPtr _writeCallbackID;


        /// <summary>
        /// Storage for the write event callback method delegate.
        /// </summary>
        private EventDelegate _write;


        /// <summary>
        /// Registers both native callbacks while the node is constructed, so every ValueNode raises
        /// Read and Written from the start.
        /// </summary>
        protected ValueNode(IntPtr hNode)
            : base(hNode)
        {
            int rv;

            // The delegates are kept in fields because the native side holds function pointers to
            // them. Without a live reference the garbage collector could reclaim them while
            // callbacks are still possible.
            _read = p => OnRead(DEFAULTEVENTARGS);
            _write = p => OnWritten(DEFAULTEVENTARGS);

            // pPrivate is unused. Every event is raised with the single shared DEFAULTEVENTARGS
            // instance.
            rv = _GSNRegisterEvent(Handle, EventID.Read, _read, IntPtr.Zero, out _readCallbackID);
            if (rv < 0)
            {
                throw GevServerException.FromLastError(rv);
            }

            rv = _GSNRegisterEvent(Handle, EventID.Write, _write, IntPtr.Zero, out _writeCallbackID);
            if (rv < 0)
            {
                // Undoes the read registration before throwing, so no callback stays registered
                // for an object whose construction failed.
                _GSNUnregisterEvent(Handle, EventID.Read, _readCallbackID);
                throw GevServerException.FromLastError(rv);
            }
        }


        /// <summary>
        /// Sets the value of the node from its string representation.
        /// </summary>
        /// <param name="value">String representation of the value.</param>
        public abstract void FromString(string value);


        /// <summary>
        /// Allows implementation of the Dispose-Pattern.
        /// </summary>
        /// <param name="disposing">True if the methode is called through <see cref="Dispose()"/>. Otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Unregistration needs the live handle, so it must happen before base.Dispose zeroes
            // it. This also runs from the finalizer.
            if (!Disposed)
            {
                _GSNUnregisterEvent(Handle, EventID.Read, _readCallbackID);
                _GSNUnregisterEvent(Handle, EventID.Write, _writeCallbackID);
            }

            base.Dispose(disposing);
        }


        #region IValueNode implementation
        
        /// <summary>
        /// Gets or sets if this node can be streamed by the adapter.
        /// </summary>
        public bool Streamable
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                long streamable;
                int res = _GSNGetInfoAsInteger(Handle, NodeInfo.Streamable, out streamable);

                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }

                // Any nonzero native value reads as true; the setter only ever writes 1 or 0.
                return streamable != 0;
            }

            set
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException("Node");
                }

                int res = _GSNSetInfoAsInteger(Handle, NodeInfo.Streamable, value ? 1 : 0);

                if (res < 0)
                {
                    throw GevServerException.FromLastError(res);
                }
            }
        }


        /// <summary>
        /// Occurs when the feature node is read.
        /// </summary>
        public event EventHandler Read;


        /// <summary>
        /// Raises the <see cref="Read" /> event.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        protected virtual void OnRead(EventArgs e)
        {
            // Copied to a local so the null check and the call use the same delegate, even if a
            // handler is removed in between.
            var handler = Read;
            if (handler != null)
            {
                handler(this, e);
            }
        }


        /// <summary>
        /// Occurs when the feature node is written.
        /// </summary>
        public event EventHandler Written;


        /// <summary>
        /// Raises the <see cref="Written" /> event.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        protected virtual void OnWritten(EventArgs e)
        {
            var handler = Written;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion
    }
}
