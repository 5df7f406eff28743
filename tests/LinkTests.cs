/*
 * Tests that link a function block to a model file and then check the block's parameters. Each
 * test first calls Model, which copies Model.xml from the test data into a fresh temporary folder,
 * optionally with one text replacement. It then calls Linked, which creates a block, opens that
 * copy in the host's model and links the block to it. Parameter reads a plug-in parameter's value,
 * while Value returns the parameter object so its ReadOnly flag and Range can be checked. The
 * host's message log shows whether linking reported a problem.
 */
using System.IO;
using System.Linq;
using torneTec.HostCoreServer;

namespace CANMM.Tests
{
    public class LinkTests
    {
        /// <summary>Writes the test model with the given replacements into the host's folder and returns its path.</summary>
        internal static string Model(TestHost host, string from = null, string to = null)
        {
            // The source model sits in the Data folder next to the test binary and is never
            // changed; every call writes a new copy.
            string text = File.ReadAllText(TestHost.DataFile("Model.xml"));
            string path = Path.Combine(host.Folder(), "MyModel.xml");
            // Replace swaps every occurrence of from. The search strings therefore include the
            // opening tag, so that only one element's content changes.
            File.WriteAllText(path, from == null ? text : text.Replace(from, to));
            return path;
        }

        /// <summary>
        /// The block is created before the model is opened, and Link runs only after Open, so the
        /// block is linked to the model just written.
        /// </summary>
        internal static PluginFunctionBlock Linked(TestHost host, string model)
        {
            var block = host.NewBlock();
            host.Root.Model.Open(model, host.Root.Application);
            host.Root.Model.Link(block);
            return block;
        }

        [Fact]
        public void LinkingTakesTheSettingsFromTheModelPortAndLocksThem()
        {
            using (var host = new TestHost())
            {
                var block = Linked(host, Model(host));
                // Each of these four settings must be read-only while the block is linked. The
                // name is passed as the assertion message so that a failure shows which setting it
                // was.
                foreach (var name in new[] { "ChannelName", "BaudRate", "Termination", "TransceiverType" })
                {
                    Assert.True(TestHost.Value(block, name).ReadOnly, name);
                }
                Assert.Equal("Powertrain CAN", TestHost.Parameter(block, "ChannelName"));
                Assert.Equal(250.0, TestHost.Parameter(block, "BaudRate"));
                Assert.Equal("On", TestHost.Parameter(block, "Termination"));
                Assert.Equal("RTICANMM_", TestHost.Parameter(block, "GChanAddressPrefix"));
                // The middle part equals the model's RtCodeMidpart content "Powertrain", which the
                // empty-midpart test blanks out.
                Assert.Equal("Powertrain", TestHost.Parameter(block, "GChanAddressMiddle"));
                Assert.Equal("_Address", TestHost.Parameter(block, "GchanAddressPostfix"));
                Assert.Equal("DsTIocnetChannelAddress *", TestHost.Parameter(block, "GChanAddressType"));
                // Each block variation in the model becomes a child node under BlockVariations, in
                // this order.
                Assert.Equal(new[] { "Variation1", "Variation2" }, block.ConfigRootNode.GetNode(DataModelStrings.PluginSection + "\\BlockVariations").Names);
                Assert.Equal("powertrain_v2.dbc", TestHost.Parameter(block, "BlockVariations\\Variation2\\Filename"));
                // The model's transceiver is ISO11898_2, the text the next test replaces, and it
                // gives a baud rate range of 40 to 1000.
                Assert.Equal("40 to 1000", TestHost.Value(block, "BaudRate").Range.ToString());
                // A valid model logs no messages at all.
                Assert.Empty(host.Messages);
            }
        }

        [Fact]
        public void AnUnknownTransceiverTypeBecomesISO11898_3AndPiggybackMakesABusChannel()
        {
            using (var host = new TestHost())
            {
                // LIN is not a transceiver type the plug-in offers, so the setting falls back to
                // ISO11898_3, which narrows the baud range to 40 to 125.
                var unknown = Linked(host, Model(host, "<TransceiverType>ISO11898_2", "<TransceiverType>LIN"));
                Assert.Equal("ISO11898_3", TestHost.Parameter(unknown, "TransceiverType"));
                Assert.Equal("40 to 125", TestHost.Value(unknown, "BaudRate").Range.ToString());
            }

            // This host has one piggyback description, so PIGGYBACK appears as a third transceiver
            // type.
            using (var host = new TestHost("PiggyA.xml"))
            {
                var piggyback = Linked(host, Model(host, "<TransceiverType>ISO11898_2", "<TransceiverType>PIGGYBACK"));
                Assert.Equal("Bus", TestHost.Parameter(piggyback, "ChannelType"));
                // Single fails unless the requirement tree holds exactly one atom.
                Assert.Equal("Bus", piggyback.HwRequirements.AbstractRequirementTree.DeepAtoms.Single().Type);
                Assert.Equal("ISO11898_2, ISO11898_3, PIGGYBACK", TestHost.Value(piggyback, "TransceiverType").Range.ToString());
                Assert.Equal("5 to 1000", TestHost.Value(piggyback, "BaudRate").Range.ToString());
            }
        }

        [Fact]
        public void AnEmptyMidpartIsReportedAsAnInvalidConfiguration()
        {
            using (var host = new TestHost())
            {
                // The return value is not needed here. Only the log matters, and it must hold
                // exactly one entry.
                Linked(host, Model(host, "<RtCodeMidpart>Powertrain</RtCodeMidpart>", "<RtCodeMidpart></RtCodeMidpart>"));
                Assert.Equal(new[] { "INVALID_CONFIGURATION" }, host.Messages);
            }
        }

        [Fact]
        public void AModelChangeIsAppliedAndUnlinkingRestoresTheDefaults()
        {
            using (var host = new TestHost())
            {
                var block = Linked(host, Model(host));
                // Model writes into a new temporary folder, so the changed model goes to a
                // different file and the first copy stays as it was.
                host.Root.Model.Change(Model(host, "<ControllerName>Powertrain CAN", "<ControllerName>Chassis CAN"));
                Assert.Equal("Chassis CAN", TestHost.Parameter(block, "ChannelName"));
                Assert.True(TestHost.Value(block, "ChannelName").ReadOnly);

                // Unlinking restores the defaults and makes the fields editable again. The
                // BlockVariations node is removed entirely, not just emptied.
                host.Root.Model.Unlink(block);
                Assert.Equal("CAN Channel 1", TestHost.Parameter(block, "ChannelName"));
                Assert.False(TestHost.Value(block, "ChannelName").ReadOnly);
                Assert.False(TestHost.Value(block, "BaudRate").ReadOnly);
                Assert.Equal("CANMM", TestHost.Parameter(block, "GChanAddressPrefix"));
                Assert.Equal("", TestHost.Parameter(block, "GChanAddressMiddle"));
                Assert.Null(block.ConfigRootNode.GetNode(DataModelStrings.PluginSection + "\\BlockVariations"));
            }
        }
    }
}
