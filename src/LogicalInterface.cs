namespace Ixvevio.GevServer
{
    using System.Net;
    using System.Net.NetworkInformation;

    /// <summary>
    /// Represents the logical interface structure.
    /// This structure is a part of streaming channel structure.
    /// </summary>
    public struct LogicalInterface
    {
        /// <summary>
        /// Specifies the IP address of stream transmitter.
        /// </summary>
        public readonly IPAddress IPAddress;

        /// <summary>
        /// Specifies the subnet mask of the IP address of stream transmitter.
        /// </summary>
        public readonly IPAddress SubnetMask;

        /// <summary>
        /// Specifies the hardware address of physical network interface of stream transmitter.
        /// </summary>
        public readonly PhysicalAddress MACAddress;

        /// <summary>
        /// Constructs object takes network related parameters for network packet and MAC address for logical and physical interface.
        /// </summary>
        /// <param name="ipAddress">IP address</param>
        /// <param name="subnetMask">Subnet mask</param>
        /// <param name="macAddress">MAC address</param>
        public LogicalInterface(IPAddress ipAddress, IPAddress subnetMask, PhysicalAddress macAddress)
        {
            IPAddress = ipAddress;
            SubnetMask = subnetMask;
            MACAddress = macAddress;
        }

        /// <hidden/>
        public override string ToString()
        {
            // An empty address array prints only the IP and mask, with no trailing " : ".
            byte[] address = MACAddress.GetAddressBytes();
            // Throws if IPAddress or SubnetMask is null, which includes a default-constructed
            // struct.
            string ip = IPAddress.ToString() + " (" + SubnetMask.ToString() + ")";

            if (address.Length > 0)
            {
                // Bytes print as two-digit uppercase hex joined by dashes, e.g. 00-1A-2B-3C-4D-5E.
                ip += " : " + address[0].ToString("X2");
                for (int i = 1; i < address.Length; i++)
                    ip += '-' + address[i].ToString("X2");
            }
            return ip;
        }
    }
}
