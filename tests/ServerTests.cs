/*
 * Tests the GevServer wrapper on the machine running them. They check that the interface list
 * includes loopback, that the socket driver is present and the filter driver is not, that a
 * disposed server rejects property reads, that set properties read back, and that an unstarted
 * server has no endpoints or nodes. Each test builds and disposes its own server, so no state
 * passes between tests.
 */
using System;
using System.Linq;
using System.Net;
using Ixvevio.GevServer;
using Ixvevio.Image;
using Xunit;

namespace Ixvevio.GevServer.Tests
{
    public class ServerTests
    {
        [Fact]
        public void InterfaceListHasLoopback()
        {
            LogicalInterface[] list = GevServer.GetInterfaceList();

            // Single fails the test if loopback is missing or listed more than once.
            LogicalInterface loopback = list.Single(i => i.IPAddress.Equals(IPAddress.Loopback));
            Assert.Equal(IPAddress.Parse("255.0.0.0"), loopback.SubnetMask);
            // The text form is address, mask in parentheses, then a MAC that is all zeros for
            // loopback.
            Assert.Equal("127.0.0.1 (255.0.0.0) : 00-00-00-00-00-00", loopback.ToString());
        }

        [Fact]
        public void DriverTypes()
        {
            Assert.True(GevServer.IsDriverTypePresent(GevServer.Type.Socket));
            Assert.False(GevServer.IsDriverTypePresent(GevServer.Type.Filter));
            // A server built without a driver type is expected to choose the socket driver.
            using (var plain = new GevServer())
            using (var socket = new GevServer(GevServer.Type.Socket))
            {
                Assert.Equal(GevServer.Type.Socket, plain.DriverType);
                Assert.Equal(GevServer.Type.Socket, socket.DriverType);
            }
            // Requesting the absent filter driver must fail at construction, with a message naming
            // it.
            var e = Assert.Throws<GevServerException>(() => new GevServer(GevServer.Type.Filter));
            Assert.Contains("filter driver", e.Message);
        }

        [Fact]
        public void DisposedServerThrows()
        {
            var server = new GevServer();
            server.Dispose();

            Assert.True(server.Disposed);
            // The lambda returns the property value, so Assert.Throws actually invokes the getter.
            Assert.Throws<ObjectDisposedException>(() => server.XMLVersion);
            Assert.Throws<ObjectDisposedException>(() => server.Nodes);
        }

        [Fact]
        public void PropertiesReadBackWhatWasSet()
        {
            using (var server = new GevServer())
            {
                // These asserts check the defaults before anything is set.
                Assert.Equal("1.0.0", server.XMLVersion.ToString());
                Assert.Equal(string.Empty, server.UserVersion);
                Assert.Equal(AcquisitionMode.Automatic, server.AcquisitionMode);
                Assert.Null(server.Image);

                server.XMLVersion = new GenICamVersion(2, 3, 4);
                server.UserVersion = "demo 1.2";
                server.AcquisitionMode = AcquisitionMode.Manual;
                IMG image = IMG.Create(2, 2, new byte[] { 1, 2, 3, 4 });
                server.Image = image;

                Assert.Equal("2.3.4", server.XMLVersion.ToString());
                Assert.Equal("demo 1.2", server.UserVersion);
                Assert.Equal(AcquisitionMode.Manual, server.AcquisitionMode);
                // The native pointers must match, so the getter must return the same underlying
                // image that was assigned.
                Assert.Equal(image.ToIntPtr(), server.Image.ToIntPtr());
            }
        }

        [Fact]
        public void EndpointsAreNullBeforeStart()
        {
            using (var server = new GevServer())
            {
                Assert.Null(server.LocalEndpoint);
                Assert.Null(server.RemoteEndpoint);
                // Before start, Nodes is an empty collection rather than null.
                Assert.Empty(server.Nodes);
            }
        }
    }
}
