using System;
using System.Collections.Generic;
using torneTec.HostCoreServer.SystemConfiguration;
using torneTec.HostCoreServer.ApplicationFrame;
using torneTec.HostCoreServer.HwResourceManagement;
using torneTec.HostCoreServer.IOFunctionLibrary;
using torneTec.HostCoreServer.IOFunctionLibrary.HilSystem;
using torneTec.HostCoreServer.ModelSupport;
using torneTec.HostCoreServer.SignalChainGenerator;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;
using IIOChangeListener = torneTec.HostCoreServer.SystemConfiguration.IIOChangeListener;
using ILink = torneTec.HostCoreServer.SystemConfiguration.ILink;
using torneTec.HostCoreServer;

using System.Diagnostics;

namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin
{
  /// <summary>
  /// This class represents the 'model' of the CANMM-plugin. CANMM(CAN Multi Message) sends several CAN messages in a row without preemption.
  /// Additionally the plugin provides access for model->HW and HW->Model information with only one purpose: All CAN frames can be transfered to the configuration and transcieved back with only 1 A/D and 1 D/A value. 
  /// To provide this ability there is zero order hold in the model for 1 controller cycle between setting up the configuration to send the messages
  /// and reading back the transceived messages. To setup the the configuration, interpreter nodes are used in the matlab model which are either CANMMIntepreter (for model -> HW port direction) or CANMMCollector (for HW->model port direction).
  /// </summary>
  public class CANMMBlockExtension : IFunctionBlockExtension, IDisposable, IBuildParticipantAdvanced, IBuildParticipant, ICoreSerialize, IMakeParticipant, IParticipant
  {
    /// <summary>
    /// The CANMM main block  
    /// </summary>
    private CANMMMainBlock mainBlock;

    /// <summary>
    /// Returns the CANMM main block
    /// </summary>
    internal CANMMMainBlock CANMMBlock
    {
      get
      {
        return this.mainBlock;
      }
    }

    /// <summary>
    /// The build bypass
    /// </summary>
    private IBuildBypass buildBypass = null;

    /// <summary>
    /// The signal chain generator
    /// </summary>
    private ISignalChainGenerator mSignalChainGenerator;

    /// <summary>
    /// The parent (attached) block.
    /// </summary>
    private IPluginFunctionBlock parentBlock;

    /// <summary>
    /// True if this block is completed disposed
    /// </summary>
    private bool disposed = false;

    /// <summary>
    /// True if the global initialization phase was already performed
    /// </summary>
    private bool m_InitGlobalPhasePerformed = false;

    /// <summary>
    /// True if the IO access is valid
    /// </summary>
    private bool m_ValidIOAccess = false;

    /// <summary>
    /// True if the block has a valid connection to the model
    /// </summary>
    private bool m_HasValidMLBConnection = false;

    /// <summary>
    /// True while a build is running
    /// </summary>
    private bool buildIsRunning = false;

    /// <summary>
    /// The type plugin of this block
    /// </summary>
    private CANMMTypePlugin typePlugin;

    /// <summary>
    /// Initialize the block
    /// </summary>
    /// <param name="parentBlock">The parent Block</param>
    public CANMMBlockExtension(IPluginFunctionBlock parentBlock)
    {
      // The type plugin cast below yields null unless the parent's plugin is a CANMMTypePlugin,
      // and RegisterForBuildProcess then throws NullReferenceException, so this constructor only
      // works under that plugin.
      this.parentBlock = parentBlock;

      /* increment typePlugins build run counter. */
      this.typePlugin = parentBlock.Parent.Plugin as CANMMTypePlugin;
      this.typePlugin.RegisterForBuildProcess();

      /* create  Container */
      this.mainBlock = CANMMTypePlugin.TransmitCANMMBlock(parentBlock);

      /* signal chain generator initialization */
      mSignalChainGenerator = SignalChainGeneratorAccess.RegisterBuildParticipant(parentBlock.Parent.FuncLibRoot.ApplicationID, this);
      // The block takes part in both the build and the make phase; Dispose unregisters from both
      // again.
      SignalChainGeneratorAccess.RegisterMakeParticipant(parentBlock.Parent.FuncLibRoot.ApplicationID, this);
      // CreateCodeGenModel reads IOCodeModule and SimEngineModule through this reference, so it
      // needs a signal chain generator that also implements IBuildBypass.
      buildBypass = mSignalChainGenerator as IBuildBypass;

      /* Set support channel type to bus*/
      parentBlock.SetSupportedChannelTypes(new List<string> { ChannelTypeNames.CAN, ChannelTypeNames.Bus });
    }

    /// <summary>
    /// Constraint Generation
    /// </summary>
    /// <returns>Abstract requirements</returns>
    internal ResourceRequirement CreateAbstractRequirements(string channelType)
    {
      // Builds one CAN channel requirement whose channel type must equal or contain channelType.
      // Its unit encodes the transceiver: the enum name, plus "_FT" when feed-through is on.
      // Example: ISO11898_2 with FeedThroughMode true gives "ISO11898_2_FT".
      ResourceRequirement requirements = new ResourceRequirement(this.parentBlock.Name);

      string functionality = torneTec.HostCoreServer.IOFunctionLibrary.HilSystem.PropertyValues.Functionality_Can;

      AtomicResourceRequirement ch = new AtomicResourceRequirement("CANChannel");
      ch.AddProperty(PropertyKeys.Functionality, functionality);
      RequiredProperty reqChannelType = new RequiredProperty(PropertyKeys.ChannelType, channelType, RequiredProperty.EqualsOrContains);
      reqChannelType.Unit = mainBlock.BlockConfiguration.TransceiverType.ToString();
      // A name that already ends in "_FT" is kept as it is, so the suffix is never doubled.
      if (!reqChannelType.Unit.EndsWith("_FT"))
      {
        Boolean IsFT = false;
        // A value in the proxy working copy wins when a proxy exists and the value is not null, so
        // an edited feed-through setting already shapes the requirement; otherwise the committed
        // plugin section is read. Both paths cast the value to Boolean.
        if (parentBlock.ProxyManager != null && parentBlock.ProxyManager.CreateWorking().GetNode(DataModelStrings.ConfigParameters).GetNode(DataModelStrings.PluginSection).GetValue("FeedThroughMode").Value != null)
          IsFT = (Boolean) parentBlock.ProxyManager.CreateWorking().GetNode(DataModelStrings.ConfigParameters).GetNode(DataModelStrings.PluginSection).GetValue("FeedThroughMode").Value;
        else
          IsFT = (Boolean) parentBlock.ConfigRootNode.GetNode(DataModelStrings.PluginSection).GetValue("FeedThroughMode").Value;
        if (IsFT)
        reqChannelType.Unit = reqChannelType.Unit + "_FT";
      }
      ch.AddProperty(reqChannelType);
      requirements.AddAtomicResourceRequirement(ch);
      return requirements;
    }

    /// <summary>
    /// Handles changes of configuration status
    /// </summary>
    /// <param name="status">The new status.</param>
    public void OnConfigurationStatusChanged(ConfigurationStatus status)
    {
    }

    /// <summary>
    /// Not implemented
    /// </summary>
    /// <param name="workingValue">The value is not needed for this platform</param>
    public void OnPropertyHide(IWorkingValue workingValue)
    {
    }

    /// <summary>
    /// Not implemented
    /// </summary>
    /// <param name="workingValue">The value is not needed for this platform</param>
    public void OnPropertyShow(IWorkingValue workingValue)
    {
    }

    /// <summary>
    /// Returns no pre-selection id for this platform
    /// </summary>
    /// <param name="selectedItem">The incoming data object</param>
    /// <returns>Always null</returns>
    public string GetPreSelectionId(object selectedItem)
    {
      return null;
    }

    /// <summary>
    /// Not implemented
    /// </summary>
    public void UpdateStructure()
    {
    }

    /// <summary>
    /// Add status information about the current status of the blocks or connected connections
    /// </summary>
    /// <param name="msgContainer">The earlier modified container</param>
    public void AddStatusInformation(ref ICoreMessageContainer msgContainer)
    {
      /* Show errors if the block is valid but not ready for building */
      if (buildIsRunning)
      {
        // Errors are reported only while buildIsRunning is set, between InitializeLocal and
        // FinishIOCodeGen or CleanUp. A simulated code strategy is reported as unavailable
        // hardware resources.
        if (parentBlock.CheckHwResourcesForCodeGen() == CodeGenStrategy.CodeGen_SimulatedCode)
        {
          ICoreMessageContainer thisMessageContainer = MessageHelper.GetMessage(MessageId.E_HW_RESOURCES_NOT_AVAILABLE, parentBlock.TranslatedName);
          msgContainer.AddSubContainer(thisMessageContainer);
        }

        if (!m_HasValidMLBConnection)
        {
          ICoreMessageContainer thisMessageContainer = MessageHelper.GetMessage(MessageId.E_NO_VALID_CONNECTION_WITH_ML_BLOCK, parentBlock.TranslatedName);
          msgContainer.AddSubContainer(thisMessageContainer);
        }

        if (!m_ValidIOAccess)
        {
          ICoreMessageContainer thisMessageContainer = MessageHelper.GetMessage(MessageId.E_NO_VALID_CONFIGURATION, parentBlock.TranslatedName);
          msgContainer.AddSubContainer(thisMessageContainer);
        }
      }
    }

    /// <summary>
    /// Relases all used objects
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The release method
    /// </summary>
    /// <param name="disposing">TRUE if all containing objects can be released</param>
    protected virtual void Dispose(bool disposing)
    {
      // Repeated calls do nothing. Unregistering from the signal chain generator happens only when
      // disposing is true.
      if (!this.disposed)
      {
        if (disposing)
        {
          this.mSignalChainGenerator.UnregisterMakeParticipant(this);
          this.mSignalChainGenerator.UnregisterBuildParticipant(this);
        }
        // References are dropped even when disposing is false; any later member call that uses
        // them throws NullReferenceException.
        this.mSignalChainGenerator = null;
        this.parentBlock = null;
        this.mainBlock = null;
        this.typePlugin = null;
      }
      disposed = true;
    }

    #region Implementation of IBuildParticipantAdvanced

    /// <summary>
    /// user claim area -> not implemented in the platform
    /// </summary>
    public void AddCodeModules()
    {
    }

    /// <summary>
    /// adds claims to model code -> not implemented for the platform
    /// </summary>
    public void AddCodeClaims()
    {
    }

    /// <summary>
    /// Code Creation phase -> User claim
    /// </summary>
    public void AddIOCode()
    {
      /* With an invalid configuration, don't generate code */
      if (!m_ValidIOAccess)
      {
        return;
      }

      // Runs only once InitializeGlobal has set m_ValidIOAccess for this build; InitializeLocal
      // clears it at the start of every build.
      this.mainBlock.CustomTransceiver.AddIOCode(mSignalChainGenerator);
    }

    #endregion

    #region Implementation of IBuildParticipant

    /// <summary>
    /// The name of the signal chain
    /// </summary>
    public string BuildParticipantName
    {
      // Spaces and '#' become underscores so the name can be emitted into generated C code.
      // Example: "CAN MM #1" gives "CAN_MM__1".
      [DebuggerStepThrough]
      get { return this.parentBlock.TranslatedName.Replace(' ', '_').Replace('#', '_'); }
    }

    /// <summary>
    /// Gets a value indicating whether the user claim is triggered or not
    /// </summary>
    public bool Enabled
    {
      get { return true; }
    }

    /// <summary>
    /// Gets the claim id for the Level
    /// </summary>
    /// <param name="Level">Level where the ID should be stored</param>
    /// <returns>String with the specified ID</returns>
    public string GetClaimId(string Level)
    {
      return null;
    }

    /// <summary>
    /// Initializes this block
    /// </summary>
    public void InitializeLocal()
    {
      // Start of every build: resets the per-build flags. InitializeGlobal must follow, otherwise
      // AddIOCode, CreateCodeGenModel and ProvideMakePhaseData return without generating anything.
      buildIsRunning = true;
      m_ValidIOAccess = false; /* is on true with valid IO Symbols or GCHANADDRESSTYPE etc. ... */
      m_InitGlobalPhasePerformed = false; /* get true after the same label in InitializeGlobal() ... */
      m_HasValidMLBConnection = true; /* validation for connection to the matlab bidge ...*/
    }

    /// <summary>
    /// Global initialize method
    /// </summary>
    public void InitializeGlobal()
    {
      // Runs the global phase once per build even if called several times; InitializeLocal clears
      // the flag again.
      if (!m_InitGlobalPhasePerformed)
      {
        if (null != ConfigurationPort)
        {
          m_ValidIOAccess = (ConfigurationPort.GetFunctionModuleVariableNames().Count > 0);
        }
        // This overrides the port check above: after the global phase the flag is always true, so
        // code is generated whether or not the model bridge offers variable names.
        m_ValidIOAccess = true; // to generate configuration methods even if the symbol for the matlab bridge is missing
        bool hardwareStateIsSimulation = (CodeGenStrategy.CodeGen_SimulatedCode == parentBlock.CheckHwResourcesForCodeGen());
        if (m_ValidIOAccess)
        {
          parentBlock.RegisterAsTARelevant();
          this.mainBlock.CustomTransceiver.InitializeGlobal();
        }

        // Every signal port gets the same simulated or real state, derived from the block's code
        // generation strategy.
        SetSignalPortsHwState(hardwareStateIsSimulation);
        m_InitGlobalPhasePerformed = true;
      }
    }

    /// <summary>
    /// Sets the signal ports state => simulated or real
    /// </summary>
    /// <param name="simulated">It is true if the data is simulated</param>
    private void SetSignalPortsHwState(Boolean simulated)
    {
      foreach (IPluginSignalPort port in parentBlock.SignalPorts)
      {
        port.IsConnectedWithSimulatedResources = simulated;
      }
    }

    /// <summary>
    /// Finishes the initialize method
    /// </summary>
    public void InitializeFinish()
    {
    }

    #endregion

    #region Implementation of IMakeParticipant

    /// <summary>
    /// One or more plugins can generate their own model code in the create-phase (VDGEN- Code generation step)
    /// </summary>
    public void CreateCodeGenModel()
    {
      /* With an invalid configuration, don't generate code for MakePhase*/
      if (!m_ValidIOAccess)
      {
        return;
      }

      /* createModelAddressName */
      String GChanAddressType = mainBlock.BlockConfiguration.GChanAddressType;
      // The channel address name is prefix + infix + postfix from the model configuration, and an
      // empty infix is replaced by the C-conform block name. Example: prefix "g_", infix "Ch1",
      // postfix "_addr" give "g_Ch1_addr".
      String GChanAddressInfix = mainBlock.BlockConfiguration.GChanAddressInfix;
      String GChanAddressTypeName = GChanAddressType;
      if ("" == GChanAddressInfix)
      {
        GChanAddressInfix = StaticHelper.MakeCConform(mainBlock.FunctionBlock.Name);
      }
      String GChanAddressName = mainBlock.BlockConfiguration.GChanAddressPrefix + GChanAddressInfix + mainBlock.BlockConfiguration.GChanAddressPostfix;

      /* Code Generation for IOCode.c */
      ICodeModule targetIOCode = buildBypass.IOCodeModule;
      ICodeSection userSectionInIOCode = targetIOCode.CodeSections.ItemByIndex(ECodeSectionIndexes.UserGlobalDCPVariables);
      // The declaration goes into the user global section of IOCode, preceded by the participant
      // name as a C comment.
      userSectionInIOCode.InsertCodeByLevel("/* " + BuildParticipantName + " */\n", ECodeTopLevelClaims.UserUserAndSimEngine, 0);
      userSectionInIOCode.InsertCodeByLevel(GChanAddressTypeName + " " + GChanAddressName + ";\n", ECodeTopLevelClaims.UserUserAndSimEngine, 0);

      bool configurationBlockItem = true;
      // configurationBlockItem turns false only when a port is connected and its main block is not
      // Configured; without a port it stays true.
      if ((null != this.mainBlock.ConfigurationPort) && (null != this.mainBlock.ConfigurationPort.MainBlock))
        if (this.mainBlock.ConfigurationPort.MainBlock.BlockState != BlockState.Configured)
        {
          configurationBlockItem = false;
        }

      // Tests the stored infix, not the substituted local, so a block whose model gave no infix,
      // or whose configuration block is not Configured, gets a simulated channel address in the
      // SimEngine module pointing at a DS_IO_NONE variable, plus board and channel declarations.
      if ((this.mainBlock.BlockConfiguration.GChanAddressInfix == "") || (configurationBlockItem == false))
      {
        targetIOCode = buildBypass.SimEngineModule;
        userSectionInIOCode = targetIOCode.CodeSections.ItemByIndex(ECodeSectionIndexes.OutputOfDCPCode);
        userSectionInIOCode.InsertCodeByLevel("\n/* " + BuildParticipantName + " */\n", ECodeTopLevelClaims.UserUserAndSimEngine, 0);
        userSectionInIOCode.InsertCodeByLevel("DsTIocnetChannelAddress " + StaticHelper.MakeCConform(mainBlock.FunctionBlock.Name) + "Simulated = DS_IO_NONE;\n", ECodeTopLevelClaims.UserUserAndSimEngine, 0);
        userSectionInIOCode.InsertCodeByLevel("DsTIocnetChannelAddress* " + GChanAddressName + " = &(" + StaticHelper.MakeCConform(mainBlock.FunctionBlock.Name) + "Simulated);\n", ECodeTopLevelClaims.UserUserAndSimEngine, 0);
        userSectionInIOCode.InsertCodeByLevel("DsTCanBoard " + this.CANMMBlock.CustomTransceiver.CANMM_board + ";\n", ECodeTopLevelClaims.UserUserAndSimEngine, 0);
        userSectionInIOCode.InsertCodeByLevel("DsTCanCh " + this.CANMMBlock.CustomTransceiver.CANMM_channel + ";\n", ECodeTopLevelClaims.UserUserAndSimEngine, 0);
      }
      
      /* Call protocol specific method to geenrate the code */
      mainBlock.CustomTransceiver.CreateCodeGenModel(mSignalChainGenerator, GChanAddressName);
    }

    /// <summary>
    /// Finish the IO code generation
    /// </summary>
    public void FinishIOCodeGen()
    {
      // Ends the window in which AddStatusInformation reports build errors.
      buildIsRunning = false;
    }

    /// <summary>
    /// Clean up method
    /// </summary>
    /// <param name="AbortionFlag">TRUE if all objects can be released</param>
    public void CleanUp(bool AbortionFlag)
    {
      // Runs on a normal end and on an abort alike; AbortionFlag is not consulted.
      this.parentBlock.ClearResourceTableIndices();
      buildIsRunning = false;
    }

    /// <summary>
    /// The tree name
    /// </summary>
    public string TreeName
    {
      [DebuggerStepThrough]
      get { return "SmartHil_CANMultiMessage"; }
    }

    /// <summary>
    /// Provides the data of the make phase
    /// </summary>
    public void ProvideMakePhaseData()
    {
      /* With an invalid configuration, don't invoke the method for MakePhase*/
      if (!m_ValidIOAccess)
      {
        return;
      }

      /* Calls the method with the same name with appropriate parameters in the Transceiver (in this case: CANTransceiver). 
       */
      mainBlock.CustomTransceiver.ProvideMakePhaseData(this.mSignalChainGenerator);

    }

    #endregion

    /// <summary>
    /// Read the node
    /// </summary>
    /// <param name="node">Accessed node</param>
    public void Read(ICoreSerializeNode node)
    {
    }    

    /// <summary>
    /// Write the node
    /// </summary>
    /// <param name="node">Accessed node</param>
    public void Write(ICoreSerializeNode node)
    {
    }

    /// <summary>
    /// A reference of configuration port
    /// </summary>
    private IConfigurationPort ConfigurationPort
    {
      get
      {
        // Resolves the port linked to the ModelLink port of the MatlabBridge function, using only
        // the first link. Returns null when the function or any link is absent. The cast throws
        // InvalidCastException if the linked outer port is not an IConfigurationPort.
        IPluginFunction Matlab_Bridge_Function = parentBlock.GetSubElement("MatlabBridge") as IPluginFunction;
        if (Matlab_Bridge_Function != null)
        {
          IList<ILink> LinkListFunctionModelLink = Matlab_Bridge_Function.GetFunctionPort("ModelLink").Links as IList<ILink>;
          if (LinkListFunctionModelLink != null && LinkListFunctionModelLink.Count > 0)
          {
            return (IConfigurationPort) LinkListFunctionModelLink[0].OuterPort;
          }
        }
        return null;
      }
    }
  }
}
