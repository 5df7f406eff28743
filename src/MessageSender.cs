using torneTec.Common.MessageHandler;
using torneTec.Common.MessageHandler.MessageWrapper;

namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin {

    /// <summary>
    /// Wrapper for submitting messages
    /// </summary>
    internal static class MessageSender {
        /// <summary>
        /// These are the same module numbers that each message class sets on itself.
        /// </summary>
        private const int m_mainModuleNumber = 212;
        private const int m_subModuleNumber = 101;
        private const string m_moduleName = "CAN MultiMessage Function";

        /// <summary>
        /// Submits a BaseMessage
        /// </summary>
        /// <param name="baseMessage">The message that should be submitted.</param>
        public static void Submit(BaseMessage baseMessage) {
            // Each submission builds and disposes its own wrapper.
            using (var messageWrapper = new MessageWrapper(m_mainModuleNumber, m_subModuleNumber, m_moduleName)) {
                messageWrapper.Submit(baseMessage);
            }
        }

        /// <summary>
        /// Adds a BaseMessage to the message service and returns a context object, 
        /// which is used to control the displayed message.
        /// </summary>
        /// <param name="baseMessage">The BaseMessage</param>
        /// <returns>The context object for this message.</returns>
        public static System.IDisposable CreateContext(BaseMessage baseMessage) {
            // The wrapper is disposed as soon as the context is returned. Only the context
            // outlives this call, and it is the caller's to dispose.
            using (var messageWrapper = new MessageWrapper(m_mainModuleNumber, m_subModuleNumber, m_moduleName)) {
                return messageWrapper.CreateContext(baseMessage);
            }
        }
    }
}
