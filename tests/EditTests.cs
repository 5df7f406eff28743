/*
 * Edits block parameters through host.Type.Edit and checks what follows from each change: value
 * ranges, signal ports, the requirement unit, warnings and piggyback-driven additional parameters.
 * The helpers Range, Ports and Unit read those results back from a block. Several tests chain
 * edits, so the order of the edits is part of what they check.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torneTec.HostCoreServer;

namespace CANMM.Tests
{
    public class EditTests
    {
        /// <summary>
        /// The range is compared as text, so the expected strings depend on its formatting, such as
        /// "1,6 kOhm" with a comma.
        /// </summary>
        private static string Range(IPluginFunctionBlock block, string name) { return TestHost.Value(block, name).Range.ToString(); }

        private static string[] Ports(IPluginFunctionBlock block) { return block.SignalPorts.Select(p => p.Potential.WiringLabel).ToArray(); }

        /// <summary>
        /// Single fails unless the requirement tree has exactly one atom with exactly one
        /// ChannelType property.
        /// </summary>
        private static string Unit(IPluginFunctionBlock block)
        {
            return block.HwRequirements.AbstractRequirementTree.DeepAtoms.Single().RequiredProperties.Single(p => p.Name == "ChannelType").Unit;
        }

        [Fact]
        public void ISO11898_3AppliesItsRangesAndWarnsAboutValuesOutOfThem()
        {
            using (var host = new TestHost())
            {
                var block = host.NewBlock();
                host.Type.Edit(block, "TransceiverType", "ISO11898_3");
                // ISO11898_3 narrows BaudRate to 40 to 125, which excludes the default 500, and
                // its termination range excludes Off. Hence the single warning names both
                // parameters with their current values.
                Assert.Equal("40 to 125", Range(block, "BaudRate"));
                Assert.Equal("1,6 kOhm, 10 kOhm", Range(block, "Termination"));
                Assert.Equal("False", Range(block, "FeedThroughMode"));
                Assert.Equal(new[] { "PinA", "PinB", "Reference" }, Ports(block));
                // The global MessageLog must hold exactly this one message.
                var warning = torneTec.Common.MessageHandler.MessageLog.Messages.Single();
                Assert.Equal("WARNING_AFTER_TRANSCEIVER_TYPE_IS_CHANGED", warning.GetType().Name);
                Assert.Equal("Baud rate (500), Termination (Off)", warning.Parameters.Single());
            }
        }

        [Fact]
        public void FeedThroughOnABusChannelAppliesTheFeedThroughDescription()
        {
            using (var host = new TestHost())
            {
                var block = host.NewBlock();
                // Switching to Bus makes FeedThroughMode editable. Turning it on then gives four
                // pins, the unit ISO11898_2_FT and four concrete pin roles.
                host.Type.Edit(block, "ChannelType", "Bus");
                Assert.False(TestHost.Value(block, "FeedThroughMode").ReadOnly);
                host.Type.Edit(block, "FeedThroughMode", "true");
                Assert.Equal(new[] { "PinA", "PinB", "PinC", "PinD" }, Ports(block));
                Assert.Equal("ISO11898_2_FT", Unit(block));
                var concrete = block.HwRequirements.ConcreteRequirements;
                Assert.Equal(4, concrete.GetChannelRole(concrete.InternalTree.DeepAtoms.Single()).PinRoles.Count);

                // Returning to CAN limits the transceivers to the two standards, forces
                // feed-through back to False, and logs exactly one channel-type warning.
                host.Type.Edit(block, "ChannelType", "CAN");
                Assert.Equal("ISO11898_2, ISO11898_3", Range(block, "TransceiverType"));
                Assert.Equal("False", Range(block, "FeedThroughMode"));
                Assert.Equal(new[] { "WARNING_AFTER_CHANNEL_TYPE_IS_CHANGED" }, host.Messages);
            }
        }

        [Fact]
        public void FeedThroughOffUnderISO11898_3KeepsTheISO11898_3Description()
        {
            using (var host = new TestHost())
            {
                var block = host.NewBlock();
                host.Type.Edit(block, "ChannelType", "Bus");
                host.Type.Edit(block, "FeedThroughMode", "true");
                // Trace: Bus, then feed-through on, then ISO11898_3, then feed-through off. The
                // build must then use the ISO11898_3 struct rather than fall back to ISO11898_2.
                host.Type.Edit(block, "TransceiverType", "ISO11898_3");
                host.Type.Edit(block, "FeedThroughMode", "false");
                Assert.Contains("typedef struct pb_ISO11898_3_CANStruct", BuildTests.Build(host));
            }
        }

        [Fact]
        public void APiggybackTransceiverAppliesTheFirstConfigurationAndTheChosenOne()
        {
            using (var host = new TestHost())
            {
                string description = File.ReadAllText(TestHost.DataFile("PiggyA.xml"));
                // The second description is the first one with "Slew Rate" renamed "Edge Rate" and
                // "PinC" renamed "PinD", so the chosen configuration can be told apart by its
                // parameter name and its third port.
                string folder = host.PiggybackFolder(new KeyValuePair<string, string>("PiggyA.xml", description),
                    new KeyValuePair<string, string>("PiggyB.xml", description.Replace("Slew Rate", "Edge Rate").Replace("PinC", "PinD")));
                host.Load(folder);
                var block = host.NewBlock();
                host.Type.Edit(block, "ChannelType", "Bus");
                host.Type.Edit(block, "TransceiverType", "PIGGYBACK");

                string first = (string)TestHost.Parameter(block, "PiggyBackConfiguration");
                // The test does not fix which configuration is applied first, so it reads the
                // current one and picks the other for the switch.
                string other = first == "PiggyA" ? "PiggyB" : "PiggyA";
                // The description's "Slew Rate" shows up as the parameter name "Slew_Rate".
                Assert.Equal(first == "PiggyA" ? "Slew_Rate" : "Edge_Rate", block.ConfigRootNode.GetNode(DataModelStrings.PluginSection + "\\AdditionalParameters").Names.First());
                var wakeupRequest = (PluginFunctionSignal)((IPluginFunction)block.GetSubElement("Wakeup")).GetFunctionPort("WakeupRequest");
                Assert.Equal(1.0, wakeupRequest.Node.GetValue("MaxDefault").Value);
                Assert.Equal("PIGGYBACK", Unit(block));
                Assert.Equal("Bus", block.HwRequirements.AbstractRequirementTree.DeepAtoms.Single().Type);

                // Switching the configuration replaces both the additional parameters and the
                // third port's wiring label.
                host.Type.Edit(block, "PiggyBackConfiguration", other);
                Assert.Equal(other == "PiggyA" ? "Slew_Rate" : "Edge_Rate", block.ConfigRootNode.GetNode(DataModelStrings.PluginSection + "\\AdditionalParameters").Names.First());
                Assert.Equal(other == "PiggyA" ? "PinC" : "PinD", Ports(block)[2]);
            }
        }

        [Fact]
        public void APiggybackTransceiverWithoutConfigurationsKeepsThePlaceholderReadOnly()
        {
            using (var host = new TestHost())
            {
                // No piggyback folder is loaded, so the placeholder stays in place and stays
                // read-only.
                var block = host.NewBlock();
                host.Type.Edit(block, "ChannelType", "Bus");
                host.Type.Edit(block, "TransceiverType", "PIGGYBACK");
                Assert.Equal("_%_NoPiggybackConfigFiles_%_", TestHost.Parameter(block, "PiggyBackConfiguration"));
                Assert.True(TestHost.Value(block, "PiggyBackConfiguration").ReadOnly);
            }
        }

        [Fact]
        public void AChannelNameIsTrimmedAndAnotherBlocksNameIsFlaggedOnline()
        {
            using (var host = new TestHost())
            {
                var block = host.NewBlock();
                host.NewBlock();
                // Edit returns a check result. Surrounding spaces are trimmed and the edit passes
                // as Ok.
                Assert.Equal(CheckResultCode.Ok, host.Type.Edit(block, "ChannelName", "  Powertrain  "));
                Assert.Equal("Powertrain", TestHost.Parameter(block, "ChannelName"));
                // "CAN Channel 2" is the other block's default name, so the edit is flagged as a
                // Warning, not rejected.
                Assert.Equal(CheckResultCode.Warning, host.Type.Edit(block, "ChannelName", "CAN Channel 2"));
            }
        }
    }
}
