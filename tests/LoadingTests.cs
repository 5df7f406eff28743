/*
 * Tests loading of the plug-in type and the mapping between plug-in and system-configuration
 * enums. The first test lays out a piggyback folder with two valid descriptions, one that is not
 * well-formed XML and one that is well-formed but has an extra element. It then reloads the type
 * and checks the plug-in's identity, the transceiver and piggyback files it found, and the
 * messages it logged. The second test puts a description with the same name in both the installed
 * folder and the test folder. The third test checks SysConfTypeConverter in both directions.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torneTec.HostCoreServer;
using torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin;
using SysConf = torneTec.HostCoreServer.SystemConfiguration;

namespace CANMM.Tests
{
    public class LoadingTests
    {
        [Fact]
        public void LoadingFindsTheTransceiversAndTheValidPiggybacksAndReportsTheMalformedOne()
        {
            using (var host = new TestHost())
            {
                string good = File.ReadAllText(TestHost.DataFile("PiggyA.xml"));
                // Invalid.xml stays well-formed, but the unknown element placed before CModule
                // makes it fail as a description.
                string folder = host.PiggybackFolder(new KeyValuePair<string, string>("GoodOne.xml", good), new KeyValuePair<string, string>("GoodTwo.xml", good),
                    new KeyValuePair<string, string>("Broken.xml", "<BusPiggybackConfiguration><unclosed></BusPiggybackConfiguration>"),
                    new KeyValuePair<string, string>("Invalid.xml", good.Replace("<CModule>", "<Unknown/><CModule>")));
                // The TestHost constructor has already loaded the type once. Clearing the log here
                // leaves only the messages from the load below.
                torneTec.Common.MessageHandler.MessageLog.Clear();
                // Load replaces host.Type, so host.Plugin now refers to the plug-in loaded with
                // this folder.
                host.Load(folder);
                var plugin = host.Plugin;

                Assert.Equal("SmartHil", plugin.TypeId.system);
                Assert.Equal("SmartHil_CANMultiMessage", plugin.TypeId.typeName);
                Assert.Equal("1.1.1", plugin.TypeId.pluginVersion);
                // The names are sorted because the plug-in's order is not part of what is checked.
                Assert.Equal(new[] { "ISO11898_2_CAN", "ISO11898_2_CAN_FT", "ISO11898_3_CAN" }, plugin.OnBoardTransceiverConfigurationFilenames.Select(Path.GetFileNameWithoutExtension).OrderBy(n => n));
                Assert.Equal(new[] { "GoodOne", "GoodTwo" }, plugin.PiggybackConfigurationFilenames.Select(Path.GetFileNameWithoutExtension).OrderBy(n => n));
                // Messages holds the type names of the log entries, sorted here. Only GoodOne and
                // GoodTwo are kept as piggybacks.
                Assert.Equal(new[] { "TRANSCEIVER_DESCRIPTION_NOT_VALID", "TRANSCEIVER_DESCRIPTION_NOT_VALID", "XML_FILE_NOT_VALID" }, host.Messages.OrderBy(m => m));
            }
        }

        [Fact]
        public void APiggybackInTwoFoldersIsReportedAndTheFirstKept()
        {
            // This is the plug-in's installed piggyback location. The test creates it, and the
            // finally block deletes it with all its contents even when an assertion fails.
            string installed = PluginStrings.Block.PiggyBackConfigurations;
            Directory.CreateDirectory(installed);
            try
            {
                File.Copy(TestHost.DataFile("PiggyA.xml"), Path.Combine(installed, "Same.xml"), true);
                // The host writes its own Same.xml into its temporary folder, so the same name now
                // exists in two folders.
                using (var host = new TestHost("Same.xml"))
                {
                    // Only the installed copy's path is kept, and the clash is logged once.
                    Assert.Equal(new[] { Path.Combine(installed, "Same.xml") }, host.Plugin.PiggybackConfigurationFilenames);
                    Assert.Equal(new[] { "DUPLICATE_PIGGYBACK_CONFIGURATION" }, host.Messages);
                }
            }
            finally
            {
                Directory.Delete(installed, true);
            }
        }

        [Fact]
        public void TheConverterMapsDirectionsStatesAndBlockStates()
        {
            Assert.Equal(SignalFlowDirection.Input, SysConfTypeConverter.Convert(SysConf.SignalDirection.Input));
            Assert.Equal(SignalFlowDirection.Output, SysConfTypeConverter.Convert(SysConf.SignalDirection.Output));
            Assert.Equal(SysConf.SignalDirection.Inout, SysConfTypeConverter.Convert(SignalFlowDirection.Inout));
            // LocalInput maps to Output, not to Input.
            Assert.Equal(SysConf.SignalDirection.Output, SysConfTypeConverter.Convert(SignalFlowDirection.LocalInput));
            // The state names differ between the two sides: CONNECTED becomes InHardware, and
            // InSim becomes Normal.
            Assert.Equal(PortStatus.InHardware, SysConfTypeConverter.Convert(SysConf.PortState.CONNECTED));
            Assert.Equal(SysConf.PortState.Normal, SysConfTypeConverter.Convert(PortStatus.InSim));
            Assert.Equal(SignalFlowDirection.LowPowerInput, SysConfTypeConverter.Convert(SysConf.PortDirection.LowPowerInput));
            Assert.Equal(BlockStatus.Physical, SysConfTypeConverter.Convert(SysConf.BlockState.Configured));
            Assert.Equal(SysConf.BlockState.Configured, SysConfTypeConverter.Convert(BlockStatus.Physical));
        }
    }
}
