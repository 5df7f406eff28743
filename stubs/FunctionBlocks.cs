// Stand-in for the HostCoreServer API: function block, function, port and type plug-in interfaces.
using System;
using System.Collections.Generic;
using torneTec.HostCoreServer.HwResourceManagement;
using torneTec.HostCoreServer.IOFunctionLibrary;
using torneTec.HostCoreServer.SystemConfiguration;

namespace torneTec.HostCoreServer
{
    public enum SignalFlowDirection
    {
        None, In, Out, Dynamic, Inout, LowPowerInput, LocalInput, LocalOutput, LocalBidirectional,
        Input = In, INPUT = In, FlowIn = In, Output = Out, OUTPUT = Out, FlowOut = Out
    }

    public enum PortStatus { UnUsed, Normal, InHardware, InSim }

    public enum BlockStatus { Physical, Virtual, Comment }

    public enum SignalPortType { Undefined, Data, Reference, Power }

    public enum FIUChannelType { None, Bus }

    public enum IOEventType { None, Interrupt, Periodic }

    public enum PhysicalLayer { Low, High }

    public struct PluginBlockTypeInfo
    {
        public string system;
        public string typeName;
        public string pluginVersion;
    }

    public class Potential
    {
        public Potential(string logicalSignal, string wiringLabel) { LogicalSignal = logicalSignal; WiringLabel = wiringLabel; }
        public string LogicalSignal { get; private set; }
        public string WiringLabel { get; private set; }
    }

    public interface IPluginBlockStructureElement
    {
        string Name { get; }
        string TranslatedName { get; }
        IPluginBlockStructureElement ParentElement { get; }
        IPluginFunctionBlock MainBlock { get; }
        IConsistentNode RootNode { get; }
        IConsistentNode ConfigRootNode { get; }
        ICollection<IPluginBlockStructureElement> SubElements { get; }
        object GetConfigParameterValue(string path);
        IConsistentValue GetConfigParameter(string path);
        IConsistentValue AddOrSetConfigParameter(string name, object value);
        IPluginBlockStructureElement GetSubElement(string name);
    }

    public interface IPluginFunctionPort
    {
        string Name { get; }
        string OwnType { get; set; }
        IPluginBlockStructureElement Parent { get; }
        PortStatus PortState { get; }
        ICollection<ILink> Links { get; }
        string GetId();
        bool IsLinked();
        IList<string> GetLinkedPortIDs(bool deep);
    }

    public interface IPluginFunctionSignal : IPluginFunctionPort
    {
        SignalFlowDirection Direction { get; }
        string DataType { get; }
        bool MultipleLinksAllowed { get; set; }
        int Width { get; set; }
        string Unit { get; set; }
        double Scale { get; set; }
        double Offset { get; set; }
        double AbsoluteMin { get; }
        double AbsoluteMax { get; }
        event EventHandler<LinkEventArgs> LinkChanged;
    }

    public interface IPluginFunctionEventPort : IPluginFunctionPort
    {
        string IOEventIdentifier { get; set; }
        IOEventType EventType { get; set; }
        string TaskName { get; }
    }

    public interface IPluginFunction : IPluginBlockStructureElement
    {
        ICollection<IPluginFunctionPort> FunctionPorts { get; }
        ICollection<string> FunctionModulesVariableNames { get; }
        IPluginFunctionPort GetFunctionPort(string name);
        IPluginFunctionSignal AddNewFunctionSignal(string name, SignalFlowDirection direction, string dataType, double maxDefault, double minDefault, double rangeMin, double rangeMax, string comment, int sortIndex);
        IPluginFunctionSignal AddToProxyNewFunctionSignal(IProxyManager proxyManager, string name, SignalFlowDirection direction, string dataType, double maxDefault, double minDefault, double rangeMin, double rangeMax, string comment, int sortIndex);
        IPluginFunctionEventPort AddNewFunctionEvent(string name, int sortIndex);
        IPluginFunctionEventPort AddToProxyNewFunctionEvent(IProxyManager proxyManager, string name, int sortIndex);
        void DeleteFunctionSignal(string name);
        ICollection<string> GetAccessPoints(SignalFlowDirection direction);
    }

    public interface IPluginSignalPort
    {
        string Name { get; }
        PortStatus PortState { get; }
        Potential Potential { get; set; }
        IConsistentNode Properties { get; }
        bool IsConnectedWithSimulatedResources { get; set; }
        void AddFIUConfiguration(FIUChannelType channelType);
        void AddToProxyFIUConfiguration(IProxyManager proxyManager, FIUChannelType channelType);
    }

    /// <summary>The proxy of a block's working copy; the stand-in keeps no separate copy.</summary>
    public interface IProxyManager
    {
        IConsistentNode CreateWorking();
        void Add(string path, IConsistentElement element);
        void Remove(string path);
    }

