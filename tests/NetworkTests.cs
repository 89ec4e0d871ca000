/*
 * Drives a GevServer over the loopback interface with GvcpClient and checks the events and the
 * GVSP stream that result. Each test uses its own port, so servers from different tests don't
 * share an endpoint. Record captures event names in firing order, and because the assertions run
 * right after a register write returns, they rely on the events having fired by the time the
 * acknowledge arrives. AssertImage reads one whole image from the stream and compares it byte for
 * byte with the pixels the server was given.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Ixvevio.GevServer;
using Ixvevio.Image;
using Xunit;

namespace Ixvevio.GevServer.Tests
{
    public class NetworkTests
    {
        private static IPEndPoint Endpoint(int port)
        {
            return new IPEndPoint(IPAddress.Loopback, port);
        }

        /// <summary>
        /// Records the server's events by name, in the order they fire.
        /// </summary>
        private static List<string> Record(GevServer server)
        {
            // Every handler adds under a lock on the list itself.
            var events = new List<string>();
            server.RemoteEndpointConnected += (s, e) => { lock (events) events.Add("Connected"); };
            server.RemoteEndpointDisconnected += (s, e) => { lock (events) events.Add("Disconnected"); };
            server.AcquisitionStart += (s, e) => { lock (events) events.Add("AcquisitionStart"); };
            server.AcquisitionStop += (s, e) => { lock (events) events.Add("AcquisitionStop"); };
            server.NewImage += (s, e) => { lock (events) events.Add("NewImage"); };
            return events;
        }

        private static byte[] Pixels(int count, int seed)
        {
            byte[] pixels = new byte[count];
            // Seeded byte pattern that wraps at 256: seed 1 gives 1, 8, 15, … and i = 37 gives
            // 260, stored as 4.
            for (int i = 0; i < count; i++) pixels[i] = (byte)(i * 7 + seed);
            return pixels;
        }

        /// <summary>
        /// Receives one image as GVSP and checks its leader, pixels and trailer.
        /// </summary>
        private static void AssertImage(GvcpClient client, int width, int height, byte[] pixels)
        {
            uint block, packet, nextPacket = 1;
            byte format;
            // The leader must be format 1 with packet id 0; the checks below require a 1 at
            // payload offset 2, the value 0x01080001 at offset 12, and then the width and height.
            byte[] leader = client.ReceiveStream(out block, out format, out packet);
            Assert.Equal(1, format);
            Assert.Equal(0u, packet);
            Assert.Equal(1u, GvcpClient.Get(leader, 2, 2));
            Assert.Equal(0x01080001u, GvcpClient.Get(leader, 12, 4));
            Assert.Equal((uint)width, GvcpClient.Get(leader, 16, 4));
            Assert.Equal((uint)height, GvcpClient.Get(leader, 20, 4));

            var received = new List<byte>();
            while (true)
            {
                uint id;
                byte[] payload = client.ReceiveStream(out id, out format, out packet);
                // Every following packet must share the leader's block id and count up from 1 with
                // no gaps.
                Assert.Equal(block, id);
                Assert.Equal(nextPacket++, packet);
                // Format 2 closes the block, and its payload must carry the height at offset 4;
                // only format 3 packets, each at most 1400 bytes, may come before it.
                if (format == 2)
                {
                    Assert.Equal((uint)height, GvcpClient.Get(payload, 4, 4));
                    break;
                }
                Assert.Equal(3, format);
                Assert.True(payload.Length <= 1400);
                received.AddRange(payload);
            }
            // The pixels must arrive in order with nothing added, so a 40 x 50 image of 2000 bytes
            // needs at least two data packets.
            Assert.Equal(pixels, received.ToArray());
        }

        [Fact]
        public void StartAndStop()
        {
            using (var server = new GevServer())
            using (var other = new GevServer())
            {
                server.Start(Endpoint(39101));
                Assert.Equal(Endpoint(39101), server.LocalEndpoint);
                // A running server refuses a second Start and refuses changes to Image and
                // AcquisitionMode with InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => server.Start(Endpoint(39102)));
                Assert.Throws<InvalidOperationException>(() => server.Image = IMG.Create(1, 1, new byte[1]));
                Assert.Throws<InvalidOperationException>(() => server.AcquisitionMode = AcquisitionMode.Manual);
                // A port already in use surfaces as GevServerException whose message names the
                // endpoint.
                var e = Assert.Throws<GevServerException>(() => other.Start(Endpoint(39101)));
                Assert.Contains("127.0.0.1:39101", e.Message);
                server.Stop();
                Assert.Null(server.LocalEndpoint);

                // Start with only an address, and Start with port 0, both listen on GVCPPORT
                // rather than a system-chosen port.
                server.Start(IPAddress.Loopback);
                Assert.Equal(Endpoint(GevServer.GVCPPORT), server.LocalEndpoint);
                server.Stop();
                other.Start(Endpoint(0));
                Assert.Equal(Endpoint(GevServer.GVCPPORT), other.LocalEndpoint);
            }
        }

        [Fact]
        public void ClientTakesAndGivesUpControl()
        {
            using (var server = new GevServer())
            using (var client = new GvcpClient(Endpoint(39111)))
            using (var intruder = new GvcpClient(Endpoint(39111)))
            {
                List<string> events = Record(server);
                server.Start(Endpoint(39111));

                // The first client to write 2 into CCP gets control and raises Connected, and it
                // becomes RemoteEndpoint.
                Assert.Equal(0, client.WriteRegister(GvcpClient.CCP, 2));
                Assert.Equal(new[] { "Connected" }, events);
                Assert.Equal(client.LocalEndpoint, server.RemoteEndpoint);
                uint ccp;
                // Another client can still read CCP, but its writes, even to the same value or to
                // StreamPort, are refused with status 0x8006, and command 0x0002 is answered with
                // 0x8001.
                Assert.Equal(0, intruder.ReadRegister(GvcpClient.CCP, out ccp));
                Assert.Equal(2u, ccp);
                Assert.Equal(0x8006, intruder.WriteRegister(GvcpClient.CCP, 2));
                Assert.Equal(0x8006, intruder.WriteRegister(GvcpClient.StreamPort, 1234));
                ushort status;
                intruder.Command(0x0002, new byte[0], out status);
                Assert.Equal(0x8001, status);

                // Writing 0 releases control, raises Disconnected and clears RemoteEndpoint, after
                // which the other client can take over.
                Assert.Equal(0, client.WriteRegister(GvcpClient.CCP, 0));
                Assert.Equal(new[] { "Connected", "Disconnected" }, events);
                Assert.Null(server.RemoteEndpoint);
                Assert.Equal(0, intruder.WriteRegister(GvcpClient.CCP, 2));
                Assert.Equal(intruder.LocalEndpoint, server.RemoteEndpoint);
            }
        }

        [Fact]
        public void StreamPortStartsAndStopsAcquisition()
        {
            using (var server = new GevServer())
            using (var client = new GvcpClient(Endpoint(39121)))
            {
                List<string> events = Record(server);
                server.AcquisitionMode = AcquisitionMode.Manual;
                server.Start(Endpoint(39121));
                client.WriteRegister(GvcpClient.CCP, 2);

                // In manual mode, writing a port into StreamPort raises AcquisitionStart and then
                // NewImage before the acknowledge returns, and writing 0 raises AcquisitionStop.
                Assert.Equal(0, client.WriteRegister(GvcpClient.StreamPort, (uint)client.StreamChannelPort));
                Assert.Equal(new[] { "Connected", "AcquisitionStart", "NewImage" }, events);
                Assert.True(server.AcquisitionEnabled);

                Assert.Equal(0, client.WriteRegister(GvcpClient.StreamPort, 0));
                Assert.Equal("AcquisitionStop", events[3]);
                Assert.False(server.AcquisitionEnabled);

                // Stop while acquiring raises AcquisitionStop before Disconnected, so the last
                // four of the eight events are AcquisitionStart, NewImage, AcquisitionStop and
                // Disconnected.
                client.WriteRegister(GvcpClient.StreamPort, (uint)client.StreamChannelPort);
                server.Stop();
                Assert.Equal(new[] { "AcquisitionStart", "NewImage", "AcquisitionStop", "Disconnected" }, events.GetRange(4, 4));
                Assert.False(server.AcquisitionEnabled);
            }
        }

        [Fact]
        public void ManualModeSendsImagesOnRequest()
        {
            using (var server = new GevServer())
            using (var client = new GvcpClient(Endpoint(39131)))
            {
                byte[] pixels = Pixels(40 * 50, 1);
                byte[] otherPixels = Pixels(3 * 2, 9);
                server.Image = IMG.Create(40, 50, pixels);
                server.AcquisitionMode = AcquisitionMode.Manual;
                server.Start(Endpoint(39131));
                client.WriteRegister(GvcpClient.CCP, 2);
                // SendImage throws until a stream port is set and again after it is set back to 0.
                Assert.Throws<InvalidOperationException>(() => server.SendImage());

                client.WriteRegister(GvcpClient.StreamPort, (uint)client.StreamChannelPort);
                server.SendImage();
                AssertImage(client, 40, 50, pixels);
                // SendImage with an image sends that image, here 3 x 2, instead of the one set in
                // server.Image.
                server.SendImage(IMG.Create(3, 2, otherPixels));
                AssertImage(client, 3, 2, otherPixels);

                client.WriteRegister(GvcpClient.StreamPort, 0);
                Assert.Throws<InvalidOperationException>(() => server.SendImage());
            }
        }

        [Fact]
        public void AutomaticModeSendsTheImageWhenAcquisitionStarts()
        {
            using (var server = new GevServer())
            using (var client = new GvcpClient(Endpoint(39141)))
            {
                byte[] pixels = Pixels(16 * 8, 3);
                server.Image = IMG.Create(16, 8, pixels);
                // With the mode left at its default, writing the stream port sends the image by
                // itself, and a manual SendImage throws.
                server.Start(Endpoint(39141));
                client.WriteRegister(GvcpClient.CCP, 2);

                client.WriteRegister(GvcpClient.StreamPort, (uint)client.StreamChannelPort);
                AssertImage(client, 16, 8, pixels);
                Assert.Throws<InvalidOperationException>(() => server.SendImage());
            }
        }

        [Fact]
        public void ClientReadsAndWritesRegisters()
        {
            using (var server = new GevServer())
            using (var client = new GvcpClient(Endpoint(39151)))
            {
                var exposure = new Int32RegNode("ExposureTime");
                server.Nodes.Add(exposure);
                exposure.Value = 1500;
                var events = new List<string>();
                exposure.Read += (s, e) => events.Add("Read " + exposure.Value);
                exposure.Written += (s, e) => events.Add("Written " + exposure.Value);
                server.Start(Endpoint(39151));
                uint address = (uint)exposure.Address;
                uint value;

                // Reads work without control, but writes are refused with 0x8006 until CCP is
                // taken; only the accepted write raises Written.
                Assert.Equal(0, client.ReadRegister(address, out value));
                Assert.Equal(1500u, value);
                Assert.Equal(0x8006, client.WriteRegister(address, 2000));
                client.WriteRegister(GvcpClient.CCP, 2);
                Assert.Equal(0, client.WriteRegister(address, 2000));
                Assert.Equal(new[] { "Read 1500", "Written 2000" }, events);
                Assert.Equal(2000, exposure.Value);

                // The register is 4 bytes long, so address + 4 falls outside it, and reads and
                // writes there are refused with 0x8003.
                Assert.Equal(0x8003, client.ReadRegister(address + 4, out value));
                Assert.Equal(0x8003, client.WriteRegister(address + 4, 1));
            }
        }
    }
}
