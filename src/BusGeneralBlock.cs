using System.Security;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Schema;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;
using System.Diagnostics.CodeAnalysis;


namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin
{
    /// <summary>
    /// Baseclass for wrapper classes for block collections belonging to the CANMM driver.
    /// </summary>
    public abstract class BusGeneralBlock
    {

        /// <summary>
        /// Called by the derived class on creation. It initializes all function blocks, defining their access to frame and channel class variables.
        /// </summary>
        public abstract void InitializeFunctionBlocks();

        /// <summary>
        /// Called by the derived class during import.
        /// </summary>
        /// <param name="functionBlock">The specific function block to be imported.</param>
        public abstract bool ImportFromFunctionBlocks(IPluginBlockStructureElement functionBlock);

    }
}
