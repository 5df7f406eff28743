// Stand-in for the HostCoreServer API: function blocks, functions and ports kept as views on the block's data model.
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.HostCoreServer.HwResourceManagement;
using torneTec.HostCoreServer.IOFunctionLibrary;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;
using torneTec.HostCoreServer.SystemConfiguration;

namespace torneTec.HostCoreServer
{
    /// <summary>Common part of blocks and functions: a node holding ConfigParameters and sub-elements.</summary>
    public abstract class StructureElement : IPluginBlockStructureElement
    {
        protected StructureElement(PluginFunctionBlock mainBlock, WorkingNode node) { Block = mainBlock ?? (PluginFunctionBlock)this; Node = node; }

        public PluginFunctionBlock Block { get; private set; }
        public WorkingNode Node { get; private set; }
        public virtual string Name { get { return Node.Name; } }
        public string TranslatedName { get { return Name; } }
        public abstract IPluginBlockStructureElement ParentElement { get; }
        public IPluginFunctionBlock MainBlock { get { return Block; } }
        public IConsistentNode RootNode { get { return Node; } }
        public IConsistentNode ConfigRootNode { get { return Node.GetOrCreateNode(DataModelStrings.ConfigParameters); } }
        public virtual ICollection<IPluginBlockStructureElement> SubElements { get { return new List<IPluginBlockStructureElement>(); } }

        public object GetConfigParameterValue(string path) { var v = ConfigRootNode.GetValue(path); return v == null ? null : v.Value; }

        public IConsistentValue GetConfigParameter(string path) { return ConfigRootNode.GetValue(path); }

        /// <summary>Writes ConfigParameters\PluginSection\name; enum values are stored by name with the enum's names as range.</summary>
        public IConsistentValue AddOrSetConfigParameter(string name, object value)
        {
            var section = Node.GetOrCreateNode(DataModelStrings.ConfigParameters + "\\" + DataModelStrings.PluginSection);
            var existing = section.GetValue(name);
            if (existing != null) { existing.Value = value; return existing; }
            IRange range = value != null && value.GetType().IsEnum ? new ItemRange<string>(Enum.GetNames(value.GetType())) : null;
            var created = new ConsistentValue(name, string.Empty, true, true, value, range);
            section.Add(created);
            return created;
        }

        public IPluginBlockStructureElement GetSubElement(string name) { return SubElements.FirstOrDefault(e => e.Name == name); }

        protected static void Set(WorkingNode node, string name, object value) { node.Add(new ConsistentValue(name, string.Empty, value)); }
    }

    public class Link : ILink
    {
        public Link(ICorePort outerPort, IPort innerPort) { OuterPort = outerPort; InnerPort = innerPort; }
        public ICorePort OuterPort { get; private set; }
        public IPort InnerPort { get; private set; }
    }

    public class PluginFunctionPort : IPluginFunctionPort, IPort
    {
        public PluginFunctionPort(PluginFunction function, WorkingNode node) { Function = function; Node = node; Links = new List<ILink>(); }

        public PluginFunction Function { get; private set; }
        public WorkingNode Node { get; private set; }
        public string Name { get { return Node.Name; } }
        public string Id { get { return GetId(); } }
        public IConsistentNode Properties { get { return Node; } }
        public string OwnType { get { return Node.GetValue("OwnType")?.Value as string; } set { Node.Add(new ConsistentValue("OwnType", string.Empty, value)); } }
        public IPluginBlockStructureElement Parent { get { return Function; } }
        public PortStatus PortState { get { return Links.Count > 0 ? PortStatus.Normal : PortStatus.UnUsed; } }
        public ICollection<ILink> Links { get; private set; }
        public string GetId() { return Function.Block.Name + "\\" + Function.Name + "\\" + Name; }
        public bool IsLinked() { return Links.Count > 0; }
        public IList<string> GetLinkedPortIDs(bool deep) { return Links.Select(l => l.OuterPort.Id).ToList(); }
    }

    public class PluginFunctionSignal : PluginFunctionPort, IPluginFunctionSignal
    {
        public PluginFunctionSignal(PluginFunction function, WorkingNode node) : base(function, node) { }

        private T Value<T>(string name) { var v = Node.GetValue(name); return v == null || v.Value == null ? default(T) : (T)v.Value; }
        private void Value(string name, object value) { Node.Add(new ConsistentValue(name, string.Empty, value)); }

