/*
 * Helpers over serialization trees. FindSerNode and FindSerElement return the first child node or
 * element with a given name, or null when the node is null or nothing matches. GetRootNode loads a
 * whole tree from an XML file.
 */
using System;
using System.IO;
using torneTec.HostCoreServer;
using torneTec.HostCoreServer.Serialization;

namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin
{
	class PluginHelper
	{
		public ICoreSerializeNode FindSerNode(ICoreSerializeNode node, string name)
		{
			if (node != null)
			{
				foreach (var child in node.Nodes)
					if (child.Name == name) return child;
			}
			return null;
		}

		public ICoreSerializeElement FindSerElement(ICoreSerializeNode node, string name)
		{
			if (node != null)
			{
				foreach (var element in node.Elements)
					if (element.Name == name) return element;
			}
			return null;
		}

		public ICoreSerializeNode GetRootNode(string xmlFile)
		{
			if (xmlFile == null) throw new ArgumentNullException("xmlFile");

			// The name is resolved to a full path first; a null result raises
			// FileNotFoundException carrying the given name.
			string absFilename = torneTec.HostCoreServer.AssemblyLoader.GetFullPathForFilename(xmlFile);
			if (absFilename == null)
				throw new FileNotFoundException("", xmlFile);
			// The serializer is created at run time from its type name.
			IXmlSerializer ser = AssemblyLoader.CreateObject<IXmlSerializer>(
				"torneTec.HostCoreServer.Serialization.XmlSerializer", new object[0]);
			using (TextReader reader = File.OpenText(absFilename))
			{
				return ser.Read(reader);
			}
		}
	}
}
