// Stand-in for the HostCoreServer API: serialize nodes and the XML serializer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace torneTec.HostCoreServer
{
    /// <summary>
    /// Holds serialize trees of nodes, elements and attributes in named, ordered collections: the
    /// name indexer returns the first match or null, Create appends a fresh item, and enumeration
    /// runs over a copy. XmlSerializer.Read drops namespaces and disposes the reader. A child XML
    /// element becomes a node when it has child elements, or when it has no text but has
    /// non-namespace attributes. Otherwise it becomes an element whose Type attribute selects
    /// Boolean, Int32 or Double parsing in the invariant culture, and any other text stays a
    /// string. Write reverses this, tagging bool, int and double values with Type.
    /// </summary>
    public interface INamedSerializeItem
    {
        string Name { get; }
    }

    public interface ICoreSerializeAttribute : INamedSerializeItem
    {
        string Value { get; set; }
    }

    public interface ICoreSerializeElement : INamedSerializeItem
    {
        object Value { get; set; }
        SerializeCollection<ICoreSerializeAttribute> Attributes { get; }
    }

    public interface ICoreSerializeNode : INamedSerializeItem
    {
        SerializeCollection<ICoreSerializeNode> Nodes { get; }
        SerializeCollection<ICoreSerializeElement> Elements { get; }
        SerializeCollection<ICoreSerializeAttribute> Attributes { get; }
    }

    public interface ICoreSerialize
    {
        void Read(ICoreSerializeNode node);
        void Write(ICoreSerializeNode node);
    }

    /// <summary>Named items in order; Create appends a new item with the given name.</summary>
    public class SerializeCollection<T> : IEnumerable<T> where T : class, INamedSerializeItem
    {
        private readonly List<T> items = new List<T>();
        private readonly Func<string, T> factory;

        public SerializeCollection(Func<string, T> factory) { this.factory = factory; }

        public int Count { get { return items.Count; } }
        [System.Runtime.CompilerServices.IndexerName("ItemByName")]
        public T this[string name] { get { return items.FirstOrDefault(i => i.Name == name); } }
        public T Item(string name) { return this[name]; }
        public bool Contains(string name) { return this[name] != null; }
        public T Create(string name) { var item = factory(name); items.Add(item); return item; }
        public void Add(T item) { items.Add(item); }
        public void Remove(T item) { items.Remove(item); }
        public IEnumerator<T> GetEnumerator() { return items.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class CoreSerializeAttribute : ICoreSerializeAttribute
    {
        public CoreSerializeAttribute(string name) { Name = name; }
        public string Name { get; private set; }
        public string Value { get; set; }
    }

    public class CoreSerializeElement : ICoreSerializeElement
    {
        public CoreSerializeElement(string name)
        {
            Name = name;
            Attributes = new SerializeCollection<ICoreSerializeAttribute>(n => new CoreSerializeAttribute(n));
        }

        public string Name { get; private set; }
        public object Value { get; set; }
        public SerializeCollection<ICoreSerializeAttribute> Attributes { get; private set; }
    }

    public class CoreSerializeNode : ICoreSerializeNode
    {
        public CoreSerializeNode(string name)
        {
            Name = name;
            Nodes = new SerializeCollection<ICoreSerializeNode>(n => new CoreSerializeNode(n));
            Elements = new SerializeCollection<ICoreSerializeElement>(n => new CoreSerializeElement(n));
            Attributes = new SerializeCollection<ICoreSerializeAttribute>(n => new CoreSerializeAttribute(n));
        }

        public string Name { get; private set; }
        public SerializeCollection<ICoreSerializeNode> Nodes { get; private set; }
        public SerializeCollection<ICoreSerializeElement> Elements { get; private set; }
        public SerializeCollection<ICoreSerializeAttribute> Attributes { get; private set; }
    }
}

namespace torneTec.HostCoreServer.Serialization
{
    public interface IXmlSerializer
    {
        ICoreSerializeNode Read(TextReader reader);
        void Write(TextWriter writer, ICoreSerializeNode node);
    }

    /// <summary>Reads and writes serialize nodes as XML (namespaces are ignored when reading).</summary>
    public class XmlSerializer : IXmlSerializer
    {
        public ICoreSerializeNode Read(TextReader reader)
        {
            using (reader)
            {
                return ReadNode(XDocument.Load(reader).Root);
            }
        }

        private static ICoreSerializeNode ReadNode(XElement xml)
        {
            var node = new CoreSerializeNode(xml.Name.LocalName);
            foreach (var attribute in xml.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                node.Attributes.Create(attribute.Name.LocalName).Value = attribute.Value;
            }

            foreach (var child in xml.Elements())
            {
                bool hasText = !string.IsNullOrEmpty(child.Value);
                if (child.HasElements || (!hasText && child.Attributes().Any(a => !a.IsNamespaceDeclaration)))
                {
                    node.Nodes.Add(ReadNode(child));
                    continue;
                }

                var element = node.Elements.Create(child.Name.LocalName);
                string type = (string)child.Attribute("Type");
                element.Value = ParseValue(child.Value, type);
                foreach (var attribute in child.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.LocalName != "Type"))
                {
                    element.Attributes.Create(attribute.Name.LocalName).Value = attribute.Value;
                }
            }

            return node;
        }

        private static object ParseValue(string text, string type)
        {
            switch (type)
            {
                case "Boolean": return bool.Parse(text);
                case "Int32": return int.Parse(text, CultureInfo.InvariantCulture);
                case "Double": return double.Parse(text, CultureInfo.InvariantCulture);
                default: return text;
            }
        }

        public void Write(TextWriter writer, ICoreSerializeNode node)
        {
            new XDocument(WriteNode(node)).Save(writer);
        }

        private static XElement WriteNode(ICoreSerializeNode node)
        {
            var xml = new XElement(node.Name, node.Attributes.Select(a => new XAttribute(a.Name, a.Value ?? string.Empty)));
            foreach (var element in node.Elements)
            {
                var child = new XElement(element.Name);
                object value = element.Value;
                if (value is bool) child.SetAttributeValue("Type", "Boolean");
                else if (value is int) child.SetAttributeValue("Type", "Int32");
                else if (value is double) child.SetAttributeValue("Type", "Double");
                foreach (var attribute in element.Attributes) child.SetAttributeValue(attribute.Name, attribute.Value);
                child.Value = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
                xml.Add(child);
            }

            foreach (var sub in node.Nodes) xml.Add(WriteNode(sub));
            return xml;
        }
    }
}
