using System;
using System.Net;
using System.Net.NetworkInformation;

using System.Runtime.InteropServices;
using Ixvevio.Image;
using System.Text;

namespace Ixvevio.GevServer
{
    /// <summary>
    /// This GevServer class allows to set up a GenICam/GigE Vision Server native in .NET.
    /// </summary>
    public class GevServer: System.IDisposable
    {
        /// <summary>
        /// The default port for the GVCP protocol
        /// </summary>
        public const int GVCPPORT = 3956;

        /// <summary>
        /// Every native import except ReleaseObject resolves against this library name, so the
        /// loader has to find it at run time.
        /// </summary>
        internal const string DLL = "CVGEVServer";

        /// <summary>
        /// The (encapsulated) handle of the GEV Server object
        /// </summary>
        private IntPtr _hServer;

        /// <summary>
        /// These delegates are kept in fields because the native side holds only a function pointer
        /// to them. A delegate held nowhere else could be collected while the server can still call
        /// it.
        /// </summary>
        private EventDelegate _acqStart;
        private EventDelegate _acqStop;
        private EventDelegate _connected;
        private EventDelegate _disconnected;
        private EventDelegate _newImage;

        private bool _acqEnabled;
        private ServerNodeDictionary _nodes;

        /// <summary>
        /// One shared instance is passed to every event, so a callback allocates nothing.
        /// </summary>
        private static readonly EventArgs DEFAULTEVENTARGS = new EventArgs();

        /// <summary>
        /// Releases the given CVC object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [DllImport("CVCImg", EntryPoint = "ReleaseObject")]
        internal extern static int _ReleaseObject(ref IntPtr obj);

        /// <summary>
        /// This overload passes a null buffer to ask only for the required size. The StringBuilder
        /// overload below then fetches the text.
        /// </summary>
        [DllImport(DLL, EntryPoint = "GSGetLastErrorString")]
        internal extern static int _GSGetLastErrorString(IntPtr buffer, ref IntPtr size);