    public interface IHwRequirements
    {
        ResourceRequirement AbstractRequirementTree { get; set; }
        ConcreteRequirements ConcreteRequirements { get; }
    }

    public interface IPluginFunctionBlock : IPluginBlockStructureElement
    {
        IPluginFunctionBlockType Parent { get; }
        PluginBlockTypeInfo TypeId { get; }
        IFunctionBlockExtension Extension { get; set; }
        IProxyManager ProxyManager { get; }
        IHwRequirements HwRequirements { get; }
        ResourceManager ResourceManager { get; }
        ICollection<IPluginSignalPort> SignalPorts { get; }
        ICollection<IPluginFunctionPort> DeepFunctionPorts { get; }
        ICollection<IPluginFunctionEventPort> DeepFunctionEventPorts { get; }
        IPluginFunction AddNewFunction(string name, int sortIndex);
        IPluginFunction AddToProxyNewFunction(string name, int sortIndex);
        IPluginSignalPort AddNewSignalPort(string name, string dataTapUsage, SignalFlowDirection direction, int sortIndex, SignalPortType portType);
        IPluginSignalPort AddToProxyNewSignalPort(string name, string dataTapUsage, SignalFlowDirection direction, int sortIndex, SignalPortType portType);
        void DeleteSignalPort(string name);
        void DeleteFromProxySignalPort(string name);
        void DeleteFromProxyFunction(string name);
        void SetSupportedChannelTypes(IList<string> channelTypes);
        void SetEquivalentCircuitInfo(IList<string> equivalentCircuits);
        void SetMainBlockInformation(Guid id, PluginIOFunctionLibrary.MainBlockInformation information);
        void UpdateConcreteRequirementTree();
        void UpdateProxyConcreteRequirementTree(ResourceRequirement abstractRequirements);
        void UpdateWorkingStructure();
        void TriggerUpdate();
        CodeGenStrategy CheckHwResourcesForCodeGen();
        void RegisterAsTARelevant();
        void SetResourceTableIndices(IDictionary<ChannelRole, int> indices);
        void ClearResourceTableIndices();
    }

    public interface IFunctionLibraryRoot
    {
        ApplicationFrame.ApplicationID ApplicationID { get; }
        ResourceManager ResourceManager { get; }
        object SystemConfig { get; }
    }

    public interface IPluginFunctionBlockType
    {
        object Plugin { get; }
        IFunctionLibraryRoot FuncLibRoot { get; }
        PluginBlockTypeInfo Id { get; }
        ICollection<IPluginFunctionBlock> FcnBlocks { get; }
        bool IsBlockCopyable { get; set; }
    }

    public interface IFunctionBlockTypePlugin
    {
        PluginBlockTypeInfo TypeId { get; }
        string Description { get; }
        IPluginFunctionBlockType Parent { get; set; }
        IResourceTypeManager ResourceTypeManager { get; }
        void AddBlockStructure(IPluginFunctionBlock block);
        void ConnectBlockToExtensions(IPluginFunctionBlock block);
    }

    public interface IFunctionBlockMigrator
    {
        void MigrateFunctionBlock(int funcLibVersion, ICoreSerializeNode functionBlockNode);
    }
}

namespace torneTec.HostCoreServer.IOFunctionLibrary
{
    public enum ConfigurationStatus { Unknown, Valid, Invalid }

    public interface IFunctionBlockExtension : IDisposable
    {
        void OnConfigurationStatusChanged(ConfigurationStatus status);
        void OnPropertyHide(IWorkingValue workingValue);
        void OnPropertyShow(IWorkingValue workingValue);
        string GetPreSelectionId(object selectedItem);
        void UpdateStructure();
        void AddStatusInformation(ref ICoreMessageContainer msgContainer);
    }
}

namespace torneTec.HostCoreServer.PluginIOFunctionLibrary
{
    public class MainBlockInformation
    {
        public MainBlockInformation(string description) { Description = description; }
        public string Description { get; private set; }
    }

    public class CreateBlockAtCreationEventRequest { }

    /// <summary>Base of TypeA type plug-ins: the host's creation event calls DoCreateBlockStructureAtCreationEvent.</summary>
    public abstract class TypeAPluginBase
    {
        public object CreateBlockStructureAtCreationEvent(CreateBlockAtCreationEventRequest request, IPluginFunctionBlock parentFunctionBlock)
        {
            return DoCreateBlockStructureAtCreationEvent(request, parentFunctionBlock);
        }

        protected abstract object DoCreateBlockStructureAtCreationEvent(CreateBlockAtCreationEventRequest request, IPluginFunctionBlock parentFunctionBlock);
    }
}

namespace IOFunctionLibrary.Plugin.TypeA.Annotations
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method)]
    public sealed class NotNullAttribute : Attribute { }
}
