/*
 * Checks the server's node dictionary and what each node type keeps. server.Nodes acts as a
 * dictionary keyed by node name that keeps insertion order and owns each node until it is removed.
 * The other tests set properties and read them back: general node information, links that need
 * both nodes in a server, integer limits given as constants or linked nodes, register length, sign
 * and address allocation, string length, Boolean on and off values, and command execution. Most
 * tests register their nodes first; the string register test runs without a server.
 */
using System;
using System.Collections.Generic;
using Ixvevio.GevServer;
using Xunit;

namespace Ixvevio.GevServer.Tests
{
    public class NodeMapTests
    {
        [Fact]
        public void ServerNodesDictionary()
        {
            using (var server = new GevServer())
            {
                var width = new IntegerNode("Width");
                var height = new IntegerNode("Height");
                server.Nodes.Add(width);
                server.Nodes.Add("Height", height);

                // The key given to Add must equal the node's name, which gives ArgumentException;
                // a second node with an existing name gives InvalidOperationException.
                Assert.Throws<ArgumentException>(() => server.Nodes.Add("Other", new IntegerNode("Gain")));
                Assert.Throws<InvalidOperationException>(() => server.Nodes.Add(new IntegerNode("Width")));
                // The indexer throws KeyNotFoundException for a missing name, while Remove and
                // TryGetValue return false.
                Assert.Throws<KeyNotFoundException>(() => server.Nodes["Unknown"]);
                Assert.False(server.Nodes.Remove("Unknown"));

                Assert.Same(width, server.Nodes["Width"]);
                Assert.Same(height, server.Nodes.Get<IntegerNode>("Height"));
                INode found;
                Assert.True(server.Nodes.TryGetValue("Width", out found));
                Assert.False(server.Nodes.TryGetValue("Unknown", out found));
                Assert.True(server.Nodes.ContainsKey("Height"));
                Assert.Equal(2, server.Nodes.Count);
                // Keys and Values come back in the order the nodes were added.
                Assert.Equal(new[] { "Width", "Height" }, server.Nodes.Keys);
                Assert.Equal(new INode[] { width, height }, server.Nodes.Values);

                Assert.True(server.Nodes.Remove("Width"));
                // Removal detaches the node, so its Server becomes null, and the same object can
                // be added again.
                Assert.Null(width.Server);
                Assert.False(server.Nodes.ContainsKey("Width"));
                server.Nodes.Add(width);

                server.Nodes.Clear();
                Assert.Empty(server.Nodes);
                Assert.Throws<KeyNotFoundException>(() => server.Nodes["Height"]);
            }
        }

        [Fact]
        public void NodeInfosReadBack()
        {
            using (var server = new GevServer())
            {
                var node = new BooleanNode("Enable", Namespace.Standard);
                Assert.Equal("Enable", node.Name);
                Assert.Equal(Namespace.Standard, node.Namespace);
                // A new node defaults to read-write imposed access and can be configured before it
                // joins a server; an empty name throws at construction.
                Assert.Equal(AccessMode.RW, node.ImposedAccessMode);
                Assert.Throws<GevServerException>(() => new IntegerNode(""));

                node.DisplayName = "Enable it";
                node.ToolTip = "tip";
                node.Description = "A description";
                node.Visibility = Visibility.Guru;
                node.ImposedAccessMode = AccessMode.RO;

                Assert.Equal("Enable it", node.DisplayName);
                Assert.Equal("tip", node.ToolTip);
                Assert.Equal("A description", node.Description);
                Assert.Equal(Visibility.Guru, node.Visibility);
                Assert.Equal(AccessMode.RO, node.ImposedAccessMode);
                // Imposed access accepts None, unlike a register's AccessMode.
                node.ImposedAccessMode = AccessMode.None;
                Assert.Equal(AccessMode.None, node.ImposedAccessMode);
            }
        }

        [Fact]
        public void NodeLinksNeedRegisteredNodes()
        {
            using (var server = new GevServer())
            {
                var node = new StringRegNode("DeviceName", 16);
                var alias = new StringRegNode("Name", 16);
                var flag = new IntegerNode("Flag");
                var detached = new IntegerNode("Detached");

                // A link can only be set when the node is registered, and the linked node must be
                // registered too; otherwise InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => node.IsImplementedNode = flag);
                server.Nodes.Add(node);
                server.Nodes.Add(alias);
                server.Nodes.Add(flag);
                Assert.Throws<InvalidOperationException>(() => node.IsAvailableNode = detached);

                node.AliasNode = alias;
                node.IsImplementedNode = flag;
                node.IsAvailableNode = flag;
                node.IsLockedNode = flag;

                Assert.Same(alias, node.AliasNode);
                Assert.Same(flag, node.IsImplementedNode);
                Assert.Same(flag, node.IsAvailableNode);
                Assert.Same(flag, node.IsLockedNode);

                // Setting a link to null removes it.
                node.IsLockedNode = null;
                Assert.Null(node.IsLockedNode);
            }
        }