        public SignalFlowDirection Direction { get { return EnumOperator.CreateEnumValue<SignalFlowDirection>(Value<string>("Direction")); } }
        public string DataType { get { return Value<string>("DataType"); } }
        public bool MultipleLinksAllowed { get { return Value<bool>("MultipleLinksAllowed"); } set { Value("MultipleLinksAllowed", value); } }
        public int Width { get { return Math.Max(1, Value<int>("Width")); } set { Value("Width", value); } }
        public string Unit { get { return Value<string>("Unit"); } set { Value("Unit", value); } }
        public double Scale { get { return Value<double>("Scale"); } set { Value("Scale", value); } }
        public double Offset { get { return Value<double>("Offset"); } set { Value("Offset", value); } }
        public double AbsoluteMin { get { return Value<double>("RangeMin"); } }
        public double AbsoluteMax { get { return Value<double>("RangeMax"); } }

        public event EventHandler<LinkEventArgs> LinkChanged;

        /// <summary>Raises LinkChanged, as the host does when a link to this signal is added or removed.</summary>
        public void RaiseLinkChanged(LinkFireReason reason, object otherPort) { LinkChanged?.Invoke(this, new LinkEventArgs(reason, otherPort)); }
    }

    public class PluginFunctionEventPort : PluginFunctionPort, IPluginFunctionEventPort
    {
        public PluginFunctionEventPort(PluginFunction function, WorkingNode node) : base(function, node) { }

        public string IOEventIdentifier { get { return Node.GetValue("EventIdentifier")?.Value as string; } set { Node.Add(new ConsistentValue("EventIdentifier", string.Empty, value)); } }
        public IOEventType EventType { get { return EnumOperator.CreateEnumValue<IOEventType>(Node.GetValue("EventType")?.Value ?? "None"); } set { Node.Add(new ConsistentValue("EventType", string.Empty, value)); } }
        public string TaskName { get { return "Periodic Task 1"; } }
    }

    public class PluginFunction : StructureElement, IPluginFunction
    {
        public PluginFunction(PluginFunctionBlock block, WorkingNode node) : base(block, node) { FunctionModulesVariableNames = new List<string>(); }

        public override IPluginBlockStructureElement ParentElement { get { return Block; } }
        public ICollection<string> FunctionModulesVariableNames { get; private set; }
        private WorkingNode PortsNode { get { return Node.GetOrCreateNode("FunctionPorts"); } }
        public ICollection<IPluginFunctionPort> FunctionPorts { get { return PortsNode.OfType<WorkingNode>().Select(n => Block.View<IPluginFunctionPort>(n, () => CreatePort(n))).ToList(); } }

        private PluginFunctionPort CreatePort(WorkingNode n)
        {
            return (n.GetValue("Kind")?.Value as string) == "Event" ? new PluginFunctionEventPort(this, n) : (PluginFunctionPort)new PluginFunctionSignal(this, n);
        }

        public IPluginFunctionPort GetFunctionPort(string name) { return FunctionPorts.FirstOrDefault(p => p.Name == name); }

        public IPluginFunctionSignal AddNewFunctionSignal(string name, SignalFlowDirection direction, string dataType, double maxDefault, double minDefault, double rangeMin, double rangeMax, string comment, int sortIndex)
        {
            if (PortsNode.GetNode(name) != null) return (IPluginFunctionSignal)GetFunctionPort(name);
            var node = new WorkingNode(name);
            Set(node, "Kind", "Signal"); Set(node, "Direction", direction.ToString()); Set(node, "DataType", dataType);
            Set(node, "RangeMin", rangeMin); Set(node, "RangeMax", rangeMax); Set(node, "MinDefault", minDefault); Set(node, "MaxDefault", maxDefault);
            Set(node, "SortingIndex", sortIndex);
            PortsNode.Add(node);
            return (IPluginFunctionSignal)GetFunctionPort(name);
        }

        public IPluginFunctionSignal AddToProxyNewFunctionSignal(IProxyManager proxyManager, string name, SignalFlowDirection direction, string dataType, double maxDefault, double minDefault, double rangeMin, double rangeMax, string comment, int sortIndex)
        {
            return AddNewFunctionSignal(name, direction, dataType, maxDefault, minDefault, rangeMin, rangeMax, comment, sortIndex);
        }

        public IPluginFunctionEventPort AddNewFunctionEvent(string name, int sortIndex)
        {
            if (PortsNode.GetNode(name) != null) return (IPluginFunctionEventPort)GetFunctionPort(name);
            var node = new WorkingNode(name);
            Set(node, "Kind", "Event"); Set(node, "SortingIndex", sortIndex);
            PortsNode.Add(node);
            return (IPluginFunctionEventPort)GetFunctionPort(name);
        }

        public IPluginFunctionEventPort AddToProxyNewFunctionEvent(IProxyManager proxyManager, string name, int sortIndex) { return AddNewFunctionEvent(name, sortIndex); }

        public void DeleteFunctionSignal(string name) { PortsNode.Remove(name); }

