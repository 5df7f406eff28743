/*
 * Warns when a value entered as a channel name equals the channel name stored in another function
 * block of this plugin's type. The constructor keeps the project's function blocks and the name of
 * the block being edited. Check then compares the working value, as a string, against the
 * ChannelName setting under the plugin section of every other matching block.
 */
using System.Collections.Generic;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.HostCoreServer;


namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin {

    public class ChannelNameCheck : CheckBase {

        // a collection of all other busses in the project
        private readonly List<IPluginFunctionBlock> fcnBlocks;
        // function block to be checked
        private readonly string currentFunctionBlockName;

        public ChannelNameCheck(IConsistentElement toBeChecked, string[] references, string currentFunctionBlockName, ICollection<IPluginFunctionBlock> fcnBlocks)
            : base(toBeChecked, references) {
            this.fcnBlocks = (List<IPluginFunctionBlock>)fcnBlocks;
            this.currentFunctionBlockName = currentFunctionBlockName;
        }

        public override CheckResultCode Check(IWorkingElement element) {
            // Only default-context checks are evaluated; a null element or any other context
            // returns Ok.
            if (element != null && DataModelHelper.GetCheckContext(element) == CheckContext.Default) {
                IWorkingValue workingValue = element as IWorkingValue;
                // Elements that are not values, and read-only values, cannot take a new name, so
                // they pass without comparison.
                if (workingValue == null || workingValue.ReadOnly) {
                    return CheckResultCode.Ok;
                }
                // iterate over all function blocks, check if new channel name is unique
                foreach (IPluginFunctionBlock currentBlock in fcnBlocks) {
                    // The block being edited is skipped by name, otherwise an unchanged name would
                    // match itself and always warn.
                    if (currentBlock.TypeId.typeName == PluginStrings.Block.TypeName &&
                        currentBlock.Name != this.currentFunctionBlockName) {
                        IConsistentValue channelNameValue = currentBlock.ConfigRootNode.GetValue(DataModelStrings.PluginSection + "\\ChannelName");
                        // The comparison is an ordinal, case-sensitive string match. The first hit
                        // returns Warning: "CAN1" against another block's "CAN1" warns, while
                        // "can1" does not.
                        if (channelNameValue != null && channelNameValue.Value.ToString().Equals(workingValue.Value.ToString())) {
                            return CheckResultCode.Warning;
                        }
                    }
                }
            }
            return CheckResultCode.Ok;
        }
    }
}
