using System;
using System.Diagnostics;

using torneTec.HostCoreServer;

namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin {
    /// <summary>
    /// Base class for bus blocks that belong to a function block.
    /// </summary>
    public abstract class BusMainBlock : BusGeneralBlock {
        /// <summary>
        /// Stores the function block reference.
        /// </summary>
        IPluginFunctionBlock m_functionBlockReference;

        /// <summary>
        /// Initializes a new instance of the BusMainBlock class.
        /// </summary>
        /// <param name="functionBlock">The IPluginFunctionBlock instance of the calling function block.</param>
        protected BusMainBlock(IPluginFunctionBlock functionBlock) {
            // Null is refused only on construction. The public setter below stores any value, null
            // included, so code that reads FunctionBlock cannot assume it is set.
            if (functionBlock == null) {
                throw new ArgumentNullException("functionBlock");
            }
            this.FunctionBlock = functionBlock;
        }

        /// <summary>
        /// Gets or sets the function block reference.
        /// </summary>
        /// <value>The function block reference.</value>
        public IPluginFunctionBlock FunctionBlock {
            // The debugger steps over both accessors rather than into them.
            [DebuggerStepThrough]
            get { return m_functionBlockReference; }
            [DebuggerStepThrough]
            set { this.m_functionBlockReference = value; }
        }
    }
}
