/*
 * Runs a GigE Vision camera server from the console until a timeout passes or Enter is pressed.
 * Main lists the host's interfaces, then sets the acquisition mode, the image and three linked
 * nodes before Start, because the tests show that the mode and the image can't be changed while
 * the server runs. Once listening, it prints each event as a client connects, starts or stops
 * acquisition, or reads and writes the register. In manual mode the NewImage handler answers every
 * request by sending the stored image.
 */
using System;
using System.Net;
using System.Threading;
using Ixvevio.GevServer;
using Ixvevio.Image;

namespace Ixvevio.GevServer.Example
{
    /// <summary>
    /// Serves a small camera: a register, an enumeration and a formula over the register, and a
    /// 64 x 48 gradient image sent whenever the client asks for one.
    /// Arguments: [address (127.0.0.1)] [port (3956)] [seconds (until Enter)].
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            foreach (LogicalInterface nic in GevServer.GetInterfaceList()) Console.WriteLine("Interface " + nic);

            IPAddress address = args.Length > 0 ? IPAddress.Parse(args[0]) : IPAddress.Loopback;
            int port = args.Length > 1 ? int.Parse(args[1]) : GevServer.GVCPPORT;
            // A missing, zero or negative seconds argument waits for Enter instead of sleeping;
            // IPAddress.Parse and int.Parse throw on malformed arguments.
            int seconds = args.Length > 2 ? int.Parse(args[2]) : 0;

            using (var server = new GevServer())
            {
                server.AcquisitionMode = AcquisitionMode.Manual;
                byte[] pixels = new byte[64 * 48];
                // Every row holds the same ramp because column x gets x * 4: pixel 0 is 0, pixel
                // 65 (row 1, column 1) is 4, and column 63 is 252.
                for (int i = 0; i < pixels.Length; i++) pixels[i] = (byte)(i % 64 * 4);
                server.Image = IMG.Create(64, 48, pixels);

                var exposure = new Int32RegNode("ExposureTime");
                var pattern = new EnumerationNode("TestPattern");
                var doubled = new IntSwissKnifeNode("ExposureTimeDoubled");
                server.Nodes.Add(exposure);
                server.Nodes.Add(pattern);
                server.Nodes.Add(doubled);
                exposure.Value = 1000;
                var off = new EnumEntryNode("Off");
                var gradient = new EnumEntryNode("GreyHorizontalRamp");
                gradient.Value = 1;
                pattern.Entries.Add(off);
                pattern.Entries.Add(gradient);
                // The entries are added before the name is chosen, since a name that isn't among
                // the entries throws GevServerException.
                pattern.Value = "GreyHorizontalRamp";
                doubled.Variables.Add("E", exposure);
                // The formula reads E each time it is evaluated, so ExposureTimeDoubled is 2000
                // now and follows later writes to the register.
                doubled.Formula = "2 * E";

                server.RemoteEndpointConnected += (s, e) => Console.WriteLine("Connected " + server.RemoteEndpoint);
                server.RemoteEndpointDisconnected += (s, e) => Console.WriteLine("Disconnected");
                server.AcquisitionStart += (s, e) => Console.WriteLine("AcquisitionStart");
                server.AcquisitionStop += (s, e) => Console.WriteLine("AcquisitionStop");
                server.NewImage += (s, e) =>
                {
                    Console.WriteLine("NewImage: sending the image");
                    // With no argument this sends server.Image; it would throw
                    // InvalidOperationException without a stream port, but NewImage follows
                    // AcquisitionStart, which needs one.
                    server.SendImage();
                };
                exposure.Read += (s, e) => Console.WriteLine("Read ExposureTime = " + exposure.Value);
                // Written is raised after a client's write has landed, so both printed values are
                // the new ones.
                exposure.Written += (s, e) => Console.WriteLine("Written ExposureTime = " + exposure.Value + ", ExposureTimeDoubled = " + doubled.Value);

                server.Start(new IPEndPoint(address, port));
                Console.WriteLine("Listening on " + server.LocalEndpoint);
                Console.WriteLine("ExposureTime at 0x" + exposure.Address.ToString("X") + " = " + exposure.Value);
                Console.WriteLine("TestPattern = " + pattern + ", ExposureTimeDoubled = " + doubled.Value);

                if (seconds > 0) Thread.Sleep(seconds * 1000);
                else Console.ReadLine();
                server.Stop();
            }
        }
    }
}
