/*
 * Speaks the control side of GigE Vision to a server under test and reads back the stream it
 * sends. Command frames a request with a rising request id, sends it from the control socket and
 * accepts only the acknowledge for that command and id. WriteRegister and ReadRegister wrap
 * Command with address and value payloads. ReceiveStream splits each packet arriving on the second
 * socket, whose port a test writes into the server's StreamPort register. Get and Put keep every
 * field big-endian.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Ixvevio.GevServer.Tests
{
    /// <summary>
    /// A GigE Vision client for the tests: GVCP READREG and WRITEREG over UDP on 127.0.0.1, and a
    /// second socket that receives the GVSP stream.
    /// </summary>
    internal sealed class GvcpClient : IDisposable
    {
        /// <summary>
        /// Addresses the tests write to: 2 in CCP takes control and 0 gives it up; a port number in
        /// StreamPort starts the stream there and 0 stops it.
        /// </summary>
        public const uint CCP = 0x0A00;
        public const uint StreamPort = 0x0D00;

        /// <summary>
        /// Both sockets bind loopback port 0, so the system picks free ports; the server sees the
        /// control socket's endpoint as the client.
        /// </summary>
        private readonly UdpClient _control = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly UdpClient _stream = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly IPEndPoint _server;
        private ushort _requestId;

        public GvcpClient(IPEndPoint server)
        {
            _server = server;
            // Two-second timeouts turn a missing answer into a SocketException that fails the test
            // instead of hanging it.
            _control.Client.ReceiveTimeout = 2000;
            _stream.Client.ReceiveTimeout = 2000;
        }

        public IPEndPoint LocalEndpoint
        {
            get { return (IPEndPoint)_control.Client.LocalEndPoint; }
        }

        public int StreamChannelPort
        {
            get { return ((IPEndPoint)_stream.Client.LocalEndPoint).Port; }
        }

        /// <summary>
        /// Sends a command and returns the acknowledge's payload; status receives its status.
        /// </summary>
        public byte[] Command(ushort command, byte[] payload, out ushort status)
        {
            // Pre-incremented, so the first request carries id 1; after 65535 the ushort wraps to
            // 0.
            ushort id = ++_requestId;
            byte[] packet = new byte[8 + payload.Length];
            packet[0] = 0x42;
            packet[1] = 0x01;
            Put(packet, 2, command, 2);
            // The length field counts payload bytes only, not the 8-byte header.
            Put(packet, 4, (uint)payload.Length, 2);
            Put(packet, 6, id, 2);
            payload.CopyTo(packet, 8);
            _control.Send(packet, packet.Length, _server);

            IPEndPoint from = null;
            byte[] ack = _control.Receive(ref from);
            // An acknowledge must carry the command number plus one and the same id; any other
            // packet, such as a late reply to an earlier request, throws.
            if (Get(ack, 2, 2) != command + 1 || Get(ack, 6, 2) != id) throw new InvalidOperationException("Unexpected acknowledge");
            status = (ushort)Get(ack, 0, 2);
            // The acknowledge's own length field sizes the result, and the bytes after its 8-byte
            // header fill it.
            byte[] result = new byte[Get(ack, 4, 2)];
            Array.Copy(ack, 8, result, 0, result.Length);
            return result;
        }

        public ushort WriteRegister(uint address, uint value)
        {
            byte[] payload = new byte[8];
            Put(payload, 0, address, 4);
            Put(payload, 4, value, 4);
            ushort status;
            // Payload is the address then the value, 4 bytes each: writing 2 into CCP sends 00 00
            // 0A 00 00 00 00 02.
            Command(0x0082, payload, out status);
            return status;
        }

        public ushort ReadRegister(uint address, out uint value)
        {
            byte[] payload = new byte[4];
            Put(payload, 0, address, 4);
            ushort status;
            byte[] ack = Command(0x0080, payload, out status);
            // An acknowledge without exactly 4 payload bytes leaves value at 0, so the returned
            // status is what tells a failure apart.
            value = ack.Length == 4 ? Get(ack, 0, 4) : 0;
            return status;
        }

        /// <summary>
        /// Receives one GVSP packet: its block id, packet format, packet id and payload.
        /// </summary>
        public byte[] ReceiveStream(out uint blockId, out byte format, out uint packetId)
        {
            IPEndPoint from = null;
            byte[] packet = _stream.Receive(ref from);
            blockId = Get(packet, 2, 2);
            format = packet[4];
            // The packet id spans the 24 bits in bytes 5 to 7; every byte after the 8-byte header
            // is payload.
            packetId = Get(packet, 5, 3);
            byte[] payload = new byte[packet.Length - 8];
            Array.Copy(packet, 8, payload, 0, payload.Length);
            return payload;
        }

        public static uint Get(byte[] data, int offset, int count)
        {
            uint value = 0;
            // Bytes are taken most significant first: 01 08 with count 2 gives 0x0108; with a
            // count above 4, the earliest bytes shift out of the uint.
            for (int i = 0; i < count; i++) value = (value << 8) | data[offset + i];
            return value;
        }

        private static void Put(byte[] data, int offset, uint value, int count)
        {
            // Fills from the last byte backwards, shifting value right by 8 each time, so 0x0A00
            // with count 2 gives 0A 00 and any bytes above count are dropped.
            for (int i = count - 1; i >= 0; i--, value >>= 8) data[offset + i] = (byte)value;
        }

        public void Dispose()
        {
            _control.Dispose();
            _stream.Dispose();
        }
    }
}