        public ICollection<string> GetAccessPoints(SignalFlowDirection direction) { return new List<string> { Block.Name + "\\" + Name + "\\" + direction }; }
    }

    public class PluginSignalPort : IPluginSignalPort
    {
        public PluginSignalPort(WorkingNode node) { Node = node; }

        public WorkingNode Node { get; private set; }
        public string Name { get { return Node.Name; } }
        public PortStatus PortState { get { return PortStatus.UnUsed; } }
        public IConsistentNode Properties { get { return Node; } }
        public bool IsConnectedWithSimulatedResources { get; set; }

        public Potential Potential
        {
            get
            {
                var p = Node.GetNode("PhysicalInterface\\Potential");
                return p == null ? null : new Potential(p.GetValue("LogicalSignal")?.Value as string, p.GetValue("WiringLabel")?.Value as string);
            }
            set
            {
                var p = Node.GetOrCreateNode("PhysicalInterface\\Potential");
                p.Add(new ConsistentValue("LogicalSignal", string.Empty, value.LogicalSignal));
                p.Add(new ConsistentValue("WiringLabel", string.Empty, value.WiringLabel));
            }
        }

        /// <summary>Adds the port's FIU parameters: its e-fuse current and whether the bus signal is dropped.</summary>
        public void AddFIUConfiguration(FIUChannelType channelType)
        {
            Node.GetOrCreateNode("PortReadOnlyParameters").Add(new ConsistentValue("AssignedChannelType", string.Empty, channelType));
            Node.GetOrCreateNode(DataModelStrings.ConfigParameters + "\\" + DataModelStrings.PluginSection).Add(new ConsistentValue(DataModelStrings.EFuseMaxRMSCurrent, "A", 1.0));
            Node.GetOrCreateNode(DataModelStrings.ConfigParameters + "\\FIU").Add(new ConsistentValue(DataModelStrings.FIU_DropBusSignal, string.Empty, false) { Enabled = false });
        }

        public void AddToProxyFIUConfiguration(IProxyManager proxyManager, FIUChannelType channelType) { AddFIUConfiguration(channelType); }
    }

    /// <summary>No separate working copy: the proxy acts on the block itself.</summary>
    public class BlockProxyManager : IProxyManager
    {
        private readonly WorkingNode root;

        public BlockProxyManager(WorkingNode root) { this.root = root; }

        public IConsistentNode CreateWorking() { return root; }

        public void Add(string path, IConsistentElement element) { root.GetOrCreateNode(path).Add(element); }

        public void Remove(string path)
        {
            int split = path.LastIndexOf('\\');
            var parent = split < 0 ? root : root.GetNode(path.Substring(0, split));
            if (parent != null) parent.Remove(path.Substring(split + 1));
        }
    }

    public class HwRequirements : IHwRequirements
    {
        public ResourceRequirement AbstractRequirementTree { get; set; }
        public ConcreteRequirements ConcreteRequirements { get; set; }
    }

    public class PluginFunctionBlock : StructureElement, IPluginFunctionBlock
    {
        private readonly Dictionary<WorkingNode, object> views = new Dictionary<WorkingNode, object>();

        public PluginFunctionBlock(FunctionBlockType parent, string name, WorkingNode root) : base(null, root)
        {
            Parent = parent;
            if (ConfigRootNode.GetValue("CustomName") == null) ConfigRootNode.Add(new ConsistentValue("CustomName", string.Empty, name));
            ProxyManager = new BlockProxyManager(root);
            HwRequirements = new HwRequirements();
            ResourceManager = new ResourceManager();
            SupportedChannelTypes = new List<string>();
            EquivalentCircuits = new List<string>();
            ResourceTableIndices = new Dictionary<ChannelRole, int>();
        }

        internal T View<T>(WorkingNode node, Func<object> create)
        {
            object view;
            if (!views.TryGetValue(node, out view)) views[node] = view = create();
            return (T)view;
        }

        public override string Name { get { return (string)ConfigRootNode.GetValue("CustomName").Value; } }
        public override IPluginBlockStructureElement ParentElement { get { return null; } }
        public IPluginFunctionBlockType Parent { get; private set; }
        public PluginBlockTypeInfo TypeId { get { return Parent.Id; } }
        public IFunctionBlockExtension Extension { get; set; }
        public IProxyManager ProxyManager { get; private set; }
        public IHwRequirements HwRequirements { get; private set; }
        public ResourceManager ResourceManager { get; private set; }
        public IList<string> SupportedChannelTypes { get; private set; }
        public IList<string> EquivalentCircuits { get; private set; }
        public Guid MainBlockId { get; private set; }
        public MainBlockInformation MainBlockInformation { get; private set; }
        public bool TARelevant { get; private set; }
        public IDictionary<ChannelRole, int> ResourceTableIndices { get; private set; }

