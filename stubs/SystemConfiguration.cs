// Stand-in for the HostCoreServer API: system configuration, model support and application frame types.
using System;
using System.Collections;
using System.Collections.Generic;
using torneTec.HostCoreServer.SystemConfiguration;

namespace torneTec.HostCoreServer.SystemConfiguration
{
    public enum LinkFireReason { Added, Removed }

    /// <summary>A linked port is CONNECTED, which is also read as Used.</summary>
    public enum PortState { Normal, InHardware, CONNECTED, Used = CONNECTED }

    public enum BlockState { Virtual, Comment, Configured, IndependentMode }

    public enum SignalDirection { Input, Output, Dynamic, Inout, LowPowerInput }

    public enum PortDirection { Input, Output, Inout, LowPowerInput }

    public enum ComponentType { Core, ModelConfiguration }

    public interface IPort
    {
        string Id { get; }
        string Name { get; }
        string OwnType { get; }
        IConsistentNode Properties { get; }
    }

    public interface ICorePort : IPort { }

    public interface ILink
    {
        ICorePort OuterPort { get; }
        IPort InnerPort { get; }
    }

    public interface IIOChangeListener { }

    public class LinkEventArgs : EventArgs
    {
        public LinkEventArgs(LinkFireReason reason, object otherPort) { Reason = reason; OtherPort = otherPort; }
        public LinkFireReason Reason { get; private set; }
        public object OtherPort { get; private set; }
    }

    public class BlockChangedEventArgs : EventArgs
    {
        public BlockChangedEventArgs(ICollection<ICorePort> modifiedPorts) { ModifiedPorts = modifiedPorts; }
        public ICollection<ICorePort> ModifiedPorts { get; private set; }
    }

    public interface ISystemConfiguration
    {
        object GetComponent(ComponentType type);
    }

    public interface ISystemConfigurationComponent
    {
        IList TreeRoots { get; }
    }

    public interface ICoreSystemConfigurationComponent
    {
        event EventHandler<BlockChangedEventArgs> ConfigurationChanged;
    }
}

namespace torneTec.HostCoreServer.ModelSupport
{
    public enum ModelBlockType { Model, Hardware }

    public struct PortExport
    {
        public ModelBlockType type;
        public string portId;
    }

    public interface IModelBlock
    {
        string Name { get; }
        BlockState BlockState { get; }
        IEnumerable OuterPorts { get; }
    }

    public interface IConfigurationPort : ICorePort
    {
        PortState PortState { get; }
        IModelBlock MainBlock { get; }
        IList<string> GetFunctionModuleVariableNames();
    }

    public interface IModelConfigurationComponent : ISystemConfigurationComponent
    {
        IEnumerable<PortExport> GetExportData();
        ICorePort GetOuterPort(string portId);
    }

    public interface IModelActions
    {
        string ReferencedModel { get; }
    }
}

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    public interface ITreeItem
    {
        IEnumerable ExistingBlocks { get; }
        IEnumerable SubTreeItems { get; }
    }
}

namespace torneTec.HostCoreServer.ApplicationFrame
{
    public enum EApplicationDirTypes { Link, Model }

    public interface ICoreApplication
    {
        string Name { get; }
        string GetApplicationAbsDirPath(EApplicationDirTypes type);
    }

    /// <summary>Identifies an application; CoreApplication is null until an application is open.</summary>
    public class ApplicationID
    {
        public object CoreApplication { get; set; }
    }
}
