// Stand-in for the HostCoreServer API: the host's model configuration (model blocks and ports read from a model file),
// model links and model changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.HostCoreServer.ModelSupport;
using torneTec.HostCoreServer.Serialization;
using torneTec.HostCoreServer.SystemConfiguration;

namespace torneTec.HostCoreServer
{
    /// <summary>
    /// Reads a model file's top-level Block nodes into blocks and ports. A port's Id is the block
    /// name, a backslash and the port name, and its Properties node is copied into a WorkingNode
    /// tree. Open stores the full model path and sets the application's model directory to that
    /// path's folder. Link ties the MatlabBridge ModelLink signal to the first CANMM port, which
    /// must exist, and each other signal to a port of the same name other than that one. Each link
    /// goes into both Links lists, and both ends raise LinkChanged; Unlink does the same on
    /// removal. Change rereads a file, updates only CANMM ports matched by Id and reports them in
    /// ConfigurationChanged.
    /// </summary>
    public class ModelPort : IConfigurationPort
    {
        public ModelPort(ModelBlock block, ICoreSerializeNode node)
        {
            MainBlock = block;
            Name = node.Attributes["Name"].Value;
            OwnType = node.Attributes["OwnType"]?.Value;
            Links = new List<ILink>();
            Properties = ToConsistent(node.Nodes["Properties"] ?? new CoreSerializeNode("Properties"));
            var modules = node.Nodes["FunctionModules"];
            FunctionModules = modules == null ? new List<string>() : modules.Elements.Select(e => Convert.ToString(e.Value)).ToList();
        }

        public string Id { get { return MainBlock.Name + "\\" + Name; } }
        public string Name { get; private set; }
        public string OwnType { get; private set; }
        public IConsistentNode Properties { get; private set; }
        public IList<ILink> Links { get; private set; }
        public PortState PortState { get { return Links.Count > 0 ? PortState.CONNECTED : PortState.Normal; } }
        public IModelBlock MainBlock { get; private set; }
        public List<string> FunctionModules { get; private set; }

        public event EventHandler<LinkEventArgs> LinkChanged;

        public IList<string> GetFunctionModuleVariableNames() { return new List<string>(FunctionModules); }

        public void RaiseLinkChanged(LinkFireReason reason, object otherPort) { LinkChanged?.Invoke(this, new LinkEventArgs(reason, otherPort)); }

        /// <summary>Takes the properties and function modules of the same port in a changed model.</summary>
        public void Change(ModelPort changed) { Properties = changed.Properties; FunctionModules = changed.FunctionModules; }

        private static WorkingNode ToConsistent(ICoreSerializeNode node)
        {
            var result = new WorkingNode(node.Name);
            foreach (var element in node.Elements) result.Add(new ConsistentValue(element.Name, string.Empty, element.Value));
            foreach (var child in node.Nodes) result.Add(ToConsistent(child));
            return result;
        }
    }

    public class ModelBlock : IModelBlock
    {
        public ModelBlock(ICoreSerializeNode node)
        {
            Name = node.Attributes["Name"].Value;
            var state = node.Attributes["BlockState"];
            BlockState = state == null ? BlockState.Configured : EnumOperator.CreateEnumValue<BlockState>(state.Value);
            Ports = node.Nodes.Where(n => n.Name == "Port").Select(n => new ModelPort(this, n)).ToList();
        }

        public string Name { get; private set; }
        public BlockState BlockState { get; private set; }
        public IList<ModelPort> Ports { get; private set; }
        public IEnumerable OuterPorts { get { return Ports; } }
    }

    /// <summary>The system configuration's model part: the referenced model and its blocks, as one tree item.</summary>
    public class ModelConfiguration : ISystemConfiguration, ICoreSystemConfigurationComponent, IModelConfigurationComponent, IModelActions, ITreeItem
    {
        public ModelConfiguration() { Blocks = new List<ModelBlock>(); }

        public string ReferencedModel { get; private set; }
        public IList<ModelBlock> Blocks { get; private set; }
        public IEnumerable<ModelPort> Ports { get { return Blocks.SelectMany(b => b.Ports); } }
        public IList TreeRoots { get { return ReferencedModel == null ? new List<ITreeItem>() : new List<ITreeItem> { this }; } }
        public IEnumerable ExistingBlocks { get { return Blocks; } }
        public IEnumerable SubTreeItems { get { return new List<ITreeItem>(); } }

        public event EventHandler<BlockChangedEventArgs> ConfigurationChanged;

        public object GetComponent(ComponentType type) { return this; }

        public IEnumerable<PortExport> GetExportData() { return Ports.Select(p => new PortExport { type = ModelBlockType.Model, portId = p.Id }); }

        public ICorePort GetOuterPort(string portId) { return Ports.FirstOrDefault(p => p.Id == portId); }

        public static IList<ModelBlock> Read(string modelFile)
        {
            ICoreSerializeNode root;
            using (var reader = File.OpenText(modelFile)) root = new XmlSerializer().Read(reader);
            return root.Nodes.Where(n => n.Name == "Block").Select(n => new ModelBlock(n)).ToList();
        }

        /// <summary>Opens a model: its path is the referenced model, its folder the application's model directory.</summary>
        public void Open(string modelFile, Application application)
        {
            ReferencedModel = Path.GetFullPath(modelFile);
            application.ModelDirectory = Path.GetDirectoryName(ReferencedModel);
            Blocks = Read(modelFile);
        }

        /// <summary>Links the block's ModelLink signal to the model's CANMM port, and each function signal to the model port of its name.</summary>
        public void Link(IPluginFunctionBlock block)
        {
            var configPort = Ports.First(p => p.OwnType == "CANMM");
            var modelLink = (PluginFunctionSignal)((IPluginFunction)block.GetSubElement("MatlabBridge")).GetFunctionPort("ModelLink");
            Link(modelLink, configPort);
            foreach (PluginFunctionSignal signal in block.DeepFunctionPorts.OfType<PluginFunctionSignal>().Where(s => s != modelLink))
            {
                var port = Ports.FirstOrDefault(p => p.Name == signal.Name && p != configPort);
                if (port != null) Link(signal, port);
            }
        }

        private static void Link(PluginFunctionSignal signal, ModelPort port)
        {
            var link = new Link(port, signal);
            signal.Links.Add(link);
            port.Links.Add(link);
            signal.RaiseLinkChanged(LinkFireReason.Added, port);
            port.RaiseLinkChanged(LinkFireReason.Added, signal);
        }

        public void Unlink(IPluginFunctionBlock block)
        {
            foreach (PluginFunctionSignal signal in block.DeepFunctionPorts.OfType<PluginFunctionSignal>())
            {
                foreach (var link in signal.Links.ToList())
                {
                    var port = (ModelPort)link.OuterPort;
                    signal.Links.Remove(link);
                    port.Links.Remove(link);
                    signal.RaiseLinkChanged(LinkFireReason.Removed, port);
                    port.RaiseLinkChanged(LinkFireReason.Removed, signal);
                }
            }
        }

        /// <summary>The model changed: the linked CANMM port takes the changed properties and ConfigurationChanged is raised.</summary>
        public void Change(string changedModelFile)
        {
            var changed = Read(changedModelFile).SelectMany(b => b.Ports).ToList();
            var modified = new List<ICorePort>();
            foreach (var port in Ports)
            {
                var counterpart = changed.FirstOrDefault(p => p.Id == port.Id);
                if (counterpart != null && port.OwnType == "CANMM") { port.Change(counterpart); modified.Add(port); }
            }
            ConfigurationChanged?.Invoke(this, new BlockChangedEventArgs(modified));
        }
    }
}