        private WorkingNode PortsNode { get { return Node.GetOrCreateNode(DataModelStrings.OuterPorts); } }
        private WorkingNode FunctionsNode { get { return Node.GetOrCreateNode(DataModelStrings.Functions); } }

        public override ICollection<IPluginBlockStructureElement> SubElements
        {
            get { return FunctionsNode.OfType<WorkingNode>().Select(n => (IPluginBlockStructureElement)View<PluginFunction>(n, () => new PluginFunction(this, n))).ToList(); }
        }

        public ICollection<IPluginSignalPort> SignalPorts
        {
            get { return PortsNode.OfType<WorkingNode>().Select(n => View<IPluginSignalPort>(n, () => new PluginSignalPort(n))).ToList(); }
        }

        public ICollection<IPluginFunctionPort> DeepFunctionPorts { get { return SubElements.OfType<IPluginFunction>().SelectMany(f => f.FunctionPorts).ToList(); } }

        public ICollection<IPluginFunctionEventPort> DeepFunctionEventPorts { get { return DeepFunctionPorts.OfType<IPluginFunctionEventPort>().ToList(); } }

        public IPluginFunction AddNewFunction(string name, int sortIndex)
        {
            if (FunctionsNode.GetNode(name) == null)
            {
                var node = new WorkingNode(name);
                Set(node, "SortingIndex", sortIndex);
                FunctionsNode.Add(node);
            }
            return (IPluginFunction)GetSubElement(name);
        }

        public IPluginFunction AddToProxyNewFunction(string name, int sortIndex) { return AddNewFunction(name, sortIndex); }

        public IPluginSignalPort AddNewSignalPort(string name, string dataTapUsage, SignalFlowDirection direction, int sortIndex, SignalPortType portType)
        {
            if (PortsNode.GetNode(name) == null)
            {
                var node = new WorkingNode(name);
                Set(node, "Direction", direction.ToString()); Set(node, "DataTapUsage", dataTapUsage);
                Set(node, "SortingIndex", sortIndex); Set(node, "PortType", portType.ToString());
                PortsNode.Add(node);
            }
            return SignalPorts.First(p => p.Name == name);
        }

        public IPluginSignalPort AddToProxyNewSignalPort(string name, string dataTapUsage, SignalFlowDirection direction, int sortIndex, SignalPortType portType)
        {
            return AddNewSignalPort(name, dataTapUsage, direction, sortIndex, portType);
        }

        public void DeleteSignalPort(string name) { PortsNode.Remove(name); }
        public void DeleteFromProxySignalPort(string name) { DeleteSignalPort(name); }
        public void DeleteFromProxyFunction(string name) { FunctionsNode.Remove(name); }

        public void SetSupportedChannelTypes(IList<string> channelTypes) { SupportedChannelTypes = new List<string>(channelTypes); }
        public void SetEquivalentCircuitInfo(IList<string> equivalentCircuits) { EquivalentCircuits = new List<string>(equivalentCircuits); }
        public void SetMainBlockInformation(Guid id, MainBlockInformation information) { MainBlockId = id; MainBlockInformation = information; }

        /// <summary>Asks the type plug-in's resource type manager's transformer for the concrete requirements.</summary>
        public void UpdateConcreteRequirementTree()
        {
            var tree = HwRequirements.AbstractRequirementTree;
            var plugin = Parent.Plugin as IFunctionBlockTypePlugin;
            var transformer = plugin == null ? null : plugin.ResourceTypeManager.Transformer;
            if (tree == null || transformer == null) return;
            var first = tree.DeepAtoms.FirstOrDefault();
            ((HwRequirements)HwRequirements).ConcreteRequirements = transformer.TransformRequirements(tree, new ChannelType(first == null ? null : first.Type));
        }

        public void UpdateProxyConcreteRequirementTree(ResourceRequirement abstractRequirements)
        {
            HwRequirements.AbstractRequirementTree = abstractRequirements;
            UpdateConcreteRequirementTree();
        }

        public void UpdateWorkingStructure() { }
        public void TriggerUpdate() { }

        /// <summary>No hardware is registered in the stand-in host, so code is generated for simulated hardware.</summary>
        public CodeGenStrategy CheckHwResourcesForCodeGen() { return CodeGenStrategy.CodeGen_SimulatedCode; }

        public void RegisterAsTARelevant() { TARelevant = true; }
        public void SetResourceTableIndices(IDictionary<ChannelRole, int> indices) { ResourceTableIndices = new Dictionary<ChannelRole, int>(indices); }
        public void ClearResourceTableIndices() { ResourceTableIndices.Clear(); }
    }
}
