// Stand-in for the HostCoreServer API: assembly loader, product environment, settings and migration support.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace torneTec.HostCoreServer
{
    /// <summary>
    /// Supplies loader, migration and settings helpers built on reflection and on serialize nodes.
    /// GetFullPathForFilename turns backslashes into the platform separator. A rooted path comes
    /// back only if that file exists; any other path is tried under the base directory and then its
    /// parent, and a file or a directory there is accepted. Migrator.MigrateItem acts only when the
    /// item's version equals the given one. It then builds the first type in the migrator's own
    /// assembly whose MigrationProvider attribute matches the id and from-version, passing the
    /// migrator to its constructor; with no match the item comes back unchanged. ReadSettings
    /// returns each default it is given.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class FuncLibPluginAttribute : Attribute
    {
        public FuncLibPluginAttribute(string kind, string name, string[] resourceFileNames, string[] systemIds, string version)
        {
            Kind = kind; Name = name; ResourceFileNames = resourceFileNames; SystemIds = systemIds; Version = version;
        }

        public string Kind { get; private set; }
        public string Name { get; private set; }
        public string[] ResourceFileNames { get; private set; }
        public string[] SystemIds { get; private set; }
        public string Version { get; private set; }
    }

    public static class AssemblyLoader
    {
        public static T GetAttributeForObject<T>(object obj) where T : Attribute
        {
            return obj.GetType().GetCustomAttributes(typeof(T), true).OfType<T>().FirstOrDefault();
        }

        /// <summary>Looks a file up in the application's base directory, then in its parent (the install root).</summary>
        public static string GetFullPathForFilename(string name)
        {
            string relative = name.Replace('\\', Path.DirectorySeparatorChar);
            if (Path.IsPathRooted(relative)) return File.Exists(relative) ? relative : null;
            var baseDir = new DirectoryInfo(AppContext.BaseDirectory);
            foreach (var dir in new[] { baseDir, baseDir.Parent }.Where(d => d != null))
            {
                string candidate = Path.Combine(dir.FullName, relative);
                if (File.Exists(candidate) || Directory.Exists(candidate)) return candidate;
            }
            return null;
        }

        /// <summary>Creates an object of the named type from the loaded assemblies.</summary>
        public static T CreateObject<T>(string typeName, params object[] args)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
            if (type == null) throw new TypeLoadException("Type not found: " + typeName);
            return (T)Activator.CreateInstance(type, args);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MigrationProviderAttribute : Attribute
    {
        public MigrationProviderAttribute(string id, int from, int to) { Id = id; From = from; To = to; }
        public string Id { get; private set; }
        public int From { get; private set; }
        public int To { get; private set; }
    }

    public abstract class MigrationProviderBase<T>
    {
        protected MigrationProviderBase(Migrator<T> migrator) { Migrator = migrator; }
        public Migrator<T> Migrator { get; private set; }
        public abstract T MigrateItem(T item);
    }

    /// <summary>Applies the migration provider of the item's id whose 'from' is the given version, when the item is at that version.</summary>
    public abstract class Migrator<T>
    {
        protected abstract string GetItemMigrateId(T item);
        protected abstract int GetItemVersion(T item);

        public T MigrateItem(int version, T item)
        {
            if (GetItemVersion(item) != version) return item;
            string id = GetItemMigrateId(item);
            var providerType = GetType().Assembly.GetTypes().FirstOrDefault(t =>
                typeof(MigrationProviderBase<T>).IsAssignableFrom(t) &&
                t.GetCustomAttributes<MigrationProviderAttribute>().Any(a => a.Id == id && a.From == version));
            if (providerType == null) return item;
            var provider = (MigrationProviderBase<T>)Activator.CreateInstance(providerType, this);
            return provider.MigrateItem(item);
        }
    }

    public static class SerializationHelper
    {
        public const string InternalVersion = "InternalVersion";

        public static ICoreSerializeNode GetNode(ICoreSerializeNode node, string name) { return node == null ? null : node.Nodes[name]; }

        public static ICoreSerializeElement GetElement(ICoreSerializeNode node, string name) { return node == null ? null : node.Elements[name]; }

        public static object GetElementValue(ICoreSerializeNode node, string name) { var e = GetElement(node, name); return e == null ? null : e.Value; }

        public static string GetInternalVersion(ICoreSerializeNode node)
        {
            var attribute = node.Attributes[InternalVersion];
            return attribute == null ? null : attribute.Value;
        }
    }

    public static class MigrateHelper
    {
        /// <summary>Writes the new internal version of a migrated block node.</summary>
        public static ICoreSerializeNode Finish(ICoreSerializeNode item, string fromVersion, string toVersion, string migrateId)
        {
            var attribute = item.Attributes[SerializationHelper.InternalVersion] ?? item.Attributes.Create(SerializationHelper.InternalVersion);
            attribute.Value = toVersion;
            return item;
        }

        /// <summary>Replaces the block node's equivalent circuit use cases.</summary>
        public static ICoreSerializeNode SetEquivalentCircuitUseCases(ICoreSerializeNode item, IList<string> useCases)
        {
            var old = item.Nodes["EquivalentCircuitUseCases"];
            if (old != null) item.Nodes.Remove(old);
            var node = item.Nodes.Create("EquivalentCircuitUseCases");
            foreach (var useCase in useCases) node.Elements.Create("UseCase").Value = useCase;
            return item;
        }
    }
}

namespace torneTec.Common.Configuration
{
    public static class ProductEnvironment
    {
        /// <summary>The product's root: the install root, parent of the application's base directory.</summary>
        public static DirectoryInfo GetProductRootDirectory() { return new DirectoryInfo(AppContext.BaseDirectory).Parent; }
    }

    public interface IReadSettings
    {
        string ReadString(string key, string name, string defaultValue);
    }

    /// <summary>The user settings; the stand-in keeps no settings store, so every setting has its default.</summary>
    public class ReadSettings : IReadSettings
    {
        public string ReadString(string key, string name, string defaultValue) { return defaultValue; }
    }
}
