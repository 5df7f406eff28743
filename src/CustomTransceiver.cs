using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using torneTec.HostCoreServer;
using torneTec.HostCoreServer.SignalChainGenerator;
using torneTec.HostCoreServer.ApplicationFrame;
using torneTec.HostCoreServer.IOFunctionLibrary.HilSystem;
using torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin;
using torneTec.HostCoreServer.ModelSupport;
using torneTec.HostCoreServer.HwResourceManagement;
using HostCoreLibraries.HwInstanceManagement;

namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin
{
    /// <summary>
    /// One instance belongs to the block given to its constructor; the code generation, global
    /// section and make methods read that stored block rather than a passed one.
    /// </summary>
    public class CustomTransceiver
    {
        #region Fields

        // Various dependent objects

        private IPluginFunctionBlock m_FunctionBlock;
        /// <summary>
        /// Set only by CreateCodeGenModel; the transfer functions, SetFunctionModules and
        /// InitializeGlobal use it, so they depend on that call having happened first.
        /// </summary>
        private ISignalChainGenerator m_SignalChainGenerator;

        private ICoreSerializeNode m_BlockStructure = null;                         // This is the type description <-- new naming:busPiggybackRootNode
        /// <summary>
        /// Root of the deserialized description file; m_BlockStructure is its
        /// BusPiggybackFunctionBlock child, and every other section is read from there.
        /// </summary>
        private ICoreSerializeNode m_DescriptionRoot = null;

        /// <summary>
        /// Function block name with each '#' replaced by '_', e.g. "CAN#1" becomes "CAN_1"; it is
        /// passed as the requested name of the global struct variable.
        /// </summary>
        private readonly string m_BlockName;                                        // Block name
        /// <summary>
        /// Base name without extension, read from CModule/Name; ".cpp" and ".h" are appended when
        /// checking, including and building it.
        /// </summary>
        private string m_UserCodeModule;                                            // The .c file name
        /// <summary>
        /// Directory of the description file; the user code files and the make phase source
        /// directory are resolved against it.
        /// </summary>
        private string m_UserCodePath;
        /// <summary>
        /// Derived in BasicInitialization from the file name, e.g. "My Trx#2" gives "My_Trx_2", and
        /// used to build StructName and the typedef comment.
        /// </summary>
        private string m_structIdentifierName;                                      // a string that identifies this transceiver (includes its name in the XML file, expect it does not contain # and whitespace tags)
        private string m_RawTransceiverDescriptionName = null;                              // name for the BusPiggybackname

        // code generation
        private string m_CodeVariableName;                                          // Variable name in code generation
        /// <summary>
        /// Name of the C variable passed to board and channel creation and assigned from the
        /// resource map in SetHardwareResourceIndices; supplied by CreateCodeGenModel.
        /// </summary>
        private string m_BlocksetHwAddressVariableName;                             //name for the volatile memory variable

        /// <summary>
        /// Keys are dotted paths such as "MainBlock.Rx"; ExtractUserAccessPointsRecursive fills
        /// them from the description, and the GetAccessPoints overloads rebuild the same form from
        /// the live block tree, adding an empty list for any path the description lacks.
        /// </summary>
        private Dictionary<string, List<RunTimeFunctionCall>> m_UserAccessPoints;// Stores user access points generically (ApSim->AccessPointId->Calls)
        /// <summary>
        /// Maps each parameter's C-conform name to the C type text from its DataType selection;
        /// CreateCCodeTypeDef emits one struct member per entry.
        /// </summary>
        private Dictionary<string, string> m_ConfigParameterTypes;
        /// <summary>
        /// Parsed parameter defaults in file order; they are copied into, or registered on, the
        /// block's AdditionalParameters node and supply the ranges that UpdateRanges reapplies.
        /// </summary>
        private List<ConsistentValue> m_ConfigParameters;
        /// <summary>
        /// Directory and file name pairs from MakeConfiguration, expanded and handed to the make
        /// input in ProvideMakePhaseData.
        /// </summary>
        private List<ObjectModuleLib> m_SharedObjectLibs;

        /// <summary>
        /// Every access point name registered so far across the whole description, used to reject
        /// duplicates no matter which path they appear under.
        /// </summary>
        private List<string> m_RegisteredAccessPointNames;

        /// <summary>
        /// Port names listed in the description's SignalPorts section; RemoveBlockStructure keeps
        /// used ports whose name is in this list.
        /// </summary>
        private List<string> signalPortNamesXml;
        /// <summary>
        /// Port names the block already had when BasicInitialization ran; in non-proxy mode
        /// AddBlockStructure skips these, so existing ports are not created again.
        /// </summary>
        private List<string> signalPortNamesBlock;
        /// <summary>
        /// Names of the generated C board and channel variables: "CANMM_board_" or "CANMM_channel_"
        /// plus the C-conform block name, unless replaced through the properties below.
        /// </summary>
        private string canMM_board;
        private string canMM_channel;

        /// <summary>
        /// Extra one-time-init lines that bind default-created function modules to the base-rate
        /// task; SetFunctionModules rebuilds it, and both post-RTOS-init channel generators insert
        /// its contents before their board calls.
        /// </summary>
        private StringBuilder additionalOneTimeInitCode = new StringBuilder();

        #endregion


        /// <summary>
        /// Lets the owner read or replace the board variable name; a value set before generation
        /// changes every create call and the extern declaration that use canMM_board.
        /// </summary>
        internal string CANMM_board
        {
            get { return canMM_board; }
            set { canMM_board = value; }
        }


        /// <summary>
        /// Replaces the channel variable name used by the full channel setup; the feed-through
        /// variant builds its channel name from the block name instead, so a changed value only
        /// reaches the full setup.
        /// </summary>
        internal string CANMM_channel
        {
            get { return canMM_channel; }
            set { canMM_channel = value; }
        }


        #region Constructors

        /// <summary>
        /// Stores the block and derives m_BlockName; all other state stays unset until Initialize
        /// or BasicInitialization runs, so the other methods need one of those first.
        /// </summary>
        public CustomTransceiver(IPluginFunctionBlock functionBlock)
        {
            // Save function block
            m_FunctionBlock = functionBlock;
            m_BlockName = m_FunctionBlock.Name.Replace('#', '_');
        }

        #endregion


        #region Initialization

        /// <summary>
        /// Resets every collection, then reads names, the user code module, shared libraries and
        /// signal port names from the description; unlike Initialize, it reads neither parameters
        /// nor access points.
        /// </summary>
        internal void BasicInitialization(String typeDescriptionFile, IPluginFunctionBlock functionBlock)
        {
            // Fresh collections are created here, so calling this again discards earlier
            // parameters, access points and registered names; this keeps the duplicate checks in
            // ExtractUserAccessPoints from tripping on a second read.
            m_SharedObjectLibs = new List<ObjectModuleLib>();
            m_ConfigParameters = new List<ConsistentValue>();
            m_ConfigParameterTypes = new Dictionary<string, string>();
            m_UserAccessPoints = new Dictionary<string, List<RunTimeFunctionCall>>();
            m_RegisteredAccessPointNames = new List<string>();

            signalPortNamesXml = new List<string>();
            signalPortNamesBlock = new List<string>();

            // Save raw transceiver description name without extension
            m_RawTransceiverDescriptionName = System.IO.Path.GetFileNameWithoutExtension(typeDescriptionFile);

            //restore structNameIndentifier: does not include the # and whitespaces
            m_structIdentifierName = m_RawTransceiverDescriptionName.Replace(' ', '_').Replace('#', '_');

            //save the userCode path
            m_UserCodePath = Path.GetDirectoryName(typeDescriptionFile);

            // Deserialize the block collection -> all xml proberties are acces via the type description which was created out of the xml file
            m_DescriptionRoot = SerializeAccess.GetRootNode(typeDescriptionFile);
            // Every later section lookup (CModule, SignalPorts, Parameters, Functions,
            // HwRequirements, MakeConfiguration, AccessPoints) starts from this node.
            m_BlockStructure = SerializeAccess.GetChildSerializeNode(m_DescriptionRoot, "BusPiggybackFunctionBlock");

            // Get user code module
            GetUserCodeModule();

            //get shared object Libs which is stored in the busPiggyback for loop over every item
            GetSharedObjectLibraries();


            // Check signal ports
            ICoreSerializeNode signalPortsNode = SerializeAccess.GetChildSerializeNode(m_BlockStructure, "SignalPorts");

            //collect the signal port names by reading the xml file
            foreach (ICoreSerializeNode node in signalPortsNode.Nodes)
            {
                // Names are kept exactly as in the file; later matches against block port names
                // are case-sensitive list lookups.
                string pName = SerializeAccess.ReadStringFromNode(node, "Name");
                signalPortNamesXml.Add(pName);
            }

            // Check existing signal ports
            foreach (IPluginSignalPort port in functionBlock.SignalPorts)
            {
                // Snapshot taken now; ports added later by AddBlockStructure are not appended, so
                // the list reflects the block only as it was at initialization.
                signalPortNamesBlock.Add(port.Name);
            }

            // Both names become C variables in the generated init code and in the extern
            // declaration and board update added by SetFunctionModules.
            canMM_board = "CANMM_board_" + StaticHelper.MakeCConform(m_FunctionBlock.Name);
            canMM_channel = "CANMM_channel_" + StaticHelper.MakeCConform(m_FunctionBlock.Name);
        }

        /// <summary>
        /// Reads one library entry per child of MakeConfiguration; a missing section leaves the
        /// list empty, and the make phase then adds no libraries.
        /// </summary>
        private void GetSharedObjectLibraries()
        {
            ICoreSerializeNode makeConfigNode = SerializeAccess.GetChildSerializeNode(m_BlockStructure, "MakeConfiguration");
            if (makeConfigNode != null)
            {
                foreach (ICoreSerializeNode node in makeConfigNode.Nodes)
                {
                    // Both fields of the struct local are assigned before it is used, which is
                    // what lets it be added without an explicit constructor call.
                    ObjectModuleLib lib;
                    lib.directory = SerializeAccess.ReadStringFromNode(node, "Directory");
                    lib.fileName = SerializeAccess.ReadStringFromNode(node, "FileName");
                    m_SharedObjectLibs.Add(lib);
                }
            }
        }

        /// <summary>
        /// Reads the module base name and only submits a message when either the .cpp or the .h
        /// beside the description is missing; initialization continues either way.
        /// </summary>
        private void GetUserCodeModule()
        {
            //restore the name of the code module.c
            //userCodeAccess
            ICoreSerializeNode CModuleNode = SerializeAccess.GetChildSerializeNode(m_BlockStructure, "CModule");
            m_UserCodeModule = SerializeAccess.ReadStringFromNode(CModuleNode, "Name");

            //check if they both exist
            string cCodeFilePath = System.IO.Path.Combine(m_UserCodePath, m_UserCodeModule) + ".cpp";

            string hCodeFilePath = System.IO.Path.Combine(m_UserCodePath, m_UserCodeModule) + ".h";

            if (!File.Exists(cCodeFilePath) || !File.Exists(hCodeFilePath))
            {
                MessageSender.Submit(new Messages.NO_CODE_MODULE_FOUND(m_UserCodeModule));
            }
        }


        //reads the type description: user code module, signal ports, parameters and access points
        internal void Initialize(String typeDescriptionFile, IPluginFunctionBlock functionBlock)
        {
            // The block is checked before the file, so a null block throws even when the
            // description is missing.
            if (functionBlock == null)
            {
                throw new ArgumentNullException("functionBlock");
            }

            //check if the description exists
            if (!File.Exists(typeDescriptionFile))
            {
                // A missing file is reported by message and leaves the instance unread; nothing
                // here throws for it.
                MessageSender.Submit(new Messages.TYPE_DESCRIPTION_FILE_NOT_EXISTING(typeDescriptionFile));
                return;
            }

            // Do basic initialization
            BasicInitialization(typeDescriptionFile, functionBlock);

            // Parameters
            ICoreSerializeNode parametersNode = SerializeAccess.GetChildSerializeNode(m_BlockStructure, "Parameters");
            // Each Parameters child becomes one parameter; ReadParameter throws for a child that
            // is neither Parameter nor DefineParameter, which stops the rest of initialization
            // including access point extraction.
            if (parametersNode != null)
            {
                foreach (ICoreSerializeNode node in parametersNode.Nodes)
                {
                    // Create parameter
                    ReadParameter(node);
                }
            }


            // Access points
            ExtractUserAccessPointsRecursive(m_BlockStructure, "MainBlock");

        }

        #endregion


        #region Block & function creation

        /// <summary>
        /// Creates ports from the description and the AdditionalParameters entries, then adds the
        /// channel-name check and the equivalent circuit list. In proxy mode everything is
        /// registered through the proxy manager under senderParent's path; otherwise the block's
        /// config tree is edited directly.
        /// </summary>
        internal void AddBlockStructure(IPluginFunctionBlock functionBlock, Boolean useProxy, IWorkingNode senderParent)
        {
            if (functionBlock == null)
            {
                throw new ArgumentNullException("functionBlock");
            }

            //Adds all SignalPorts from Description File (BPGF)
            ICoreSerializeNode signalPortsNode = SerializeAccess.GetChildSerializeNode(m_BlockStructure, "SignalPorts");
            // In proxy mode every described port is added; otherwise a port is created only if its
            // name was absent at BasicInitialization.
            foreach (ICoreSerializeNode node in signalPortsNode.Nodes)
            {
                // Get name
                string name = SerializeAccess.ReadStringFromNode(node, "Name");
                //create proxybase signalports

                if (useProxy)
                {
                    BlockBuilder.AddSignalPort(functionBlock, node, useProxy);
                }
                else
                {
                    // Create port if not already existing
                    if (!signalPortNamesBlock.Contains(name))
                    {
                        BlockBuilder.AddSignalPort(functionBlock, node, useProxy);
                    }
                }
            }

            if (useProxy)
            {
                // Without a proxy manager the method returns here, so neither the parameters nor
                // the channel-name check nor the circuit info are added.
                if (functionBlock.ProxyManager == null)
                {
                    return;
                }
                //function block add additional config parameter
                foreach (ConsistentValue prop in m_ConfigParameters)
                {
                    // Example: if senderParent's path is "P", each parameter is registered under
                    // "P\AdditionalParameters", the same prefix RemoveBlockStructure later removes
                    // entries from.
                    functionBlock.ProxyManager.Add(senderParent.GetPath(null) + "\\AdditionalParameters", prop);
                }
            }
            else
            {
                // Create parameters
                IConsistentNode pluginParameters = functionBlock.ConfigRootNode.GetNode(DataModelStrings.PluginSection);
                // The node is created fresh each time; non-proxy RemoveBlockStructure removes it,
                // which is why PostBlockConnection removes before adding.
                pluginParameters.Add(new ConsistentNode("AdditionalParameters"));

                IConsistentNode additionalParameters = m_FunctionBlock.ConfigRootNode.GetNode(DataModelStrings.PluginSection + "\\AdditionalParameters");
                //function block add additional config parameter
                foreach (ConsistentValue prop in m_ConfigParameters)
                {
                    // Each parameter is copied, so the block holds its own values and the parsed
                    // defaults in m_ConfigParameters stay unchanged; after a remove and re-add,
                    // the block starts again from those defaults.
                    ConsistentValue newProp = new ConsistentValue(prop);
                    additionalParameters.Add(newProp);
                }
            }

            // Both steps run in either mode once the parameters are in place.
            AddChannelNameCheck(functionBlock);
            SetEquivalentCircuitInfo(functionBlock);
        }





        /// <summary>
        /// Adds one function per child of the description's Functions section, in file order; a
        /// missing block structure or Functions section adds nothing.
        /// </summary>
        internal void AddFunctionSignals(IPluginFunctionBlock functionBlock, bool useProxy, IWorkingNode senderParent)
        {
            if (functionBlock == null)
            {
                throw new ArgumentNullException("functionBlock");
            }

            if (m_BlockStructure != null)
            {
                ICoreSerializeNode functionsNode = SerializeAccess.GetChildSerializeNode(m_BlockStructure, "Functions");

                if (functionsNode != null)
                {
                    foreach (ICoreSerializeNode node in functionsNode.Nodes)
                    {
                        BlockBuilder.AddFunction(functionBlock, node, useProxy);
                    }
                }
            }
        }

        private void SetEquivalentCircuitInfo(IPluginFunctionBlock block)
        {
            // Fixed list of five circuit identifiers, set the same way for every block of this
            // type regardless of its configuration.
            IList<string> eqCircuits = new List<string>() { "CAN_ISO11898-2_FEEDTHROUGH_OFF", "CAN_ISO11898-3_OFF", "BUS_ISO11898-2_FEEDTHROUGH_OFF",  "BUS_ISO11898-2_FEEDTHROUGH_ON", "BUS_ISO11898-3_FEEDTHROUGH_OFF"};
            block.SetEquivalentCircuitInfo(eqCircuits);
        }

        #endregion


        #region Block & function removal

        /// <summary>
        /// Undoes AddBlockStructure. Proxy mode deletes every outer port of the proxy working copy
        /// and every AdditionalParameters entry under senderParent. Direct mode deletes used ports
        /// that the description no longer lists and drops the whole AdditionalParameters node.
        /// </summary>
        internal void RemoveBlockStructure(IPluginFunctionBlock block, Boolean useProxy, IWorkingNode senderParent)
        {
            if (useProxy)
            {
                if (block.ProxyManager == null)
                {
                    return;
                }
                IWorkingNode proxyWorking = block.ProxyManager.CreateWorking() as IWorkingNode;
                if (proxyWorking != null)
                {
                    // Names are copied into a list before deleting, so the deletions do not change
                    // the collection being enumerated.
                    List<string> proxyPorts = new List<string>(proxyWorking.GetNode("OuterPorts").Names);
                    foreach (string name in proxyPorts)
                    {
                        block.DeleteFromProxySignalPort(name);
                    }
                }
                // Remove parameters, if present
                List<string> nodeNames = new List<string>(senderParent.GetNode("AdditionalParameters").Names);
                // senderParent must have an AdditionalParameters node; each of its entries is
                // removed through the proxy manager by its full path, built the same way
                // AddBlockStructure registered it.
                foreach (string nodeName in nodeNames)
                {
                    block.ProxyManager.Remove(senderParent.GetPath(null) + "\\AdditionalParameters" + "\\" + nodeName);
                }
            }
            else
            {
                foreach (IPluginSignalPort port in block.SignalPorts)
                {
                    // Unused ports stay; a used port is deleted only when its name is missing from
                    // the description, e.g. a used port "Old" is removed after "Old" is dropped
                    // from SignalPorts.
                    if (port.PortState != PortStatus.UnUsed && !signalPortNamesXml.Contains(port.Name))
                    {
                        block.DeleteSignalPort(port.Name);
                    }
                }
                IConsistentNode pluginNode = block.ConfigRootNode.GetNode(DataModelStrings.PluginSection);
                // Removing the whole node lets AddBlockStructure recreate it with the current
                // parameter set.
                pluginNode.Remove("AdditionalParameters");
            }
        }

        /// <summary>
        /// Removes the functions through the proxy, or in direct mode deletes the used function
        /// signals of each sub-function; in both modes the sub-function matched by the bridge name
        /// is left alone.
        /// </summary>
        internal void RemoveFunctionSignals(IPluginFunctionBlock block, Boolean useProxy, IWorkingNode senderParent)
        {
            if (useProxy)
            {
                if (block.ProxyManager == null)
                {
                    return;
                }

                IWorkingNode proxyWorking = block.ProxyManager.CreateWorking() as IWorkingNode;
                if (proxyWorking != null)
                {
                    List<string> proxyFcn = new List<string>(proxyWorking.GetNode("Functions").Names);
                    foreach (string name in proxyFcn)
                    {
                        // Keep MatlabBridge
                        if (name != "MatlabBridge")
                        {
                            block.DeleteFromProxyFunction(name);
                        }
                    }
                }
            }
            else
            {
                // Remove functions
                List<KeyValuePair<IPluginFunction, IPluginFunctionSignal>> fcnPorts = new List<KeyValuePair<IPluginFunction, IPluginFunctionSignal>>();
                // Pairs are collected first and deleted afterwards, so no sub-function's port
                // collection is changed while it is being enumerated.
                foreach (IPluginFunction subFunction in block.SubElements)
                {
                    // Keep MatlabBridge
                    if (subFunction.Name != "MatlabBridge")
                    {
                        // Check function ports
                        foreach (IPluginFunctionSignal subFunctionPort in subFunction.FunctionPorts)
                        {
                            // Only used signals are collected; unused signals remain on the
                            // function.
                            if (subFunctionPort.PortState != PortStatus.UnUsed)
                            {
                                KeyValuePair<IPluginFunction, IPluginFunctionSignal> fcnPort = new KeyValuePair<IPluginFunction, IPluginFunctionSignal>(subFunction, subFunctionPort);
                                fcnPorts.Add(fcnPort);
                            }
                        }
                    }
                }

                foreach (KeyValuePair<IPluginFunction, IPluginFunctionSignal> fcnPort in fcnPorts)
                {
                    fcnPort.Key.DeleteFunctionSignal(fcnPort.Value.Name);
                }
            }
        }



        #endregion

        #region Read

        /// <summary>
        /// Turns one Parameters child into a ConsistentValue named by the C-conform name and
        /// records its C type. Plain parameters take their converted Value; define parameters take
        /// a string range of the PossibleValues entries, with the first entry as default.
        /// </summary>
        private void ReadParameter(ICoreSerializeNode parameterNode)
        {
            ConsistentValue propValue;

            //get the type of the parameter: an int or string
            string valueType = SerializeAccess.ReadStringFromSelectionNode(parameterNode, "DataType");
            string origName = SerializeAccess.ReadStringFromNode(parameterNode, "Name");
            // The C-conform name is the key in m_ConfigParameterTypes, so two parameters that map
            // to the same name make the dictionary Add below throw.
            string paramName = StaticHelper.MakeCConform(origName);

            switch (parameterNode.Name)
            {
                case "Parameter":


                    // save the value
                    string paramValueString = SerializeAccess.ReadStringFromNode(parameterNode, "Value");
                    object convertedValue = StaticHelper.ConvertStringParameter(paramValueString, valueType);
                    propValue = new ConsistentValue(paramName, "", convertedValue);
                    break;



                case "DefineParameter":
                    ICoreSerializeNode possibleValues = SerializeAccess.GetChildSerializeNode(parameterNode, "PossibleValues");
                    List<string> entryList = new List<string>();
                    // PossibleValues must hold at least one entry, since the default below is
                    // taken from index zero.
                    foreach (ICoreSerializeNode entry in possibleValues.Nodes)
                    {
                        //add the value
                        string strValue = SerializeAccess.ReadStringFromNode(entry, "Entry");

                        entryList.Add(strValue);
                    }


                    //set the default mode of the parameter to the first value
                    // Create property with range
                    ItemRange<string> owRange = new ItemRange<string>(entryList);
                    // Example: entries "Low" and "High" give default "Low" with the range {Low,
                    // High}.
                    propValue = new ConsistentValue(paramName, "", entryList[0], owRange);
                    break;
                default:
                    // This case does not happen. Code corrupted
                    throw new Exception("Invalid file format");
            }

            // Type and value are recorded together, keeping m_ConfigParameterTypes and
            // m_ConfigParameters in step for the typedef members and the value assignments.
            m_ConfigParameterTypes.Add(paramName, valueType);
            m_ConfigParameters.Add(propValue);
        }

        /// <summary>
        /// Copies each parsed parameter's range onto the same-named value in the block's
        /// AdditionalParameters node; names absent from the node are skipped.
        /// </summary>
        private void UpdateRanges(IPluginFunctionBlock block)
        {
            IConsistentNode configNode = block.ConfigRootNode.GetNode(DataModelStrings.PluginSection + "\\AdditionalParameters");
            IConsistentValue calcElement;
            foreach (ConsistentValue scProb in m_ConfigParameters)
            {
                if (configNode.TryGetValue(scProb.Name, out calcElement))
                {
                    calcElement.Range = scProb.Range;
                }
            }
        }
        #endregion


        #region HW Requirements

        /// <summary>
        /// Attaches the given HW Requirements to the function block.
        /// </summary>
        /// <param name="block">Function block.</param>
        public void AttachHwRequirements(IPluginFunctionBlock block, Boolean useProxy)
        {
            // Get the selected channelType
            string busChannelType = "";
            // The channel type is first read from the block's own plugin section; a missing value
            // leaves it empty.
            IConsistentValue busChannelTypeValue = block.ConfigRootNode.GetNode(DataModelStrings.PluginSection).GetValue("ChannelType");
            if (busChannelTypeValue != null && busChannelTypeValue.Value != null)
            {
                busChannelType = busChannelTypeValue.Value.ToString();
            }

            if (useProxy)
            {
                // In proxy mode, the channel type in the proxy working copy replaces the one read
                // above whenever it has a value.
                busChannelTypeValue = ((WorkingNode)block.ProxyManager.CreateWorking()).GetNode(DataModelStrings.ConfigParameters).GetNode(DataModelStrings.PluginSection).GetValue("ChannelType");
                if (busChannelTypeValue.Value != null)
                {
                    busChannelType = busChannelTypeValue.Value.ToString();
                }
            }



            // overrides XML requirements if the channel type was specified
            if (!String.IsNullOrEmpty(busChannelType))
            {
                // get abstract requirements for the specified channel type
                m_FunctionBlock.HwRequirements.AbstractRequirementTree = ((CANMMBlockExtension)block.Extension).CreateAbstractRequirements(busChannelType);

            }
            //else just translate XML abstract requirements to real requirements
            else
            {
                // Without a channel type, the requirement tree comes from the description's
                // HwRequirements section and is named after the block.
                ICoreSerializeNode hwRequirementsNode = SerializeAccess.GetChildSerializeNode(m_BlockStructure, "HwRequirements");
                m_FunctionBlock.HwRequirements.AbstractRequirementTree = HwResourceHelper.CreateHwRequirementGroup(hwRequirementsNode, m_FunctionBlock.Name);
            }

            // Concrete requirements are then rebuilt from whichever abstract tree was set, either
            // through the proxy or directly.
            if (useProxy)
            {
                m_FunctionBlock.UpdateProxyConcreteRequirementTree(m_FunctionBlock.HwRequirements.AbstractRequirementTree);
            }
            else
            {
                m_FunctionBlock.UpdateConcreteRequirementTree();
            }
        }

        #endregion


        #region Post connection

        /// <summary>
        /// Rebuilds the block in direct mode after a connection: stale used ports and the
        /// AdditionalParameters node are removed, described ports and fresh parameter copies come
        /// back, ranges are reapplied and hardware requirements are recomputed. senderParent is
        /// null here, which works only because the non-proxy branches never read it.
        /// </summary>
        internal void PostBlockConnection(IPluginFunctionBlock block)
        {
            // Remove unused signal ports and add new signal ports
            RemoveBlockStructure(block, false, null);
            AddBlockStructure(block, false, null);
            // Update ranges pf the values
            UpdateRanges(block);
            // Attach HW requirements
            AttachHwRequirements(block, false);
        }


        #endregion


        #region Private Method

        /// <summary>
        /// Attaches an online check to the ChannelName value, built with the block name and the
        /// parent's function blocks; a block without a parent gets no check.
        /// </summary>
        private void AddChannelNameCheck(IPluginFunctionBlock fcnBlock)
        {
            // Get structure element
            if (fcnBlock.Parent != null)
            {
                // Create a check for the type name
                IConsistentValue typeValue = fcnBlock.ConfigRootNode.GetValue(DataModelStrings.PluginSection + "\\ChannelName");

                ChannelNameCheck typeNameCheck = new ChannelNameCheck(typeValue, null, fcnBlock.Name, fcnBlock.Parent.FcnBlocks);
                typeValue.CheckMode = HostCoreServer.CheckMode.Online;
                typeValue.AddCheck(typeNameCheck);
            }
        }

        /// <summary>
        /// Walks every node under the given one. A node with an AccessPoints child registers its
        /// list under the current path, extended by the node's Name if it has one, and passes that
        /// extended path to its children. Example: starting at "MainBlock", a child named "Rx" with
        /// access points gives key "MainBlock.Rx", and a grandchild "Sig" with access points gives
        /// "MainBlock.Rx.Sig". Nodes without access points add nothing to the path.
        /// </summary>
        private void ExtractUserAccessPointsRecursive(ICoreSerializeNode blockStructureNode, String currentPath)
        {
            if (blockStructureNode == null)
            {
                return;
            }

            ICoreSerializeNode accesspointsNode = SerializeAccess.GetChildSerializeNode(blockStructureNode, "AccessPoints");
            if (accesspointsNode != null)
            {
                string nameString = SerializeAccess.ReadStringFromNode(blockStructureNode, "Name", true);
                if (!string.IsNullOrEmpty(nameString))
                {
                    currentPath = currentPath + "." + nameString;
                }
                // A second node resolving to the same path makes this Add throw.
                m_UserAccessPoints.Add(currentPath, ExtractUserAccessPoints(accesspointsNode));
            }

            foreach (ICoreSerializeNode blockSubstructure in blockStructureNode.Nodes)
            {
                this.ExtractUserAccessPointsRecursive(blockSubstructure, currentPath);
            }
        }

        /// <summary>
        /// Builds one call per access point entry. The name gets the "pb_" prefix and must stay
        /// within 63 characters and be unique across the whole description. The Type text is parsed
        /// case-insensitively into pb_AccessPointId.
        /// </summary>
        private List<RunTimeFunctionCall> ExtractUserAccessPoints(ICoreSerializeNode accesspointsNode)
        {

            List<RunTimeFunctionCall> accesspoints = new List<RunTimeFunctionCall>();
            foreach (ICoreSerializeNode accesspoint in accesspointsNode.Nodes)
            {
                RunTimeFunctionCall rtFunctionCall;
                string accessPointName = "pb_" + SerializeAccess.ReadStringFromNode(accesspoint, "Name");
                // Example: a 61-character name becomes 64 characters with the prefix and is
                // rejected.
                if (accessPointName.Length > 63)
                {
                    throw new Exception("Name too long");
                }
                if (m_RegisteredAccessPointNames.Contains(accessPointName))
                {
                    throw new Exception("There exists already an access point with the same name: " + accessPointName);
                }
                rtFunctionCall.name = accessPointName;
                string type = SerializeAccess.ReadStringFromSelectionNode(accesspoint, "Type");
                // A Type text that is not a pb_AccessPointId member makes Enum.Parse throw.
                rtFunctionCall.accessPoint = (pb_AccessPointId)Enum.Parse(typeof(pb_AccessPointId), type.ToString(), true);
                accesspoints.Add(rtFunctionCall);
                // The name is registered only after all checks pass, so a rejected entry is not
                // recorded.
                m_RegisteredAccessPointNames.Add(rtFunctionCall.name);
            }
            return accesspoints;
        }

        /// <summary>
        /// Flattens the calls of all paths into one list in dictionary enumeration order;
        /// GenerateUserAccesPointCode walks it to emit block-wide calls.
        /// </summary>
        private ICollection<RunTimeFunctionCall> GetAllAccessPoints()
        {
            List<RunTimeFunctionCall> result = new List<RunTimeFunctionCall>();
            foreach (List<RunTimeFunctionCall> apList in m_UserAccessPoints.Values)
            {
                result.AddRange(apList);
            }
            return result;
        }

        /// <summary>
        /// Returns one entry per call, duplicates included; callers only test membership with
        /// Contains.
        /// </summary>
        private ICollection<pb_AccessPointId> GetAllAccessPointTypes()
        {
            List<pb_AccessPointId> result = new List<pb_AccessPointId>();
            foreach (List<RunTimeFunctionCall> apList in m_UserAccessPoints.Values)
            {
                foreach (RunTimeFunctionCall ap in apList)
                {
                    result.Add(ap.accessPoint);
                }
            }
            return result;
        }

        /// <summary>
        /// Looks up the calls for a structure element by its dotted path, inserting an empty list
        /// for an unknown path so that later lookups find the key.
        /// </summary>
        private ICollection<RunTimeFunctionCall> GetAccessPoints(IPluginBlockStructureElement blockStructureElement)
        {
            string path = GetPath(blockStructureElement);
            if (!m_UserAccessPoints.ContainsKey(path))
            {
                m_UserAccessPoints.Add(path, new List<RunTimeFunctionCall>());
            }
            return m_UserAccessPoints[path];
        }

        /// <summary>
        /// A signal's key is its parent's path plus its own name, e.g. signal "Speed" in function
        /// "Rx" directly under the main block maps to "MainBlock.Rx.Speed".
        /// </summary>
        private ICollection<RunTimeFunctionCall> GetAccessPoints(IPluginFunctionSignal functionSignal)
        {
            string path = GetPath(functionSignal.Parent) + "." + functionSignal.Name;
            if (!m_UserAccessPoints.ContainsKey(path))
            {
                m_UserAccessPoints.Add(path, new List<RunTimeFunctionCall>());
            }
            return m_UserAccessPoints[path];
        }

        /// <summary>
        /// The element without a parent is named "MainBlock" regardless of its real name; each
        /// element below it adds "." and its own name.
        /// </summary>
        private static string GetPath(IPluginBlockStructureElement element)
        {
            if (element.ParentElement == null)
            {
                return "MainBlock";
            }
            return GetPath(element.ParentElement) + "." + element.Name;
        }

        #endregion

        #region Code Generation Model

        /// <summary>
        /// Creates the code generation model for the given function block.
        /// Must be implemented by every tool launcher component.
        /// </summary>
        /// <param name="signalChainGenerator">The SCG to create the code generation model in.</param>
        public void CreateCodeGenModel(ISignalChainGenerator signalChainGenerator, string HwAddressVariable)
        {
            // These fields are stored before anything is registered, because every transfer
            // function and InitializeGlobal read them.
            m_SignalChainGenerator = signalChainGenerator;
            m_BlocksetHwAddressVariableName = HwAddressVariable;


            // The returned name, not m_BlockName, is what the generated code uses for the single
            // struct instance of StructTypeName.
            m_CodeVariableName = m_SignalChainGenerator.AddGlobalVariable(m_BlockName, StructTypeName, 1, false);


            // TF_Create is registered only when the block has sub-elements; it is also the only
            // caller that fills additionalOneTimeInitCode, so without sub-elements the
            // post-RTOS-init generators add no bind lines.
            if (m_FunctionBlock.SubElements.Count > 0)
            {
                // Call create for all function blocks that have a user function block
                TransferFunction tfCreate = new TransferFunction(this.TF_Create);
                m_SignalChainGenerator.AddTransferFunction("ApSimEngineOnInitIoPreRtosInit", null, tfCreate);
            }
            ICollection<pb_AccessPointId> apTypes = GetAllAccessPointTypes();
            if (apTypes.Contains(pb_AccessPointId.OneTimeInit))
            {
                TransferFunction tfOneTimeInit = new TransferFunction(this.TF_OneTimeInitExtension);
                m_SignalChainGenerator.AddTransferFunction("ApSimEngineOnInitIoPostRtosInit", null, tfOneTimeInit);
                }            

            CANMMBlockExtension ext = m_FunctionBlock.Extension as CANMMBlockExtension;

            // Independent mode is assumed unless the extension, its configuration port and that
            // port's main block all exist and the main block's state is something other than
            // IndependentMode.
            bool usesIndependentMode = true;

            if(ext != null && ext.CANMMBlock.ConfigurationPort != null && ext.CANMMBlock.ConfigurationPort.MainBlock != null && ext.CANMMBlock.ConfigurationPort.MainBlock.BlockState != SystemConfiguration.BlockState.IndependentMode)
            {
                usesIndependentMode = false;
            }


            if (ext != null)
            {
                // Chooses the channel setup. With an extension, an empty channel address infix or
                // a non-independent main block selects the full setup (descriptor, baud rate,
                // termination, modes). Otherwise, and also when there is no extension, the shorter
                // feed-through setup is used.
                if (ext.CANMMBlock.BlockConfiguration.GChanAddressInfix == "" || !usesIndependentMode)
                {
                    TransferFunction tfOneTimeInitFT = new TransferFunction(this.TF_OneTimeInitExtensionExtra);
                    m_SignalChainGenerator.AddTransferFunction("ApSimEngineOnInitIoPostRtosInit", null, tfOneTimeInitFT);

                }
                else
                {
                    TransferFunction tfOneTimeInitFT = new TransferFunction(this.TF_OneTimeInitExtensionFT);
                    m_SignalChainGenerator.AddTransferFunction("ApSimEngineOnInitIoPostRtosInit", null, tfOneTimeInitFT);
                }
            }
            else
            {
                TransferFunction tfOneTimeInitFT = new TransferFunction(this.TF_OneTimeInitExtensionFT);
                m_SignalChainGenerator.AddTransferFunction("ApSimEngineOnInitIoPostRtosInit", null, tfOneTimeInitFT);
            }

			// Creation, Init and Stop access points each get a generator on their own hook, and
			// only when at least one such access point was described.
			if (apTypes.Contains(pb_AccessPointId.Creation))
            {
                TransferFunction tfCreation = this.TF_Creation;
                m_SignalChainGenerator.AddTransferFunction("ApSimEngineOnInitIoPreRtosInit", null, tfCreation);
            }
            if (apTypes.Contains(pb_AccessPointId.Init))
            {
                TransferFunction tfInit = this.TF_Init;
                m_SignalChainGenerator.AddTransferFunction("ApSimEngineOnStartIo", null, tfInit);
            }
            if (apTypes.Contains(pb_AccessPointId.Stop))
            {
                TransferFunction tfTermination = this.TF_Termination;
                m_SignalChainGenerator.AddTransferFunction("ApSimEngineOnStopIo", null, tfTermination);
            }

            // Check whether trigger part is needed
            foreach (IPluginBlockStructureElement childElement in m_FunctionBlock.SubElements)
            {
                // Entry and Exit access points of each sub-function are wired to that function's
                // input and output access point ids.
                IPluginFunction function = childElement as IPluginFunction;
                if (function != null)
                {
                    CreateTriggerCodeGenModel(function);
                }
            }

            // Different steps for all function signals to collect all access points first
            foreach (IPluginFunctionPort port in m_FunctionBlock.DeepFunctionPorts)
            {

                // Ports whose own type is CANMM are skipped; every other function signal gets
                // generators for each of its links.
                if (port.OwnType != "CANMM")
                {
                    // Functional Signal
                    IPluginFunctionSignal portSignal = port as IPluginFunctionSignal;
                    if (portSignal != null)
                    {
                        CreateCodeGenModelForFunctionSignal(portSignal);
                    }
                }
            }
        }


        /// <summary>
        /// Builds the C typedef whose members the generated assignments fill: an rtObjects pointer,
        /// a nested struct per sub-function with fcnModuleCount and fcnModules, a driver pointer
        /// per event port, a resIndex_ member per concrete requirement atom, and one member per
        /// config parameter typed by its DataType text. It reads the concrete requirements, so
        /// AttachHwRequirements has to have run first.
        /// </summary>
        private string CreateCCodeTypeDef()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("// Struct for blocks of type: {0}", m_structIdentifierName));
            sb.AppendLine(string.Format("typedef struct {0}", this.StructName));
            sb.AppendLine("{");
            sb.AppendLine("void * rtObjects;");
            foreach (IPluginFunction subFcn in m_FunctionBlock.SubElements)
            {            //produces: grts_C_MemberName;
                sb.AppendLine("struct {");
                {
                    sb.AppendLine("int fcnModuleCount;");
                    sb.AppendLine("DsCFcnModule** fcnModules;");
                }
                // The member name is the C-conform sub-function name, the same transformation
                // SetFunctionModules uses when it assigns fcnModuleCount and fcnModules.
                sb.AppendLine("} " + StaticHelper.MakeCConform(subFcn.Name) + ";");
            }

            foreach (IPluginFunctionEventPort port in m_FunctionBlock.DeepFunctionEventPorts)
            {
                string iodriverName = port.Name + "_driver";
                // Named after the port plus "_driver", matching the variable InitializeGlobal
                // hands to the event descriptions.
                sb.AppendLine(string.Format("DsCIoDriver * {0};", iodriverName));
            }

            //n-channel-function block has to use more than one ressource index
            foreach (AtomicResourceRequirement atom in m_FunctionBlock.HwRequirements.ConcreteRequirements.InternalTree.DeepAtoms)
            {
                // Same name formula that SetHardwareResourceIndices uses for its assignments, e.g.
                // atom "Ch" gives member resIndex_Ch.
                string indexName = string.Format("resIndex_{0}", StaticHelper.MakeCConform(atom.Name));
                sb.Append("UInt32").Append(" ").Append(indexName).Append(";\n");
            }

            // create variables for the config parameters
            foreach (KeyValuePair<string, string> paramType in m_ConfigParameterTypes)
            {
                string paramName = StaticHelper.MakeCConform(paramType.Key);
                // The type text is emitted verbatim, e.g. DataType "int" and name "Mode" give "int
                // Mode;".
                sb.Append(paramType.Value).Append(" ").Append(paramName).Append(";\n");
            }
            sb.Append("} ").Append(StructTypeName).Append(";\n");
            return sb.ToString();
        }

        /// <summary>
        /// The user header goes into the declaration scope of the simulation engine module together
        /// with the CAN and task headers, and into the definition scope of the model module.
        /// </summary>
        public void AddIOCode(torneTec.HostCoreServer.SignalChainGenerator.ISignalChainGenerator signalChainGenerator)
        {
            ICodeModule simCodeModule = signalChainGenerator.SimEngineModule;
            simCodeModule.InsertInclude(m_UserCodeModule + ".h", ECodeIncludeTypes.InQuotes, ECodeIncludeScopes.Declaration);
            AddCANHeader(simCodeModule);
            simCodeModule.InsertInclude("rtosal_task.h", ECodeIncludeTypes.InQuotes, ECodeIncludeScopes.Declaration);

            ICodeModule modelCodeModule = signalChainGenerator.ModelModule;
            modelCodeModule.InsertInclude(m_UserCodeModule + ".h", ECodeIncludeTypes.InQuotes, ECodeIncludeScopes.Definition);
        }


        /// <summary>
        /// Registered on the post-RTOS-init hook only when a OneTimeInit access point exists.
        /// </summary>
        private string TF_OneTimeInitExtension(string OutParam, string[] InParam)
        {
            // Call OneTimeInit for all functionblocks that have a user function block
            return GenerateUserAccesPointCode(pb_AccessPointId.OneTimeInit);
        }


        /// <summary>
        /// Emits the full channel setup: a printf naming the channel, any bind lines from
        /// additionalOneTimeInitCode, then board and channel creation. These are followed by the
        /// descriptor, baud rate, termination, receive mode, transceiver, bus-off recovery, bus
        /// mode and feed-through settings, and closed by apply. The values come from the
        /// TransceiverType, BaudRate, Termination, ChannelName and FeedThroughMode entries of the
        /// plugin section.
        /// </summary>
        private string TF_OneTimeInitExtensionExtra(string OutParam, string[] InParam)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("printf(\"CANMM Channel Initialization: " + StaticHelper.MakeCConform(m_FunctionBlock.GetConfigParameterValue(DataModelStrings.PluginSection + "\\ChannelName").ToString()) + "\");");                                         
            sb.Append(additionalOneTimeInitCode.ToString());

            String busType = m_FunctionBlock.GetConfigParameterValue(DataModelStrings.PluginSection + "\\TransceiverType") as String;
            object busBaudRate = m_FunctionBlock.GetConfigParameterValue(DataModelStrings.PluginSection + "\\BaudRate");
            String busTermination = m_FunctionBlock.GetConfigParameterValue(DataModelStrings.PluginSection + "\\Termination") as String;
            String busChannelName = m_FunctionBlock.GetConfigParameterValue(DataModelStrings.PluginSection + "\\ChannelName") as String;
            // FeedThroughMode must hold a boolean; the unboxing cast throws for any other value or
            // for null.
            Boolean busFeedThrough = (bool)m_FunctionBlock.GetConfigParameterValue(DataModelStrings.PluginSection + "\\FeedThroughMode");

            string busTerminationSwitch = string.Empty;
            if (busTermination != null)
            {
                // Only the three exact texts map to specific termination constants and anything
                // else maps to NONE, while a null Termination leaves the argument empty. Example:
                // "1,6 kOhm" selects the FTCAN_A constant.
                switch (busTermination)
                {
                    case "On":
                        busTerminationSwitch = "DSCAN_CH_TERMINATION_PARALLEL_AB";
                        break;
                    case "10 kOhm":
                        busTerminationSwitch = "DSCAN_CH_TERMINATION_FTCAN_B";
                        break;
                    case "1,6 kOhm":
                        busTerminationSwitch = "DSCAN_CH_TERMINATION_FTCAN_A";
                        break;
                    default:
                        busTerminationSwitch = "DSCAN_CH_TERMINATION_NONE";
                        break;
                }
            }

            string busFeedThroughSwitch = "DSCAN_CH_FEED_THROUGH_DISABLED";
            if (busFeedThrough)
            {
                busFeedThroughSwitch = "DSCAN_CH_FEED_THROUGH_ENABLED";
            }

            sb.Append(CodeBuilder.GenerateFcnCall("", "DsCanBoard_create", new string[2] { "&" + canMM_board, m_BlocksetHwAddressVariableName }));
            sb.Append(CodeBuilder.GenerateFcnCall("", "DsCanCh_create", new string[3] { "&" + canMM_channel, canMM_board, m_BlocksetHwAddressVariableName }));
            sb.Append(CodeBuilder.GenerateFcnCall("", "DsCanCh_setDescriptor", new string[2] { canMM_channel, "\"" + StaticHelper.MakeCConform(busChannelName) + "\"" }));
            // BaudRate is multiplied by 1000 and printed with invariant culture, e.g. 500 becomes
            // 500000 and 83.3 becomes 83300.
            sb.Append(CodeBuilder.GenerateFcnCall("", "DsCanCh_setBaudRate", new string[2] { canMM_channel, (Convert.ToDouble(busBaudRate) * 1000).ToString(System.Globalization.CultureInfo.InvariantCulture) }));
            sb.Append(CodeBuilder.GenerateFcnCall("", "DsCanCh_setTermination", new string[2] { canMM_channel, busTerminationSwitch }));
            sb.Append(CodeBuilder.GenerateFcnCall("", "DsCanCh_setReceiveMode", new string[2] { canMM_channel, "DSCAN_CH_RECEIVE_MODE_NORMAL" }));
            // TransceiverType is appended to the constant prefix verbatim, e.g. "ABC" gives
            // DSCAN_CH_TRANSCEIVER_CAN_ABC.
            sb.Append(CodeBuilder.GenerateFcnCall("", "DsCanCh_setTransceiver", new string[2] { canMM_channel, "DSCAN_CH_TRANSCEIVER_CAN_" + busType }));
            sb.Append(CodeBuilder.GenerateFcnCall("", "DsCanCh_setBusOffRecoveryMode", new string[2] { canMM_channel, "DSCAN_CH_BUSOFF_RECOVERY_ENABLED" }));
            sb.Append(CodeBuilder.GenerateFcnCall("", "DsCanCh_setBusMode", new string[2] { canMM_channel, "DSCAN_CH_MODE_BUSON" }));
            sb.Append(CodeBuilder.GenerateFcnCall("", "DsCanCh_setFeedThroughMode", new string[2] { canMM_channel, busFeedThroughSwitch }));
            sb.AppendLine(CodeBuilder.GenerateFcnCall("", "DsCanCh_apply", new string[1] { canMM_channel }));

            return sb.ToString();
        }

        /// <summary>
        /// Emits the shorter setup: the bind lines first, then declarations of the board and
        /// channel variables, creation of both, the transceiver and feed-through settings and
        /// apply. Descriptor, baud rate, termination and modes are left out.
        /// </summary>
        private string TF_OneTimeInitExtensionFT(string OutParam, string[] InParam)
        {

            StringBuilder sb = new StringBuilder();

            sb.Append(additionalOneTimeInitCode.ToString());


            // The channel name is rebuilt from the block name here rather than taken from
            // canMM_channel.
            String busChannelName = "CANMM_channel_" + StaticHelper.MakeCConform(m_FunctionBlock.Name);
            String busType = m_FunctionBlock.GetConfigParameterValue(DataModelStrings.PluginSection + "\\TransceiverType") as String;

            Boolean busFeedThrough = (bool)m_FunctionBlock.GetConfigParameterValue(DataModelStrings.PluginSection + "\\FeedThroughMode");

            string busFeedThroughSwitch = "DSCAN_CH_FEED_THROUGH_DISABLED";
            if (busFeedThrough)
            {
                busFeedThroughSwitch = "DSCAN_CH_FEED_THROUGH_ENABLED";
            }

            sb.AppendLine("DsTCanBoard  " + canMM_board + ";");
            sb.AppendLine("DsTCanCh     " + busChannelName + ";");

            sb.Append(CodeBuilder.GenerateFcnCall("", "DsCanBoard_create", new string[2] { "&" + canMM_board, m_BlocksetHwAddressVariableName }));
            sb.Append(CodeBuilder.GenerateFcnCall("", "DsCanCh_create", new string[3] { "&" + busChannelName, canMM_board, m_BlocksetHwAddressVariableName }));
            sb.Append(CodeBuilder.GenerateFcnCall("", "DsCanCh_setTransceiver", new string[2] { busChannelName, "DSCAN_CH_TRANSCEIVER_CAN_" + busType }));
            sb.Append(CodeBuilder.GenerateFcnCall("", "DsCanCh_setFeedThroughMode", new string[2] { busChannelName, busFeedThroughSwitch }));
            sb.AppendLine(CodeBuilder.GenerateFcnCall("", "DsCanCh_apply", new string[1] { busChannelName }));

            return sb.ToString();
        }


        /// <summary>
        /// Registered only when a Creation access point exists; the repeated check makes it return
        /// an empty string if none is found when it runs.
        /// </summary>
        private string TF_Creation(string OutParam, string[] InParam)
        {

            // Call create for all functionblocks that have a user function block
            StringBuilder sb = new StringBuilder();
            ICollection<pb_AccessPointId> apTypes = GetAllAccessPointTypes();
            if (apTypes.Contains(pb_AccessPointId.Creation))
            {
                sb.AppendLine(GenerateUserAccesPointCode(pb_AccessPointId.Creation));
            }

            return sb.ToString();
        }


        /// <summary>
        /// Unlike Creation and Stop, there is no membership check here; this generator is
        /// registered only when an Init access point exists.
        /// </summary>
        private string TF_Init(string OutParam, string[] InParam)
        {
            // Call init for all functionblocks that have a user function block
            return GenerateUserAccesPointCode(pb_AccessPointId.Init);
        }


        private string TF_Termination(string OutParam, string[] InParam)
        {
            // Call Terminate for all functionblocks that have a user function block
            StringBuilder sb = new StringBuilder();
            ICollection<pb_AccessPointId> apTypes = GetAllAccessPointTypes();
            if (apTypes.Contains(pb_AccessPointId.Stop))
            {
                sb.AppendLine(GenerateUserAccesPointCode(pb_AccessPointId.Stop));
            }

            return sb.ToString();
        }


        /// <summary>
        /// Emits a comment naming the block, then one call per registered access point of the given
        /// kind, in GetAllAccessPoints order; the comment and the trailing newline appear even when
        /// no call matches.
        /// </summary>
        private string GenerateUserAccesPointCode(pb_AccessPointId accessPoint)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(CodeBuilder.GenerateSinglelineComment("Call user access points (" + accessPoint + ") for function block: " + m_FunctionBlock.TranslatedName));


            foreach (RunTimeFunctionCall call in GetAllAccessPoints())
            {
                if (call.accessPoint == accessPoint)
                {
                    switch (accessPoint)
                    {
                        case pb_AccessPointId.OneTimeInit:
                            {
                                string blockName = m_FunctionBlock.Name;
                                // OneTimeInit calls get a third argument, the quoted C-conform
                                // block name; every other kind receives only the error list and
                                // the struct address.
                                sb.Append(CodeBuilder.GenerateFcnCall("", call.name, new string[] { "ErrorList", "&" + m_CodeVariableName, "\"" + StaticHelper.MakeCConform(blockName) + "\"" }));
                                break;
                            }
                        default:
                            
                            sb.Append(CodeBuilder.GenerateFcnCall("", call.name, new string[] { "ErrorList", "&" + m_CodeVariableName }));
                            break;
                    }
                }

             
            }
            sb.Append("\n");
            return sb.ToString();
        }


        /// <summary>
        /// Registers one generator per linked port id of the signal and describes the variable
        /// behind that id with the port's type, width, scaling and limits, as Out for output ports
        /// and In otherwise.
        /// </summary>
        private void CreateCodeGenModelForFunctionSignal(IPluginFunctionSignal port)
        {
            // Functionsignals need a conversion SCG function from bus to double and  a funtion for scaling
            // Conversion from bus to double needs a preview variable name, because it has to be decided which variable name is used first
            IList<string> linkedPortIDs = port.GetLinkedPortIDs(true);

            foreach (string id in linkedPortIDs)
            {
                // A separate delegate is created for each id; each one looks up the signal's
                // access points only when it is invoked.
                TransferFunction tf = CreateFuntionSignalTF(port);

                string functionId = m_SignalChainGenerator.AddTransferFunction(id, null, tf);
                string[] cInOut = new string[] { id };

                // Add variable description
                if (port.Direction == SignalFlowDirection.OUTPUT)
                {
                    m_SignalChainGenerator.AddVariableDescription(null, false, functionId, port.GetId(), torneTec.HostCoreServer.SignalChainGenerator.SCGPortDirection.Out, port.DataType, port.Width, port.Scale, port.Offset, port.AbsoluteMin, port.AbsoluteMax, cInOut);
                }
                else
                {
                    m_SignalChainGenerator.AddVariableDescription(null, false, functionId, port.GetId(), torneTec.HostCoreServer.SignalChainGenerator.SCGPortDirection.In, port.DataType, port.Width, port.Scale, port.Offset, port.AbsoluteMin, port.AbsoluteMax, cInOut);
                }
            }
        }

        /// <summary>
        /// Returns a generator that calls every access point registered under the signal's path,
        /// passing the struct address and the address of the signal variable: the first input
        /// parameter for output ports, the output parameter otherwise. A path with no access points
        /// yields only the comment.
        /// </summary>
        private SignalChainGenerator.TransferFunction CreateFuntionSignalTF(IPluginFunctionSignal port)
        {
            return delegate(string OutParam, string[] InParam)
            {
                string code = "";
                code += CodeBuilder.GenerateSinglelineComment("Call user access points for function block: " + m_FunctionBlock.TranslatedName);
                string functionName;
                foreach (RunTimeFunctionCall call in GetAccessPoints(port))
                {
                    functionName = call.name;
                    if (port.Direction == SignalFlowDirection.OUTPUT)
                    {
                        code += CodeBuilder.GenerateFcnCall("", functionName, new string[] { "&" + m_CodeVariableName, "&" + InParam[0] });
                        }
                    else
                    {
                        code += CodeBuilder.GenerateFcnCall("", functionName, new string[] { "&" + m_CodeVariableName, "&" + OutParam });
                    }
                }
                return code;
            };
        }


        // applies the configuration of the function block: function modules, resource indices and parameter values
        public virtual string TF_Create(string OutParam, string[] InParam)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(CodeBuilder.GenerateSinglelineComment("Apply configuration for funtion block: " + m_FunctionBlock.TranslatedName));

            // Order matters: SetFunctionModules resets and fills additionalOneTimeInitCode,
            // SetHardwareResourceIndices registers resource map entries and tells the block their
            // indices, and SetConfigurationParameterValues writes the current parameter values.
            SetFunctionModules(sb);
            SetHardwareResourceIndices(sb);
            SetConfigurationParameterValues(sb);

            return sb.ToString();
        }

        /// <summary>
        /// Returns the function module expressions for one sub-function. For the bridge function
        /// they come from the used outer configuration port of its ModelLink links, with the last
        /// used link winning; otherwise they are a copy of the function's own names. A non-null
        /// empty result is replaced by a single default create expression, so a non-null result
        /// always has at least one entry.
        /// </summary>
        private static List<string> GetFcnModules(IPluginFunction function)
        {
            List<string> modules = new List<string>();
            if (function.Name == "MatlabBridge")
            {
                IPluginFunctionPort port = function.GetFunctionPort("ModelLink");

                if (port != null)
                {
                    foreach (SystemConfiguration.ILink link in port.Links)
                    {
                        IConfigurationPort outerPort = link.OuterPort as IConfigurationPort;

                        if (outerPort != null && outerPort.PortState == SystemConfiguration.PortState.Used)
                        {
                            // If the port's result is not a List<string>, the as-cast gives null
                            // and SetFunctionModules skips this sub-function.
                            modules = outerPort.GetFunctionModuleVariableNames() as List<string>;
                        }
                    }
                }
            }
            else
            {
                modules = new List<string>(function.FunctionModulesVariableNames);
            }

            if (modules != null)
            {
                if (modules.Count == 0)
                {
                    modules.Add("DsCFcnModule::create(ErrorList,pApp)");
                }
            }
            return modules;
        }

        /// <summary>
        /// For each sub-function, emits its module count, an array allocation and one element
        /// assignment per module expression. Example: two expressions for sub-function "Rx" give
        /// fcnModuleCount = 2, fcnModules = new DsCFcnModule* [2], then fcnModules[0] and
        /// fcnModules[1].
        /// </summary>
        private void SetFunctionModules(StringBuilder sb)
        {

            // Rebuilt on every call, so repeated generation does not accumulate bind lines from an
            // earlier run.
            additionalOneTimeInitCode = new StringBuilder();

            foreach (IPluginFunction subFunction in m_FunctionBlock.SubElements)
            {
                string name = m_CodeVariableName + "." + StaticHelper.MakeCConform(subFunction.Name);
                List<string> namesOfFcnModVarInObjectProf = GetFcnModules(subFunction); // contains variable names in the object profile for a fcn module of "Name"
                if (namesOfFcnModVarInObjectProf != null)
                { //produces: grts_C_MemberName.fcnModCount = 1;
                    sb.Append(CodeBuilder.GenerateAssignment(name + ".fcnModuleCount", namesOfFcnModVarInObjectProf.Count.ToString()));
                    // Always true for a non-null list, because GetFcnModules never returns an
                    // empty one.
                    if (namesOfFcnModVarInObjectProf.Count > 0)
                    { //produces: grts_C_MemberName.fcnModule = new DsCFcnMOdule* [1];
                        string fcnModulesArrayCreation = "new DsCFcnModule* [" + namesOfFcnModVarInObjectProf.Count + "]"; // a name composed of: the int to the according module variable is stored in the profeciel object ; + the actual name of the fcnmodule variable name eg: profObjModVarName = profObjName + "." + "fcnModule3"
                        sb.Append(CodeBuilder.GenerateAssignment(name + ".fcnModules", fcnModulesArrayCreation));

                        for (int i = 0; i < namesOfFcnModVarInObjectProf.Count; i++)
                        {                                   // produces: grts_A_MemberName.fcnModule[i] = pApp->getFcnModByName("x1");  
							string fcnModuleAssignment = String.Format("{0}.fcnModules[{1}]", name, i);
                            sb.Append(CodeBuilder.GenerateAssignment(fcnModuleAssignment, namesOfFcnModVarInObjectProf[i]));


                            // A default-created module also needs wiring into the base-rate task:
                            // a bind line for the one-time init, the CAN include, an extern
                            // declaration of the board variable and a board update call at the
                            // task entry.
                            if(namesOfFcnModVarInObjectProf[i] == "DsCFcnModule::create(ErrorList,pApp)")
                            {
								var taskSettings = (ITaskManagement)m_SignalChainGenerator.TaskManagement;
								var rtosMgr =  (IRTOSManagerInternal)m_SignalChainGenerator.RTOSManager;
                                
                                // The task name is the C-conform name of the task description at
                                // the base-rate task id.
                                string taskName = StaticHelper.MakeCConform(taskSettings.TaskDescriptions[rtosMgr.GetBaseRateTaskID()].Name);

                                additionalOneTimeInitCode.AppendLine(string.Format("pRtosAl{0}->bindFcnModule(ErrorList, {1});", taskName, fcnModuleAssignment));                            

                                var simCodeModule = m_SignalChainGenerator.CCodeGenerator.CodeModules.Find("RTOSAL_TASKAP");
                                simCodeModule.InsertInclude("DsCan.h", ECodeIncludeTypes.InAngleBrackets, ECodeIncludeScopes.Definition);

                                var csecRTOSAlDeclaration = simCodeModule.CodeSections.ItemByIndex(ECodeSectionIndexes.RTOSALTaskAPDeclaration);
                                csecRTOSAlDeclaration.InsertCodeByLevel("\n/* " + ((CANMMBlockExtension)this.m_FunctionBlock.Extension).BuildParticipantName + " */\n", ECodeTopLevelClaims.ChildDeclaration, 0);
                                csecRTOSAlDeclaration.InsertCodeByLevel("extern DsTCanBoard "+canMM_board+";\n", ECodeTopLevelClaims.ChildDeclaration, 0);


                                ICodeFunction fcnRTOSAlTaskEntry = rtosMgr.GetAccesspoint(rtosMgr.GetBaseRateTaskID(), "TaskEntry");
                                fcnRTOSAlTaskEntry.InsertCodeByLevel("\n/* " + ((CANMMBlockExtension)this.m_FunctionBlock.Extension).BuildParticipantName + " */\n", ECodeTopLevelClaims.ChildCode, 0);
                                fcnRTOSAlTaskEntry.InsertCodeByLevel("DsCanBoard_update("+canMM_board+");", ECodeTopLevelClaims.ChildCode, 0);



                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each concrete requirement atom, adds a resource map entry, assigns its index to the
        /// atom's resIndex_ member and emits an assignment of the hardware address variable from
        /// the map. At the end it gives the block the map from channel role to index.
        /// </summary>
        private void SetHardwareResourceIndices(StringBuilder sb)
        {
            Dictionary<ChannelRole, int> indexMap = new Dictionary<ChannelRole, int>();

            ConcreteRequirements concreteRequirements = m_FunctionBlock.HwRequirements.ConcreteRequirements;
            ResourceRequirement rootInternalTree = concreteRequirements.InternalTree;


            foreach (AtomicResourceRequirement atom in rootInternalTree.DeepAtoms)
            {
                // 0 for no module (0,x,0)
                // 0 for no channel (x,0,0) 
                string formatstring = "0,{0},0";
                ChannelRole role = concreteRequirements.GetChannelRole(atom);
                // HW Channel will only be set if the generation is performed realtime
                AtomicResource resource = m_FunctionBlock.ResourceManager.GetMappedResource(atom);
                // A mapped resource's ChannelAddress replaces the default triple only when the
                // block's code generation strategy is not the one that generates without
                // resources.
                if (resource != null && m_FunctionBlock.CheckHwResourcesForCodeGen() != CodeGenStrategy.AutomationDeskWithoutResources)
                {
                    formatstring = resource.GetPropertyValue(PropertyKeys.ChannelAddress).ToString();
                }
                // Create parameter
                string resourceMapInitializer = "DS_IO_CH(" + formatstring + ")";
                // The entry's index comes back as the return value; e.g. if the generator returns
                // 7, the struct member is assigned 7 and the address variable is read from map
                // slot 7.
                int mapIndex = Convert.ToInt32(m_SignalChainGenerator.AddResourceEntry(resourceMapInitializer)); // auch die Zahl wird zurück gegeben

                //produce: grtsCCP.busMasterResourceIndex = 5;
                string structElementIndex = m_CodeVariableName + ".resIndex_" + StaticHelper.MakeCConform(atom.Name);

                sb.Append(CodeBuilder.GenerateAssignment(structElementIndex, mapIndex.ToString()));
                // Two atoms sharing a channel role make this Add throw.
                indexMap.Add(role, mapIndex);


                // Each atom writes the same address variable, so after the generated sequence it
                // holds the mapping of the last atom.
                sb.AppendLine(string.Format(" {0} = DS_IO_MAP(g_ResourceMap, {1});", m_BlocksetHwAddressVariableName, mapIndex));

            }

            m_FunctionBlock.SetResourceTableIndices(indexMap);
        }

        /// <summary>
        /// Assigns each value in the block's AdditionalParameters node to the same-named struct
        /// member. The names come from the live node, so they must match the members
        /// CreateCCodeTypeDef derived from the parsed parameters.
        /// </summary>
        private void SetConfigurationParameterValues(StringBuilder sb)
        {
            IConsistentNode additionalParameters = m_FunctionBlock.ConfigRootNode.GetNode(DataModelStrings.PluginSection + "\\AdditionalParameters");
			foreach (IConsistentElement scProp in additionalParameters)
			{ 
				IConsistentValue prop = scProp as IConsistentValue; 
				if (prop != null)
				{ 
					string varName = m_CodeVariableName + "." + prop.Name;
					// en-US formatting keeps a period as the decimal separator, e.g. 2.5 is
					// written as 2.5 rather than 2,5; a boolean is written as True or False.
					CultureInfo nullCulture = new CultureInfo("en-US");
					string varValue = Convert.ToString(prop.Value, nullCulture);
					sb.Append(CodeBuilder.GenerateAssignment(varName, varValue));
				} 
			} 
        }



        /// <summary>
        /// Only Entry and Exit map to ids, the input and output access points respectively; other
        /// kinds get an empty list, so CreateTriggerCodeGenModel registers nothing for them.
        /// </summary>
        private static ICollection<string> GetTriggerCodeAccesspointIds(IPluginFunction function, pb_AccessPointId accessPointType)
        {
            switch (accessPointType)
            {
                case pb_AccessPointId.Entry:
                    return function.GetAccessPoints(SignalFlowDirection.INPUT);
                case pb_AccessPointId.Exit:
                    return function.GetAccessPoints(SignalFlowDirection.OUTPUT);

                default:
                    return new List<String>();
            }
        }

        /// <summary>
        /// For each access point under the function's path, registers the same generator on every
        /// id that matches its kind.
        /// </summary>
        private void CreateTriggerCodeGenModel(IPluginFunction function)
        {
            // User user-defined functions
            foreach (RunTimeFunctionCall call in GetAccessPoints(function))
            {
                TransferFunction tf = CreateTriggerCodeTF(call);
                ICollection<string> accessPointIds = GetTriggerCodeAccesspointIds(function, call.accessPoint);
                foreach (string id in accessPointIds)
                {
                    m_SignalChainGenerator.AddTransferFunction(id, null, tf);
                }

            }
        }


        /// <summary>
        /// The generator emits a comment and one call with only the struct address as argument,
        /// whatever parameters it is invoked with.
        /// </summary>
        private TransferFunction CreateTriggerCodeTF(RunTimeFunctionCall call)
        {
            return delegate(string OutParam, string[] InParam)
            {
                string code = "";
                code += CodeBuilder.GenerateSinglelineComment("Call user access point for block: " + m_FunctionBlock.TranslatedName);
                code += CodeBuilder.GenerateFcnCall("", call.name, new string[] { "&" + m_CodeVariableName });
                return code;
            };
        }


        #endregion

        #region Make Config
        /// <summary>
        /// Hands the user code directory and the .cpp file to the make phase, then adds each shared
        /// library after expanding environment variables in both its parts. Example: directory
        /// "%LIBROOT%\lib" and file "a.lib" are expanded and combined into one library path.
        /// </summary>
        public void ProvideMakePhaseData(ISignalChainGenerator signalChainGenerator)
        {
            signalChainGenerator.ProvideMakePhaseData(m_UserCodePath, m_UserCodePath, m_UserCodeModule + ".cpp");
            IMakeInput makeInput = signalChainGenerator.MakeInput;
            foreach (ObjectModuleLib lib in m_SharedObjectLibs)
            {
                string expandedFileName = System.Environment.ExpandEnvironmentVariables(lib.fileName);
                string expandedDirectory = System.Environment.ExpandEnvironmentVariables(lib.directory);
                string libFilePath = Path.Combine(expandedDirectory, expandedFileName);
                makeInput.AddObjectModuleLibraryFilePath(libFilePath);
            }
        }
        #endregion


        #region Global Section

        /// <summary>
        /// This methode is called once for each used transceiver block in the whole model. If a function block has 
        /// own global variables they have to be initialized here.
        /// The variables have to be defined inside the C-Code-Structure
        /// </summary>
        public void InitializeGlobal()
        {
            ICollection<IPluginFunctionEventPort> eventPorts = this.m_FunctionBlock.DeepFunctionEventPorts;
            foreach (IPluginFunctionEventPort port in eventPorts)
            {
                // Only linked event ports whose own type is not CANMM get an event description;
                // its variable is the port's _driver member of the global struct.
                if (port.IsLinked() && port.OwnType != "CANMM")
                {
                    string eventPortVariable = m_CodeVariableName + "." + port.Name + "_driver";
                    EventDescriptionData eventdatas = new EventDescriptionData(port.TaskName, port.IOEventIdentifier, eventPortVariable);
                    m_SignalChainGenerator.AddEventDescription(eventdatas);
                }
            }

            // The type is registered under the raw description file name, not under the struct
            // identifier derived from it.
            CodeGenerationHelper.AddTypeAndCode(m_RawTransceiverDescriptionName, CreateCCodeTypeDef());



        }

        #endregion


        #region Structure Identificators


        /// <summary>
        /// Example: identifier "My_Trx_2" gives "pb_My_Trx_2Struct", and StructTypeName adds "_T".
        /// </summary>
        private String StructName
        {
            [DebuggerStepThrough]
            get { return "pb_" + m_structIdentifierName + "Struct"; }
        }



        private String StructTypeName
        {
            [DebuggerStepThrough]
            get { return this.StructName + "_T"; }
        }
        #endregion


        /// <summary>
        /// These headers go into the declaration scope of the simulation engine module, alongside
        /// the user header added by AddIOCode.
        /// </summary>
        private void AddCANHeader(ICodeModule simEngineModule)
        {
            simEngineModule.InsertInclude("DsCanDef.h", ECodeIncludeTypes.InAngleBrackets, ECodeIncludeScopes.Declaration);
            simEngineModule.InsertInclude("DsCanBoard.h", ECodeIncludeTypes.InAngleBrackets, ECodeIncludeScopes.Declaration);
            simEngineModule.InsertInclude("DsCanCh.h", ECodeIncludeTypes.InAngleBrackets, ECodeIncludeScopes.Declaration);
        }

        /// <summary>
        /// Holds one MakeConfiguration entry; ProvideMakePhaseData expands environment variables in
        /// both strings before combining them.
        /// </summary>
        private struct ObjectModuleLib
        {
            internal string directory;
            internal string fileName;
        }
    }
}