        [Fact]
        public void IntegerValueAndLimits()
        {
            using (var server = new GevServer())
            {
                var gain = new IntegerNode("Gain");
                server.Nodes.Add(gain);
                gain.MinConfig = 0;
                gain.MaxConfig = 100;
                gain.IncrementConfig = 5;
                gain.Value = 40;

                // Values outside Min and Max throw OverflowException and leave the old value at
                // 40.
                Assert.Throws<OverflowException>(() => gain.Value = 101);
                Assert.Throws<OverflowException>(() => gain.Value = -1);
                Assert.Equal(40, gain.Value);
                Assert.Equal(0, gain.MinValue);
                Assert.Equal(100, gain.MaxValue);
                Assert.Equal(5, gain.Increment);
                // The Config properties convert to long, which gives the constant they hold.
                Assert.Equal(100L, (long)gain.MaxConfig);
                Assert.Equal(40L, (long)gain.ValueConfig);

                gain.Representation = NumberRepresentation.HexNumber;
                gain.Streamable = true;
                Assert.Equal(NumberRepresentation.HexNumber, gain.Representation);
                Assert.True(gain.Streamable);

                // FromString parses decimal even when the representation is HexNumber, and 55 is
                // accepted; text that isn't a number throws FormatException.
                gain.FromString("55");
                Assert.Equal("55", gain.ToString());
                Assert.Throws<FormatException>(() => gain.FromString("many"));
            }
        }

        [Fact]
        public void IntegerConfigLinkedToNodes()
        {
            using (var server = new GevServer())
            {
                var gain = new IntegerNode("Gain");
                var limit = new IntegerNode("GainLimit");
                var source = new IntegerNode("GainSource");
                var step = new IntegerNode("GainStep");
                server.Nodes.Add(gain);
                server.Nodes.Add(limit);
                server.Nodes.Add(source);
                server.Nodes.Add(step);
                limit.Value = 10;
                step.Value = 2;
                source.Value = 7;

                // Each Config can link to another integer node, and First returns the linked node.
                gain.MaxConfig = limit;
                gain.MinConfig = step;
                gain.IncrementConfig = step;
                gain.ValueConfig = source;

                Assert.Same(limit, gain.MaxConfig.First);
                Assert.Same(step, gain.MinConfig.First);
                Assert.Same(step, gain.IncrementConfig.First);
                Assert.Same(source, gain.ValueConfig.First);
                // Value is read through the source node, and later writes go to it: gain takes 7,
                // and setting 15 stores 15 in source.
                Assert.Equal(7, gain.Value);
                Assert.Equal(10, gain.MaxValue);

                limit.Value = 20;
                // 15 is accepted even though min and increment are both 2, so values off that grid
                // aren't rejected here.
                gain.Value = 15;
                Assert.Equal(15, source.Value);
                // MaxValue follows the linked limit: raising it to 20 makes 20 the bound, so 21
                // throws.
                Assert.Equal(20, gain.MaxValue);
                Assert.Equal(2, gain.Increment);
                Assert.Throws<OverflowException>(() => gain.Value = 21);

                // Assigning a constant replaces the link, so First becomes null.
                gain.MaxConfig = 30;
                Assert.Null(gain.MaxConfig.First);
                Assert.Equal(30, gain.MaxValue);
            }
        }

        [Fact]
        public void IntRegisterLimitsFollowLengthAndSign()
        {
            using (var server = new GevServer())
            {
                var unsigned32 = new Int32RegNode("Unsigned32");
                var signed32 = new Int32RegNode("Signed32", Namespace.Custom, 0x2000);
                var signed64 = new Int64RegNode("Signed64");
                server.Nodes.Add(unsigned32);
                server.Nodes.Add(signed32);
                server.Nodes.Add(signed64);
                signed32.Signed = true;
                signed64.Signed = true;

                // Int32RegNode defaults to unsigned with length 4, and Int64RegNode to length 8.
                Assert.Equal(4, unsigned32.Length);
                Assert.Equal(8, signed64.Length);
                Assert.Equal(0x2000, signed32.Address);
                // Registers added without an address are placed one after another from 0x10000:
                // the 4-byte Unsigned32 takes 0x10000 and Signed64 follows at 0x10004, while
                // Signed32 keeps its own 0x2000.
                Assert.Equal(0x10000, unsigned32.Address);
                Assert.Equal(0x10004, signed64.Address);

                // An unsigned 32-bit register holds 0 to 4294967295 and a signed one holds
                // -2147483648 to 2147483647; anything outside throws OverflowException.
                unsigned32.Value = 4294967295;
                Assert.Equal(4294967295, unsigned32.Value);
                Assert.Throws<OverflowException>(() => unsigned32.Value = -1);
                Assert.Throws<OverflowException>(() => signed32.Value = 2147483648);
                signed32.Value = -1;
                Assert.Equal(-1, signed32.Value);
                signed64.Value = long.MinValue;
                Assert.Equal(long.MinValue, signed64.Value);
                // An unsigned 64-bit register reports a minimum of 0 even before it joins a
                // server.
                Assert.Equal(0, new Int64RegNode("Unsigned64").MinValue);

                unsigned32.FromString("12");
                Assert.Equal("12", unsigned32.ToString());
            }
        }

