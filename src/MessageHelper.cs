using System.Collections.Generic;

using torneTec.Common.MessageHandler;


namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin {

    /// <summary>
    /// Ids of the plug-in's own message texts
    /// </summary>
    public enum MessageId {
        DESCRIPTION,
        TYPEID,
        MAINBLOCKID,
        E_HW_RESOURCES_NOT_AVAILABLE,
        E_NO_VALID_CONNECTION_WITH_ML_BLOCK,
        E_NO_VALID_CONFIGURATION
    }

    /// <summary>
    /// The plug-in's message table: creates a message from an id and its parameters
    /// </summary>
    public static class MessageHelper {
        /// <summary>
        /// Each id maps to a severity and a format text, and every MessageId value has an entry.
        /// The "{0}" texts expect the block name or another argument from GetMessage.
        /// </summary>
        private static readonly Dictionary<MessageId, KeyValuePair<Severity, string>> m_Texts = new Dictionary<MessageId, KeyValuePair<Severity, string>> {
            { MessageId.DESCRIPTION, new KeyValuePair<Severity, string>(Severity.Information, "CAN MultiMessage Network") },
            { MessageId.TYPEID, new KeyValuePair<Severity, string>(Severity.Information, "SmartHil_CANMultiMessage") },
            { MessageId.MAINBLOCKID, new KeyValuePair<Severity, string>(Severity.Error, "The main block id of the CAN MultiMessage block is not valid.") },
            { MessageId.E_HW_RESOURCES_NOT_AVAILABLE, new KeyValuePair<Severity, string>(Severity.Warning, "{0}: No hardware resources are assigned; code for simulated hardware is generated.") },
            { MessageId.E_NO_VALID_CONNECTION_WITH_ML_BLOCK, new KeyValuePair<Severity, string>(Severity.Warning, "{0}: The block has no valid connection to the model's CAN MultiMessage configuration.") },
            { MessageId.E_NO_VALID_CONFIGURATION, new KeyValuePair<Severity, string>(Severity.Error, "{0}: The block has no valid configuration; no code is generated for it.") }
        };

        /// <summary>
        /// Creates the message of the given id with its parameters filled in
        /// </summary>
        /// <param name="id">The message id</param>
        /// <param name="parameters">The message parameters</param>
        /// <returns>The message container</returns>
        public static ICoreMessageContainer GetMessage(MessageId id, params object[] parameters) {
            // An id missing from the table throws KeyNotFoundException.
            var entry = m_Texts[id];
            // Texts with "{0}" need at least one parameter, otherwise string.Format throws
            // FormatException, and extra parameters are ignored. For example,
            // E_NO_VALID_CONFIGURATION with "CAN1" gives an Error: "CAN1: The block has no valid
            // configuration; no code is generated for it."
            return new CoreMessageContainer(entry.Key, string.Format(entry.Value, parameters));
        }
    }
}
