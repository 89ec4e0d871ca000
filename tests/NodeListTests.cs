/*
 * Checks the node lists that hang off nodes: category children, enumeration entries, selected and
 * invalidator links, address nodes and SwissKnife variables. Each test registers the nodes in a
 * server first, changes a list, and in most tests removes and re-adds a node to see what survives.
 * The assertions show that these links are kept natively rather than in the managed objects: a
 * category can return new wrapper objects for children whose originals were removed from the
 * server.
 */
using System;
using Ixvevio.GevServer;
using Xunit;

namespace Ixvevio.GevServer.Tests
{
    public class NodeListTests
    {
        [Fact]
        public void CategoryKeepsItsChildrenNatively()
        {
            using (var server = new GevServer())
            {
                var category = new CategoryNode("ImageFormat");
                var gain = new IntegerNode("Gain");
                var width = new Int32RegNode("Width");
                var counter = new Int64RegNode("Counter");
                var spare = new IntegerNode("Spare");
                // Every node is registered before any child is added to the category.
                foreach (INode node in new INode[] { category, gain, width, counter, spare }) server.Nodes.Add(node);
                category.Nodes.Add(gain);
                category.Nodes.Add(width);
                category.Nodes.Add(counter);
                category.Nodes.Add(spare);
                Assert.True(category.Nodes.Remove(spare));
                // Removing a child that is no longer in the category throws GevServerException
                // rather than returning false.
                Assert.Throws<GevServerException>(() => category.Nodes.Remove(spare));

                server.Nodes.Remove("ImageFormat");
                // While the category is out of the server its Nodes view is empty and refuses
                // additions with InvalidOperationException.
                Assert.Empty(category.Nodes);
                Assert.Throws<InvalidOperationException>(() => category.Nodes.Add(spare));
                server.Nodes.Remove("Width");
                server.Nodes.Remove("Counter");
                server.Nodes.Add(category);

                // After re-adding, the category again lists gain, width and counter; gain is the
                // same object, but Width and Counter come back as new objects of the same type and
                // name, built after their originals left the server.
                Assert.Equal(3, category.Nodes.Count);
                Assert.Same(gain, category.Nodes[0]);
                Assert.IsType<Int32RegNode>(category.Nodes[1]);
                Assert.NotSame(width, category.Nodes[1]);
                Assert.Equal("Width", category.Nodes[1].Name);
                Assert.IsType<Int64RegNode>(category.Nodes[2]);
                Assert.Equal("Counter", category.Nodes[2].Name);
            }
        }

        [Fact]
        public void EnumerationByNameAndNumber()
        {
            using (var server = new GevServer())
            {
                var format = new EnumerationNode("PixelFormat");
                server.Nodes.Add(format);
                var mono8 = new EnumEntryNode("PixelFormat_Mono8");
                mono8.Symbolic = "Mono8";
                mono8.Value = 0x01080001;
                var mono16 = new EnumEntryNode("Mono16");
                mono16.Value = 0x01100007;
                format.Entries.Add(mono8);
                format.Entries.Add(mono16);

                // The value can be chosen by symbolic name or by number; Symbolic replaces the
                // entry name, so the entry named PixelFormat_Mono8 reads back as Mono8.
                format.Value = "Mono16";
                Assert.Equal("Mono16", format.Value.Symbolic);
                Assert.Equal(0x01100007L, format.Value.Value);
                format.Value = 0x01080001;
                Assert.Equal("Mono8", format.ToString());
                Assert.Equal(0x01080001L, (long)format.ValueConfig);
                format.FromString("Mono16");
                Assert.Equal(0x01100007L, (long)format.Value);

                // An unknown name or number throws GevServerException and a default EnumValue
                // throws ArgumentException, and none of these changes the current value.
                Assert.Throws<GevServerException>(() => format.Value = "Mono12");
                Assert.Throws<GevServerException>(() => format.Value = 5);
                Assert.Throws<ArgumentException>(() => format.Value = default(EnumValue));
                Assert.Equal("Mono16", format.ToString());
            }
        }

        [Fact]
        public void EnumerationValueConfigLinkedToInteger()
        {
            using (var server = new GevServer())
            {
                var mode = new EnumerationNode("TestMode");
                var raw = new Int32RegNode("TestModeReg");
                server.Nodes.Add(mode);
                server.Nodes.Add(raw);
                var off = new EnumEntryNode("Off");
                var on = new EnumEntryNode("On");
                on.Value = 1;
                mode.Entries.Add(off);
                mode.Entries.Add(on);

                // A constant ValueConfig of 1 picks On; linking it to raw, which is still 0, picks
                // Off, and setting On afterwards writes 1 into raw.
                mode.ValueConfig = 1;
                Assert.Equal("On", mode.ToString());
                mode.ValueConfig = raw;
                Assert.Same(raw, mode.ValueConfig.First);
                Assert.Equal("Off", mode.ToString());
                mode.Value = "On";
                Assert.Equal(1, raw.Value);
            }
        }