        [Fact]
        public void RegisterSettingsReadBack()
        {
            using (var server = new GevServer())
            {
                var register = new Int64RegNode("Timestamp", Namespace.Standard, 0x3000);
                // A register defaults to read-write access.
                Assert.Equal(AccessMode.RW, register.AccessMode);

                register.AccessMode = AccessMode.RO;
                register.CachingMode = CachingMode.WriteAround;
                register.PollingTime = 250;

                Assert.Equal(AccessMode.RO, register.AccessMode);
                Assert.Equal(CachingMode.WriteAround, register.CachingMode);
                Assert.Equal(250, register.PollingTime);
                // A register can't be set to None access; it throws ArgumentException.
                Assert.Throws<ArgumentException>(() => register.AccessMode = AccessMode.None);
            }
        }

        [Fact]
        public void StringRegisterKeepsUpToLength()
        {
            var name = new StringRegNode("DeviceUserID", 8);

            // Length 8 fits camera01 exactly; the nine-character camera001 throws
            // ArgumentOutOfRangeException and leaves the old value in place.
            name.Value = "camera01";
            Assert.Equal("camera01", name.Value);
            Assert.Throws<ArgumentOutOfRangeException>(() => name.Value = "camera001");
            Assert.Equal("camera01", name.Value);
            // An empty string is allowed and reads back empty, while Length stays 8.
            name.FromString("");
            Assert.Equal(string.Empty, name.ToString());
            Assert.Equal(8, name.Length);
        }

        [Fact]
        public void BooleanThroughOnAndOffValues()
        {
            using (var server = new GevServer())
            {
                var flag = new BooleanNode("ReverseX");
                var target = new IntegerNode("ReverseXRaw");
                server.Nodes.Add(flag);
                server.Nodes.Add(target);
                flag.OnValue = 5;
                flag.OffValue = 3;

                // Value is true only while ValueConfig equals OnValue: setting true stores 5, a
                // linked target at 0 reads false and one at 5 reads true.
                Assert.False(flag.Value);
                flag.Value = true;
                Assert.True(flag.Value);
                Assert.Equal(5L, (long)flag.ValueConfig);

                flag.ValueConfig = target;
                Assert.Same(target, flag.ValueConfig.First);
                Assert.False(flag.Value);
                target.Value = 5;
                Assert.True(flag.Value);
                // Setting false through FromString writes OffValue 3 into the linked target.
                flag.FromString("False");
                Assert.Equal(3, target.Value);
                Assert.Equal("False", flag.ToString());
            }
        }

        [Fact]
        public void CommandWritesItsValueIntoTheTarget()
        {
            using (var server = new GevServer())
            {
                var start = new CommandNode("AcquisitionStart");
                var register = new Int32RegNode("AcquisitionStartReg");
                var code = new IntegerNode("StartCode");
                server.Nodes.Add(start);
                server.Nodes.Add(register);
                server.Nodes.Add(code);
                start.ValueConfig = register;
                start.CommandValueConfig = 7;
                start.PollingTime = 100;

                // Execute writes the command value, 7, into the ValueConfig target; IsDone is
                // false while the target still holds that value and true again once it is set back
                // to 0.
                Assert.True(start.IsDone);
                start.Execute();
                Assert.Equal(7, register.Value);
                Assert.False(start.IsDone);
                register.Value = 0;
                Assert.True(start.IsDone);

                code.Value = 9;
                // Linked to a node, the command value is the node's current value when Execute
                // runs, so 9 is written.
                start.CommandValueConfig = code;
                Assert.Same(code, start.CommandValueConfig.First);
                start.Execute();
                Assert.Equal(9, register.Value);
                Assert.Equal(100, start.PollingTime);
            }
        }
    }
}
