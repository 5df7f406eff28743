/*
 * Tests migration of a serialized function block. Migrate fills the Block template with an
 * internal version and a feed-through flag, parses it with XmlSerializer and runs the type's
 * migration for a given function library version. It returns the migrated node. Port and Value
 * walk the node tree so each test can check what the migration steps changed. Which steps run
 * depends on both the block's version and the function library version.
 */
using System.IO;
using torneTec.HostCoreServer;
using torneTec.HostCoreServer.Serialization;

namespace CANMM.Tests
{
    public class MigrationTests
    {
        /// <summary>
        /// In the template, {0} is the internal version and {1} is the feed-through flag.
        /// Single-quoted attributes let the verbatim string do without escaping. Port 0 is a Bus
        /// port wired to PinD, and port 1 is a CAN port wired to PinB. Both start with
        /// DropBusSignal false and disabled.
        /// </summary>
        private const string Block = @"<FunctionBlock InternalVersion='{0}'>
  <ConfigParameters><PluginParameters><FeedThroughMode Type='Boolean'>{1}</FeedThroughMode></PluginParameters></ConfigParameters>
  <SignalPorts>
    <SignalPort Name='CAN High'>
      <PortReadOnlyParameters><AssignedChannelType>Bus</AssignedChannelType></PortReadOnlyParameters>
      <ConfigParameters><FIU><DropBusSignal Type='Boolean' Enabled='False'>false</DropBusSignal></FIU></ConfigParameters>
      <PhysicalInterface><Potential><WiringLabel>PinD</WiringLabel></Potential></PhysicalInterface>
    </SignalPort>
    <SignalPort Name='Reference'>
      <PortReadOnlyParameters><AssignedChannelType>CAN</AssignedChannelType></PortReadOnlyParameters>
      <ConfigParameters><FIU><DropBusSignal Type='Boolean' Enabled='False'>false</DropBusSignal></FIU></ConfigParameters>
      <PhysicalInterface><Potential><WiringLabel>PinB</WiringLabel></Potential></PhysicalInterface>
    </SignalPort>
  </SignalPorts>
</FunctionBlock>";

        private static ICoreSerializeNode Migrate(string version, bool feedThrough, int funcLibVersion)
        {
            using (var host = new TestHost())
            {
                // string.Format reads every brace in the template, which holds only the two
                // placeholders.
                var node = new XmlSerializer().Read(new StringReader(string.Format(Block, version, feedThrough ? "true" : "false")));
                // Migrate changes the node in place.
                host.Type.Migrate(funcLibVersion, node);
                return node;
            }
        }

        private static ICoreSerializeNode Port(ICoreSerializeNode block, int index)
        {
            // Ports keep the template's order: index 0 is "CAN High" and index 1 is "Reference".
            return System.Linq.Enumerable.ElementAt(block.Nodes["SignalPorts"].Nodes, index);
        }

        private static object Value(ICoreSerializeNode node, string path)
        {
            // Every part of the path but the last names a child node; the last names an element.
            // For "ConfigParameters\\FIU\\DropBusSignal" the loop walks ConfigParameters and then
            // FIU, and reads the element DropBusSignal.
            var parts = path.Split('\\');
            for (int i = 0; i < parts.Length - 1; i++) node = node.Nodes[parts[i]];
            return node.Elements[parts[parts.Length - 1]].Value;
        }

        [Fact]
        public void ABlockAtOnePointZeroMigratesThroughEveryStepToOnePointOnePointOne()
        {
            var block = Migrate("1.0", false, 1);
            Assert.Equal("1.1.1", SerializationHelper.GetInternalVersion(block));
            // Starting from 1.0, migration adds EquivalentCircuitUseCases with five elements.
            Assert.Equal(5, block.Nodes["EquivalentCircuitUseCases"].Elements.Count);
            // On the Bus port, DropBusSignal becomes true and the wiring label becomes
            // "Reference".
            Assert.Equal(true, Value(Port(block, 0), "ConfigParameters\\FIU\\DropBusSignal"));
            Assert.Equal("Reference", Value(Port(block, 0), "PhysicalInterface\\Potential\\WiringLabel"));
        }

        [Fact]
        public void TheFIUStepDropsBusSignalsAndKeepsPinDOnlyWithFeedThrough()
        {
            var withoutFeedThrough = Migrate("1.1.0.1", false, 2);
            Assert.Equal("1.1.1", SerializationHelper.GetInternalVersion(withoutFeedThrough));
            Assert.Null(withoutFeedThrough.Nodes["EquivalentCircuitUseCases"]);
            var dropped = Port(withoutFeedThrough, 0).Nodes["ConfigParameters"].Nodes["FIU"].Elements["DropBusSignal"];
            Assert.Equal(true, dropped.Value);
            // Enabled is stored as the string "True".
            Assert.Equal("True", dropped.Attributes["Enabled"].Value);
            // The CAN port keeps its original value and its original label.
            Assert.Equal(false, Value(Port(withoutFeedThrough, 1), "ConfigParameters\\FIU\\DropBusSignal"));
            Assert.Equal("PinB", Value(Port(withoutFeedThrough, 1), "PhysicalInterface\\Potential\\WiringLabel"));

            var withFeedThrough = Migrate("1.1.0.1", true, 2);
            // With feed-through on, the Bus port keeps PinD.
            Assert.Equal("PinD", Value(Port(withFeedThrough, 0), "PhysicalInterface\\Potential\\WiringLabel"));
        }

        [Fact]
        public void FromFuncLibFourOnlyTheTruckAndTrailerStepRuns()
        {
            var block = Migrate("1.1.0.2", false, 4);
            Assert.Equal("1.1.1", SerializationHelper.GetInternalVersion(block));
            // From function library version 4, the Bus port's signal and label stay unchanged,
            // while the version is still raised.
            Assert.Equal(false, Value(Port(block, 0), "ConfigParameters\\FIU\\DropBusSignal"));
            Assert.Equal("PinD", Value(Port(block, 0), "PhysicalInterface\\Potential\\WiringLabel"));
        }

        [Fact]
        public void ABlockOfAnUnknownVersionIsLeftUnchanged()
        {
            // Version 0.9 matches no migration step, so the version, the nodes and the labels all
            // stay as they were.
            var block = Migrate("0.9", false, 1);
            Assert.Equal("0.9", SerializationHelper.GetInternalVersion(block));
            Assert.Null(block.Nodes["EquivalentCircuitUseCases"]);
            Assert.Equal("PinD", Value(Port(block, 0), "PhysicalInterface\\Potential\\WiringLabel"));
        }
    }
}