        [Fact]
        public void SelectedAndInvalidatorNodes()
        {
            using (var server = new GevServer())
            {
                var selector = new IntegerNode("GainSelector");
                var regSelector = new Int32RegNode("LineSelector");
                var enumSelector = new EnumerationNode("TriggerSelector");
                var gain = new IntegerNode("Gain");
                var register = new Int32RegNode("GainRaw");
                foreach (INode node in new INode[] { selector, regSelector, enumSelector, gain, register }) server.Nodes.Add(node);

                selector.SelectedNodes.Add(gain);
                regSelector.SelectedNodes.Add(gain);
                enumSelector.SelectedNodes.Add(gain);
                register.InvalidatorNodes.Add(selector);
                // Adding the same selected node twice throws GevServerException.
                Assert.Throws<GevServerException>(() => selector.SelectedNodes.Add(gain));

                server.Nodes.Remove("GainSelector");
                server.Nodes.Remove("LineSelector");
                server.Nodes.Remove("TriggerSelector");
                // The selected and invalidator links survive removing and re-adding the selectors,
                // and they still point at the original objects.
                server.Nodes.Add(selector);
                server.Nodes.Add(regSelector);
                server.Nodes.Add(enumSelector);

                Assert.Same(gain, Assert.Single(selector.SelectedNodes));
                Assert.Same(gain, Assert.Single(regSelector.SelectedNodes));
                Assert.Same(gain, Assert.Single(enumSelector.SelectedNodes));
                Assert.Same(selector, Assert.Single(register.InvalidatorNodes));
            }
        }

        [Fact]
        public void AddressNodesMoveTheRegister()
        {
            using (var server = new GevServer())
            {
                var register = new Int32RegNode("Data", Namespace.Custom, 0x4000);
                var offset = new IntegerNode("DataOffset");
                var page = new Int32RegNode("DataPage", Namespace.Custom, 0x3000);
                server.Nodes.Add(register);
                server.Nodes.Add(offset);
                server.Nodes.Add(page);
                offset.Value = 0x10;
                page.Value = 0x100;

                register.AddressNodes.Add(offset);
                register.AddressNodes.Add(page);
                // The address is the base plus the values of all address nodes: 0x4000 + 0x10 +
                // 0x100 = 0x4110. The page register adds its value, not its own address at 0x3000.
                Assert.Equal(0x4110, register.Address);
                offset.Value = 0x20;
                // The sum is taken each time Address is read: offset 0x20 gives 0x4120, dropping
                // page gives 0x4020, and putting page in slot 0 gives 0x4000 + 0x100 = 0x4100.
                Assert.Equal(0x4120, register.Address);
                register.AddressNodes.Remove(page);
                Assert.Equal(0x4020, register.Address);
                register.AddressNodes[0] = page;
                Assert.Equal(0x4100, register.Address);
            }
        }

        [Fact]
        public void SwissKnifeComputesItsFormula()
        {
            using (var server = new GevServer())
            {
                var knife = new IntSwissKnifeNode("PayloadSize");
                var a = new IntegerNode("Width");
                var b = new Int32RegNode("Height");
                server.Nodes.Add(knife);
                server.Nodes.Add(a);
                server.Nodes.Add(b);
                a.Value = 10;
                b.Value = 4;

                // The formula can be set before its variables exist; the value follows the
                // variables when read: 10 + 2 * 4 = 18, then 10 + 2 * 6 = 22.
                knife.Formula = "A + 2 * B";
                knife.Variables.Add("A", a);
                knife.Variables.Add("B", b);
                Assert.Equal("A + 2 * B", knife.Formula);
                Assert.Equal(18, knife.Value);
                b.Value = 6;
                Assert.Equal(22, knife.Value);

                server.Nodes.Remove("PayloadSize");
                server.Nodes.Add(knife);
                Assert.Same(b, knife.Variables["B"]);

                // Without B the formula can't be evaluated and reading throws GevServerException;
                // the node is read-only, so setting its value or calling FromString throws
                // NotSupportedException.
                Assert.True(knife.Variables.Remove("B"));
                Assert.Throws<GevServerException>(() => knife.Value);
                Assert.Throws<NotSupportedException>(() => knife.Value = 1);
                Assert.Throws<NotSupportedException>(() => knife.FromString("1"));
            }
        }
    }
}
