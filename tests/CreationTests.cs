/*
 * Checks the parameters, ports and hardware requirements of freshly created blocks, and how new
 * blocks get their channel names. AssertNewBlock holds the shared checks for a default block. The
 * two creation tests run it on blocks made through the plain NewBlock path and through the
 * creationEvent path, and the latter also checks the main block data and the build participant.
 * The last test traces the numbering rule that gives a new block a channel name no other block
 * holds.
 */
using System.Linq;
using torneTec.HostCoreServer;
using torneTec.HostCoreServer.HwResourceManagement;

namespace CANMM.Tests
{
    public class CreationTests
    {
        /// <summary>
        /// Checks every default of a new block. The channel type is CAN at 500.0 baud with
        /// termination Off and transceiver ISO11898_2. The piggyback placeholder is set, there are
        /// three signal ports, there is one CANChannel requirement atom, and the concrete pin roles
        /// are PinA, PinB and Reference in that order.
        /// </summary>
        private static void AssertNewBlock(PluginFunctionBlock block, string channelName)
        {
            Assert.Equal("CAN", TestHost.Parameter(block, "ChannelType"));
            Assert.Equal(channelName, TestHost.Parameter(block, "ChannelName"));
            Assert.Equal(500.0, TestHost.Parameter(block, "BaudRate"));
            Assert.Equal("Off", TestHost.Parameter(block, "Termination"));
            Assert.Equal("ISO11898_2", TestHost.Parameter(block, "TransceiverType"));
            // FeedThroughMode is read-only while the channel type is CAN. EditTests shows that it
            // becomes editable under Bus.
            Assert.True(TestHost.Value(block, "FeedThroughMode").ReadOnly);
            // This placeholder stands in whenever no piggyback configuration files are loaded.
            Assert.Equal("_%_NoPiggybackConfigFiles_%_", TestHost.Parameter(block, "PiggyBackConfiguration"));
            Assert.Equal("CANMM", TestHost.Parameter(block, "GChanAddressPrefix"));
            Assert.NotNull(block.ConfigRootNode.GetNode(DataModelStrings.PluginSection + "\\AdditionalParameters"));
            var modelLink = (IPluginFunctionSignal)((IPluginFunction)block.GetSubElement("MatlabBridge")).GetFunctionPort("ModelLink");
            Assert.Equal("CANMM", modelLink.OwnType);
            // Each port is compared as "Name:WiringLabel", in port order.
            Assert.Equal(new[] { "CAN High:PinA", "CAN Low:PinB", "Reference:Reference" }, block.SignalPorts.Select(p => p.Name + ":" + p.Potential.WiringLabel));
            Assert.Equal(new[] { "CAN", "Bus" }, block.SupportedChannelTypes);
            var atom = block.HwRequirements.AbstractRequirementTree.DeepAtoms.Single();
            Assert.Equal("CANChannel", atom.Name);
            // The ChannelType property's Unit carries the transceiver type, not a physical unit.
            // EditTests also reads it as ISO11898_2_FT and PIGGYBACK.
            Assert.Equal("ISO11898_2", atom.RequiredProperties.Single(p => p.Name == "ChannelType").Unit);
            var concrete = block.HwRequirements.ConcreteRequirements;
            Assert.Equal(new[] { "PinA", "PinB", "Reference" }, concrete.GetChannelRole(concrete.InternalTree.DeepAtoms.Single()).PinRoles.Keys);
        }

        [Fact]
        public void TheTypePluginWayBuildsCompleteBlocks()
        {
            using (var host = new TestHost())
            {
                host.NewBlock();
                var second = host.NewBlock();
                // The second block gets number 2, so the default name counts the blocks that
                // already exist.
                AssertNewBlock(second, "CAN Channel 2");
                Assert.Empty(host.Messages);
            }
        }

        [Fact]
        public void TheCreationEventBuildsACompleteBlockWithItsMainBlockInformation()
        {
            using (var host = new TestHost())
            {
                var block = host.NewBlock(creationEvent: true);
                AssertNewBlock(block, "CAN Channel 1");
                Assert.Equal(new System.Guid("E49EB0B5-E99C-4dfd-9C33-C92FC569472E"), block.MainBlockId);
                Assert.Equal("CAN MultiMessage Network", block.MainBlockInformation.Description);
                // Single with a predicate requires exactly one generator participant carrying the
                // block's build name.
                Assert.Single(host.Root.Generator.Participants, p => p.BuildParticipantName == "CAN_MultiMessage_Network__1");
            }
        }

        [Fact]
        public void ANewBlocksChannelNameThatIsTakenGetsTheNextFreeNumber()
        {
            using (var host = new TestHost())
            {
                // Trace: the first block is renamed "CAN Channel 3", and the second still gets
                // "CAN Channel 2". The second is then renamed "CAN Channel 3 #1". The third
                // block's default "CAN Channel 3" is taken, "#1" is taken, so it receives "#2".
                var first = host.NewBlock();
                host.Type.Edit(first, "ChannelName", "CAN Channel 3");
                var second = host.NewBlock();
                Assert.Equal("CAN Channel 2", TestHost.Parameter(second, "ChannelName"));
                host.Type.Edit(second, "ChannelName", "CAN Channel 3 #1");
                Assert.Equal("CAN Channel 3 #2", TestHost.Parameter(host.NewBlock(), "ChannelName"));
            }
        }
    }
}
