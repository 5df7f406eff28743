namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using torneTec.Common.Configuration;
    using torneTec.Common.Foundation.BasicDataStructureInterfaces;
    using torneTec.HostCoreServer.ApplicationFrame;
    using torneTec.HostCoreServer.HwResourceManagement;
    using torneTec.HostCoreServer.IOFunctionLibrary.HilSystem;
    using torneTec.HostCoreServer.ModelSupport;
    using torneTec.HostCoreServer.SignalChainGenerator;
    using torneTec.HostCoreServer.SystemConfiguration;

    /// <summary>
    /// This class implements the interface of the CAN MM type plugin
    /// </summary>
    [FuncLibPluginAttribute("FunctionBlockType", "SmartHilCANMM", new string[] { "TypeACANMMPlugin" }, new string[] { "SmartHil" }, "1.1.1")]
    [DebuggerDisplay("TypePlugin: {TypeId.typeName} {TypeId.pluginVersion}")]
    public partial class CANMMTypePlugin : IFunctionBlockTypePlugin, IFunctionBlockMigrator, IBuildParticipantAdvanced
    {
        #region Attributes

        /// <summary>
        /// This map is used to group the main block of a network of communication partners together.
        /// It is necessary since the communication model allows using Connection Points for establishing 
        /// the connection between the main and piggyback blocks and in the MTF block further communication 
        /// partners can be connected
        /// </summary>
        private static readonly Dictionary<IPluginFunctionBlock, CANMMMainBlock> canmmBlocks = new Dictionary<IPluginFunctionBlock, CANMMMainBlock>();
        private PluginBlockTypeInfo m_TypeId;
        private IPluginFunctionBlockType parent;
        private List<string> m_DescriptionFilePathPiggybacks;
        private string m_DescriptionFilePathOnBoardTransceivers;
        private List<string> m_DescriptionFileNamesPiggybacks;
        private List<string> m_DescriptionFileNamesOnBoardTransceivers;
        private CheckedXmlReader m_CheckedXmlReader;
        private CodeGenerationHelper m_CodeGenerationHelper;
        private bool makeParticipantRegistered;
        private CANMMMigrator migrator;
        private ISignalChainGenerator signalChainGenerator;
        private uint signalChainRegisteredCount = 0;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="CANMMTypePlugin"/> class.
        /// </summary>
        public CANMMTypePlugin()
        {
            // Order matters: the type info is set first, and the onboard list must be built before
            // the count check below. Both readers create the XML reader only if it is still null.
            this.SetPluginInformation();
            this.ReadTransceiverConfigurationFilenames();
            this.ReadPiggybackConfigurationFilenames();

            this.m_CodeGenerationHelper = CodeGenerationHelper.Instance;

            // check if at least one transceiver was loaded
            if (this.m_DescriptionFileNamesOnBoardTransceivers.Count == 0)
            {
                // The message goes out before the throw so the reason is reported even though
                // plugin loading stops.
                MessageSender.Submit(new Messages.NO_TRANSCEIVER_CONFIGURATIONS());

                // avoids librray loadig if run in tool
                throw new Exception("Configuration Files not found. Check your installation.");
            }
        }

        /// <summary>
        /// Sets the plugin information for this type plugin, including typeId, typeName, and plugin version.
        /// </summary>
        private void SetPluginInformation()
        {
            FuncLibPluginAttribute currentAttribute = AssemblyLoader.GetAttributeForObject<FuncLibPluginAttribute>(this);
            // This takes the first system id of the attribute and throws if there is none.
            this.m_TypeId.system = currentAttribute.SystemIds[0];
            this.m_TypeId.typeName = "SmartHil_CANMultiMessage";
            // This literal repeats the version in the attribute above and the newest version
            // string known to CANMMMigrator.
            this.m_TypeId.pluginVersion = "1.1.1";
        }

        /// <summary>
        /// Reads the transceiver configuration filenames.
        /// </summary>
        private void ReadTransceiverConfigurationFilenames()
        {
            // If CreateXmlReader fails, the reader stays null. IsValidDescriptionFile then rejects
            // every file, the onboard list ends up empty, and the constructor throws.
            if (this.m_CheckedXmlReader == null)
            {
                this.CreateXmlReader();
            }

            // read directories describing "On Board Tranceiver Library"
            var strPath = Environment.ExpandEnvironmentVariables(PluginStrings.Block.OnBoardTransceiverConfigurations);
            // When the directory is missing, DescriptionFilePathOnBoard stays as it was, null on
            // first use, and the list is empty.
            if (Directory.Exists(strPath))
            {
                this.DescriptionFilePathOnBoard = strPath;
            }
            else
            {
                MessageSender.Submit(new Messages.DESCRIPTION_DIRECTORY_NOT_FOUND(strPath));
            }

            this.m_DescriptionFileNamesOnBoardTransceivers = this.DescriptionFilePathOnBoard == null ? new List<string>() : this.ExtractFilenames(this.DescriptionFilePathOnBoard, "*.xml");
        }

        /// <summary>
        /// Reads the piggyback configuration filenames and directories.
        /// Note: Subdirectories are not supported
        /// </summary>
        private void ReadPiggybackConfigurationFilenames()
        {
            if (this.m_CheckedXmlReader == null)
            {
                this.CreateXmlReader();
            }

            // read directories describing "PiggyBack Transceiver Library"
            this.DescriptionFilePathPiggyback = new List<string>();
            this.m_DescriptionFileNamesPiggybacks = new List<string>();

            if (Directory.Exists(PluginStrings.Block.PiggyBackConfigurations))
            {
                this.DescriptionFilePathPiggyback.Add(PluginStrings.Block.PiggyBackConfigurations);
            }

            // ExpandEnvironmentVariables leaves an undefined variable unexpanded, so in that case
            // this path will not exist and is skipped.
            var newPiggyBackConfigurations = Path.Combine(Environment.ExpandEnvironmentVariables("%dSPACE_PiggybackConfigurations%"), "Bus", "CANMM");
            if (Directory.Exists(newPiggyBackConfigurations))
            {
                this.DescriptionFilePathPiggyback.Add(newPiggyBackConfigurations);
            }

            // An empty string comes back on any failure; Directory.Exists is false for it, so the
            // user directory is skipped.
            var userDirectory = this.GetUserFilesDirectory();

            if (Directory.Exists(userDirectory))
            {
                this.DescriptionFilePathPiggyback.Add(userDirectory);
            }

            // Directory order sets precedence. The first file found with a given name is kept, and
            // later files with that name are dropped.
            foreach (var path in this.DescriptionFilePathPiggyback)
            {
                foreach (var file in this.ExtractFilenames(path, "*.xml"))
                {
                    // Contains drops the same full path silently. IsFilenameInList drops the same
                    // file name in another directory and reports it.
                    if (!this.m_DescriptionFileNamesPiggybacks.Contains(file) && !this.IsFilenameInList(file, this.m_DescriptionFileNamesPiggybacks))
                    {
                        this.m_DescriptionFileNamesPiggybacks.Add(file);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a string that contains the adapted userfiles directory found in the registry with the parameter / regpath / of the action
        /// </summary>
        /// <returns>A string that contains a path to the custom function block files directory.</returns>
        private string GetUserFilesDirectory()
        {
            try
            {
                // find productroot
                var productRoot = ProductEnvironment.GetProductRootDirectory().FullName;

                // get default path
                var standardWorkingPlace = Path.Combine(productRoot, "UserFiles", PluginStrings.Block.UserFilesPiggybackSubDir);

                // The settings reader is created by type name, so any failure in this block,
                // including a missing product root, ends in the empty string.
                var readSettings = AssemblyLoader.CreateObject<IReadSettings>("torneTec.Common.Configuration.ReadSettings");

                // get user path
                var customWorkingPlace = Path.Combine(readSettings.ReadString("Options\\User_Default\\CustomFunction\\SearchDir", "Dir01", standardWorkingPlace), PluginStrings.Block.UserFilesPiggybackSubDir);

                // This falls back to the standard path, which may not exist either; the caller
                // checks it.
                if (!Directory.Exists(customWorkingPlace))
                {
                    customWorkingPlace = standardWorkingPlace;
                }

                return customWorkingPlace;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Checks if the given file is already loaded to the possible given list.
        /// </summary>
        /// <param name="fileName">The available filename.</param>
        /// <param name="allFileNames">All file names.</param>
        /// <returns>
        /// A value indicating whether the given filename is already within the configuration or not.
        /// </returns>
        private bool IsFilenameInList(string fileName, List<string> allFileNames)
        {
            bool foundInList = false;

            // Only the file name is compared, case-insensitively via ToUpper, and only when both
            // files exist.
            FileInfo loadedFile = new FileInfo(fileName);

            if (loadedFile.Exists)
            {
                foreach (string currentFileName in allFileNames)
                {
                    FileInfo currentFile = new FileInfo(currentFileName);
                    if (currentFile.Exists && loadedFile.Name.ToUpper() == currentFile.Name.ToUpper())
                    {
                        foundInList = true;

                        // The arguments are the kept file, the dropped file, and the kept file
                        // again.
                        MessageSender.Submit(new Messages.DUPLICATE_PIGGYBACK_CONFIGURATION(new List<object>() { currentFile.FullName, loadedFile.FullName, currentFile.FullName }));

                        break;
                    }
                }
            }

            return foundInList;
        }

        /// <summary>
        /// extracts the filenames of the .xml description files from the directory
        /// </summary>
        /// <param name="path">The path the scripts are to be extracted from</param>
        /// <param name="pattern">File pattern whom to search for</param>
        /// <returns>
        /// A list including all the valid files within the directory
        /// </returns>
        private List<string> ExtractFilenames(string path, string pattern)
        {
            var fileNames = new List<string>();

            // Only the top directory is searched. Files that fail schema validation are reported
            // and left out.
            var foundFiles = Directory.GetFiles(path, pattern);
            foreach (var fileName in foundFiles)
            {
                // is it a valid xml-file by a valid schema content??
                if (this.IsValidDescriptionFile(fileName))
                {
                    fileNames.Add(fileName);
                }
                else
                {
                    MessageSender.Submit(new Messages.TRANSCEIVER_DESCRIPTION_NOT_VALID(fileName));
                }
            }

            return fileNames;
        }

        /// <summary>
        /// create a check for XMLdescriptionfiles
        /// </summary>
        private void CreateXmlReader()
        {
            // Create and Initialize the XML-File Reader
            string xsdFile = AssemblyLoader.GetFullPathForFilename("Bus\\BusPiggybackConfigurationSchema1.xsd");
            try
            {
                // A failure is only reported; the reader stays null and all later validation
                // returns false.
                this.m_CheckedXmlReader = new CheckedXmlReader(xsdFile);
            }
            catch (Exception e)
            {
                MessageSender.Submit(new Messages.TRANSCEIVER_LOADING_MECHANISM_FAILED(e.ToString()));
            }
        }
        #endregion

        /// <summary>
        /// This method removes the main block of a given function block from the list of main blocks and returns it.
        /// </summary>
        /// <param name="functionBlock">
        /// The block that represents e.g. the common functionality
        /// </param>
        /// <returns>
        /// The main CAN MM block that contains the functionality and references to it's communication partners
        /// </returns>
        internal static CANMMMainBlock TransmitCANMMBlock(IPluginFunctionBlock functionBlock)
        {
            // The indexer throws KeyNotFoundException for an unknown block. The entry is removed,
            // so each block can be handed over only once.
            var canmmFunctionBlock = canmmBlocks[functionBlock];
            canmmBlocks.Remove(functionBlock);

            return canmmFunctionBlock;
        }

        /// <summary>
        /// Adds an additional block records inside to handle logic behind each sub-block.
        /// </summary>
        /// <param name="block">The function block to add</param>
        public void AddBlockStructure(IPluginFunctionBlock block)
        {
            // Dictionary.Add throws for a block that is already present. InitializeFunctionBlocks
            // runs first, so if it throws, nothing is stored.
            var canmmBlock = new CANMMMainBlock(block);

            // pre initialize all sub-blocks to have them during loading phase of ConfigurationDesk
            canmmBlock.InitializeFunctionBlocks();

            // append an additional block record which can be used to override the block behavior
            canmmBlocks.Add(block, canmmBlock);
        }

        /// <summary>
        /// This method defines the resource types configured by this type plugin
        /// </summary>
        public IResourceTypeManager ResourceTypeManager
        {
            get
            {
                // A new manager is built on each get. Resource types and the transformer are
                // filled in only when FuncLibRoot is set, and Parent must already be assigned.
                var resourceTypeManager = new ResourceTypeManagerDefault(IOFunctionLibrary.HilSystem.PropertyValues.Functionality_Can, IOFunctionLibrary.HilSystem.PropertyValues.Direction_Bidirectional);
               
                if (this.Parent.FuncLibRoot != null)
                {
                    resourceTypeManager.AvailableResourceTypes = this.Parent.FuncLibRoot.ResourceManager.ResourceTypes;
                    resourceTypeManager.Transformer = new CANMMHWTransformer();
                }

                return resourceTypeManager;
            }
        }

        /// <summary>
        /// This method creates the function block IO structure of the given function block
        /// </summary>
        /// <param name="pluginFunctionBlock">
        /// The function block whose structure is going to be created
        /// </param>
        public void ConnectBlockToExtensions(IPluginFunctionBlock pluginFunctionBlock)
        {
            if (pluginFunctionBlock == null)
            {
                MessageSender.Submit(new Messages.FUNCTIONBLOCK_CREATION_FAILED());
                throw new ArgumentNullException("pluginFunctionBlock", "Parameter may not be null.");
            }

            // An entry exists only for blocks passed to AddBlockStructure, which are new in this
            // session; those get a unique name and are initialized. Any other block is taken as
            // loaded, and ImportMainBlock adds its own entry.
            if (canmmBlocks.ContainsKey(pluginFunctionBlock))
            {
                MakeNewChannelNameUnique(pluginFunctionBlock);
                this.InitializeMainBlock(pluginFunctionBlock);
            }
            else
            {
                this.ImportMainBlock(pluginFunctionBlock);
            }
        }

        private static void MakeNewChannelNameUnique(IPluginFunctionBlock pluginFunctionBlock)
        {
            string newChannelName = (pluginFunctionBlock.ConfigRootNode.GetValue(DataModelStrings.PluginSection + "\\ChannelName").Value).ToString().Trim();
            if (pluginFunctionBlock.Parent != null
                && pluginFunctionBlock.Parent.FcnBlocks != null
                && pluginFunctionBlock.Parent.FcnBlocks.Count > 0)
            {
                // The counter counts every block in the parent whose stored ChannelName equals the
                // trimmed new name. For example, if one block is named "CAN", the candidate is
                // "CAN #1"; if "CAN #1" is taken too, it becomes "CAN #2", and so on.
                int sameNameCounter = 0;

                // First element of same channel name are checked
                foreach (var otherBlock in pluginFunctionBlock.Parent.FcnBlocks)
                {
                    var valueOtherBlock = otherBlock.ConfigRootNode.GetValue(DataModelStrings.PluginSection + "\\ChannelName");
                    if (valueOtherBlock != null)
                    {
                        // Only the new name is trimmed; the other blocks' names are compared
                        // untrimmed and case-sensitively.
                        if ((valueOtherBlock.Value).ToString() == newChannelName)
                        {
                            sameNameCounter++;
                        }      
                    }     
                }

                // Second nam is created
                if (sameNameCounter > 0)
                {
                    string nextPossibleName = newChannelName + " #" + sameNameCounter;

                    // Name is already taken?
                    bool nameFound;

                    // Each pass rescans all blocks for the current candidate. The counter only
                    // grows, so the loop ends once no block holds the candidate. One pass can add
                    // more than one if several blocks share the candidate.
                    do
                    {
                        nameFound = false;

                        foreach (var otherBlock in pluginFunctionBlock.Parent.FcnBlocks)
                        {
                            var valueOtherBlock = otherBlock.ConfigRootNode.GetValue(DataModelStrings.PluginSection + "\\ChannelName");
                            if (valueOtherBlock != null && (valueOtherBlock.Value).ToString() == nextPossibleName)
                            {
                                sameNameCounter++;
                                nameFound = true;
                            }
                        }

                        nextPossibleName = newChannelName + " #" + sameNameCounter;
                    }
                    while (nameFound);

                    // The name is written only when a clash was found; otherwise the stored value
                    // stays as it was, untrimmed.
                    pluginFunctionBlock.AddOrSetConfigParameter("ChannelName", nextPossibleName);
                }
            }
        }

        /// <summary>
        /// Imports the main block.
        /// </summary>
        /// <param name="pluginFunctionBlock">The plugin function block.</param>
        private void ImportMainBlock(IPluginFunctionBlock pluginFunctionBlock)
        {
            // mainblock
            var canmmBlock = new CANMMMainBlock(pluginFunctionBlock);

            // put it on stack to have it calle INITIALIZE via SmartHilTypePlugin via MakroTypePlugin
            canmmBlocks.Add(pluginFunctionBlock, canmmBlock);
            // LoadingPhase is reset only at the end of this method. An exception in between leaves
            // it true and leaves the entry in canmmBlocks.
            canmmBlock.LoadingPhase = true;
            // Loaded blocks get the same file lists that the constructor built.
            canmmBlock.PiggybackConfigurationFilenames = this.m_DescriptionFileNamesPiggybacks;
            canmmBlock.OnBoardTransceiverConfigurationFilenames = this.m_DescriptionFileNamesOnBoardTransceivers;

            // call init and create animation tree
            bool referencesFound = canmmBlock.ImportFromFunctionBlocks(pluginFunctionBlock);
            canmmBlock.ConnectUserActions();

            // define behavior e.g. for library2plugin.py script
            pluginFunctionBlock.Extension = new CANMMBlockExtension(pluginFunctionBlock);

            // reference changed within CANType? we are done here.
            if (referencesFound == true)
            {
                // last step. after all references are loaded 
                canmmBlock.CustomTransceiver.PostBlockConnection(pluginFunctionBlock);
            }

            // Data without a ChannelType gets CAN added here, so value is always set before the
            // requirement tree uses it.
            IConsistentValue value;
            if (!pluginFunctionBlock.RootNode.TryGetValue("ConfigParameters\\" + DataModelStrings.PluginSection + "\\ChannelType", out value))
            {
                value = pluginFunctionBlock.AddOrSetConfigParameter("ChannelType", ChannelTypeNames.CAN);
            }

            // The cast relies on Extension having been set to a CANMMBlockExtension above. The
            // abstract tree must be assigned before the concrete tree is updated from it.
            pluginFunctionBlock.HwRequirements.AbstractRequirementTree = ((CANMMBlockExtension)pluginFunctionBlock.Extension).CreateAbstractRequirements((string)value.Value);
            pluginFunctionBlock.UpdateConcreteRequirementTree();

            // The allowed range follows the stored text. Exactly "1,6 kOhm" or "10 kOhm", with the
            // comma, keeps the resistor range; any other value gets On/Off.
            if (pluginFunctionBlock.RootNode.TryGetValue("ConfigParameters\\" + DataModelStrings.PluginSection + "\\Termination", out value) && value != null)
            {
                if ((value.Value).ToString() == "1,6 kOhm" || (value.Value).ToString() == "10 kOhm")
                {
                    value.Range = new ItemRange<string>("1,6 kOhm", "10 kOhm");
                }
                else
                {
                    value.Range = new ItemRange<string>("On", "Off");
                }
            }

            canmmBlock.LoadingPhase = false;
        }

        /// <summary>
        /// Calls the InitializeFunctionBlocks and PostConnectionFunctionBlocks on the given plugin function block.
        /// </summary>
        /// <param name="pluginFunctionBlock">The plugin function block.</param>
        private void InitializeMainBlock(IPluginFunctionBlock pluginFunctionBlock)
        {
            var canmmBlock = canmmBlocks[pluginFunctionBlock];
            canmmBlock.PiggybackConfigurationFilenames = this.m_DescriptionFileNamesPiggybacks;
            canmmBlock.OnBoardTransceiverConfigurationFilenames = this.m_DescriptionFileNamesOnBoardTransceivers;

            // Here the blocks were already pre-initialized by AddBlockStructure, so only the
            // post-initialization step runs.
            canmmBlock.PostInitializeFunctionBlocks();
            canmmBlock.ConnectUserActions();

            // define behavior
            pluginFunctionBlock.Extension = new CANMMBlockExtension(pluginFunctionBlock);

            // final action to handle the connection process of the main block
            canmmBlock.PostBlockConnection(pluginFunctionBlock);
        }

        public ICollection<SignalFlowDirection> SupportedPhysicalSignalDirection
        {
            get
            {
                // A new list is returned on each get, so callers cannot change the supported set.
                var SupportedPhysicalSignalDirection = new List<SignalFlowDirection>();
                SupportedPhysicalSignalDirection.Add(SignalFlowDirection.LocalInput);
                SupportedPhysicalSignalDirection.Add(SignalFlowDirection.LocalOutput);
                SupportedPhysicalSignalDirection.Add(SignalFlowDirection.LocalBidirectional);

                return SupportedPhysicalSignalDirection;
            }
        }

        /// <summary>
        /// returns a supplementary text, e.g. the function block type plugin's purpose
        /// </summary>
        /// <returns>
        /// supplementary text
        /// </returns>
        public string Description
        {
            [DebuggerStepThrough]
            get { return "CAN MultiMessage Network"; }
        }

        /// <summary>
        /// responsible for type behavior, e.g. block copy - removable
        /// </summary>
        /// <value>
        /// reference of API FunctionLibraryRoot instance
        /// </value>
        public IPluginFunctionBlockType Parent
        {
            get { return this.parent; }
            set
            {
                this.parent = value;
                // The setter needs a non-null value with a non-null FuncLibRoot. Blocks of this
                // type are always made non-copyable.
                this.parent.IsBlockCopyable = false;

                // Make registration happens only when a core application exists.
                if (this.parent.FuncLibRoot.ApplicationID.CoreApplication != null)
                {
                    this.RegisterAsMakeParticipant();
                }
            }
        }

        private void RegisterAsMakeParticipant()
        {
            if (!this.makeParticipantRegistered)
            {
                // The flag keeps this to a single registration. The generator stored here is
                // replaced by the one from RegisterForBuildProcess.
                this.signalChainGenerator = SignalChainGeneratorAccess.RegisterMakeParticipant(this.parent.FuncLibRoot.ApplicationID, this);
                this.makeParticipantRegistered = true;
            }
        }

        /// <summary>
        /// specifies the location of the layout file
        /// </summary>
        /// <value>
        /// .LAYOUT file name including complete path.
        /// </value>
        public string LayoutFileName
        {
            [DebuggerStepThrough]
            get { return "embedded://torneTec.Hcs.IOFcnLib.Plugin.TypeA.CANMM:torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin.Properties.SmartHilCANMMPlugin.layout"; }
        }

        /// <summary>
        /// Gets the name of the resource folder.
        /// </summary>
        /// <value>
        /// The name of the resource folder.
        /// </value>
        public ICollection<string> ResourceFileNames
        {
            [DebuggerStepThrough]
            get { return new[] { "TypeACANMMPlugin" }; }
        }

        /// <summary>
        /// Local file specification of the MTF file containing the function block type relevant information.
        /// </summary>
        /// <value>
        /// The name of the resource folder.
        /// </value>
        public string ParentFolderFileName
        {
            [DebuggerStepThrough]
            get { return "TypeABusFTF.xml"; }
        }

        /// <summary>
        /// returns the type plugin version information
        /// </summary>
        /// <value>
        /// <para>
        /// .name: </para>
        /// unique identifier
        /// 
        /// <para>
        /// .supportedVersion: </para>
        /// (no restriction)
        /// </value>
        public PluginBlockTypeInfo TypeId
        {
            [DebuggerStepThrough]
            get { return this.m_TypeId; }
        }

        /// <summary>
        /// returns the HW relation information
        /// </summary>
        /// <value>
        /// the type plugin is NOT bound to a dedicated HW family member
        /// </value>
        public PhysicalLayer SupportedPhysicalLayers
        {
            [DebuggerStepThrough]
            get { return PhysicalLayer.Low; }
        }
        #region File Management

        /// <summary>
        /// Gets or sets the directory path of the piggyback configurations.
        /// </summary>
        /// <value>
        /// The directory path of the piggyback configurations.
        /// </value>
        public List<string> DescriptionFilePathPiggyback
        {
            [DebuggerStepThrough]
            get { return this.m_DescriptionFilePathPiggybacks; }
            [DebuggerStepThrough]
            set { this.m_DescriptionFilePathPiggybacks = value; }
        }

        /// <summary>
        /// Gets or sets the directory path of the onboard transceiver configurations.
        /// </summary>
        /// <value>
        /// The directory path of the onboard transceiver configurations.
        /// </value>
        public string DescriptionFilePathOnBoard
        {
            [DebuggerStepThrough]
            get { return this.m_DescriptionFilePathOnBoardTransceivers; }
            [DebuggerStepThrough]
            set { this.m_DescriptionFilePathOnBoardTransceivers = value; }
        }

        /// <summary>
        /// Gets the valid piggyback configuration file names.
        /// </summary>
        internal List<string> PiggybackConfigurationFilenames
        {
            [DebuggerStepThrough]
            get { return this.m_DescriptionFileNamesPiggybacks; }
        }

        /// <summary>
        /// Gets the valid onboard transceiver configuration file names.
        /// </summary>
        internal List<string> OnBoardTransceiverConfigurationFilenames
        {
            [DebuggerStepThrough]
            get { return this.m_DescriptionFileNamesOnBoardTransceivers; }
        }

        /// <summary>
        /// this method tests if the included xmldescriptionfile is a valid one
        /// </summary>
        /// <param name="xmlFile">filename including path</param>
        /// <returns>
        /// true if it is valid one
        /// </returns>
        private bool IsValidDescriptionFile(string xmlFile)
        {
            if (this.m_CheckedXmlReader == null)
            {
                return false;
            }

            return this.m_CheckedXmlReader.Validate(xmlFile);
        }
        #endregion

        #region Migration

        /// <summary>
        /// Gets the migrator for the CAN MultiMessage block.
        /// </summary>
        /// <value>The migrator.</value>
        internal CANMMMigrator Migrator
        {
            get
            {
                if (this.migrator == null)
                {
                    this.migrator = new CANMMMigrator();
                }

                return this.migrator;
            }
        }

        /// <summary>
        /// Migrates data of an existing function block.
        /// </summary>
        /// <param name="funcLibVersion">The func lib version.</param>
        /// <param name="functionBlockNode">The function block node the data are contained in.</param>
        public void MigrateFunctionBlock(int funcLibVersion, ICoreSerializeNode functionBlockNode)
        {
            // Version 1 maps to Initial001, 2 to London010, and 4 applies DropBusSignal012 and
            // then TruckAndTrailer015 in that order. Version 3 and any other value migrate
            // nothing.
            switch (funcLibVersion)
            {
                case 1:
                    this.Migrator.MigrateItem(PluginStrings.Versions.Initial001.InternalVersionNumber, functionBlockNode);
                    break;
                case 2:
                    this.Migrator.MigrateItem(PluginStrings.Versions.London010.InternalVersionNumber, functionBlockNode);
                    break;
                case 4:
                    this.Migrator.MigrateItem(PluginStrings.Versions.DropBusSignal012.InternalVersionNumber, functionBlockNode);
                    this.Migrator.MigrateItem(PluginStrings.Versions.TruckAndTrailer015.InternalVersionNumber, functionBlockNode);
                    break;
            }

            return;
        }
        #endregion

        #region Build
        /// <summary>
        /// Can this build participant be enabled for code generation
        /// </summary>
        /// <value>
        /// <c>true</c> if the participant is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool Enabled
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the participant's name.
        /// </summary>
        /// <value>
        /// Name of the participant.
        /// </value>
        public string BuildParticipantName
        {
            // This needs Parent to be set before the build uses the name.
            [DebuggerStepThrough]
            get { return this.parent.Id.typeName; }
        }

        /// <summary>
        /// Cleans up after or before the build process
        /// </summary>
        /// <param name="abortionFlag">
        /// true to abort, false to execute the post build process
        /// </param>
        public void CleanUp(bool abortionFlag)
        {
            // Both cleanup and FinishIOCodeGen clear the shared static helper, whatever
            // abortionFlag holds.
            CodeGenerationHelper.Clear();
        }

        /// <summary>
        /// Creates the CodeGenModel containing the code modules for the signal chain
        /// </summary>
        public void CreateCodeGenModel()
        {
        }

        /// <summary>
        /// Ends the I/O code generation process.
        /// </summary>
        public void FinishIOCodeGen()
        {
            CodeGenerationHelper.Clear();
        }

        public string GetClaimId(string level)
        {
            return null;
        }

        /// <summary>
        /// Performs some final initialization steps for this code generator.
        /// </summary>
        public void InitializeFinish()
        {
        }

        /// <summary>
        /// Perform global initializations.
        /// </summary>
        public void InitializeGlobal()
        {
        }

        /// <summary>
        /// Performs local initializations.
        /// </summary>
        public void InitializeLocal()
        {
        }

        public void RefreshAbstractRequirements(IPluginFunctionBlock block)
        {
        }

        /// <summary>
        /// Adds the code claims.
        /// This method is not used.
        /// </summary>
        public void AddCodeClaims()
        {
        }

        /// <summary>
        /// Adds the code modules.
        /// This method is not used.
        /// </summary>
        public void AddCodeModules()
        {
        }

        /// <summary>
        /// Add the code fragments of the SmartHIL code modules to the ApplicationFrames CodeGenIO module.
        /// </summary>
        public void AddIOCode()
        {
            if (this.signalChainGenerator != null)
            {
                // This throws InvalidCastException if the generator does not implement
                // IBuildBypass. Snippets are inserted at Legacy level 1 in the helper's
                // enumeration order.
                var ioCodeModule = ((IBuildBypass)this.signalChainGenerator).IOCodeModule;
                var appCode = ioCodeModule.CodeSections.ItemByIndex(ECodeSectionIndexes.Appl);
                foreach (var entry in CodeGenerationHelper.CodeSnippets)
                {
                    appCode.InsertCodeByLevel(entry.Value, ECodeTopLevelClaims.Legacy, 1);
                }
            }
        }

        /// <summary>
        /// Register this build participant for each build process.
        /// </summary>
        public void RegisterForBuildProcess()
        {
            // The registration is reference counted. Only the first call registers and fetches the
            // generator; later calls only count. For example, two registrations give a count of 2,
            // the first unregister leaves 1 and stays registered, and the second drops to 0 and
            // unregisters.
            if (this.signalChainRegisteredCount < 1)
            {
                this.signalChainGenerator = SignalChainGeneratorAccess.RegisterBuildParticipant(this.parent.FuncLibRoot.ApplicationID, this);
            }

            this.signalChainRegisteredCount++;
        }

        /// <summary>
        /// To be called after the build process.
        /// </summary>
        public void UnregisterFromBuildProcess()
        {
            // This guard makes an unregister without a matching register a no-op, so the count
            // never wraps below zero.
            if (this.signalChainGenerator == null || this.signalChainRegisteredCount < 1)
            {
                return;
            }

            this.signalChainRegisteredCount--;
            if (this.signalChainRegisteredCount < 1)
            {
                this.signalChainGenerator.UnregisterBuildParticipant(this);
            }
        }

        /// <summary>
        /// Unregisters from make process.
        /// </summary>
        public void UnregisterFromMakeProcess()
        {
            // This needs signalChainGenerator to be set, either by the Parent setter or by
            // RegisterForBuildProcess.
            this.signalChainGenerator.UnregisterMakeParticipant(this);
        }
        #endregion

        #region Make
        /// <summary>
        /// Provides additional make information.
        /// </summary>
        public void ProvideMakePhaseData()
        {
            bool busConfigPortInMTF = false;
            bool busConfigPortInFunctionBlock = false;

            var systemConfig = this.Parent.FuncLibRoot.SystemConfig as ISystemConfiguration;
            if (systemConfig != null)
            { 
                // The as-cast yields null for another component type, and GetBusConfigPorts then
                // throws ArgumentNullException.
                var modelConfig = systemConfig.GetComponent(ComponentType.ModelConfiguration) as IModelConfigurationComponent;

                // Determine configuration data for (CAN MultiMessage network) ports
                var busConfigPorts = GetBusConfigPorts(modelConfig);
                // A port in the model also counts as a function block need, so the driver
                // libraries are added in that case too.
                busConfigPortInMTF = busConfigPorts.Count > 0;
                busConfigPortInFunctionBlock = busConfigPortInMTF;
            }
          
            // no bus config port found, search for CAN/LIN blocks
            if (!busConfigPortInMTF)
            {
                // Without ports, any block of this plugin's own type name still needs the driver
                // libraries, but no cancfg file is copied.
                foreach (IPluginFunctionBlock block in this.parent.FcnBlocks)
                {
                    if (block.TypeId.typeName == "SmartHil_CANMultiMessage")
                    {
                        busConfigPortInFunctionBlock = true;
                        break;
                    }
                }
            }
            
            // build bus cfg files
            if (busConfigPortInMTF)
            {
                this.CopyBuscfgFileToBuildResults();
            }
            
            // add driver library
            if (busConfigPortInFunctionBlock)
            {
                this.AddDriverLibToMake();
            }
        }

        /// <summary>
        /// Adds the driver libraries to the make.
        /// </summary>
        private void AddDriverLibToMake()
        {
            // This needs the generator to implement IMakeBypass; otherwise the as-cast gives null
            // and the next line throws.
            var makeInput = (signalChainGenerator as IMakeBypass).MakeInput;
            makeInput.AddObjectModuleLibraryFileName("dscandrv");
            makeInput.AddObjectModuleLibraryFileName("dsj1939drv");
        }
        #endregion

        #region Helper functions for Make Phase

        /// <summary>
        /// Gets a value indicating whether a configuration port is in the MTF or not.
        /// </summary>
        /// <returns>
        /// A value indicating whether a configuration port is in the MTF or not.
        /// </returns>
        private bool HaveConfigurationPortInMTF()
        {
            const string ownType = "CANMM";

            var systemConfig = this.Parent.FuncLibRoot.SystemConfig as ISystemConfiguration;
            var modelConfig = systemConfig.GetComponent(ComponentType.ModelConfiguration) as IModelConfigurationComponent;

            List<ICorePort> busConfigPorts = new List<ICorePort>();

            foreach (var portExport in modelConfig.GetExportData())
            {
                if (portExport.type == ModelBlockType.Model)
                {
                    ICorePort currentOuterPort = modelConfig.GetOuterPort(portExport.portId);
                    if (currentOuterPort.OwnType == ownType)
                    {
                        busConfigPorts.Add(currentOuterPort);
                    }
                }
            }

            return busConfigPorts.Count > 0;
        }

        /// <summary>
        /// Copies the generated buscfg files to build results.
        /// </summary>
        private void CopyBuscfgFileToBuildResults()
        {
            // get build results directory
            var coreApplication = this.parent.FuncLibRoot.ApplicationID.CoreApplication as ICoreApplication;

            if (coreApplication != null)
            {
                var appLink = coreApplication.GetApplicationAbsDirPath(EApplicationDirTypes.Link);
                var modelDir = coreApplication.GetApplicationAbsDirPath(EApplicationDirTypes.Model);
                var appName = coreApplication.Name;

                var systemConfig = this.Parent.FuncLibRoot.SystemConfig as ISystemConfiguration;
                var modelActions = systemConfig.GetComponent(ComponentType.ModelConfiguration) as IModelActions;

                // The model name drops directory and extension. For example, "C:\m\Engine.slx"
                // gives the source "Engine_RTICANMM.cancfg" in the model directory, copied as
                // "<app name>.cancfg" into the link directory.
                string modelName = Path.GetFileNameWithoutExtension(modelActions.ReferencedModel);

                // get names
                var srcFile = Path.Combine(modelDir, modelName + "_RTICANMM.cancfg");
                var trgFile = Path.Combine(appLink, appName + ".cancfg");
                // copy to build results
                if (File.Exists(srcFile))
                {
                    try
                    {
                        // File.Copy without overwrite throws when the target already exists. That
                        // case, like any other copy error, is only reported here.
                        File.Copy(srcFile, trgFile);
                    }
                    catch
                    {
                        MessageSender.Submit(new Messages.PROBLEM_COPYING_BUSCFGFILE());
                    }
                }
            }
        }

        private static IEnumerable<IModelBlock> AllModelBlocks(ISystemConfigurationComponent modelTopology)
        {
            // get top level items
            IList subItems = modelTopology.TreeRoots;
            // The search is depth-first: each tree item's blocks come before those of its subtree.
            return new List<IModelBlock>(DeepModelBlocks(subItems));
        }

        private static IEnumerable<IModelBlock> DeepModelBlocks(IEnumerable startItem)
        {
            var temp = new List<IModelBlock>();

            foreach (ITreeItem sysConTreeItem in startItem)
            {
                // Cast throws InvalidCastException if an existing block is not an IModelBlock.
                temp.AddRange(sysConTreeItem.ExistingBlocks.Cast<IModelBlock>());

                temp.AddRange(DeepModelBlocks(sysConTreeItem.SubTreeItems));
            }

            return temp;
        }

        private static List<ICorePort> GetBusConfigPorts(ISystemConfigurationComponent modelConfig)
        {
            if (modelConfig == null)
            {
                throw new ArgumentNullException("modelConfig");
            }

            // This yields one entry per outer port whose OwnType is "CANMM", across all model
            // blocks; it is empty when there are none.
            return AllModelBlocks(modelConfig)
                .SelectMany(block => block.OuterPorts.Cast<ICorePort>(), (block, port) => new { block, port })
                .Where(e => e.port.OwnType == "CANMM")
                .Select(e => e.port)
                .ToList();
        }

        #endregion
    }
}