        [DllImport(DLL, EntryPoint = "GSGetLastErrorString", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        internal extern static int _GSGetLastErrorString([MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer, [In, Out] ref IntPtr size);

        [DllImport(DLL, EntryPoint = "CreateInterfaceList")]
        extern static private IntPtr _CreateInterfaceList();

        /// <summary>
        /// The count comes back pointer-sized and is narrowed with ToInt32 by the caller.
        /// </summary>
        [DllImport(DLL, EntryPoint = "ILCount")]
        extern static private IntPtr _ILCount(IntPtr list);

        [DllImport(DLL, EntryPoint = "ILIPv4Address")]
        extern static private int _ILIPv4Address(IntPtr list, IntPtr index, out int ipV4);

        [DllImport(DLL, EntryPoint = "ILIPv4SubnetMask")]
        extern static private int _ILIPv4SubnetMask(IntPtr list, IntPtr index, out int subnetMask);

        /// <summary>
        /// The native call fills the caller's 6-byte array in place.
        /// </summary>
        [DllImport(DLL, EntryPoint = "ILMACAddress")]
        extern static private int _ILMACAddress(IntPtr list, IntPtr index, [MarshalAs(UnmanagedType.LPArray, SizeConst = 6), Out] byte[] macAddress);

        [DllImport(DLL, EntryPoint = "CreateGevServer")]
        extern static private IntPtr _CreateGevServer();

        [DllImport(DLL, EntryPoint = "CreateGevServerEx")]
        extern static private IntPtr _CreateGevServer(GevServer.Type driverType);

        /// <summary>
        /// A bool return marshals by default as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport(DLL, EntryPoint = "GSDriverTypePresent", PreserveSig=true)]
        extern static private bool _GSDriverTypePresent(GevServer.Type driverType);

        [DllImport(DLL, EntryPoint = "GSDriverType", PreserveSig = true)]
        extern static private int _GSDriverType(IntPtr server, out GevServer.Type driverType);

        [DllImport(DLL, EntryPoint = "GSStartIPv4")]
        extern static private int _GSStartIPv4(IntPtr server, int ipV4);

        [DllImport(DLL, EntryPoint = "GSStartIPv4Ex")]
        extern static private int _GSStartIPv4(IntPtr server, int ipV4, ushort port);

        [DllImport(DLL, EntryPoint = "GSStop")]
        extern static private int _GSStop(IntPtr server);

        [DllImport(DLL, EntryPoint = "GSSetImage")]
        extern static private int _GSSetImage(IntPtr server, IntPtr hImage);

        [DllImport(DLL, EntryPoint = "GSGetImage")]
        extern static private int _GSGetImage(IntPtr server, out IntPtr hImage);

        [DllImport(DLL, EntryPoint = "GSSetAcquisitionMode")]
        extern static private int _GSSetAcquisitionMode(IntPtr server, AcquisitionMode mode);

        [DllImport(DLL, EntryPoint = "GSGetAcquisitionMode")]
        extern static private int _GSGetAcquisitionMode(IntPtr server, out AcquisitionMode mode);

        [DllImport(DLL, EntryPoint = "GSGetInfoAsInteger")]
        extern static private int _GSGetInfoAsInteger(IntPtr server, GevServer.Info cmd, out Int64 info);

        [DllImport(DLL, EntryPoint = "GSSetInfoAsInteger")]
        extern static private int _GSSetInfoAsInteger(IntPtr server, GevServer.Info cmd, Int64 info);

        /// <summary>
        /// Size query overload: passing IntPtr.Zero as the buffer reports the needed length through
        /// size.
        /// </summary>
        [DllImport(DLL, EntryPoint = "GSGetInfoAsString")]
        extern static private int _GSGetInfoAsString(IntPtr server, GevServer.Info cmd, IntPtr buffer, ref IntPtr size);

        [DllImport(DLL, EntryPoint = "GSGetInfoAsString", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        extern static private int _GSGetInfoAsString(IntPtr server, GevServer.Info cmd, [MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer, ref IntPtr size);

        [DllImport(DLL, EntryPoint = "GSSetInfoAsString", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        extern static private int _GSSetInfoAsString(IntPtr server, GevServer.Info cmd, [MarshalAs(UnmanagedType.LPStr)] string info);

        [DllImport(DLL, EntryPoint = "GSGetLocalIPv4")]
        extern static private int _GSGetLocalIPv4(IntPtr server, out int ipV4, out ushort port);

        [DllImport(DLL, EntryPoint = "GSGetRemoteIPv4")]
        extern static private int _GSGetRemoteIPv4(IntPtr server, out int ipV4, out ushort port);

        [DllImport(DLL, EntryPoint = "GSSendCurrentImage")]
        extern static private int _GSSendCurrentImage(IntPtr server);

        [DllImport(DLL, EntryPoint = "GSSendImage")]
        extern static private int _GSSendImage(IntPtr server, IntPtr hImage);

        /// <summary>
        /// The internal/native event IDs
        /// </summary>
        private enum EventID
        {
            /// <summary>
            /// These values are the IDs handed to GSRegisterEvent and must keep these numbers.
            /// </summary>
            Connected = 0,
            Disconnected = 1,
            AcquisitionStart = 2,
            AcquisitionStop = 3,
            ImageSnapped = 4,
        }

        [DllImport(DLL, EntryPoint = "GSRegisterEvent")]
        extern static private int _GSRegisterEvent(IntPtr server, EventID id, EventDelegate callback, IntPtr pPrivate, out IntPtr callbackID);

        [DllImport(DLL, EntryPoint = "GSUnregisterEvent")]
        extern static private int _GSUnregisterEvent(IntPtr server, EventID id, IntPtr callbackID);

        /// <summary>
        /// The encapsulated handle of this GevServer instance
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                return _hServer;
            }
            private set
            {
                _hServer = value;
            }
        }

        /// <summary>
        /// The delegate for all native event indications ( private )
        /// </summary>
        /// <param name="pPrivate">User data pointer ( not used in this implementation )</param>
        private delegate void EventDelegate(IntPtr pPrivate);

        /// <summary>
        /// Some additional constants/defines for properties ( private to keep them local )
        /// </summary>
        private enum Info
        {
            /// <summary>
            /// These numbers are the command IDs passed to the info getters and setters and must
            /// keep these values.
            /// </summary>
            XMLVersionMajor = 0,
            XMLVersionMinor = 1,
            XMLVersionSubMinor = 2,
            ServerUserVersion = 3,
        }

        /// <summary>
        /// The driver type a server instance is bound to.
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// Passed unchanged to the native driver calls, so the numbers must stay as they are.
            /// </summary>
            Socket = 0,
            Filter = 1,
        }

        /// <summary>
        /// Two-call read: the first call gets the length, the second fills a buffer of that
        /// capacity. Negative results throw here, so this helper only returns non-negative codes.
        /// </summary>
        private static int _GSGetInfoAsString(IntPtr server, Info cmd, out string info)
        {
            IntPtr Size = IntPtr.Zero;

            // This is a bit awkward but thats the way make do it...
            int result = _GSGetInfoAsString(server, cmd, IntPtr.Zero, ref Size);
            if (result < 0) throw GevServerException.FromLastError(result);
            // A reported length of zero means there is no text, so the second call is skipped and
            // an empty string is returned.
            if (Size.ToInt32() == 0)
            {
                info = String.Empty;
                return result;
            }
            StringBuilder buffer = new StringBuilder(Size.ToInt32());
            result = _GSGetInfoAsString(server, cmd, buffer, ref Size);
            if (result < 0) throw GevServerException.FromLastError(result);
            info = buffer.ToString();
            return result;
        }

        /// <summary>
        /// Gets the list of all available network interfaces on the local machine.
        /// </summary>
        /// <returns>List of all suitable network interfaces which are <i>available</i> at the point in time this function is called. Do not hold this list over any reactivation of the applications network path!</returns>
        public static LogicalInterface[] GetInterfaceList()
        {
            // No native result exists when creation fails, so a fixed code is passed to build the
            // exception.
            IntPtr list = _CreateInterfaceList();
            if (list == IntPtr.Zero) throw GevServerException.FromLastError(unchecked((int)0x80000005));

            // The finally block releases the native list on every path, including a throw partway
            // through the loop.
            try
            {
                int count = _ILCount(list).ToInt32();
                // Zero or a negative count yields an empty array, not an exception.
                if (count <= 0) return new LogicalInterface[0];

                LogicalInterface[] result = new LogicalInterface[count];

                for (int i = 0; i < count; i++)
                {
                    // Convert native integer into .NET IntPtr to get the upper 32bit mangled out...
                    IntPtr indexPtr = new IntPtr(i);

                    int ipm;
                    int ret = _ILIPv4Address(list, indexPtr, out ipm);
                    if (ret < 0) throw GevServerException.FromLastError(ret);

                    int snm;
                    ret = _ILIPv4SubnetMask(list, indexPtr, out snm);
                    if (ret < 0) throw GevServerException.FromLastError(ret);

                    byte[] mac = new byte[6];
                    ret = _ILMACAddress(list, indexPtr, mac);
                    if (ret < 0) throw GevServerException.FromLastError(ret);

                    // Casting through uint keeps an address with the top bit set from
                    // sign-extending into a negative long, which IPAddress rejects. For example,
                    // 0xC0A80001 is negative as an int but 3232235521 as a uint.
                    IPAddress ip = new IPAddress((long)((uint)IPAddress.NetworkToHostOrder(ipm)));
                    IPAddress sm = new IPAddress((long)((uint)IPAddress.NetworkToHostOrder(snm)));
                    PhysicalAddress pa = new PhysicalAddress(mac);

                    result[i] = new LogicalInterface(ip, sm, pa);
                }
                return result;
            }
            finally
            {
                if (list != IntPtr.Zero) _ReleaseObject(ref list);
            }
        }

        /// <summary>
        /// Creation order matters. A zero handle throws before any event is registered, and the
        /// nodes are built only after the callbacks are in place.
        /// </summary>
        public GevServer()
        {
            Handle = _CreateGevServer();
            if (Handle == IntPtr.Zero) throw GevServerException.FromLastError(unchecked((int)0x80000005));
            RegisterNativeEvents();
            Nodes = new ServerNodeDictionary(this);
            // Every node gets a back reference to this server.
            foreach (Node node in Nodes.Values) node.Server = this;
        }

        public GevServer(GevServer.Type type)
        {
            Handle = _CreateGevServer(type);
            if (Handle == IntPtr.Zero) throw GevServerException.FromLastError(unchecked((int)0x80000005));
            RegisterNativeEvents();
            Nodes = new ServerNodeDictionary(this);
            foreach (Node node in Nodes.Values) node.Server = this;
        }

        /// <summary>
        /// Each native callback ignores its user pointer and forwards to the matching virtual On*
        /// method. Subclasses can therefore hook events without touching native code.
        /// </summary>
        private void RegisterNativeEvents()
        {
            _acqStart = (_) => OnAcquisitionStart(DEFAULTEVENTARGS);
            _acqStop = (_) => OnAcquisitionStop(DEFAULTEVENTARGS);
            _connected = (_) => OnRemoteEndpointConnected(DEFAULTEVENTARGS);
            _disconnected = (_) => OnRemoteEndpointDisconnected(DEFAULTEVENTARGS);
            _newImage = (_) => OnNewImage(DEFAULTEVENTARGS);

            IntPtr cbID;
            int ret = _GSRegisterEvent(Handle, EventID.AcquisitionStart, _acqStart, IntPtr.Zero, out cbID);
            if (ret < 0) throw GevServerException.FromLastError(ret);
            ret = _GSRegisterEvent(Handle, EventID.AcquisitionStop, _acqStop, IntPtr.Zero, out cbID);
            if (ret < 0) throw GevServerException.FromLastError(ret);
            ret = _GSRegisterEvent(Handle, EventID.Connected, _connected, IntPtr.Zero, out cbID);
            if (ret < 0) throw GevServerException.FromLastError(ret);
            ret = _GSRegisterEvent(Handle, EventID.Disconnected, _disconnected, IntPtr.Zero, out cbID);
            if (ret < 0) throw GevServerException.FromLastError(ret);
            ret = _GSRegisterEvent(Handle, EventID.ImageSnapped, _newImage, IntPtr.Zero, out cbID);
            if (ret < 0) throw GevServerException.FromLastError(ret);
        }

        #region Dispose handling

        /// <summary>
        /// The finalizer passes false so it releases only the native handle and leaves Nodes alone.
        /// Managed objects may already have been finalized at that point.
        /// </summary>
        ~GevServer()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Indicating the disposed state of this object.
        /// </summary>
        public bool Disposed
        {
            get
            {
                // The disposed state is read from the handle, so anything that keeps the handle
                // non-zero counts as alive.
                return Handle == IntPtr.Zero;
            }
        }

        /// <summary>
        /// Disposes this object and releases all associated resources.
        /// </summary>
        /// <param name="disposing">Disposing flag from the interface.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Nodes are disposed before the server handle is released, so they can still reach the
            // server while they clean up. This happens only on an explicit Dispose.
            if(disposing && !Disposed)
            {
                // Release all things will disposable
                Nodes.Dispose();
            }
            // Guards against releasing the handle twice.
            if (Disposed) return;
            _ReleaseObject(ref _hServer);
        }

        #endregion

        public static bool IsDriverTypePresent(GevServer.Type type)
        {
            return _GSDriverTypePresent(type);
        }

        /// <summary>
        /// Driver type affinity.
        /// </summary>
        public GevServer.Type DriverType
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException("GevServer");
                GevServer.Type type;
                int ret = _GSDriverType(Handle, out type);
                if (ret < 0) throw GevServerException.FromLastError(ret);
                return type;
            }
        }

        /// <summary>
        /// Returns the local endpoint of this server instance or NULL if the server is not online.
        /// </summary>
        public IPEndPoint LocalEndpoint
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException("GevServer");
                int ipv4;
                ushort port;
                int ret = _GSGetLocalIPv4(Handle, out ipv4, out port);
                if (ret < 0) throw GevServerException.FromLastError(ret);
                // A zero address or zero port is treated as "not listening" and reported as null.
                if (ipv4 == 0 || port == 0) return null;
                return new IPEndPoint(new IPAddress((long)((uint)IPAddress.NetworkToHostOrder(ipv4))), port);
            }
        }

