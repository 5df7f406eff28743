// Stand-in for the HostCoreServer API: the host's function-block type, function library, application and model,
// each calling the plug-in in the host's order.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using torneTec.Common.MessageHandler;
using torneTec.HostCoreServer.ApplicationFrame;
using torneTec.HostCoreServer.HwResourceManagement;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;
using torneTec.HostCoreServer.SignalChainGenerator;

namespace torneTec.HostCoreServer
{
    public class Application : ICoreApplication
    {
        public Application(string name) { Name = name; }
        public string Name { get; private set; }
        public string LinkDirectory { get; set; }
        public string ModelDirectory { get; set; }

        public string GetApplicationAbsDirPath(EApplicationDirTypes type) { return type == EApplicationDirTypes.Link ? LinkDirectory : ModelDirectory; }
    }

    public class FunctionLibraryRoot : IFunctionLibraryRoot
    {
        public FunctionLibraryRoot(Application application)
        {
            ApplicationID = new ApplicationID { CoreApplication = application };
            ResourceManager = new ResourceManager();
            Model = new ModelConfiguration();
        }

        public ApplicationID ApplicationID { get; private set; }
        public Application Application { get { return (Application)ApplicationID.CoreApplication; } }
        public ResourceManager ResourceManager { get; private set; }
        public ModelConfiguration Model { get; private set; }
        public object SystemConfig { get { return Model; } }
        public SignalChainGenerator.SignalChainGenerator Generator { get { return SignalChainGeneratorAccess.Get(ApplicationID); } }

        /// <summary>Builds the application into the link directory; returns the rendered code and the block status collected meanwhile.</summary>
        public string Build(string linkDirectory, IEnumerable<IPluginFunctionBlock> blocks, out IList<ICoreMessageContainer> status)
        {
            Application.LinkDirectory = linkDirectory;
            var collected = new List<ICoreMessageContainer>();
            var generator = Generator;
            string code = generator.Build(() =>
            {
                foreach (var block in blocks.Where(b => b.Extension != null))
                {
                    ICoreMessageContainer container = new CoreMessageContainer(Severity.Information, block.Name);
                    block.Extension.AddStatusInformation(ref container);
                    collected.AddRange(container.SubContainers);
                }
            });
            status = collected;
            return code;
        }
    }

    /// <summary>The host's function-block type: creates, reopens, edits, links and deletes blocks of one type plug-in.</summary>
    public class FunctionBlockType : IPluginFunctionBlockType
    {
        private int created;

        private FunctionBlockType(object plugin, IFunctionLibraryRoot root)
        {
            Plugin = plugin;
            FuncLibRoot = root;
            FcnBlocks = new List<IPluginFunctionBlock>();
            IsBlockCopyable = true;
        }

        public object Plugin { get; private set; }
        public IFunctionBlockTypePlugin TypePlugin { get { return (IFunctionBlockTypePlugin)Plugin; } }
        public IFunctionLibraryRoot FuncLibRoot { get; private set; }
        public PluginBlockTypeInfo Id { get { return TypePlugin.TypeId; } }
        public ICollection<IPluginFunctionBlock> FcnBlocks { get; private set; }
        public bool IsBlockCopyable { get; set; }

        /// <summary>Loads a type plug-in: constructs it (a throw is caught and reported) and sets its Parent.</summary>
        public static FunctionBlockType Load(Type pluginType, IFunctionLibraryRoot root, out Exception error)
        {
            error = null;
            object plugin;
            try { plugin = Activator.CreateInstance(pluginType); }
            catch (TargetInvocationException e) { error = e.InnerException; return null; }
            var type = new FunctionBlockType(plugin, root);
            type.TypePlugin.Parent = type;
            return type;
        }

        /// <summary>Creates a new block, through the TypeA creation event when asked.</summary>
        public IPluginFunctionBlock NewBlock(bool creationEvent)
        {
            var block = new PluginFunctionBlock(this, TypePlugin.Description + " #" + ++created, new WorkingNode("RootNode"));
            TypePlugin.AddBlockStructure(block);
            if (creationEvent)
            {
                ((TypeAPluginBase)Plugin).CreateBlockStructureAtCreationEvent(new CreateBlockAtCreationEventRequest(), block);
            }
            TypePlugin.ConnectBlockToExtensions(block);
            FcnBlocks.Add(block);
            return block;
        }

        /// <summary>Reopens the blocks of this type as a project load does: a new plug-in instance and new blocks with the saved data.</summary>
        public FunctionBlockType Reopen(out Exception error)
        {
            var reopened = Load(Plugin.GetType(), FuncLibRoot, out error);
            if (reopened == null) return null;
            reopened.created = created;
            foreach (PluginFunctionBlock saved in FcnBlocks)
            {
                var block = new PluginFunctionBlock(reopened, saved.Name, saved.Node.DeepCopy());
                reopened.TypePlugin.ConnectBlockToExtensions(block);
                reopened.FcnBlocks.Add(block);
            }
            return reopened;
        }

        /// <summary>A property grid edit: sets the value, runs its online checks, then raises its ActionEvent.</summary>
        public CheckResultCode? Edit(IPluginFunctionBlock block, string name, string text)
        {
            var value = (ConsistentValue)block.ConfigRootNode.GetValue(DataModelStrings.PluginSection + "\\" + name);
            if (value == null) throw new ArgumentException("No parameter " + name);
            object old = value.Value;
            value.Value = old is bool ? bool.Parse(text) : old is double ? double.Parse(text, CultureInfo.InvariantCulture) : (object)text;
            CheckResultCode? result = null;
            if (value.CheckMode == CheckMode.Online) result = value.Check();
            value.RaiseActionEvent();
            return result;
        }

        /// <summary>Opening a project saved with function library version V: MigrateFunctionBlock(v, node) for v = V ... 4.</summary>
        public void Migrate(int funcLibVersion, ICoreSerializeNode blockNode)
        {
            for (int v = funcLibVersion; v <= 4; v++) ((IFunctionBlockMigrator)Plugin).MigrateFunctionBlock(v, blockNode);
        }

        public void Delete(IPluginFunctionBlock block)
        {
            if (block.Extension != null) block.Extension.Dispose();
            FcnBlocks.Remove(block);
        }
    }
}
