/*
 * Wraps a plugin function block's configuration parameters as typed properties for one CAN channel
 * block, with no values cached in this class. Each getter reads by the section-qualified path
 * DataModelStrings.PluginSection plus a key, while each setter passes only the bare key to
 * AddOrSetConfigParameter. SetDefaultParams must run before the ReadOnly, Enabled and range
 * members are used, because it writes the values that create the parameters those members look up.
 * ResetParameters restores the address strings, refreshes the channel name, drops all block
 * variations and re-chooses the termination choices from the current transceiver type.
 */
using System;
using torneTec.HostCoreServer;

namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin
{
    /// <summary>
    /// Typed view over one function block's plugin configuration section; key strings must match
    /// exactly between each getter and setter, including their case.
    /// </summary>
    internal class BlockConfiguration
    {
        #region Members

        /// <summary>
        /// The only state held; every property reads and writes straight through to this block, so
        /// two instances over the same block see the same values.
        /// </summary>
        private readonly IPluginFunctionBlock m_functionBlock;

        #endregion

        #region Constructor

        public BlockConfiguration(IPluginFunctionBlock functionBlock)
        {
            this.m_functionBlock = functionBlock;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The four address-string setters also mark their parameter read-only on every write, so a
        /// user cannot edit them afterwards.
        /// </summary>
        public string GChanAddressPrefix
        {
            get
            {
                return this.m_functionBlock.GetConfigParameterValue(DataModelStrings.PluginSection + "\\GChanAddressPrefix") as string;
            }
            set
            {
                this.m_functionBlock.AddOrSetConfigParameter("GChanAddressPrefix", value).ReadOnly = true;
            }
        }

        /// <summary>
        /// Stored under the key "GChanAddressMiddle", not a key named after the property.
        /// </summary>
        public string GChanAddressInfix
        {
            get
            {
                return this.m_functionBlock.GetConfigParameterValue(DataModelStrings.PluginSection + "\\GChanAddressMiddle") 
                    as string;
            }
            set
            {
                this.m_functionBlock.AddOrSetConfigParameter("GChanAddressMiddle", value).ReadOnly = true;
            }
        }

        /// <summary>
        /// The stored key spells "Gchan" with a lower-case c in both the getter and the setter;
        /// changing one side alone would break the round trip.
        /// </summary>
        public string GChanAddressPostfix
        {
            get
            {
                return this.m_functionBlock.GetConfigParameterValue(DataModelStrings.PluginSection + "\\GchanAddressPostfix") 
                    as string;
            }
            set
            {
                this.m_functionBlock.AddOrSetConfigParameter("GchanAddressPostfix", value).ReadOnly = true;
            }
        }

        public string GChanAddressType
        {
            get
            {
                return this.m_functionBlock.GetConfigParameterValue(DataModelStrings.PluginSection + "\\GChanAddressType")
                    as string;
            }
            set
            {
                this.m_functionBlock.AddOrSetConfigParameter("GChanAddressType", value).ReadOnly = true;
            }
        }

        public string ChannelType
        {
            get
            {
                return this.m_functionBlock.GetConfigParameterValue(DataModelStrings.PluginSection + "\\ChannelType")
                    as string;
            }
            set
            {
                // Unlike the address strings, each write sets this parameter back to editable.
                this.m_functionBlock.AddOrSetConfigParameter("ChannelType", value).ReadOnly = false;
            }
        }

        public string ChannelName
        {
            get
            {
                return this.m_functionBlock.GetConfigParameterValue(DataModelStrings.PluginSection + "\\ChannelName")
                    as string;
            }
            set
            {
                // This setter leaves the parameter's ReadOnly flag as it is; ChannelNameReadOnly
                // controls it separately.
                this.m_functionBlock.AddOrSetConfigParameter("ChannelName", value);
            }
        }

        public PluginStrings.TransceiverTypes TransceiverType
        {
            get
            {
                // The value is read as a string and parsed into the enum; a stored value that is
                // not a string yields null here before parsing.
                string TransceiverType = this.m_functionBlock.GetConfigParameterValue(DataModelStrings.PluginSection + "\\TransceiverType") as string;
                return EnumOperator.CreateEnumValue<PluginStrings.TransceiverTypes>(TransceiverType);
            }
            set
            {
                this.m_functionBlock.AddOrSetConfigParameter("TransceiverType", value);
            }
        }

        /// <summary>
        /// The ReadOnly and Enabled accessors dereference GetConfigParameter's result directly, so
        /// the named parameter has to exist already, as SetDefaultParams ensures.
        /// </summary>
        public bool ChannelTypeReadOnly
        {
            get
            {
                return this.m_functionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\ChannelType").ReadOnly;
            }
            set
            {
                this.m_functionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\ChannelType").ReadOnly = value;
            }
        }

        public bool TransceiverTypeReadOnly
        {
            get
            {
                return this.m_functionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\TransceiverType").ReadOnly;
            }
            set
            {
                this.m_functionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\TransceiverType").ReadOnly = value;
            }
        }

        public bool ChannelNameReadOnly
        {
            get
            {
                return this.m_functionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\ChannelName").ReadOnly;
            }
            set
            {
                this.m_functionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\ChannelName").ReadOnly = value;
            }
        }

        public bool TerminationReadOnly
        {
            get
            {
                return this.m_functionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\Termination").ReadOnly;
            }
            set
            {
                this.m_functionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\Termination").ReadOnly = value;
            }
        }

        public bool BaudrateReadOnly
        {
            get
            {
                return this.m_functionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\BaudRate").ReadOnly;
            }
            set
            {
                this.m_functionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\BaudRate").ReadOnly = value;
            }
        }

        public bool TransceiverTypeEnabled
        {
            get
            {
                return this.m_functionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\TransceiverType").Enabled;
            }
            set
            {
                this.m_functionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\TransceiverType").Enabled = value;
            }
        }

        public string BaudRate
        {
            get
            {
                // Returns null when the parameter has no value; otherwise the stored number as
                // text, e.g. a stored 500.0 comes back as "500".
                return this.m_functionBlock.GetConfigParameterValue(DataModelStrings.PluginSection + "\\BaudRate")?.ToString();
            }
            set
            {
                IConsistentValue valueNode =
                  this.m_functionBlock.AddOrSetConfigParameter("BaudRate", System.Convert.ToDouble(value));
                valueNode.Unit = PluginStrings.SettingValues.BaudRateUnit;
            }
        }

        public string Termination
        {
            get
            {
                return this.m_functionBlock.GetConfigParameterValue(DataModelStrings.PluginSection + "\\Termination") as string;
            }
            set
            {
                this.m_functionBlock.AddOrSetConfigParameter("Termination", value);
            }
        }

        public bool FeedThroughMode
        {
            get
            {
                // Unboxes the stored value, so this throws if the parameter is missing or does not
                // hold a bool.
                return (bool)this.m_functionBlock.GetConfigParameterValue(DataModelStrings.PluginSection + "\\FeedThroughMode");
            }
            set
            {
                this.m_functionBlock.AddOrSetConfigParameter("FeedThroughMode", value);
            }
        }

        public bool FeedThroughModeReadOnly
        {
            get
            {
                return this.m_functionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\FeedThroughMode").ReadOnly;
            }
            set
            {
                this.m_functionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\FeedThroughMode").ReadOnly = value;
            }
        }

        public bool FeedThroughModeEnabled
        {
            get
            {
                return this.m_functionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\FeedThroughMode").Enabled;
            }
            set
            {
                this.m_functionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\FeedThroughMode").Enabled = value;
            }
        }

        public string Piggyback
        {
            get
            {
                return this.m_functionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\PiggyBackConfiguration").Value as string;
            }
            set
            {
                this.m_functionBlock.AddOrSetConfigParameter("PiggyBackConfiguration", value);
            }
        }

        public bool PiggybackReadOnly
        {
            get
            {
                return this.m_functionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\PiggyBackConfiguration").ReadOnly;
            }
            set
            {
                this.m_functionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\PiggyBackConfiguration").ReadOnly = value;
            }
        }

        public bool PiggybackEnabled
        {
            get
            {
                return this.m_functionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\PiggyBackConfiguration").Enabled;
            }
            set
            {
                // Unlike the other Enabled setters, this one can create the parameter: it checks
                // the block's root node under the "ConfigParameters" path first, and if nothing is
                // there, it adds an empty-string parameter before setting Enabled.
                IConsistentValue result;
                if (m_functionBlock.RootNode.TryGetValue("ConfigParameters\\" + DataModelStrings.PluginSection + "\\PiggyBackConfiguration", out result))
                {
                    m_functionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\PiggyBackConfiguration").Enabled = value;
                }
                else
                {
                    m_functionBlock.AddOrSetConfigParameter("PiggyBackConfiguration", "").Enabled = value;
                }
            }
        }

        /// <summary>
        /// Values are written before any range is attached, because the writes create the
        /// parameters that GetConfigParameter then returns.
        /// </summary>
        public void SetDefaultParams()
        {
            this.GChanAddressType = "extern DsTIocnetChannelAddress *";
            this.GChanAddressPrefix = "CANMM";
            this.GChanAddressInfix = "";
            this.GChanAddressPostfix = "ChannelAddress";
            this.ChannelType = ChannelTypeNames.CAN;
            // Runs after ChannelType is set and before the remaining values; see SetChannelName
            // for how the index is filled in.
            this.SetChannelName();
            this.BaudRate = "500";
            this.Termination = "Off";
            this.TransceiverType = PluginStrings.TransceiverTypes.ISO11898_2;
            IConsistentValue valueBaudRate = this.m_functionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\BaudRate");
            // Only this lookup is null-checked; the later Termination, TransceiverType and
            // FeedThroughMode lookups are used directly.
            if (null != valueBaudRate)
            {
                // Limits the baud rate to 40 through 1000, in the same unit as the default of 500.
                valueBaudRate.Range = new MinMaxRange<double>(40, 1000, true, true);
            }
            this.FeedThroughMode = false;
            // FeedThroughMode is written false before being locked, and its range below allows
            // only false.
            this.FeedThroughModeReadOnly = true;
            IConsistentValue valueTermination = this.m_functionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\Termination");
            valueTermination.Range = new ItemRange<string>(new string[] { "On", "Off" });
            IConsistentValue valueTransceiverType = this.m_functionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\TransceiverType");
            // The allowed transceiver values are the two enum names as text, matching the string
            // form the getter parses.
            valueTransceiverType.Range = new ItemRange<string>(new string[] { PluginStrings.TransceiverTypes.ISO11898_2.ToString(), PluginStrings.TransceiverTypes.ISO11898_3.ToString() });
            IConsistentValue valueFeedThroughMode = this.m_functionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\FeedThroughMode");
            valueFeedThroughMode.Range = new ItemRange<bool>(new bool[] { false });
        }

        /// <summary>
        /// Keeps an existing channel name, or falls back to the template "CAN Channel {i}", then
        /// fills {i} from the text after the first '#' in the block name. Example: block "CANMM#3"
        /// splits into ["CANMM","3"], giving "CAN Channel 3". Once stored, the name no longer holds
        /// {i}, so later calls leave it unchanged.
        /// </summary>
        private void SetChannelName()
        {
            string channelName = this.m_functionBlock.GetConfigParameterValue(DataModelStrings.PluginSection + "\\ChannelName") as string;
            if (String.IsNullOrEmpty(channelName))
                channelName = "CAN Channel {i}";

            try
            {
                this.ChannelName = channelName.Replace("{i}", this.m_functionBlock.Name.Split(new String[] { "#" }, StringSplitOptions.None)[1]);
            }
            catch
            {
                // Reached when the block name has no '#', where index 1 is out of range; the
                // example above would then become "CAN Channel 0".
                this.ChannelName = channelName.Replace("{i}", "0");
            }
        }

        /// <summary>
        /// Unlike SetDefaultParams, this leaves baud rate, termination, transceiver and
        /// feed-through values untouched and only changes the termination range.
        /// </summary>
        public void ResetParameters()
        {
            this.GChanAddressType = "extern DsTIocnetChannelAddress *";
            this.GChanAddressPrefix = "CANMM";
            this.GChanAddressInfix = "";
            this.GChanAddressPostfix = "ChannelAddress";
            this.SetChannelName();
            // Deletes every stored block variation, not just one.
            this.removeVariationNode();
            IConsistentValue valueTermination = this.m_functionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\Termination");
            // Compares the stored transceiver value's text with the enum name, so ISO11898_3
            // offers resistor values and any other type offers On/Off.
            if (this.m_functionBlock.GetConfigParameter(DataModelStrings.PluginSection + "\\TransceiverType").Value.ToString() == PluginStrings.TransceiverTypes.ISO11898_3.ToString())
            {
                valueTermination.Range = new ItemRange<string>(new string[] { "10 kOhm", "1,6 kOhm" });
            }
            else
            {
                valueTermination.Range = new ItemRange<string>(new string[] { "On", "Off" });
            }
        }

        /// <summary>
        /// Creates the BlockVariations node if needed, then adds a child named nodeName holding
        /// Name, Variation and Filename. An existing child is left as it is, so calling again with
        /// the same nodeName does not update its values.
        /// </summary>
        public void createVariationNodes(string nodeName, string name, string variationNum, string filename)
        {
            IConsistentNode root;
            if (!this.m_functionBlock.ConfigRootNode.TryGetNode(DataModelStrings.PluginSection + "\\BlockVariations", out root))
            {
                root = StaticHelper.CreateSubNode(this.m_functionBlock, DataModelStrings.PluginSection, "BlockVariations");
            }

            IConsistentNode subNode;
            if (!this.m_functionBlock.ConfigRootNode.TryGetNode(DataModelStrings.PluginSection + "\\BlockVariations\\" + nodeName, out subNode))
            {
                subNode = StaticHelper.CreateSubNode(this.m_functionBlock, root, DataModelStrings.PluginSection + "\\BlockVariations", nodeName);
                subNode.Add(new ConsistentValue("Name", "", true, true, name, null));
                subNode.Add(new ConsistentValue("Variation", "", true, true, variationNum, null));
                subNode.Add(new ConsistentValue("Filename", "", true, true, filename, null));
            }
        }

        public void removeVariationNode()
        {
            IConsistentNode root;
            // Checks that the node exists first, so calling this when there are no variations does
            // nothing.
            if (this.m_functionBlock.ConfigRootNode.TryGetNode(DataModelStrings.PluginSection + "\\BlockVariations", out root))
            {
                this.m_functionBlock.ConfigRootNode.GetNode(DataModelStrings.PluginSection).Remove("BlockVariations");
            }
        }

        /// <summary>
        /// Invalid when the infix is exactly the empty string or the channel name equals the
        /// no-project marker; a null infix does not count as empty here.
        /// </summary>
        public bool isValid()
        {
            bool valid = true;
            if (this.GChanAddressInfix == string.Empty || this.ChannelName == "_%_NoProjectLoaded_%_")
                valid = false;

            return valid;
        }
        #endregion
    }
}