        /// <summary>
        /// Returns the remote endpoint of this server instance or NULL if the server is not online or no remote endpoint has been set up (connected) to this server instance.
        /// </summary>
        public IPEndPoint RemoteEndpoint
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException("GevServer");
                int ipv4;
                ushort port;
                int ret = _GSGetRemoteIPv4(Handle, out ipv4, out port);
                if (ret < 0) throw GevServerException.FromLastError(ret);
                if (ipv4 == 0 || port == 0) return null;
                return new IPEndPoint(new IPAddress((long)((uint)IPAddress.NetworkToHostOrder(ipv4))), port);
            }
        }

        /// <summary>
        /// Gets/Sets the associated image object.
        /// </summary>
        public Image.IMG Image
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException("GevServer");
                IntPtr hImage;
                int ret = _GSGetImage(Handle, out hImage);
                if (ret < 0) throw GevServerException.FromLastError(ret);
                // The native image handle is converted back through the image library's explicit
                // cast.
                return (Image.IMG)hImage;
            }
            set
            {
                if (Disposed) throw new ObjectDisposedException("GevServer");
                // A non-null local endpoint means the server is running. The image can only be
                // swapped while it is stopped.
                if (LocalEndpoint != null) throw new InvalidOperationException("GEV Server must not be running to change the image object");
                int ret = _GSSetImage(Handle, ((Image.OBJ)value).ToIntPtr());
                if (ret < 0) throw GevServerException.FromLastError(ret);
            }
        }

        /// <summary>
        /// Gets the client acquisition enabled state ( only relevant in Sequential and Manual mode )
        /// </summary>
        public bool AcquisitionEnabled
        {
            // This flag changes only through OnAcquisitionStart and OnAcquisitionStop, which the
            // native callbacks drive.
            get
            {
                if (Disposed) throw new ObjectDisposedException("GevServer");
                return _acqEnabled;
            }
            protected set
            {
                _acqEnabled = value;
            }
        }

        /// <summary>
        /// Gets/sets the image acquisition mode. Relevant only before Start() call.
        /// </summary>
        public AcquisitionMode AcquisitionMode
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException("GevServer");
                AcquisitionMode mode;
                int ret = _GSGetAcquisitionMode(Handle, out mode);
                if (ret < 0) throw GevServerException.FromLastError(ret);
                return mode;
            }
            set
            {
                if (Disposed) throw new ObjectDisposedException("GevServer");
                // The mode can only be changed while the server is stopped.
                if (LocalEndpoint != null) throw new InvalidOperationException("GEV Server must not be running to change acquisition mode");
                int ret = _GSSetAcquisitionMode(Handle, value);
                if (ret < 0) throw GevServerException.FromLastError(ret);
            }
        }

        /// <summary>
        /// Starts the GEV server instance using the default listen port.
        /// </summary>
        /// <param name="address">The local endpoint (network interface) to listen at.</param>
        public void Start(IPAddress address)
        {
            if (Disposed) throw new ObjectDisposedException("GevServer");
            if (LocalEndpoint != null) throw new InvalidOperationException("GEV Server must not be running to be started");
            if (address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork) throw new ArgumentException("IP address must be an IPv4 address", "address");
            int ret = _GSStartIPv4(Handle, IPAddress.HostToNetworkOrder((int)address.Address));
            if (ret < 0) throw GevServerException.FromLastError(ret);
        }

        /// <summary>
        /// Starts the GEV server instance using a specific local endpoint.
        /// </summary>
        /// <param name="localEndpoint">The local endpoint (network interface and port) to listen at.</param>
        public void Start(IPEndPoint localEndpoint)
        {
            if (Disposed) throw new ObjectDisposedException("GevServer");
            if (LocalEndpoint != null) throw new InvalidOperationException("GEV Server must not be running to be started");
            if (localEndpoint.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork) throw new ArgumentException("IP address must be an IPv4 address", "localEndpoint");
            // IPEndPoint limits Port to 0..65535, so the ushort cast loses nothing. Port 0 stands
            // for the default port, which is what the native side is given then.
            int ret = _GSStartIPv4(Handle, IPAddress.HostToNetworkOrder((int)localEndpoint.Address.Address), (ushort)(localEndpoint.Port == 0 ? GVCPPORT : localEndpoint.Port));
            if (ret < 0) throw GevServerException.FromLastError(ret);
        }

        /// <summary>
        /// Stops the GEV server instance.
        /// </summary>
        public void Stop()
        {
            if (Disposed) throw new ObjectDisposedException("GevServer");
            // Stopping a server that is not listening does nothing.
            if (LocalEndpoint == null) return;
            int ret = _GSStop(Handle);
            if (ret < 0) throw GevServerException.FromLastError(ret);
        }

        // Acquisition

        /// <summary>
        /// Sends the associated/current image to the associated client.
        /// </summary>
        public void SendImage()
        {
            if (Disposed) throw new ObjectDisposedException("GevServer");
            // Sending needs both Manual mode and a client that has started acquisition. Otherwise
            // this throws before the native call.
            if (AcquisitionMode != AcquisitionMode.Manual) throw new InvalidOperationException("SendImage can only be called when AcquisitionMode.Manual is used");
            if (!AcquisitionEnabled) throw new InvalidOperationException("SendImage can only be called when the remote endpoint started the acquisition");
            int ret = _GSSendCurrentImage(Handle);
            if (ret < 0) throw GevServerException.FromLastError(ret);
        }

        /// <summary>
        /// Sends the given image to the associated client.
        /// </summary>
        public void SendImage(Image.IMG image)
        {
            if (Disposed) throw new ObjectDisposedException("GevServer");
            // Same preconditions as the parameterless overload.
            if (AcquisitionMode != AcquisitionMode.Manual) throw new InvalidOperationException("SendImage can only be called when AcquisitionMode.Manual is used");
            if (!AcquisitionEnabled) throw new InvalidOperationException("SendImage can only be called when the remote endpoint started the acquisition");
            int ret = _GSSendImage(Handle, (IntPtr)(Image.OBJ)image);
            if (ret < 0) throw GevServerException.FromLastError(ret);
        }

        // Meta Data

        /// <summary>
        /// Gets/sets the XML file version number of the XML File of this server instance.
        /// </summary>
        public GenICamVersion XMLVersion
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException("GevServer");
                Int64 t;
                int ret = _GSGetInfoAsInteger(Handle, Info.XMLVersionMajor, out t);
                if (ret < 0) throw GevServerException.FromLastError(ret);
                Int64 m;
                ret = _GSGetInfoAsInteger(Handle, Info.XMLVersionMinor, out m);
                if (ret < 0) throw GevServerException.FromLastError(ret);
                Int64 s;
                ret = _GSGetInfoAsInteger(Handle, Info.XMLVersionSubMinor, out s);
                if (ret < 0) throw GevServerException.FromLastError(ret);
                // Each part is narrowed to short, so values outside the short range wrap.
                return new GenICamVersion((short)t, (short)m, (short)s);
            }
            set
            {
                if (Disposed) throw new ObjectDisposedException("GevServer");
                // The three parts are written one by one. If a later call fails, the earlier parts
                // stay changed.
                int ret = _GSSetInfoAsInteger(Handle, Info.XMLVersionMajor, value.Major);
                if (ret < 0) throw GevServerException.FromLastError(ret);
                ret = _GSSetInfoAsInteger(Handle, Info.XMLVersionMinor, value.Minor);
                if (ret < 0) throw GevServerException.FromLastError(ret);
                ret = _GSSetInfoAsInteger(Handle, Info.XMLVersionSubMinor, value.SubMinor);
                if (ret < 0) throw GevServerException.FromLastError(ret);
            }
        }

        /// <summary>
        /// Gets/sets the user version string of the GEV server.
        /// </summary>
        public string UserVersion
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException("GevServer");
                string str;
                int ret = _GSGetInfoAsString(Handle, Info.ServerUserVersion, out str);
                if (ret < 0) throw GevServerException.FromLastError(ret);
                return str;
            }
            set
            {
                if (Disposed) throw new ObjectDisposedException("GevServer");
                // The string is marshalled as ANSI with ThrowOnUnmappableChar, so characters
                // outside the ANSI code page throw instead of being replaced.
                int ret = _GSSetInfoAsString(Handle, Info.ServerUserVersion, value);
                if (ret < 0) throw GevServerException.FromLastError(ret);
            }
        }

        /// <summary>
        /// Gets a collection holding all server side nodes of this instance.
        /// </summary>
        public ServerNodeDictionary Nodes
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException("GevServer");
                return _nodes;
            }
            private set
            {
                // This setter is only reached from the constructors, after the handle has been
                // checked as non-zero.
                if (Disposed) throw new ObjectDisposedException("GevServer");
                _nodes = value;
            }
        }

        // Events

        /// <summary>
        /// Event when the image acquisition is enabled
        /// </summary>
        public event EventHandler AcquisitionStart;
        /// <summary>
        /// Method to fire the AcquisitionStart event ( user code editable )
        /// </summary>
        /// <param name="e">Event argument</param>
        protected virtual void OnAcquisitionStart(EventArgs e)
        {
            // The flag is set before the handlers run, so handlers already see acquisition as
            // enabled.
            AcquisitionEnabled = true;
            if (AcquisitionStart != null) AcquisitionStart(this, e);
        }

        /// <summary>
        /// Event when the image acquisition is disabled
        /// </summary>
        public event EventHandler AcquisitionStop;
        /// <summary>
        /// Method to fire the AcquisitionStop event ( user code editable )
        /// </summary>
        /// <param name="e">Event argument</param>
        protected virtual void OnAcquisitionStop(EventArgs e)
        {
            // The flag is cleared before the handlers run, so a handler that calls SendImage gets
            // an exception.
            AcquisitionEnabled = false;
            if (AcquisitionStop != null) AcquisitionStop(this, e);
        }

        /// <summary>
        /// Event when the client connects which initiates an image stream
        /// </summary>
        public event EventHandler RemoteEndpointConnected;
        /// <summary>
        /// Method to fire the remote endpoint connected event ( user code editable )
        /// </summary>
        /// <param name="e">Event argument</param>
        protected virtual void OnRemoteEndpointConnected(EventArgs e)
        {
            if (RemoteEndpointConnected != null) RemoteEndpointConnected(this, e);
        }

        /// <summary>
        /// Event when the client initiates disconnection
        /// </summary>
        public event EventHandler RemoteEndpointDisconnected;
        /// <summary>
        /// Method to fire the remote endpoint disconnected event ( user code editable )
        /// </summary>
        /// <param name="e">Event argument</param>
        protected virtual void OnRemoteEndpointDisconnected(EventArgs e)
        {
            if (RemoteEndpointDisconnected != null) RemoteEndpointDisconnected(this, e);
        }

        /// <summary>
        /// Event when a new image has been snapped by the user application.
        /// In sequential and manual image acquisition mode this event is fired when the client requests a new image.
        /// In continuous mode this event is fired when a new image is available inside the server
        /// </summary>
        public event EventHandler NewImage;
        /// <summary>
        /// Method to fire the new image event ( user code editable )
        /// </summary>
        /// <param name="e">Event argument</param>
        protected virtual void OnNewImage(EventArgs e)
        {
            if (NewImage != null) NewImage(this, e);
        }
    }
}
