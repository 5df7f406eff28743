using System;

using torneTec.HostCoreServer;
using torneTec.HostCoreServer.Serialization;
using System.IO;
using System.Globalization;

namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin
{
	/// <summary>
	/// Every read throws when the entry is missing, unless allowNull is set. With allowNull, the
	/// typed readers turn a missing entry into their conversion default.
	/// </summary>
	static class SerializeAccess
	{
		/// <summary>
		/// Reads the element with the specified name from the specified serialize node.
		/// </summary>
		/// <param name="serializeNode">the serialize node containing the element</param>
		/// <param name="name">the name of the element</param>
		/// <param name="allowNull">flag indicating whether a null value for result is allowed or not</param>
		/// <returns>the value of the element</returns>
		public static object ReadObjectFromNode(ICoreSerializeNode serializeNode, string name, bool allowNull)
		{
			// An element that exists with a null value returns null even when allowNull is false.
			if (serializeNode.Elements.Contains(name))
			{
				return serializeNode.Elements[name].Value;
			}
			if (allowNull)
			{
				return null;
			}
			// This plain Exception names both the element and the node.
			throw new Exception(String.Format("Element {0} is not available in node {1}.", name, serializeNode.Name));
		}

		/// <summary>
		/// Reads the element with the specified name from the specified serialize node as string.
		/// </summary>
		/// <param name="serializeNode">the serialize node containing the element</param>
		/// <param name="name">the name of the element</param>
		/// <param name="allowNull">flag indicating whether a null value for result is allowed or not</param>
		/// <returns>the string representation of the value of the element</returns>
		public static string ReadStringFromNode(ICoreSerializeNode serializeNode, string name, bool allowNull)
		{
			object obj = ReadObjectFromNode(serializeNode, name, allowNull);
			if (obj == null)
			{
				return null;
			}
			else
			{
				// A value that is not a string reads as null here, even when allowNull is false.
				return obj as string;
			}
		}

		/// <summary>
		/// Reads the element with the specified name from the specified serialize node as string; the element must exist.
		/// </summary>
		public static string ReadStringFromNode(ICoreSerializeNode serializeNode, string name)
		{
			return ReadStringFromNode(serializeNode, name, false);
		}

		/// <summary>
		/// Reads the element with the specified name from the specified serialize node as boolean.
		/// </summary>
		/// <param name="serializeNode">the serialize node containing the element</param>
		/// <param name="name">the name of the element</param>
		/// <param name="allowNull">flag indicating whether a null value for result is allowed or not</param>
		/// <returns>the boolean representation of the value of the element</returns>
		public static bool ReadBoolFromNode(ICoreSerializeNode serializeNode, string name, bool allowNull)
		{
			object obj = ReadObjectFromNode(serializeNode, name, allowNull);
			// A null value gives false. A string value must be "True" or "False" (in any case),
			// otherwise FormatException is thrown.
			return Convert.ToBoolean(obj);
		}

		/// <summary>
		/// Reads the element with the specified name from the specified serialize node as unsigned integer.
		/// </summary>
		/// <param name="serializeNode">the serialize node containing the element</param>
		/// <param name="name">the name of the element</param>
		/// <param name="allowNull">flag indicating whether a null value for result is allowed or not</param>
		/// <returns>the unsigned integer representation of the value of the element</returns>
		public static uint ReadUIntFromNode(ICoreSerializeNode serializeNode, string name, bool allowNull)
		{
			object obj = ReadObjectFromNode(serializeNode, name, allowNull);
			// A null value gives 0. A negative value throws OverflowException, and strings are
			// parsed with the current culture.
			return Convert.ToUInt32(obj);
		}

		/// <summary>
		/// Reads the element with the specified name from the specified serialize node as integer.
		/// </summary>
		/// <param name="serializeNode">the serialize node containing the element</param>
		/// <param name="name">the name of the element</param>
		/// <param name="allowNull">flag indicating whether a null value for result is allowed or not</param>
		/// <returns>the integer representation of the value of the element</returns>
		public static int ReadIntFromNode(ICoreSerializeNode serializeNode, string name, bool allowNull)
		{
			object obj = ReadObjectFromNode(serializeNode, name, allowNull);
			// A null value gives 0. Strings are parsed with the current culture.
			return Convert.ToInt32(obj);
		}

		/// <summary>
		/// Reads the element with the specified name from the specified serialize node as double.
		/// </summary>
		/// <param name="serializeNode">the serialize node containing the element</param>
		/// <param name="name">the name of the element</param>
		/// <param name="allowNull">flag indicating whether a null value for result is allowed or not</param>
		/// <returns>the double representation of the value of the element</returns>
		public static double ReadDoubleFromNode(ICoreSerializeNode serializeNode, string name, bool allowNull)
		{
			object obj = ReadObjectFromNode(serializeNode, name, allowNull);
			// Covers both a missing element read with allowNull and a stored null.
			if (obj == null)
			{
				return 0.0;
			}
			if (obj is Double)
			{
				// Only a boxed double is returned directly. Other value types go through their
				// text below.
				return ((Double)obj);
			}
			else
			{
				// probably string 
				string str = obj.ToString().Replace('.', ',');
				// Together with the replace above, both "3.5" and "3,5" read as 3.5 under the
				// comma-decimal culture. Text such as "1,000.5" becomes "1,000,5" and throws
				// FormatException.
				IFormatProvider format = new System.Globalization.CultureInfo("de-DE");
				return Convert.ToDouble(str, format);
			}
		}

		/// <summary>
		/// Reads the element with the specified name from the selection node of the specified serialize node.
		/// </summary>
		/// <param name="serializeNode">the serialize node containing the selection node</param>
		/// <param name="name">the name of the selection node</param>
		/// <param name="allowNull">flag indicating whether a null value for result is allowed or not</param>
		/// <returns>the value of the element in the selection node</returns>
		public static object ReadObjectFromSelectionNode(ICoreSerializeNode serializeNode, string name, bool allowNull)
		{
			// Throws ArgumentNullException when serializeNode is null.
			ICoreSerializeNode selNode = GetChildSerializeNode(serializeNode, name);
			bool selectable = true;
			if (selNode == null)
			{
				selectable = false;
			}
			else if (!selNode.Attributes.Contains("Selection"))
			{
				selectable = false;
			}
			if (selectable)
			{
				// The value comes from the "Selection" attribute of the child node, not from an
				// element.
				return selNode.Attributes["Selection"].Value;
			}
			if (allowNull)
			{
				return null;
			}
			// Thrown when the child node is missing or has no "Selection" attribute, and allowNull
			// is false.
			throw new Exception(String.Format("Selection node {0} is not available in node {1}.", name, serializeNode.Name));
		}

		/// <summary>
		/// Reads the element with the specified name from the selection node of the specified serialize node as string.
		/// </summary>
		/// <param name="serializeNode">the serialize node containing the selection node</param>
		/// <param name="name">the name of the selection node</param>
		/// <param name="allowNull">flag indicating whether a null value for result is allowed or not</param>
		/// <returns>the string representation of the value of the element in the selection node</returns>
		public static string ReadStringFromSelectionNode(ICoreSerializeNode serializeNode, string name, bool allowNull)
		{
			object obj = ReadObjectFromSelectionNode(serializeNode, name, allowNull);
			if (obj == null)
			{
				return null;
			}
			else
			{
				return obj as string;
			}

		}

		/// <summary>
		/// Reads the element with the specified name from the selection node of the specified serialize node as string; the selection node must exist.
		/// </summary>
		public static string ReadStringFromSelectionNode(ICoreSerializeNode serializeNode, string name)
		{
			return ReadStringFromSelectionNode(serializeNode, name, false);
		}

		/// <summary>
		/// Reads the element with the specified name from the selection node of the specified serialize node as integer.
		/// </summary>
		/// <param name="serializeNode">the serialize node containing the selection node</param>
		/// <param name="name">the name of the selection node</param>
		/// <param name="allowNull">flag indicating whether a null value for result is allowed or not</param>
		/// <returns>the integer representation of the value of the element in the selection node</returns>
		public static int ReadIntFromSelectionNode(ICoreSerializeNode serializeNode, string name, bool allowNull)
		{
			object obj = ReadObjectFromSelectionNode(serializeNode, name, allowNull);
			// A null value gives 0.
			return Convert.ToInt32(obj);
		}

		/// <summary>
		/// Writes a selection node with the specified attribute value in to the specified serialize node.
		/// </summary>
		/// <param name="serializeNode">the serialize node of interest</param>
		/// <param name="nodeName">the name of the selection node</param>
		/// <param name="value">the value of the selection node</param>
		private static void WriteObjectToSelectionNode(ICoreSerializeNode serializeNode, string nodeName, string value)
		{
			ICoreSerializeNode selectionNode = serializeNode.Nodes.Create(nodeName);
			// The value is stored as the "Selection" attribute, which is where
			// ReadObjectFromSelectionNode reads it.
			ICoreSerializeAttribute attribute = selectionNode.Attributes.Create("Selection");
			attribute.Value = value;
		}

		/// <summary>
		/// Writes a selection node with the specified string attribute value in to the specified serialize node.
		/// </summary>
		/// <param name="serializeNode">the serialize node of interest</param>
		/// <param name="nodeName">the name of the selection node</param>
		/// <param name="value">the string value of the selection node</param>
		public static void WriteStringToSelectionNode(ICoreSerializeNode serializeNode, string nodeName, string value)
		{
			WriteObjectToSelectionNode(serializeNode, nodeName, value);
		}

		/// <summary>
		/// Gets the child serialize node with the specified name.
		/// </summary>
		/// <param name="parent">the parent serialize node of interest</param>
		/// <param name="childName">the name of the child serialize node</param>
		/// <returns>the child serialize node or null</returns>
		public static ICoreSerializeNode GetChildSerializeNode(ICoreSerializeNode parent, string childName)
		{
			// Only direct children are searched, and the first child with a matching name is
			// returned.
			if (parent == null)
				throw new ArgumentNullException("parent");
			foreach (ICoreSerializeNode node in parent.Nodes)
			{
				if (node.Name == childName)
				{
					return node;
				}
			}
			return null;
		}

		/// <summary>
		/// Gets the root node from XML file
		/// </summary>
		/// <param name="xmlfile">XML file (source file)</param>
		/// <returns>Root node</returns>
		internal static ICoreSerializeNode GetRootNode(string xmlfile)
		{
			// Unlike PluginHelper.GetRootNode, the resolved path is not checked for null here. A
			// null path makes File.OpenText throw ArgumentNullException.
			string fullPath = AssemblyLoader.GetFullPathForFilename(xmlfile);

			IXmlSerializer xmlSerializer = AssemblyLoader.CreateObject<IXmlSerializer>("torneTec.HostCoreServer.Serialization.XmlSerializer", new object[0]);
			// The reader is closed when Read returns or throws.
			using (StreamReader streamReader = File.OpenText(fullPath))
			{
				return xmlSerializer.Read(streamReader);
			}
		}
	}
}
