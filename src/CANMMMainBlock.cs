/*
 * Drives the main block of a CAN channel function block. It builds the block's function, model
 * link signal and configuration parameters, then keeps the transceiver type, feed-through mode,
 * piggyback file, channel type, baud rate and termination consistent with one another. Changes
 * arrive three ways: property-grid action handlers edit a working copy, a link to a CANMM
 * configuration port loads and locks values from the model, and core system configuration changes
 * reload from that port. Most paths resolve a transceiver key from two dictionaries built from
 * configuration file names, then run the CustomTransceiver remove, initialize and add sequence.
 * BlockConfiguration and the file-name lists must exist before any handler or import runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using torneTec.HostCoreServer.SystemConfiguration;
using torneTec.HostCoreServer;
using torneTec.HostCoreServer.DataModelActions;
using torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin.Messages;
using torneTec.HostCoreServer.ModelSupport;

namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin
{
    /// <summary>
    /// FunctionBlock is passed to the base constructor and reassigned on import. It is the
    /// data-model node that every method here reads and writes.
    /// </summary>
    public class CANMMMainBlock : BusMainBlock
    {
        /// <summary>
        /// Function that holds the model link signal. It is created in InitializeFunctionBlocks or
        /// looked up by name in ImportFromFunctionBlocks.
        /// </summary>
        private IPluginFunction m_FunctionMatlabConnection;

        /// <summary>
        /// Outgoing link signal of type CANMM that allows at most one link. Its LinkChanged event
        /// drives ModelConfigurationLinkChanged.
        /// </summary>
        private IPluginFunctionSignal m_FunctionSignal;

        /// <summary>
        /// Port of the linked model configuration. UpdateConfiguration sets it and the unlink
        /// branch clears it; SystemConfigurationChanged reloads only while it is set and connected.
        /// </summary>
        private IConfigurationPort m_ConnectedConfigurationPort = null;

        /// <summary>
        /// Typed view of the block's configuration parameters. It is null until
        /// InitializeFunctionBlocks or ImportFromFunctionBlocks creates it, and nearly every method
        /// reads it without a null check.
        /// </summary>
        private BlockConfiguration m_BlockConfiguration;

        /// <summary>
        /// The built-in transceiver type names.
        /// </summary>
        private IList<string> m_BuildInTransceiverTypes;

        /// <summary>
        /// Custom transceiver
        /// </summary>
        private CustomTransceiver m_CustomTransceiver;

        /// <summary>
        /// The Piggyback configuration file names.
        /// </summary>
        private IList<string> m_PiggybackConfigurationFilenames;

        /// <summary>
        /// The Piggyback type itemlist for configuration parameter range.
        /// </summary>
        private IList<string> m_PiggybackTypeItemlist;

        /// <summary>
        /// Dictionary for Piggyback types and his counterpart file names.
        /// </summary>
        private readonly Dictionary<string, string> m_CurrentPiggybackTypes;

        /// <summary>
        /// The on board transceiver configuration file names.
        /// </summary>
        private IList<string> m_OnBoardTransceiverConfigurationFilenames;

        /// <summary>
        /// The on board transceiver type itemlist for configuration parameter range.
        /// </summary>
        private IList<string> m_OnBoardTransceiverTypeItemlist;

        /// <summary>
        /// Dictionary for on board transceiver types and his counterpart configuration file names.
        /// </summary>
        private readonly Dictionary<string, string> m_CurrentOnBoardTransceiverTypes;

        /// <summary>
        /// Loading phase flag.
        /// </summary>
        private bool m_LoadingPhase;

        /// <summary>
        /// Determines whether Piggyback configuration was not found.
        /// </summary>
        private bool m_PiggybackConfigurationNotFound;

        /// <summary>
        /// Determines whether the block is connected to a model configuration.
        /// </summary>
        private bool m_ConnectedToModel;

        /// <summary>
        /// Attaches to action event.
        /// </summary>
        private void AttachPropertyGridActionHandlers()
        {
            // Each handler is subscribed only when its parameter exists under the plugin section,
            // so a missing parameter gets no handler and raises no error.
            IConsistentValue feedthroughmode;
            if (FunctionBlock.ConfigRootNode.TryGetValue(DataModelStrings.PluginSection + "\\FeedThroughMode", out feedthroughmode))
            {
                feedthroughmode.ActionEvent += FeedThroughModeChanged;
            }

            IConsistentValue transeivertype;
            if (FunctionBlock.ConfigRootNode.TryGetValue(DataModelStrings.PluginSection + "\\TransceiverType", out transeivertype))
            {
                transeivertype.ActionEvent += TransceiverTypeChanged;
            }

            IConsistentValue piggybackconfiguration;
            if (FunctionBlock.ConfigRootNode.TryGetValue(DataModelStrings.PluginSection + "\\PiggyBackConfiguration", out piggybackconfiguration))
            {
                piggybackconfiguration.ActionEvent += PiggybackChanged;
            }

            IConsistentValue channeltype;
            if (FunctionBlock.ConfigRootNode.TryGetValue(DataModelStrings.PluginSection + "\\ChannelType", out channeltype))
            {
                channeltype.ActionEvent += ChannelTypeChanged;
            }

            IConsistentValue channelname;
            if (FunctionBlock.ConfigRootNode.TryGetValue(DataModelStrings.PluginSection + "\\ChannelName", out channelname))
            {
                channelname.ActionEvent += ChannelNameChanged;
            }

            // The core component's ConfigurationChanged event lets the block re-read a linked
            // model configuration after a system change. If either cast yields null, this
            // subscription is skipped.
            var systemConfiguration = FunctionBlock.Parent.FuncLibRoot.SystemConfig as ISystemConfiguration;
            if (systemConfiguration != null)
            {
                var coreSystemConfigurationComponent = systemConfiguration.GetComponent(ComponentType.Core) as ICoreSystemConfigurationComponent;
                if (coreSystemConfigurationComponent != null)
                {
                    coreSystemConfigurationComponent.ConfigurationChanged += SystemConfigurationChanged;
                }
            }
        }

        /// <summary>
        /// Re-reads the linked port after a system configuration change and decides whether the
        /// transceiver structure must be rebuilt. The old type and mode are captured first, so the
        /// test at the end can see whether the reload changed them.
        /// </summary>
        private void SystemConfigurationChanged(object sender, BlockChangedEventArgs e)
        {
            var oldTransceiver = BlockConfiguration.TransceiverType;
            var oldFeedThroughMode = BlockConfiguration.FeedThroughMode;

            // The reload happens only while a port is linked and connected, and only when the
            // event reports modified ports. Otherwise only the final test runs, and that test
            // still fires for a piggyback transceiver.
            if ((m_ConnectedConfigurationPort != null) && (m_ConnectedConfigurationPort.PortState == PortState.CONNECTED))
            {
                if (e.ModifiedPorts.Count > 0)
                {
                    ConfigurationChanged(m_ConnectedConfigurationPort);

                    // The reloaded values come from the model, so they are locked. Feed-through
                    // stays editable unless the transceiver is ISO11898_3, or ISO11898_2 on a CAN
                    // channel.
                    BlockConfiguration.TransceiverTypeReadOnly = true;
                    BlockConfiguration.ChannelNameReadOnly = true;
                    BlockConfiguration.BaudrateReadOnly = true;
                    BlockConfiguration.TerminationReadOnly = true;
                    if ((BlockConfiguration.TransceiverType == PluginStrings.TransceiverTypes.ISO11898_3)
                         || ((BlockConfiguration.ChannelType == ChannelTypeNames.CAN) && (BlockConfiguration.TransceiverType == PluginStrings.TransceiverTypes.ISO11898_2)))
                    {
                        BlockConfiguration.FeedThroughModeReadOnly = true;
                    }
                    else
                    {
                        BlockConfiguration.FeedThroughModeReadOnly = false;
                    }

                    // Piggyback and feed-through exclude each other. A piggyback transceiver
                    // enables the piggyback file choice and disables feed-through; any other type
                    // does the reverse.
                    if (BlockConfiguration.TransceiverType == PluginStrings.TransceiverTypes.PIGGYBACK)
                    {
                        BlockConfiguration.PiggybackEnabled = true;
                        BlockConfiguration.PiggybackReadOnly = false;
                        BlockConfiguration.FeedThroughModeEnabled = false;
                    }
                    else
                    {
                        BlockConfiguration.FeedThroughModeEnabled = true;
                        BlockConfiguration.PiggybackReadOnly = true;
                        BlockConfiguration.PiggybackEnabled = false;
                    }
                }
            }

            // Piggyback is rebuilt on every notification, even with type and mode unchanged,
            // because its key comes from the selected file, which this comparison does not cover.
            // Example: ISO11898_2 with feed-through false reloading as ISO11898_2 with true
            // rebuilds with the ISO11898_2_CAN_FT key.
            if ((oldTransceiver != BlockConfiguration.TransceiverType) || (oldFeedThroughMode != BlockConfiguration.FeedThroughMode) || (BlockConfiguration.TransceiverType == PluginStrings.TransceiverTypes.PIGGYBACK))
            {
                ConfigureTransceiverOnConfigurationChange();
                FunctionBlock.TriggerUpdate();
            }
        }

        /// <summary>
        /// Feed through mode changed to new value.
        /// </summary>
        /// <param name="sender">Information according event sender.</param>
        /// <param name="e">EventArgs.</param>
        [Action(ActionTarget.Default)]
        private void FeedThroughModeChanged(object sender, ActionEventArgs e)
        {
            // Works on the working copy. The new feed-through value is the sender's own value, and
            // the sibling parameters are read from the sender's parent node.
            var workingConfigParameter = sender as IWorkingValue;
            if (workingConfigParameter != null)
            {
                var workingConfigNode = (WorkingNode)workingConfigParameter.Parent;
                var workingConfigParameterChannelType = workingConfigNode.GetValue("ChannelType");
                var workingConfigParameterTransceiverTyp = workingConfigNode.GetValue("TransceiverType");
                var transceiverType = EnumOperator.CreateEnumValue<PluginStrings.TransceiverTypes>(workingConfigParameterTransceiverTyp.Value);

                // A failed check aborts only when the change comes from a user action event. In
                // other check contexts the transceiver is rebuilt anyway.
                var context = DataModelHelper.GetCheckContext(workingConfigParameter);
                var check = workingConfigParameter.Check();
                if ((context == CheckContext.OnActionEvent) && (check != CheckResultCode.Passed))
                {
                    MessageSender.Submit(new INVALID_FEED_THROUGH_MODE_PARAMETER_VALUE());
                    return;
                }

                string transceiverKey;
                // ISO11898_3 always uses the ISO11898_3_CAN file, whatever the mode. Otherwise
                // true selects ISO11898_2_CAN_FT and false selects ISO11898_2_CAN. A key absent
                // from the dictionary throws KeyNotFoundException, so these names must be among
                // the on-board files.
                if (transceiverType == PluginStrings.TransceiverTypes.ISO11898_3)
                {
                    transceiverKey = m_CurrentOnBoardTransceiverTypes["ISO11898_3_CAN"];
                }
                else if ((bool)workingConfigParameter.Value)
                {
                    transceiverKey = m_CurrentOnBoardTransceiverTypes["ISO11898_2_CAN_FT"];
                }
                else
                {
                    transceiverKey = m_CurrentOnBoardTransceiverTypes["ISO11898_2_CAN"];
                }

                // Feed-through stays editable only for a Bus channel with ISO11898_2. Every other
                // combination locks it after this change.
                if ((workingConfigParameterChannelType.Value.ToString() == ChannelTypeNames.Bus)
                    && (transceiverType == PluginStrings.TransceiverTypes.ISO11898_2))
                {
                    workingConfigParameter.ReadOnly = false;
                }
                else
                {
                    workingConfigParameter.ReadOnly = true;
                }

                // The old structure is removed from the working node before the new one is
                // initialized, added and given its hardware requirements. Unlike
                // TransceiverTypeChanged, function signals are not removed or re-added here.
                if (transceiverKey != null)
                {
                    CustomTransceiver.BasicInitialization(transceiverKey, this.FunctionBlock);
                    CustomTransceiver.RemoveBlockStructure(this.FunctionBlock, true, workingConfigNode);
                    CustomTransceiver.Initialize(transceiverKey, this.FunctionBlock);
                    CustomTransceiver.AddBlockStructure(this.FunctionBlock, true, workingConfigNode);
                    CustomTransceiver.AttachHwRequirements(this.FunctionBlock, true);
                }

                // Called last, so every flag and structure change above is applied to the working
                // structure together.
                FunctionBlock.UpdateWorkingStructure();
            }
        }

        /// <summary>
        /// Transceiver type changed to new value.
        /// </summary>
        /// <param name="sender">Information according event sender.</param>
        /// <param name="e">EventArgs.</param>
        [Action(ActionTarget.Default)]
        private void TransceiverTypeChanged(object sender, ActionEventArgs e)
        {
            var workingConfigParameter = sender as IWorkingValue;

            if (workingConfigParameter != null)
            {
                // Unlocks the additional parameters, CustomName, ChannelType and FeedThroughMode
                // in a proxy working copy. It also unlocks channel name, baud rate and termination
                // when no model is linked, undoing any lock left by a missing piggyback file.
                SetReadOnlyPropertyForParameters(false, m_ConnectedToModel, true);

                var workingConfigNode = (WorkingNode)workingConfigParameter.Parent;
                var workingConfigParameterFeedThrough = workingConfigNode.GetValue("FeedThroughMode");
                var workingConfigParameterPiggyBack = workingConfigNode.GetValue("PiggyBackConfiguration");
                var workingConfigParameterChannelType = workingConfigNode.GetValue("ChannelType");

                var context = DataModelHelper.GetCheckContext(workingConfigParameter);
                var minBaudRate = 0;
                var maxBaudRate = 0;
                var initPigyBack = false;
                // Feed-through starts enabled and editable; the type branches below narrow it.
                workingConfigParameterFeedThrough.Enabled = true;
                workingConfigParameterFeedThrough.ReadOnly = false;

                string transeivertypekey = null;
                PluginStrings.TransceiverTypes transceiverType = EnumOperator.CreateEnumValue<PluginStrings.TransceiverTypes>(workingConfigParameter.Value);

                // Each branch sets the baud-rate bounds and the transceiver key. ISO11898_3 gives
                // 40 to 125 and the ISO11898_3_CAN file. ISO11898_2 gives 40 to 1000 and a file
                // chosen by feed-through mode. PIGGYBACK gives 5 to 1000 and the first piggyback
                // file.
                if (transceiverType == PluginStrings.TransceiverTypes.ISO11898_3)
                {
                    minBaudRate = 40;
                    maxBaudRate = 125;
                    workingConfigParameterPiggyBack.Enabled = false;
                    transeivertypekey = m_CurrentOnBoardTransceiverTypes["ISO11898_3_CAN"];

                    // Under ISO11898_3, feed-through stays editable only while it is true. This
                    // lets the user clear a value that the range {false} set further down rejects.
                    if ((bool)workingConfigParameterFeedThrough.Value)
                    {
                        workingConfigParameterFeedThrough.ReadOnly = false;
                    }
                    else
                    {
                        workingConfigParameterFeedThrough.ReadOnly = true;
                    }
                }
                else if (transceiverType == PluginStrings.TransceiverTypes.ISO11898_2)
                {
                    minBaudRate = 40;
                    maxBaudRate = 1000;
                    workingConfigParameterPiggyBack.Enabled = false;
                    if ((bool)workingConfigParameterFeedThrough.Value)
                    {
                        transeivertypekey = m_CurrentOnBoardTransceiverTypes["ISO11898_2_CAN_FT"];
                    }
                    else
                    {
                        transeivertypekey = m_CurrentOnBoardTransceiverTypes["ISO11898_2_CAN"];
                    }

                    // On a CAN channel with feed-through off, the mode is locked; otherwise it
                    // stays editable.
                    if (((workingConfigParameterChannelType.Value.ToString() == ChannelTypeNames.CAN)) && (!(bool)workingConfigParameterFeedThrough.Value))
                    {
                        workingConfigParameterFeedThrough.ReadOnly = true;
                    }
                    else
                    {
                        workingConfigParameterFeedThrough.ReadOnly = false;
                    }
                }
                else if (transceiverType == PluginStrings.TransceiverTypes.PIGGYBACK)
                {
                    minBaudRate = 5;
                    maxBaudRate = 1000;
                    initPigyBack = true;
                    workingConfigParameterPiggyBack.Enabled = true;
                    workingConfigParameterPiggyBack.ReadOnly = false;
                    workingConfigParameterFeedThrough.Enabled = false;
                    workingConfigParameterFeedThrough.ReadOnly = true;
                    // With files, the first piggyback file becomes the selection and is written
                    // into a proxy working copy. With no files, the placeholder value is written
                    // instead and the selector is locked, leaving the key null so no rebuild
                    // follows.
                    if (m_PiggybackTypeItemlist.Count > 0)
                    {
                        transeivertypekey = m_CurrentPiggybackTypes[m_PiggybackTypeItemlist[0]];
                        if (FunctionBlock.ProxyManager != null)
                        {
                            var workingCopyProxy = FunctionBlock.ProxyManager.CreateWorking() as IWorkingNode;

                            if (workingCopyProxy != null)
                            {
                                var configParameters = workingCopyProxy.GetNode(DataModelStrings.ConfigParameters + "\\" + DataModelStrings.PluginSection);
                                configParameters.GetValue("PiggyBackConfiguration").Value = m_PiggybackTypeItemlist[0];
                            }
                        }
                    }
                    else
                    {
                        if (FunctionBlock.ProxyManager != null)
                        {
                            var workingCopyProxy = FunctionBlock.ProxyManager.CreateWorking() as IWorkingNode;

                            if (workingCopyProxy != null)
                            {
                                var configParameters = workingCopyProxy.GetNode(DataModelStrings.ConfigParameters + "\\" + DataModelStrings.PluginSection);
                                configParameters.GetValue("PiggyBackConfiguration").Value = "_%_NoPiggybackConfigFiles_%_";
                            }
                        }

                        workingConfigParameterPiggyBack.ReadOnly = true;
                    }
                }

                // A full rebuild in which function signals are removed and re-added along with the
                // block structure. Hardware requirements are attached only for piggyback.
                if (transeivertypekey != null)
                {
                    CustomTransceiver.BasicInitialization(transeivertypekey, this.FunctionBlock);
                    CustomTransceiver.RemoveBlockStructure(this.FunctionBlock, true, workingConfigNode);
                    CustomTransceiver.RemoveFunctionSignals(this.FunctionBlock, true, workingConfigNode);
                    CustomTransceiver.Initialize(transeivertypekey, this.FunctionBlock);
                    CustomTransceiver.AddBlockStructure(this.FunctionBlock, true, workingConfigNode);
                    CustomTransceiver.AddFunctionSignals(this.FunctionBlock, true, workingConfigNode);
                    if (initPigyBack)
                    {
                        CustomTransceiver.AttachHwRequirements(this.FunctionBlock, true);
                    }
                }

                // Re-validates baud rate, termination and feed-through against the ranges of the
                // new type, remembering each failing value for the warning.
                var baudrateCheckValid = true;
                object baudRateValue = null;
                var feedThroughCheckValid = true;
                object feedThroughValue = null;
                var terminationCheckValid = true;
                object terminationValue = null;
                var configParameterValueToCheck = workingConfigNode.GetValue("BaudRate");
                if (configParameterValueToCheck != null)
                {
                    // Example: switching to ISO11898_3 with baud rate 500 sets the range to
                    // 40..125, the check fails, and 500 is remembered.
                    configParameterValueToCheck.Range = new MinMaxRange<double>(minBaudRate, maxBaudRate, true, true);

                    if (configParameterValueToCheck.Check() != CheckResultCode.Passed)
                    {
                        baudrateCheckValid = false;
                        baudRateValue = configParameterValueToCheck.Value;
                    }
                }

                configParameterValueToCheck = workingConfigNode.GetValue("Termination");
                // Feed-through is fetched again from the node after the structure rebuild, before
                // its range is replaced.
                workingConfigParameterFeedThrough = workingConfigNode.GetValue("FeedThroughMode");

                // ISO11898_3 allows termination 1,6 kOhm or 10 kOhm and feed-through false only.
                // The other types allow On or Off and both feed-through values.
                if (transceiverType == PluginStrings.TransceiverTypes.ISO11898_3)
                {
                    configParameterValueToCheck.Range = new ItemRange<string>(new string[] { "1,6 kOhm", "10 kOhm" });
                    workingConfigParameterFeedThrough.Range = new ItemRange<bool>(new bool[] { false });
                }
                else
                {
                    configParameterValueToCheck.Range = new ItemRange<string>(new string[] { "On", "Off" });
                    workingConfigParameterFeedThrough.Range = new ItemRange<bool>(new bool[] { true, false });
                }

                if (configParameterValueToCheck.Check() != CheckResultCode.Passed)
                {
                    terminationCheckValid = false;
                    terminationValue = configParameterValueToCheck.Value;
                }

                if (workingConfigParameterFeedThrough.Check() != CheckResultCode.Passed)
                {
                    feedThroughCheckValid = false;
                    feedThroughValue = workingConfigParameterFeedThrough.Value;
                }

                // The warning is sent only for user action events, with failing parameters joined
                // by commas. Baud rate 500, termination On and feed-through true under ISO11898_3
                // give "Baud rate (500), Termination (On), Feed through mode (True)". Failing
                // values are kept, not corrected.
                if (context == CheckContext.OnActionEvent)
                {
                    if ((!baudrateCheckValid) || (!terminationCheckValid) || (!feedThroughCheckValid))
                    {
                        var failedMessageparameter = string.Empty;
                        if (!baudrateCheckValid)
                        {
                            failedMessageparameter = "Baud rate (" + baudRateValue + ")";
                        }

                        if (!terminationCheckValid)
                        {
                            if (!string.IsNullOrEmpty(failedMessageparameter))
                            {
                                failedMessageparameter += ", ";
                            }

                            failedMessageparameter += "Termination (" + terminationValue + ")";
                        }

                        if (!feedThroughCheckValid)
                        {
                            if (!string.IsNullOrEmpty(failedMessageparameter))
                            {
                                failedMessageparameter += ", ";
                            }

                            failedMessageparameter += "Feed through mode (" + feedThroughValue + ")";
                        }

                        MessageSender.Submit(new WARNING_AFTER_TRANSCEIVER_TYPE_IS_CHANGED(failedMessageparameter));
                    }
                }

                FunctionBlock.UpdateWorkingStructure();
            }
        }

        /// <summary>
        /// Piggyback configuration changed to new value.
        /// </summary>
        /// <param name="sender">Information according event sender.</param>
        /// <param name="e">EventArgs.</param>
        [Action(ActionTarget.Default)]
        private void PiggybackChanged(object sender, ActionEventArgs e)
        {
            // Does nothing when no piggyback files were found. In that case the selector holds
            // only the placeholder, which is not a dictionary key.
            if (m_CurrentPiggybackTypes.Count > 0)
            {
                // Resolve workingConfigParameter reference
                var workingConfigParameter = (IWorkingValue)sender;
                var workConfigNode = (WorkingNode)workingConfigParameter.Parent;
                var workingConfigParameterPiggyBack = workConfigNode.GetValue("PiggyBackConfiguration");
                // The old structure and signals are removed from the working node before the new
                // key is looked up.
                CustomTransceiver.RemoveBlockStructure(this.FunctionBlock, true, workConfigNode);
                CustomTransceiver.RemoveFunctionSignals(this.FunctionBlock, true, workConfigNode);

                // Retrieve key for dictionary
                var newKey = m_CurrentPiggybackTypes[(string)workingConfigParameterPiggyBack.Value];
                // Unlocks the dependent parameters in a proxy working copy, since a valid file is
                // now selected.
                SetReadOnlyPropertyForParameters(false, m_ConnectedToModel, true);

                CustomTransceiver.Initialize(newKey, this.FunctionBlock);
                CustomTransceiver.AddBlockStructure(this.FunctionBlock, true, workConfigNode);
                CustomTransceiver.AddFunctionSignals(this.FunctionBlock, true, workConfigNode);
                CustomTransceiver.AttachHwRequirements(this.FunctionBlock, true);
                FunctionBlock.UpdateWorkingStructure();
                // Clears the not-found state that ImportPiggybackConfiguration sets for a stored
                // file that no longer exists.
                m_PiggybackConfigurationNotFound = false;
            }
        }

        /// <summary>
        /// Event for model configuration value changes.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">MessageEventArgs.</param>
        public void ModelConfigurationLinkChanged(object sender, LinkEventArgs e)
        {
            LinkFireReason linkFireReason = e.Reason;
            IPort linkPartnerPort = (IPort)e.OtherPort;

            // Only an added link whose partner port has type CANMM loads the model configuration.
            // Any other reason, such as a removal or a link to another port type, takes the unlink
            // branch below.
            if ((linkFireReason == LinkFireReason.Added) && linkPartnerPort.OwnType.Equals("CANMM"))
            {
                // Loads and validates the port values; the locks below apply even if validation
                // reported an invalid configuration.
                ConfigurationChanged(linkPartnerPort);

                // Locking parameters that are given by the connected configuration.
                BlockConfiguration.ChannelNameReadOnly = true;
                BlockConfiguration.BaudrateReadOnly = true;
                BlockConfiguration.TerminationReadOnly = true;
                BlockConfiguration.TransceiverTypeReadOnly = true;
                // A feed-through value of true stays editable, so it can still be cleared.
                // Otherwise it is locked for ISO11898_3, or for ISO11898_2 on a CAN channel.
                if (BlockConfiguration.FeedThroughMode)
                {
                    BlockConfiguration.FeedThroughModeReadOnly = false;
                }
                else if ((BlockConfiguration.TransceiverType == PluginStrings.TransceiverTypes.ISO11898_3)
                         || ((BlockConfiguration.ChannelType == ChannelTypeNames.CAN) && (BlockConfiguration.TransceiverType == PluginStrings.TransceiverTypes.ISO11898_2)))
                {
                    BlockConfiguration.FeedThroughModeReadOnly = true;
                }
                else
                {
                    BlockConfiguration.FeedThroughModeReadOnly = false;
                }

                // Piggyback forces a Bus channel, because the CAN range set below excludes
                // PIGGYBACK. The abstract hardware requirements are rebuilt for Bus, and the
                // concrete tree is updated from them.
                if (BlockConfiguration.TransceiverType == PluginStrings.TransceiverTypes.PIGGYBACK)
                {
                    BlockConfiguration.ChannelType = ChannelTypeNames.Bus;
                    FunctionBlock.HwRequirements.AbstractRequirementTree = ((CANMMBlockExtension)FunctionBlock.Extension).CreateAbstractRequirements(ChannelTypeNames.Bus);
                    FunctionBlock.UpdateConcreteRequirementTree();
                    BlockConfiguration.PiggybackEnabled = true;
                    // The piggyback selector is editable only when files exist; with none, it
                    // holds the placeholder.
                    if (m_PiggybackTypeItemlist.Count > 0)
                    {
                        BlockConfiguration.PiggybackReadOnly = false;
                    }
                    else
                    {
                        BlockConfiguration.PiggybackReadOnly = true;
                    }

                    BlockConfiguration.FeedThroughModeEnabled = false;
                }
                else
                {
                    BlockConfiguration.FeedThroughModeEnabled = true;
                    BlockConfiguration.PiggybackReadOnly = true;
                    BlockConfiguration.PiggybackEnabled = false;
                }

                IConsistentValue configParameter = null;

                // Transceiver and feed-through ranges follow the channel type. CAN allows
                // ISO11898_2 and ISO11898_3 with feed-through false only; Bus adds PIGGYBACK and
                // both feed-through values.
                if (BlockConfiguration.ChannelType == ChannelTypeNames.CAN)
                {
                    configParameter = FunctionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\TransceiverType");
                    if (configParameter != null)
                    {
                        configParameter.Range = new ItemRange<string>(new string[]
                                                                          {
                                                                              PluginStrings.TransceiverTypes.ISO11898_2.ToString(),
                                                                              PluginStrings.TransceiverTypes.ISO11898_3.ToString()
                                                                          });
                    }

                    configParameter = FunctionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\FeedThroughMode");
                    if (configParameter != null)
                    {
                        configParameter.Range = new ItemRange<bool>(new bool[] { false });
                    }
                }
                else
                {
                    configParameter = FunctionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\TransceiverType");
                    if (configParameter != null)
                    {
                        configParameter.Range = new ItemRange<string>(new string[]
                                                                          {
                                                                              PluginStrings.TransceiverTypes.ISO11898_2.ToString(),
                                                                              PluginStrings.TransceiverTypes.ISO11898_3.ToString(),
                                                                              PluginStrings.TransceiverTypes.PIGGYBACK.ToString()
                                                                          });
                    }

                    configParameter = FunctionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\FeedThroughMode");
                    if (configParameter != null)
                    {
                        configParameter.Range = new ItemRange<bool>(new bool[] { true, false });
                    }
                }

                // Sets baud rate and termination ranges per transceiver, matching
                // TransceiverTypeChanged: ISO11898_2 40..1000 with On/Off, ISO11898_3 40..125 with
                // 1,6 kOhm/10 kOhm, PIGGYBACK 5..1000 with On/Off. On a Bus channel the
                // feed-through range is set again, which narrows it to false for ISO11898_3.
                switch (BlockConfiguration.TransceiverType)
                {
                    case PluginStrings.TransceiverTypes.ISO11898_2:
                        configParameter = FunctionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\BaudRate");
                        if (configParameter != null)
                        {
                            configParameter.Range = new MinMaxRange<double>(40, 1000, true, true);
                        }

                        configParameter = FunctionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\Termination");
                        if (configParameter != null)
                        {
                            configParameter.Range = new ItemRange<string>(new string[] { "On", "Off" });
                        }

                        if (BlockConfiguration.ChannelType == ChannelTypeNames.Bus)
                        {
                            configParameter = FunctionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\FeedThroughMode");
                            if (configParameter != null)
                            {
                                configParameter.Range = new ItemRange<bool>(new bool[] { true, false });
                            }
                        }

                        break;

                    case PluginStrings.TransceiverTypes.ISO11898_3:
                        configParameter = FunctionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\BaudRate");
                        if (configParameter != null)
                        {
                            configParameter.Range = new MinMaxRange<double>(40, 125, true, true);
                        }

                        configParameter = FunctionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\Termination");
                        if (configParameter != null)
                        {
                            configParameter.Range = new ItemRange<string>(new string[]
                                                                              {
                                                                                  "1,6 kOhm",
                                                                                  "10 kOhm"
                                                                              });
                        }

                        if (BlockConfiguration.ChannelType == ChannelTypeNames.Bus)
                        {
                            configParameter = FunctionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\FeedThroughMode");
                            if (configParameter != null)
                            {
                                configParameter.Range = new ItemRange<bool>(new bool[] { false });
                            }
                        }

                        break;

                    case PluginStrings.TransceiverTypes.PIGGYBACK:
                        configParameter = FunctionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\BaudRate");
                        if (configParameter != null)
                        {
                            configParameter.Range = new MinMaxRange<double>(5, 1000, true, true);
                        }

                        configParameter = FunctionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\Termination");
                        if (configParameter != null)
                        {
                            configParameter.Range = new ItemRange<string>(new string[] { "On", "Off" });
                        }

                        if (BlockConfiguration.ChannelType == ChannelTypeNames.Bus)
                        {
                            configParameter = FunctionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\FeedThroughMode");
                            if (configParameter != null)
                            {
                                configParameter.Range = new ItemRange<bool>(new bool[] { true, false });
                            }
                        }

                        break;
                }

                // Makes later SetReadOnlyPropertyForParameters calls leave channel name, baud rate
                // and termination as this link locked them.
                m_ConnectedToModel = true;
            }
            else
            {
                // Unlocking parameters that have been locked by connected configuration (needed if CANMM was connected to model before).
                BlockConfiguration.ChannelNameReadOnly = false;
                // Unlocks the values the link had locked and replaces the channel name with the
                // fixed default text.
                BlockConfiguration.ChannelName = "CAN Channel {i}";
                BlockConfiguration.BaudrateReadOnly = false;
                BlockConfiguration.TerminationReadOnly = false;
                BlockConfiguration.TransceiverTypeReadOnly = false;
                if (BlockConfiguration.FeedThroughMode)
                {
                    BlockConfiguration.FeedThroughModeReadOnly = false;
                }
                else if ((BlockConfiguration.TransceiverType == PluginStrings.TransceiverTypes.ISO11898_3)
                         || ((BlockConfiguration.ChannelType == ChannelTypeNames.CAN) && (BlockConfiguration.TransceiverType == PluginStrings.TransceiverTypes.ISO11898_2)))
                {
                    BlockConfiguration.FeedThroughModeReadOnly = true;
                }
                else
                {
                    BlockConfiguration.FeedThroughModeReadOnly = false;
                }

                // Resets the configuration and forgets the port, so SystemConfigurationChanged
                // stops reloading.
                ResetBlockConfigurationSettings();
                ConfigurationPort = null;
                m_ConnectedToModel = false;
            }

            // For piggyback, reapplies the lock state that tracks a missing piggyback file,
            // directly on the live configuration rather than on a working copy.
            if (BlockConfiguration.TransceiverType == PluginStrings.TransceiverTypes.PIGGYBACK)
            {
                SetReadOnlyPropertyForParameters(m_PiggybackConfigurationNotFound, m_ConnectedToModel, false);
            }

            // Function signals are removed before the transceiver is reconfigured and added back
            // afterwards, all on the live configuration with no working node. An update is then
            // triggered.
            CustomTransceiver.RemoveFunctionSignals(FunctionBlock, false, null);
            ConfigureTransceiverOnConfigurationChange();
            CustomTransceiver.AddFunctionSignals(FunctionBlock, false, null);

            FunctionBlock.TriggerUpdate();
        }

        /// <summary>
        /// Models the configuration changed.
        /// </summary>
        /// <param name="configPort">The configuration port.</param>
        private void ConfigurationChanged(IPort configPort)
        {
            // Loads the port values and reports an invalid result without undoing it. Callers
            // apply their locks afterwards either way.
            UpdateConfiguration(configPort);

            if (!BlockConfiguration.isValid())
            {
                MessageSender.Submit(new INVALID_CONFIGURATION(FunctionBlock.TranslatedName));
            }
        }

        /// <summary>
        /// Updates the configuration.
        /// </summary>
        /// <param name="configPort">The configuration port.</param>
        private void UpdateConfiguration(IPort configPort)
        {
            // The parameters are reset and the port stored before any value is read, so both
            // happen even when reading fails.
            BlockConfiguration.ResetParameters();
            ConfigurationPort = configPort as IConfigurationPort;
            var transceiverType = string.Empty;

            // An ArgumentException from any read is reported and ends the reads at that point.
            // Values read before it are kept, and the transceiver type is still resolved below.
            try
            {
                BlockConfiguration.GChanAddressPrefix = ((ConsistentValue)configPort.Properties["GenericConfigData\\SourceGenerationInformation\\RtCodePrefix"]).Value as string;
                BlockConfiguration.GChanAddressInfix = ((ConsistentValue)configPort.Properties["GenericConfigData\\SourceGenerationInformation\\RtCodeMidpart"]).Value as string;
                BlockConfiguration.GChanAddressPostfix = ((ConsistentValue)configPort.Properties["GenericConfigData\\SourceGenerationInformation\\RtCodePostfix"]).Value as string;
                BlockConfiguration.GChanAddressType = ((ConsistentValue)configPort.Properties["GenericConfigData\\SourceGenerationInformation\\RtCodeDataType"]).Value as string;

                BlockConfiguration.ChannelName = ((ConsistentValue)configPort.Properties["GenericConfigData\\Settings\\ControllerName"]).Value as string;
                BlockConfiguration.BaudRate = ((ConsistentValue)configPort.Properties["GenericConfigData\\Settings\\Baudrate"]).Value as string;
                BlockConfiguration.Termination = ((ConsistentValue)configPort.Properties["GenericConfigData\\Settings\\Termination"]).Value as string;

                transceiverType = ((ConsistentValue)configPort.Properties["GenericConfigData\\Settings\\TransceiverType"]).Value as string;
                var tmpFeedThroughMode = ((ConsistentValue)configPort.Properties["GenericConfigData\\Settings\\FeedThroughMode"]).Value;

                IConsistentNode variationsSettings;
                // The RTDB node is optional. Each child becomes a variation entry built from its
                // BlockName, VariationNumber and Filename values.
                if (configPort.Properties.TryGetNode("GenericConfigData\\Settings\\RTDB", out variationsSettings))
                {
                    var variationNodes = variationsSettings.Names;
                    foreach (var node in variationNodes)
                    {
                        BlockConfiguration.createVariationNodes(
                            node,
                            ((ConsistentValue)configPort.Properties["GenericConfigData\\Settings\\RTDB" + "\\" + node + "\\" + "BlockName"]).Value as string,
                            ((ConsistentValue)configPort.Properties["GenericConfigData\\Settings\\RTDB" + "\\" + node + "\\" + "VariationNumber"]).Value as string,
                            ((ConsistentValue)configPort.Properties["GenericConfigData\\Settings\\RTDB" + "\\" + node + "\\" + "Filename"]).Value as string);
                    }
                }
            }
            catch (ArgumentException ae)
            {
                MessageSender.Submit(new UPDATE_CONFIGURATION_FAILED(ae.Message));
            }

            // The name is checked against the enum names first, so an unknown or empty name falls
            // back to ISO11898_3 without a message. Only a listed name that still fails to parse
            // reports INVALID_TRANSCEIVER_TYPE. Example: "PIGGYBACK" parses, while "XYZ", or an
            // empty name after a failed read, becomes ISO11898_3.
            if (m_BuildInTransceiverTypes.Contains(transceiverType))
            {
                try
                {
                    BlockConfiguration.TransceiverType = EnumOperator.CreateEnumValue<PluginStrings.TransceiverTypes>(transceiverType);
                }
                catch (ArgumentException)
                {
                    BlockConfiguration.TransceiverType = PluginStrings.TransceiverTypes.ISO11898_3;
                    MessageSender.Submit(new INVALID_TRANSCEIVER_TYPE(transceiverType, PluginStrings.TransceiverTypes.ISO11898_3.ToString()));
                }
            }
            else
            {
                BlockConfiguration.TransceiverType = PluginStrings.TransceiverTypes.ISO11898_3;
            }
        }

        /// <summary>
        /// Method for adding range for channel type config parameter to be able to set free bus before model connection.
        /// </summary>
        private void AddChannelTypeRange()
        {
            // Creates ChannelType with the Bus default when it is absent, then allows CAN or Bus
            // and makes it editable. This lets a channel type be chosen before any model is
            // linked.
            IConsistentValue configParameter;
            if (!FunctionBlock.RootNode.TryGetValue("ConfigParameters\\" + DataModelStrings.PluginSection + "\\ChannelType", out configParameter))
            {
                configParameter = FunctionBlock.AddOrSetConfigParameter("ChannelType", ChannelTypeNames.Bus);
            }

            configParameter.Range = new ItemRange<string>(new string[] { ChannelTypeNames.CAN, ChannelTypeNames.Bus });
            configParameter.ReadOnly = false;
        }

        /// <summary>
        /// Channel type changed to new type.
        /// </summary>
        /// <param name="sender">Information according event sender.</param>
        /// <param name="e">EventArgs.</param>
        [Action(ActionTarget.Default)]
        private void ChannelTypeChanged(object sender, ActionEventArgs e)
        {
            var workingConfigParameter = sender as IWorkingValue;
            if (workingConfigParameter != null)
            {
                var workingConfigNode = (WorkingNode)workingConfigParameter.Parent;
                var workingConfigParameterTransceiver = workingConfigNode.GetValue("TransceiverType");
                var workingConfigParameterFeedThrough = workingConfigNode.GetValue("FeedThroughMode");

                var context = DataModelHelper.GetCheckContext(workingConfigParameter);
                // CAN removes PIGGYBACK from the transceiver range and allows only false for
                // feed-through. Both parameters are checked against the new ranges, and failures
                // on user actions are reported as one warning. Example: a PIGGYBACK transceiver
                // switched to a CAN channel yields "Transceiver type (PIGGYBACK)".
                if (workingConfigParameter.Value.ToString() == ChannelTypeNames.CAN)
                {
                    workingConfigParameterTransceiver.Range = new ItemRange<string>(new string[]
                                                                                        {
                                                                                            PluginStrings.TransceiverTypes.ISO11898_2.ToString(),
                                                                                            PluginStrings.TransceiverTypes.ISO11898_3.ToString()
                                                                                        });
                    var configParameterTransceiverTypeCheck = workingConfigParameterTransceiver.Check();
                    workingConfigParameterFeedThrough.Range = new ItemRange<bool>(new bool[] { false });

                    // Feed-through stays editable only while true, so a value the new range
                    // rejects can still be cleared.
                    if ((bool)workingConfigParameterFeedThrough.Value)
                    {
                        workingConfigParameterFeedThrough.ReadOnly = false;
                    }
                    else
                    {
                        workingConfigParameterFeedThrough.ReadOnly = true;
                    }

                    var configParameterFeedThroughModeCheck = workingConfigParameterFeedThrough.Check();
                    if ((context == CheckContext.OnActionEvent) && ((configParameterTransceiverTypeCheck != CheckResultCode.Passed)
                                                                    || (configParameterFeedThroughModeCheck != CheckResultCode.Passed)))
                    {
                        var failedMessageparameter = string.Empty;
                        if (configParameterTransceiverTypeCheck != CheckResultCode.Passed)
                        {
                            failedMessageparameter = "Transceiver type (" + workingConfigParameterTransceiver.Value + ")";
                        }

                        if (configParameterFeedThroughModeCheck != CheckResultCode.Passed)
                        {
                            if (!string.IsNullOrEmpty(failedMessageparameter))
                            {
                                failedMessageparameter += ", ";
                            }

                            failedMessageparameter += "Feed through mode (" + workingConfigParameterFeedThrough.Value + ")";
                        }

                        MessageSender.Submit(new WARNING_AFTER_CHANNEL_TYPE_IS_CHANGED(failedMessageparameter));
                    }
                }
                else
                {
                    workingConfigParameterTransceiver.Range = new ItemRange<string>(new string[]
                                                                                        {
                                                                                            PluginStrings.TransceiverTypes.ISO11898_2.ToString(),
                                                                                            PluginStrings.TransceiverTypes.ISO11898_3.ToString(),
                                                                                            PluginStrings.TransceiverTypes.PIGGYBACK.ToString()
                                                                                        });
                    // On Bus, feed-through is widened to both values and unlocked, except under
                    // ISO11898_3, where its range and lock stay as they were.
                    if (workingConfigParameterTransceiver.Value.ToString() != PluginStrings.TransceiverTypes.ISO11898_3.ToString())
                    {
                        workingConfigParameterFeedThrough.Range = new ItemRange<bool>(new bool[] { true, false });
                        workingConfigParameterFeedThrough.ReadOnly = false;
                    }
                }

                // Hardware requirements are rebuilt from the new channel type string and applied
                // to the proxy's concrete tree. The transceiver structure itself is not rebuilt
                // here.
                FunctionBlock.HwRequirements.AbstractRequirementTree = ((CANMMBlockExtension)FunctionBlock.Extension).CreateAbstractRequirements((string)workingConfigParameter.Value);
                FunctionBlock.UpdateProxyConcreteRequirementTree(FunctionBlock.HwRequirements.AbstractRequirementTree);

                FunctionBlock.UpdateWorkingStructure();
            }
        }

        /// <summary>
        /// Channel Name changed.
        /// </summary>
        /// <param name="sender">Information according event sender.</param>
        /// <param name="e">EventArgs.</param>
        [Action(ActionTarget.Default)]
        private void ChannelNameChanged(object sender, ActionEventArgs e)
        {
            var configParameter = sender as IWorkingValue;
            if (configParameter != null)
            {
                // Trims surrounding whitespace before checking, so " CAN 1 " is checked and stored
                // as "CAN 1". A failed check on a user action is reported as a non-unique name,
                // but the value is kept.
                configParameter.Value = configParameter.Value.ToString().Trim();
                var context = DataModelHelper.GetCheckContext(configParameter);
                var check = configParameter.Check();

                if ((context == CheckContext.OnActionEvent)
                    && (check != CheckResultCode.Passed))
                {
                    MessageSender.Submit(new CHANNEL_NAME_IS_NOT_UNIQUE(configParameter.Value));
                }

                FunctionBlock.UpdateWorkingStructure();
            }
        }

        #region AbstractMainBlock

        /// <summary>
        /// Initializes a new instance of the <see cref="CANMMMainBlock" /> class.
        /// </summary>
        /// <param name="functionBlock">The parent function block.</param>
        public CANMMMainBlock(IPluginFunctionBlock functionBlock)
            : base(functionBlock)
        {
            // Known transceiver names come from the enum, and UpdateConfiguration accepts only
            // these names from a port.
            m_BuildInTransceiverTypes = Enum.GetNames(typeof(PluginStrings.TransceiverTypes));
            CustomTransceiver = new CustomTransceiver(functionBlock);
            m_CurrentPiggybackTypes = new Dictionary<string, string>();
            m_CurrentOnBoardTransceiverTypes = new Dictionary<string, string>();
            m_PiggybackConfigurationNotFound = false;
            m_ConnectedToModel = false;
            // Runs at construction, so the channel type range exists before any initialization or
            // import.
            AddChannelTypeRange();
        }

        /// <summary>
        /// Methode for adding initial functions and function signals.
        /// </summary>
        public override void InitializeFunctionBlocks()
        {
            try
            {
                // The configuration object is created with defaults before the function and
                // signal, because the link handler and the other handlers read it.
                m_BlockConfiguration = new BlockConfiguration(FunctionBlock);
                BlockConfiguration.SetDefaultParams();

                m_FunctionMatlabConnection = FunctionBlock.AddNewFunction(PluginStrings.FunctionBlock.MatlabBridge.Name, PluginStrings.FunctionBlock.MatlabBridge.SortingValue);
                m_FunctionSignal = m_FunctionMatlabConnection.AddNewFunctionSignal(PluginStrings.FunctionBlock.ModelCANCfgPort.Name, SignalFlowDirection.FlowOut, "dsfloat", 0, 0, 0, 0, string.Empty, PluginStrings.FunctionBlock.ModelCANCfgPort.SortingValue);

                // The CANMM type matches the partner port type that ModelConfigurationLinkChanged
                // requires. Allowing a single link means one model configuration drives the block.
                m_FunctionSignal.OwnType = "CANMM";
                m_FunctionSignal.MultipleLinksAllowed = false;
                m_FunctionSignal.LinkChanged += ModelConfigurationLinkChanged;
            }
            catch (Exception ex)
            {
                // Failures are reported, not rethrown, and anything created before the failure
                // stays in place.
                MessageSender.Submit(new FUNCTIONBLOCK_INITIALIZATION_FAILED(FunctionBlock.Name, ex.Message));
            }
        }

        /// <summary>
        /// Methode for adding initial config parameters.
        /// </summary>
        public void PostInitializeFunctionBlocks()
        {
            // Builds the dictionaries from the file-name lists, which must be set first, as
            // CreateBlock does. The on-board list must not be null.
            CreateTransceiverConfigurationLists();

            // With files, the selector offers them as its range and defaults to the first. Without
            // files, it holds the placeholder and is locked. Either way it starts disabled until a
            // piggyback transceiver is chosen.
            if (m_PiggybackTypeItemlist.Count > 0)
            {
                // Adding current piggyback file names as initial value.
                var configParameters = FunctionBlock.ConfigRootNode.GetNode(DataModelStrings.PluginSection);
                var piggyBackConfigurationItemRange = new ItemRange<string>(m_PiggybackTypeItemlist);
                var piggyBackConfiguration = new ConsistentValue(
                    "PiggyBackConfiguration",
                    string.Empty,
                    true,
                    false,
                    m_PiggybackTypeItemlist[0],
                    piggyBackConfigurationItemRange);
                piggyBackConfiguration.Enabled = false;
                configParameters.Add(piggyBackConfiguration);
            }
            else
            {
                // Adding the placeholder value because no piggyback configuration files exist.
                var configParameters = FunctionBlock.ConfigRootNode.GetNode(DataModelStrings.PluginSection);
                var piggyBackConfiguration = new ConsistentValue(
                    "PiggyBackConfiguration",
                    string.Empty,
                    "_%_NoPiggybackConfigFiles_%_");
                piggyBackConfiguration.Enabled = false;
                piggyBackConfiguration.ReadOnly = true;
                configParameters.Add(piggyBackConfiguration);
            }

            // Attached last, because the check is built with the item list produced above.
            AttachCustomChecks();
        }

        /// <summary>
        /// Completes the configuration of a block created by the TypeA creation event, as InitializeMainBlock does before an extension exists.
        /// </summary>
        /// <param name="blockType">The function block type of the block.</param>
        internal void CreateBlock(IPluginFunctionBlockType blockType)
        {
            // Copies both file-name lists from the type's plugin before post-initialization, which
            // needs them.
            var typePlugin = (CANMMTypePlugin)blockType.Plugin;
            PiggybackConfigurationFilenames = typePlugin.PiggybackConfigurationFilenames;
            OnBoardTransceiverConfigurationFilenames = typePlugin.OnBoardTransceiverConfigurationFilenames;
            PostInitializeFunctionBlocks();
        }

        /// <summary>
        /// Methode to perform a custom configure activity after all model data are loaded.
        /// </summary>
        /// <param name="block">The function block.</param>
        public void PostBlockConnection(IPluginFunctionBlock block)
        {
            // Always initializes with the ISO11898_2_CAN file key, whatever transceiver type is
            // configured, before handing over to the transceiver's own post-connection step.
            var transceiverKey = m_CurrentOnBoardTransceiverTypes["ISO11898_2_CAN"];
            CustomTransceiver.Initialize(transceiverKey, this.FunctionBlock);
            CustomTransceiver.PostBlockConnection(block);
        }

        /// <summary>
        /// Imports information of the plugin block for the IO managers.
        /// </summary>
        /// <param name="functionBlock">configuration corresponding to the plugin block</param>
        /// <returns>Determines import is valid.</returns>
        public override bool ImportFromFunctionBlocks(IPluginBlockStructureElement functionBlock)
        {
            // Rebinds to an existing block. The configuration, function and link signal are looked
            // up by name instead of created, and the link handler is subscribed again.
            FunctionBlock = functionBlock as IPluginFunctionBlock;
            m_BlockConfiguration = new BlockConfiguration(FunctionBlock);
            m_FunctionMatlabConnection = FunctionBlock.GetSubElement("MatlabBridge") as IPluginFunction;
            m_FunctionSignal = m_FunctionMatlabConnection.GetFunctionPort("ModelLink") as IPluginFunctionSignal;
            m_FunctionSignal.LinkChanged += ModelConfigurationLinkChanged;

            // Ranges, the channel type range and the piggyback check are restored before the
            // transceiver key is chosen.
            UpdateConfigParameterRange<PluginStrings.TransceiverTypes>("TransceiverType");
            UpdateConfigParameterRangeTransceiverTypes();
            AddChannelTypeRange();
            AttachCustomChecks();

            var configParameter = FunctionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\BaudRate");
            // The baud-rate parameter must exist here; it receives the plugin's baud-rate unit.
            configParameter.Unit = PluginStrings.SettingValues.BaudRateUnit;

            string transceiverKey = null;
            // Chooses the key from the stored transceiver type; a value matching none of the three
            // cases leaves it null.
            switch (BlockConfiguration.TransceiverType)
            {
                case PluginStrings.TransceiverTypes.PIGGYBACK:
                    transceiverKey = ImportPiggybackConfiguration();
                    break;

                case PluginStrings.TransceiverTypes.ISO11898_2:
                    transceiverKey = ImportISO118982Configuration();
                    break;

                case PluginStrings.TransceiverTypes.ISO11898_3:
                    transceiverKey = ImportISO118983Configuration();
                    break;
            }

            // Runs after the import, so a piggyback import reads the stored selection first. For
            // other types it replaces the selection with the first file, or with the placeholder.
            SetPiggybackConfigurationParameter();

            // Active Transceiver is not set because current Piggy configuration Filename was not found.
            if (transceiverKey == null)
            {
                return false;
            }

            CustomTransceiver.Initialize(transceiverKey, this.FunctionBlock);
            return true;
        }

        /// <summary>
        /// Sets the Piggyback configuration parameter.
        /// </summary>
        private void SetPiggybackConfigurationParameter()
        {
            // Leaves the selection untouched for a piggyback transceiver in both branches. For any
            // other type it resets the selection to the first file, or to the placeholder when
            // none exist.
            if (m_CurrentPiggybackTypes.Count > 0)
            {
                if (PluginStrings.TransceiverTypes.PIGGYBACK == BlockConfiguration.TransceiverType)
                {
                    return;
                }

                BlockConfiguration.Piggyback =  m_PiggybackTypeItemlist[0];
            }
            else
            {
                if (PluginStrings.TransceiverTypes.PIGGYBACK == BlockConfiguration.TransceiverType)
                {
                    return;
                }

                BlockConfiguration.Piggyback = "_%_NoPiggybackConfigFiles_%_";
            }
        }

        /// <summary>
        /// Imports the ISO 11898-3 CAN transceiver configuration.
        /// </summary>
        /// <returns>The transceiver key.</returns>
        private string ImportISO118983Configuration()
        {
            // ISO11898_3 has a single file key and disables the piggyback choice.
            BlockConfiguration.PiggybackEnabled = false;
            return m_CurrentOnBoardTransceiverTypes["ISO11898_3_CAN"];
        }

        /// <summary>
        /// Imports the ISO 11898-2 CAN transceiver configuration.
        /// </summary>
        /// <returns>The transceiver key.</returns>
        private string ImportISO118982Configuration()
        {
            string transceiverKey;
            // The stored feed-through mode picks between the two ISO11898_2 files; either way the
            // piggyback choice is disabled.
            if (BlockConfiguration.FeedThroughMode)
            {
                transceiverKey = m_CurrentOnBoardTransceiverTypes["ISO11898_2_CAN_FT"];
            }
            else
            {
                transceiverKey = m_CurrentOnBoardTransceiverTypes["ISO11898_2_CAN"];
            }

            BlockConfiguration.PiggybackEnabled = false;
            return transceiverKey;
        }

        /// <summary>
        /// Imports the Piggyback configuration.
        /// </summary>
        /// <returns>The transceiver key, or null if the configuration was not found.</returns>
        private string ImportPiggybackConfiguration()
        {
            // Three outcomes. A known file name returns its key. The placeholder returns null with
            // no further change. An unknown name returns null, locks the dependent parameters and
            // leaves the transceiver type editable so another type can be chosen. Example: stored
            // "A" with files "A" and "B" returns the file for "A", while stored "C" marks the
            // configuration as not found.
            if (m_CurrentPiggybackTypes.ContainsKey(BlockConfiguration.Piggyback))
            {
                BlockConfiguration.FeedThroughModeEnabled = false;
                m_PiggybackConfigurationNotFound = false;
                return m_CurrentPiggybackTypes[BlockConfiguration.Piggyback];
            }
            else
            {
                if (BlockConfiguration.Piggyback != "_%_NoPiggybackConfigFiles_%_")
                {
                    BlockConfiguration.TransceiverTypeReadOnly = false;
                    BlockConfiguration.FeedThroughModeEnabled = false;
                    m_PiggybackConfigurationNotFound = true;
                    SetReadOnlyPropertyForParameters(m_PiggybackConfigurationNotFound, m_ConnectedToModel, false);
                }
            }

            return null;
        }

        /// <summary>
        /// Sets parameters to readonly.
        /// </summary>
        private void SetReadOnlyPropertyForParameters(bool readOnly, bool connectedToModel, bool useProxy)
        {
            // Proxy mode edits a new working copy and is used from the action handlers; otherwise
            // the live configuration is changed directly. Both modes touch the same parameters.
            if (useProxy)
            {
                var workingCopyProxy = FunctionBlock.ProxyManager.CreateWorking() as IWorkingNode;
                if (workingCopyProxy != null)
                {
                    var configParameters = workingCopyProxy.GetNode(DataModelStrings.ConfigParameters + "\\" + DataModelStrings.PluginSection);
                    var customParameters = configParameters.GetNode("AdditionalParameters");
                    foreach (var entry in customParameters.Names)
                    {
                        customParameters.GetValue(entry).ReadOnly = readOnly;
                    }

                    configParameters = workingCopyProxy.GetNode(DataModelStrings.ConfigParameters);
                    configParameters.GetValue("CustomName").ReadOnly = readOnly;
                    configParameters = workingCopyProxy.GetNode(DataModelStrings.ConfigParameters + "\\" + DataModelStrings.PluginSection);
                    configParameters.GetValue("ChannelType").ReadOnly = readOnly;
                    configParameters.GetValue("FeedThroughMode").ReadOnly = readOnly;
                    // While a model is linked, channel name, baud rate and termination are left as
                    // the link set them.
                    if (!connectedToModel)
                    {
                        configParameters.GetValue("ChannelName").ReadOnly = readOnly;
                        configParameters.GetValue("BaudRate").ReadOnly = readOnly;
                        configParameters.GetValue("Termination").ReadOnly = readOnly;
                    }
                }
            }
            else
            {
                foreach (var entry in FunctionBlock.ConfigRootNode.GetNode(DataModelStrings.PluginSection + "\\AdditionalParameters").Names)
                {
                    FunctionBlock.ConfigRootNode.GetNode(DataModelStrings.PluginSection + "\\AdditionalParameters").GetValue(entry).ReadOnly = readOnly;
                }

                FunctionBlock.ConfigRootNode.GetValue("CustomName").ReadOnly = readOnly;
                BlockConfiguration.ChannelTypeReadOnly = readOnly;
                BlockConfiguration.FeedThroughModeReadOnly = readOnly;
                if (!connectedToModel)
                {
                    BlockConfiguration.ChannelNameReadOnly = readOnly;
                    BlockConfiguration.BaudrateReadOnly = readOnly;
                    BlockConfiguration.TerminationReadOnly = readOnly;
                }
            }
        }

        /// <summary>
        /// Resets settings done by block configuration (setting to default or preset).
        /// </summary>
        private void ResetBlockConfigurationSettings()
        {
            // Kept as a separate step so the unlink path resets through one named method.
            BlockConfiguration.ResetParameters();
        }

        /// <summary>
        /// Connects the user actions that happen on the configuration GUI.
        /// </summary>
        public void ConnectUserActions()
        {
            // Must be called once the configuration parameters exist, since each subscription is
            // skipped for a parameter that is missing.
            AttachPropertyGridActionHandlers();
        }

        /// <summary>
        /// Updates the range of the configuration parameter.
        /// </summary>
        /// <typeparam name="EnumType">Enum type of configuration parameter.</typeparam>
        /// <param name="parameterName">Name of the configuration parameter.</param>
        private void UpdateConfigParameterRange<EnumType>(string parameterName)
        {
            // Replaces the range with the enum names as strings; the parameter must exist under
            // the plugin section.
            IConsistentValue configParameter = FunctionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\" + parameterName);
            configParameter.Range = EnumOperator.GetStringItemRange<EnumType>();
        }

        /// <summary>
        /// Rebuilds the file lists. When piggyback files exist, it makes sure the selector exists,
        /// gives it the files as its range and makes it editable. With none, the selector is left
        /// as it was.
        /// </summary>
        private void UpdateConfigParameterRangeTransceiverTypes()
        {
            CreateTransceiverConfigurationLists();
            if (m_PiggybackTypeItemlist.Count > 0)
            {
                IRange piggyBackConfigurationItemRange = new ItemRange<string>(m_PiggybackTypeItemlist);
                IConsistentValue piggyBackConfiguration;
                if (!FunctionBlock.RootNode.TryGetValue("ConfigParameters\\" + DataModelStrings.PluginSection + "\\PiggyBackConfiguration", out piggyBackConfiguration))
                {
                    piggyBackConfiguration = FunctionBlock.AddOrSetConfigParameter("PiggyBackConfiguration", m_PiggybackTypeItemlist[0]);
                }

                piggyBackConfiguration.Range = piggyBackConfigurationItemRange;
                piggyBackConfiguration.ReadOnly = false;
            }
        }

        /// <summary>
        /// Adds the custom checks.
        /// </summary>
        private void AttachCustomChecks()
        {
            // The check receives the current piggyback name list, so the lists must be built
            // first. The parameter is set to explicit check mode, and the check is added only if
            // the collection does not already report an equal one.
            var piggyBackConfiguration = FunctionBlock.ConfigRootNode.GetValue(DataModelStrings.PluginSection + "\\PiggyBackConfiguration");

            var piggyBackConfigurationCheck = new PiggybackConfigurationCheck(piggyBackConfiguration, null, FunctionBlock.TranslatedName, m_PiggybackTypeItemlist);
            piggyBackConfiguration.CheckMode = torneTec.HostCoreServer.CheckMode.Explicit;

            if (!piggyBackConfiguration.Checks.Contains(piggyBackConfigurationCheck))
            {
                piggyBackConfiguration.AddCheck(piggyBackConfigurationCheck);
            }
        }

        /// <summary>
        /// Determines the transceiver configuration lists.
        /// </summary>
        private void CreateTransceiverConfigurationLists()
        {
            // Keys are file names without directory or extension, each mapped to its full file
            // name; the item lists keep the file order. Example: a file named Custom1 with any
            // extension becomes the key Custom1.
            m_PiggybackTypeItemlist = new List<string>();
            string piggyKey;
            if (PiggybackConfigurationFilenames != null)
            {
                foreach (var filename in PiggybackConfigurationFilenames)
                {
                    piggyKey = Path.GetFileNameWithoutExtension(filename);
                    m_CurrentPiggybackTypes.Add(piggyKey, filename);
                    m_PiggybackTypeItemlist.Add(piggyKey);
                }
            }

            m_OnBoardTransceiverTypeItemlist = new List<string>();
            m_CurrentOnBoardTransceiverTypes.Clear();
            string key;
            // The on-board list must not be null. Two files whose names differ only in directory
            // or extension would make Dictionary.Add throw ArgumentException.
            foreach (var filename in OnBoardTransceiverConfigurationFilenames)
            {
                key = Path.GetFileNameWithoutExtension(filename);
                m_CurrentOnBoardTransceiverTypes.Add(key, filename);
                m_OnBoardTransceiverTypeItemlist.Add(key);
            }
        }

        /// <summary>
        /// Configures the transcever on configuration change.
        /// </summary>
        private void ConfigureTransceiverOnConfigurationChange()
        {
            // Resolves the key from the live configuration. A piggyback transceiver whose selected
            // file is not listed, or with no files at all, leaves the key null, and nothing is
            // rebuilt.
            string key = null;
            bool initPiggyBack = false;
            switch (BlockConfiguration.TransceiverType)
            {
                case PluginStrings.TransceiverTypes.ISO11898_3:
                    key = m_CurrentOnBoardTransceiverTypes["ISO11898_3_CAN"];
                    break;

                case PluginStrings.TransceiverTypes.ISO11898_2:
                    if (BlockConfiguration.FeedThroughMode)
                    {
                        key = m_CurrentOnBoardTransceiverTypes["ISO11898_2_CAN_FT"];
                    }
                    else
                    {
                        key = m_CurrentOnBoardTransceiverTypes["ISO11898_2_CAN"];
                    }

                    break;

                case PluginStrings.TransceiverTypes.PIGGYBACK:
                    if (m_PiggybackTypeItemlist.Count > 0)
                    {
                        initPiggyBack = true;
                        if (m_PiggybackTypeItemlist.Contains(BlockConfiguration.Piggyback))
                        {
                            key = m_CurrentPiggybackTypes[BlockConfiguration.Piggyback];
                        }
                    }

                    break;
            }

            // The same remove-before-add rebuild as in the handlers, but on the live block
            // structure. Hardware requirements are attached only for piggyback, and only once the
            // block has an extension.
            if (key != null)
            {
                CustomTransceiver.BasicInitialization(key, this.FunctionBlock);
                CustomTransceiver.RemoveBlockStructure(this.FunctionBlock, false, null);
                CustomTransceiver.Initialize(key, this.FunctionBlock);
                CustomTransceiver.AddBlockStructure(this.FunctionBlock, false, null);
                if ((initPiggyBack) && (FunctionBlock.Extension != null))
                {
                    CustomTransceiver.AttachHwRequirements(this.FunctionBlock, false);
                }
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets the configuration of the block.
        /// </summary>
        /// <value>
        /// The block configuration.
        /// </value>
        internal BlockConfiguration BlockConfiguration
        {
            [DebuggerStepThrough]
            get { return m_BlockConfiguration; }

            [DebuggerStepThrough]
            set { m_BlockConfiguration = value; }
        }

        /// <summary>
        /// Gets or sets the configuration port.
        /// </summary>
        /// <value>
        /// The configuration port.
        /// </value>
        internal IConfigurationPort ConfigurationPort
        {
            [DebuggerStepThrough]
            get { return m_ConnectedConfigurationPort; }

            [DebuggerStepThrough]
            set { m_ConnectedConfigurationPort = value; }
        }

        public bool LoadingPhase
        {
            get
            {
                return m_LoadingPhase;
            }

            set
            {
                m_LoadingPhase = value;
            }
        }

        /// <summary>
        /// Gets or sets the Piggyback configuration file names.
        /// </summary>
        public IList<string> PiggybackConfigurationFilenames
        {
            // Set by CreateBlock from the type plugin and read whenever the dictionaries are
            // rebuilt; null here means no piggyback files.
            [DebuggerStepThrough]
            get
            {
                return m_PiggybackConfigurationFilenames;
            }

            [DebuggerStepThrough]
            set
            {
                m_PiggybackConfigurationFilenames = value;
            }
        }

        /// <summary>
        /// Gets or sets the on board transceiver configuration file names.
        /// </summary>
        public IList<string> OnBoardTransceiverConfigurationFilenames
        {
            // Also set by CreateBlock; CreateTransceiverConfigurationLists iterates it without a
            // null check.
            [DebuggerStepThrough]
            get
            {
                return m_OnBoardTransceiverConfigurationFilenames;
            }

            [DebuggerStepThrough]
            set
            {
                m_OnBoardTransceiverConfigurationFilenames = value;
            }
        }

        /// <summary>
        /// Gets or sets the custom transceiver.
        /// </summary>
        public CustomTransceiver CustomTransceiver
        {
            // Transceiver helper created in the constructor; every structure and signal rebuild in
            // this class goes through it.
            [DebuggerStepThrough]
            get { return m_CustomTransceiver; }

            [DebuggerStepThrough]
            set { m_CustomTransceiver = value; }
        }
    } // end class CANMMMainBlock
} // end namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin
