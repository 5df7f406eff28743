// Stand-in for the HostCoreServer API: the HW requirement model, channel roles and the resource type manager.
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.HostCoreServer.IOFunctionLibrary.HilSystem;

namespace torneTec.HostCoreServer
{
    public static class ChannelTypeNames
    {
        public const string CAN = "CAN";
        public const string Bus = "Bus";
    }

    public enum CodeGenStrategy { CodeGen_RealCode, CodeGen_SimulatedCode, AutomationDeskWithoutResources }
}

namespace torneTec.HostCoreServer.IOFunctionLibrary.HilSystem
{
    public static class PropertyKeys
    {
        public const string Functionality = "Functionality";
        public const string ChannelType = "ChannelType";
        public const string ChannelAddress = "ChannelAddress";
    }

    public static class PropertyValues
    {
        public const string Functionality_Can = "CAN";
        public const string Direction_Bidirectional = "Bidirectional";
    }

    public static class PinRoleKeys
    {
        public const string PinA = "PinA";
        public const string PinB = "PinB";
        public const string PinC = "PinC";
        public const string PinD = "PinD";
        public const string Reference = "Reference";
    }

    public static class PinRoleValues
    {
        public const string PinA = "PinA";
        public const string PinB = "PinB";
        public const string PinC = "PinC";
        public const string PinD = "PinD";
        public const string Reference = "Reference";
    }
}

namespace HostCoreLibraries.HwInstanceManagement
{
    /// <summary>A hardware resource a requirement is mapped to.</summary>
    public class AtomicResource
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public void SetPropertyValue(string key, object value) { properties[key] = value; }

        public object GetPropertyValue(string key) { object value; return properties.TryGetValue(key, out value) ? value : null; }
    }
}

namespace torneTec.HostCoreServer.HwResourceManagement
{
    public class RequiredProperty
    {
        public const string EqualsOrContains = "EqualsOrContains";
        public const string EqualsTo = "Equals";

        public RequiredProperty(string name, object value) : this(name, value, EqualsTo) { }

        public RequiredProperty(string name, object value, string comparison)
        {
            Name = name; Value = value; Comparison = comparison;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
        public string Comparison { get; private set; }
        public string Unit { get; set; }

        /// <summary>Reads Name, Value, Comparison and Unit elements of a description's RequiredProperty node.</summary>
        public void Read(ICoreSerializeNode node)
        {
            foreach (var element in node.Elements)
            {
                switch (element.Name)
                {
                    case "Name": Name = Convert.ToString(element.Value); break;
                    case "Value": Value = element.Value; break;
                    case "Comparison": Comparison = Convert.ToString(element.Value); break;
                    case "Unit": Unit = Convert.ToString(element.Value); break;
                }
            }
        }

        public RequiredProperty Copy() { return new RequiredProperty(Name, Value, Comparison) { Unit = Unit }; }

        public override string ToString() { return Name + " " + Comparison + " " + Value + (string.IsNullOrEmpty(Unit) ? "" : " (" + Unit + ")"); }
    }

    public class AtomicResourceRequirement
    {
        private readonly List<RequiredProperty> properties = new List<RequiredProperty>();

        public AtomicResourceRequirement(string name) { Name = name; }

        public string Name { get; private set; }
        public IList<RequiredProperty> RequiredProperties { get { return properties; } }

        /// <summary>The value of the ChannelType property.</summary>
        public string Type
        {
            get { var p = properties.FirstOrDefault(r => r.Name == PropertyKeys.ChannelType); return p == null ? null : Convert.ToString(p.Value); }
        }

        public void AddProperty(string name, object value) { AddProperty(new RequiredProperty(name, value)); }
        public void AddProperty(string name, object value, string comparison) { AddProperty(new RequiredProperty(name, value, comparison)); }
        public void AddProperty(RequiredProperty property) { properties.Add(property); }

        public AtomicResourceRequirement DeepCopy()
        {
            var copy = new AtomicResourceRequirement(Name);
            foreach (var p in properties) copy.AddProperty(p.Copy());
            return copy;
        }
    }

    public enum MappingConstraints { ConsecutiveSequence, SameParent }

    public class MappingConstraint
    {
        public MappingConstraint(MappingConstraints kind) { Kind = kind; }
        public MappingConstraints Kind { get; private set; }
    }

    public class ResourceRequirement
    {
        private readonly List<AtomicResourceRequirement> atomics = new List<AtomicResourceRequirement>();
        private readonly List<ResourceRequirement> subgroups = new List<ResourceRequirement>();
        private readonly List<MappingConstraint> constraints = new List<MappingConstraint>();

        public ResourceRequirement(string name) { Name = name; }

        public string Name { get; private set; }
        public IList<AtomicResourceRequirement> Atomics { get { return atomics; } }
        public IList<ResourceRequirement> Subgroups { get { return subgroups; } }
        public IList<MappingConstraint> Constraints { get { return constraints; } }
        public IEnumerable<AtomicResourceRequirement> DeepAtoms { get { return atomics.Concat(subgroups.SelectMany(s => s.DeepAtoms)).ToList(); } }

        public void AddAtomicResourceRequirement(AtomicResourceRequirement atomic) { atomics.Add(atomic); }
        public void AddSubgroup(ResourceRequirement group) { subgroups.Add(group); }
        public void AddConstraint(MappingConstraint constraint) { constraints.Add(constraint); }

        public ResourceRequirement DeepCopy()
        {
            var copy = new ResourceRequirement(Name);
            foreach (var a in atomics) copy.AddAtomicResourceRequirement(a.DeepCopy());
            foreach (var s in subgroups) copy.AddSubgroup(s.DeepCopy());
            foreach (var c in constraints) copy.AddConstraint(c);
            return copy;
        }
    }

    public class ChannelRole
    {
        public ChannelRole(string name) { Name = name; PinRoles = new Dictionary<string, string>(); }
        public string Name { get; private set; }
        public IDictionary<string, string> PinRoles { get; private set; }
    }

    public class ConcreteRequirements
    {
        private readonly Dictionary<AtomicResourceRequirement, ChannelRole> roles = new Dictionary<AtomicResourceRequirement, ChannelRole>();

        public ResourceRequirement InternalTree { get; set; }

        public void AttachRole(AtomicResourceRequirement atomic, ChannelRole role) { roles[atomic] = role; }

        public ChannelRole GetChannelRole(AtomicResourceRequirement atomic) { ChannelRole role; return roles.TryGetValue(atomic, out role) ? role : null; }
    }

    public class ChannelType
    {
        public ChannelType(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public abstract class BaseTransformer
    {
        public abstract ConcreteRequirements TransformRequirements(ResourceRequirement abstractRequirements, ChannelType channelType);
    }

    public interface IResourceTypeManager
    {
        string Functionality { get; }
        string Direction { get; }
        ICollection<string> AvailableResourceTypes { get; set; }
        BaseTransformer Transformer { get; set; }
    }

    public class ResourceTypeManagerDefault : IResourceTypeManager
    {
        public ResourceTypeManagerDefault(string functionality, string direction) { Functionality = functionality; Direction = direction; }
        public string Functionality { get; private set; }
        public string Direction { get; private set; }
        public ICollection<string> AvailableResourceTypes { get; set; }
        public BaseTransformer Transformer { get; set; }
    }

    /// <summary>The application's resource manager: the resource types it knows.</summary>
    public class ResourceManager
    {
        public ResourceManager() { ResourceTypes = new List<string> { ChannelTypeNames.CAN, ChannelTypeNames.Bus }; }
        public ICollection<string> ResourceTypes { get; private set; }

        /// <summary>No hardware is registered in the stand-in host, so no requirement is mapped to a resource.</summary>
        public HostCoreLibraries.HwInstanceManagement.AtomicResource GetMappedResource(AtomicResourceRequirement requirement) { return null; }
    }
}
