/*
 * Checks the source text that the root's Build generates for a CAN block in several setups, each
 * inside its own disposable TestHost. The private Build passes a target folder and the type's
 * function blocks to host.Root.Build and returns the code plus the status message list. The
 * internal overload, which EditTests also calls, uses a fresh host.Folder() and discards the
 * status. Linked cases first create a model with LinkTests.Model and link the block with
 * LinkTests.Linked. Some tests also inspect the files written into the target folder and the
 * messages collected in host.Messages.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torneTec.HostCoreServer;

namespace CANMM.Tests
{
    public class BuildTests
    {
        /// <summary>
        /// The function block list comes from host.Type, so blocks added or deleted through the
        /// type before this call decide what gets generated.
        /// </summary>
        private static string Build(TestHost host, string directory, out IList<ICoreMessageContainer> status)
        {
            return host.Root.Build(directory, host.Type.FcnBlocks, out status);
        }

        /// <summary>
        /// Shorthand for tests that only need the code. Each call uses a new folder from
        /// host.Folder(), so files copied by one build are not seen by the next.
        /// </summary>
        internal static string Build(TestHost host) { IList<ICoreMessageContainer> status; return Build(host, host.Folder(), out status); }

        [Fact]
        public void ANewBlockBuildsItsChannelForSimulatedHardware()
        {
            using (var host = new TestHost())
            {
                host.NewBlock();
                IList<ICoreMessageContainer> status;
                // A new, unlinked block is expected to build against a "Simulated" channel address
                // and to report a missing-hardware status.
                string code = Build(host, host.Folder(), out status);

                Assert.Contains("extern DsTIocnetChannelAddress * CANMMCAN_MultiMessage_Network__1ChannelAddress;", code);
                Assert.Contains("typedef struct pb_ISO11898_2_CANStruct", code);
                Assert.Contains("int fcnModuleCount;", code);
                Assert.Contains("UInt32 resIndex_CANChannel;", code);
                // These includes are matched as one string with "\n" separators, so a change in
                // their order or in the line endings fails the test.
                Assert.Contains("#include \"ISO11898_2_CAN.h\"\n#include <DsCanDef.h>\n#include <DsCanBoard.h>\n#include <DsCanCh.h>\n#include \"rtosal_task.h\"", code);
                Assert.Contains("pb_ISO11898_2_CANStruct_T g_CAN_MultiMessage_Network__1;", code);
                Assert.Contains("DsTIocnetChannelAddress* CANMMCAN_MultiMessage_Network__1ChannelAddress = &(CAN_MultiMessage_Network__1Simulated);", code);
                Assert.Contains("DsTCanBoard CANMM_board_CAN_MultiMessage_Network__1;", code);
                // For an unlinked block, slot 0 of fcnModules is created here and then bound to
                // the periodic task on the next line.
                Assert.Contains("g_CAN_MultiMessage_Network__1.MatlabBridge.fcnModules[0] = DsCFcnModule::create(ErrorList,pApp);", code);
                Assert.Contains("pRtosAlPeriodic_Task_1->bindFcnModule(ErrorList, g_CAN_MultiMessage_Network__1.MatlabBridge.fcnModules[0]);", code);
                Assert.Contains("DsCanBoard_update(CANMM_board_CAN_MultiMessage_Network__1);", code);
                Assert.Contains("g_ResourceMap[0] = DS_IO_CH(", code);
                // The BaudRate parameter of a new block is 500.0 (see CreationTests), and it is
                // expected here as 500000.
                Assert.Contains("DsCanCh_setBaudRate(CANMM_channel_CAN_MultiMessage_Network__1, 500000);", code);
                // Termination "Off" on a new block is expected to map to
                // DSCAN_CH_TERMINATION_NONE.
                Assert.Contains("DsCanCh_setTermination(CANMM_channel_CAN_MultiMessage_Network__1, DSCAN_CH_TERMINATION_NONE);", code);
                Assert.Contains("DsCanCh_setTransceiver(CANMM_channel_CAN_MultiMessage_Network__1, DSCAN_CH_TRANSCEIVER_CAN_ISO11898_2);", code);
                Assert.Contains("DsCanCh_apply(CANMM_channel_CAN_MultiMessage_Network__1);", code);
                Assert.Contains("library dscandrv\nlibrary dsj1939drv", code);
                Assert.Contains("ISO11898_2_CAN.cpp", code);
                // Single fails unless status holds exactly one message, so any extra status entry
                // breaks this test.
                Assert.Contains("No hardware resources", status.Single().Message);
            }
        }

        [Fact]
        public void ALinkedBlockBuildsWithTheModelsAddressAndFunctionModulesAndCopiesTheBusConfiguration()
        {
            using (var host = new TestHost())
            {
                string model = LinkTests.Model(host);
                // Places a bus configuration file beside the model file. The assertion below
                // expects its content to be copied into the target folder as App.cancfg.
                File.WriteAllText(Path.Combine(Path.GetDirectoryName(model), "MyModel_RTICANMM.cancfg"), "bus configuration");
                LinkTests.Linked(host, model);
                string target = host.Folder();
                IList<ICoreMessageContainer> status;
                string code = Build(host, target, out status);

                // Once linked, the channel takes the model's address variable instead of the
                // simulated one.
                Assert.Contains("DsTIocnetChannelAddress * RTICANMM_Powertrain_Address;", code);
                Assert.DoesNotContain("Simulated = DS_IO_NONE", code);
                // The model's receive function module is expected in slot 1 of fcnModules.
                Assert.Contains("g_CAN_MultiMessage_Network__1.MatlabBridge.fcnModules[1] = pFcnModule_Powertrain_Rx;", code);
                Assert.Contains("DsCanCh_setDescriptor(CANMM_channel_CAN_MultiMessage_Network__1, \"Powertrain_CAN\");", code);
                // The termination comes from the linked model, so it differs from the NONE that an
                // unlinked block builds with.
                Assert.Contains("DsCanCh_setTermination(CANMM_channel_CAN_MultiMessage_Network__1, DSCAN_CH_TERMINATION_PARALLEL_AB);", code);
                Assert.Equal("bus configuration", File.ReadAllText(Path.Combine(target, "App.cancfg")));

                // This second build reuses the same target, which already holds App.cancfg from
                // the first build. It is expected to log exactly one message,
                // PROBLEM_COPYING_BUSCFGFILE, and no other.
                Build(host, target, out status);
                Assert.Equal(new[] { "PROBLEM_COPYING_BUSCFGFILE" }, host.Messages);
            }
        }

        [Fact]
        public void AnIndependentModelBlockGetsTheShortChannelInitialization()
        {
            using (var host = new TestHost())
            {
                // Rewrites the model's BlockState from Configured to IndependentMode before
                // linking.
                LinkTests.Linked(host, LinkTests.Model(host, "BlockState=\"Configured\"", "BlockState=\"IndependentMode\""));
                string code = Build(host);
                // The run of spaces must match the generated text exactly. The missing
                // DsCanCh_setBaudRate call shows that the full channel setup is skipped.
                Assert.Contains("DsTCanCh     CANMM_channel_CAN_MultiMessage_Network__1;", code);
                Assert.DoesNotContain("DsCanCh_setBaudRate", code);
            }
        }

        [Fact]
        public void APiggybackBlockBuildsItsParametersAccessPointsSignalsAndLibraries()
        {
            // The host is built with the PiggyA.xml description, and the model's transceiver type
            // is then rewritten to PIGGYBACK.
            using (var host = new TestHost("PiggyA.xml"))
            {
                LinkTests.Linked(host, LinkTests.Model(host, "<TransceiverType>ISO11898_2", "<TransceiverType>PIGGYBACK"));
                string code = Build(host);

                Assert.Contains("typedef struct pb_PiggyAStruct", code);
                Assert.Contains("} Wakeup;", code);
                Assert.Contains("UInt8 Slew_Rate;", code);
                // Slew_Rate is the piggyback's additional parameter, and the generated code
                // assigns it into the block's global struct.
                Assert.Contains("g_CAN_MultiMessage_Network__1.Slew_Rate = 3;", code);
                Assert.Contains("pb_PiggyA_Init(ErrorList, &g_CAN_MultiMessage_Network__1, \"CAN_MultiMessage_Network__1\");", code);
                Assert.Contains("pb_PiggyA_Start(ErrorList, &g_CAN_MultiMessage_Network__1);", code);
                Assert.Contains("pb_PiggyA_WakeupEntry(&g_CAN_MultiMessage_Network__1);", code);
                Assert.Contains("pb_PiggyA_WriteWakeup(&g_CAN_MultiMessage_Network__1, &Body_Controller_WakeupRequest_in);", code);
                // Path.Combine is used so that the expected library path has the separator of the
                // platform running the test.
                Assert.Contains("library " + Path.Combine("lib", "piggya.a"), code);
            }
        }

        [Fact]
        public void ADeletedBlockIsNotBuiltAndAModelWithoutBusConfigurationCopiesNothing()
        {
            using (var host = new TestHost())
            {
                // The linked block is created first and becomes __1. The new block is __2, and
                // FcnBlocks.First() is expected to be the linked block that gets deleted.
                LinkTests.Linked(host, LinkTests.Model(host));
                host.NewBlock();
                host.Type.Delete(host.Type.FcnBlocks.First());
                string target = host.Folder();
                IList<ICoreMessageContainer> status;
                string code = Build(host, target, out status);

                Assert.DoesNotContain("g_CAN_MultiMessage_Network__1", code);
                Assert.Contains("pb_ISO11898_2_CANStruct_T g_CAN_MultiMessage_Network__2;", code);
                // The model here has no .cancfg file beside it, so the build is expected to copy
                // nothing and to log nothing.
                Assert.Empty(Directory.GetFiles(target));
                Assert.Empty(host.Messages);
            }
        }
    }
}
