/*
 * Converts between two tree models: serialization nodes, which hold named elements and attributes,
 * and consistent nodes, which hold named values with read-only flags and value ranges. It also
 * offers typed read and write helpers for serialization nodes. SerializeToConsistent and
 * ConsistentToSerialize walk a tree recursively and map each element to a value, storing enum
 * values as their names. AddOrSetValue and ExtendConsistentNode merge data into an existing
 * consistent tree: a value whose name already exists is updated, and anything else is appended.
 * The read helpers look up an element, or a child node's Selection attribute, by name and convert
 * it, falling back to null or a default when allowNull permits a missing entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.HostCoreServer;
using torneTec.Common.MessageHandler;

namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin
{
	internal static class DataModelAccess
	{
		/// <summary>
		/// Maps one serialization element to a name/value pair for the consistent model;
		/// SerializeToConsistent skips any pair whose value comes out null.
		/// </summary>
		internal static KeyValuePair<string, object> SerializeElementToPair(ICoreSerializeElement element)
		{
			if (element == null) throw new ArgumentNullException("element");

			string name = element.Name;
			object value = element.Value;

			if (name == "DisplayName")
			{
				// don't create a displayname element, already have it
				value = null;
			}

			if (name == "PortType")
			{
				// for CAN modules, there is no dynamic change of port types, instead PortType means OwnType
				name = "OwnType";
			}
			return new KeyValuePair<string, object>(name, value);
		}

		public static bool RenameConsistentElement(IConsistentElement element, string newName)
		{
			if (element == null) throw new ArgumentNullException("element");

			// Renaming needs the internal access interface; an element without it is left
			// unchanged and false is returned.
			var accessElement = element as IConsistentElementAccess;
			if (accessElement == null) return false;
			accessElement.SetName(newName);
			return true;
		}

		public static void SetValue(IConsistentNode node, string valueName, object value)
		{
			if (node == null) throw new ArgumentNullException("node");
			// The value must already exist under valueName, and the cast expects it to implement
			// the internal interface.
			IConsistentValue consistentValue = node.GetValue(valueName);
			var consistentValueInternal = (IConsistentValueInternal)consistentValue;

			// Enum values are stored as their member names, so a member Input is stored as the
			// string "Input", matching the string range that AddValue sets up.
			if (value != null && value.GetType().IsEnum)
			{
				consistentValueInternal.SetValue(value.ToString());
			}
			else
			{
				consistentValueInternal.SetValue(value);
			}
		}

		public static void SetValue(IConsistentValue consistentValue, object value)
		{
			if (consistentValue == null) throw new ArgumentNullException("consistentValue");

			var consistentValueInternal = (IConsistentValueInternal)consistentValue;

			if (value.GetType().IsEnum)
			{
				consistentValueInternal.SetValue(value.ToString());
			}
			else
			{
				consistentValueInternal.SetValue(value);
			}
		}

		public static IConsistentValue GetConfigParameter(IConsistentNode node,
			string name)
		{
			if (node == null) throw new ArgumentNullException("node");

			IConsistentValue consistentValue;
			// The boolean result is ignored and the out value is returned as it is, which GetValue
			// turns into null for an unknown name.
			node.TryGetValue(name, out consistentValue);
			return consistentValue;
		}

		public static object GetValue(IConsistentNode node, string valueName)
		{
			if (node == null) throw new ArgumentNullException("node");
			IConsistentValue consistentValue = GetConfigParameter(node, valueName);
			return consistentValue == null ? null : consistentValue.Value;
		}

		public static IConsistentValue AddValue(IConsistentNode node, string name, object value)
		{
			if (node == null) throw new ArgumentNullException("node");
			// A null value is typed as object, so it goes through DefaultConsistentValue rather
			// than the enum branch.
			Type type = value == null ? typeof(object) : value.GetType();

			IConsistentValue consistentValue;

			if (type.IsEnum)
			{
				// restrict value of enumeration type to string
				// instead of restricting it to all integers
				IRange range = new ItemRange<string>(Enum.GetNames(type));
				// For an enum with members A and B, passing B gives the range {"A","B"} and the
				// stored value "B".
				consistentValue = new ConsistentValue(name, string.Empty, true, false,
					value.ToString(), range);
			}
			else
			{
				consistentValue = DefaultConsistentValue(name, value);
			}
			((ICollection<IConsistentElement>)node).Add(consistentValue);
			return consistentValue;
		}

		public static IConsistentValue DefaultConsistentValue(string name, object value)
		{
			// Builds a value without a range; AddValue uses this for every value that is not an
			// enum.
			return new ConsistentValue(name, string.Empty, true, true, value, null);
		}

		/// <summary>
		/// Copies an element from the serialization node only if it exists and is non-null;
		/// otherwise the consistent node is left unchanged and null is returned.
		/// </summary>
		public static IConsistentValue AddOrSetIfValueExists(IConsistentNode node,
			ICoreSerializeNode serializeNode, string elementName)
		{
			object value = ReadObjectFromNode(serializeNode, elementName, allowNull: true);
			if (value == null)
			{
				return null;
			}

			return AddOrSetValue(node, elementName, value);
		}

		public static IConsistentValue AddOrSetValue(IConsistentNode node, string name, object value)
		{
			return AddOrSetValue(node, name, value, false);
		}

		/// <summary>
		/// With allowNull false, a null value is dropped and null is returned. Otherwise an
		/// existing value of that name is overwritten through SetValue and returned, or a new one
		/// is created by AddValue.
		/// </summary>
		public static IConsistentValue AddOrSetValue(IConsistentNode node, string name, object value, bool allowNull)
		{
			if (value == null && !allowNull) return null;

			IConsistentValue consistentValue;
			node.TryGetValue(name, out consistentValue);

			if (consistentValue == null)
			{
				return AddValue(node, name, value);
			}

			SetValue(node, name, value);
			return consistentValue;
		}

		/// <summary>
		/// Each cast that does not apply yields null, and that overload returns at once, so a node
		/// is merged as a node and a value as a value.
		/// </summary>
		public static void ExtendConsistentNode(
			IConsistentNode node, IConsistentElement extension)
		{
			ExtendConsistentNode(node, extension as IConsistentNode);
			ExtendConsistentNode(node, extension as IConsistentValue);
		}

		private static void ExtendConsistentNode(
			IConsistentNode node, IConsistentNode extension)
		{
			if (extension == null) return;

			IConsistentNode childNode;
			// Child nodes with matching names are merged recursively, and unmatched ones are
			// attached whole; merging A{x} into a node holding A{y} gives A{y,x}.
			if (node.TryGetNode(extension.Name, out childNode))
			{
				var elements = new List<IConsistentElement>(extension);
				foreach (var child in elements)
				{
					ExtendConsistentNode(childNode, child);
				}
			}
			else
			{
				((ICollection<IConsistentElement>)node).Add(extension);
			}
		}

		private static void ExtendConsistentNode(
			IConsistentNode node, IConsistentValue extension)
		{
			if (extension == null) return;
			IConsistentValue consistentValue;
			// An existing value keeps its own settings and only takes the extension's Value; a new
			// name adds the extension object itself.
			if (node.TryGetValue(extension.Name, out consistentValue))
			{
				SetValue(node, extension.Name, extension.Value);
			}
			else
			{
				((ICollection<IConsistentElement>)node).Add(extension);
			}
		}

		public static IConsistentNode SerializeToConsistent(
			ICoreSerializeNode serializeNode)
		{
			bool transformDeep = true;
			return SerializeToConsistent(serializeNode, transformDeep);
		}

		public static IConsistentNode SerializeToConsistent(
			ICoreSerializeNode serializeNode, bool transformDeep)
		{
			// The new node has the same name; each element with a non-null mapped value becomes a
			// value, and its ReadOnly attribute is applied when present.
			var consistentNode = new ConsistentNode(serializeNode.Name);

			foreach (ICoreSerializeElement serializeElement in serializeNode.Elements)
			{
				var pair = SerializeElementToPair(serializeElement);
				if (pair.Value != null)
				{
					IConsistentValue consistentValue = AddValue(consistentNode, pair.Key, pair.Value);
					var attribute = serializeElement.Attributes["ReadOnly"];

					if (attribute != null)
					{
						// The attribute is parsed with Convert.ToBoolean, so the "True" or "False"
						// text written by ConsistentToSerialize reads back unchanged.
						consistentValue.ReadOnly = Convert.ToBoolean(attribute.Value);
					}
				}
			}

			if (transformDeep)
			{
				foreach (ICoreSerializeNode serializeChild in serializeNode.Nodes)
				{
					// Children always go through the one-argument overload, so they are converted
					// in full.
					consistentNode.Add(SerializeToConsistent(serializeChild));
				}
			}

			return consistentNode;
		}

		public static void ConsistentToSerialize(
			ICoreSerializeNode serializeNode, IConsistentNode consistentNode)
		{
			bool transformDeep = true;
			ConsistentToSerialize(serializeNode, consistentNode, transformDeep);
		}

		/// <summary>
		/// Every value becomes an element carrying a ReadOnly attribute, and names renamed on the
		/// way in, such as OwnType, are written under their consistent name. When transformDeep is
		/// set, each child node becomes a new serialization child and is filled recursively.
		/// </summary>
		public static void ConsistentToSerialize(
			ICoreSerializeNode serializeNode, IConsistentNode consistentNode,
			bool transformDeep)
		{
			// first, write elements, then nodes. Not strictly necessary, but makes the AML file easier to read
			foreach (IConsistentElement consistentElement in consistentNode)
			{
				var consistentValue = consistentElement as IConsistentValue;
				if (consistentValue != null)
				{
					ICoreSerializeElement serElement =
						serializeNode.Elements.Create(consistentValue.Name);
					serElement.Value = consistentValue.Value;

					ICoreSerializeAttribute serAttribute = serElement.Attributes.Create(
						"ReadOnly");
					serAttribute.Value = consistentValue.ReadOnly.ToString();
				}
			}

			if (transformDeep)
			{
				foreach (IConsistentElement consistentElement in consistentNode)
				{
					var consistentNodeChild =
						consistentElement as IConsistentNode;
					if (consistentNodeChild != null)
					{
						// create a node and recurse
						ICoreSerializeNode serNode = serializeNode.Nodes.Create(
							consistentNodeChild.Name);
						ConsistentToSerialize(serNode, consistentNodeChild, transformDeep);
					}
				}
			}
		}

		private static void WriteObjectToNode(ICoreSerializeNode serializeNode,
			string name, object value)
		{
			// Always creates a new element under name; the typed Write helpers below only box
			// their value and pass it here.
			ICoreSerializeElement element = serializeNode.Elements.Create(name);
			element.Value = value;
		}

		public static void WriteStringToNode(ICoreSerializeNode serializeNode,
			string name, string value)
		{
			WriteObjectToNode(serializeNode, name, value);
		}

		public static void WriteIntToNode(ICoreSerializeNode serializeNode,
			string name, int value)
		{
			WriteObjectToNode(serializeNode, name, value);
		}

		public static void WriteDoubleToNode(ICoreSerializeNode serializeNode,
			string name, double value)
		{
			WriteObjectToNode(serializeNode, name, value);
		}

		public static void WriteUIntToNode(ICoreSerializeNode serializeNode,
			string name, uint value)
		{
			WriteObjectToNode(serializeNode, name, value);
		}

		public static void WriteBoolToNode(ICoreSerializeNode serializeNode,
			string name, bool value)
		{
			WriteObjectToNode(serializeNode, name, value);
		}

		/// <summary>
		/// Returns the element's value if it is present; a missing element yields null when
		/// allowNull is set and an exception naming the element otherwise.
		/// </summary>
		private static object ReadObjectFromNode(
			ICoreSerializeNode serializeNode, string name, bool allowNull)
		{
			bool contains = serializeNode.Elements.Contains(name);
			if (contains)
			{
				return serializeNode.Elements[name].Value;
			}

			if (allowNull)
			{
				return null;
			}

			throw new Exception("Element not found:" + name);
		}

		public static string ReadStringFromNode(
			ICoreSerializeNode serializeNode, string name, bool allowNull)
		{
			object value = ReadObjectFromNode(serializeNode, name, allowNull);
			if (value == null)
			{
				return null;
			}

			return value as string;
		}

		public static bool ReadBoolFromNode(
			ICoreSerializeNode serializeNode, string name, bool allowNull)
		{
			object value = ReadObjectFromNode(serializeNode, name, allowNull);
			// With allowNull set and the element absent, Convert returns false here and 0 in the
			// numeric readers, so a missing entry looks like a stored false or zero.
			return Convert.ToBoolean(value);
		}

		public static uint ReadUIntFromNode(
			ICoreSerializeNode serializeNode, string name, bool allowNull)
		{
			object value = ReadObjectFromNode(serializeNode, name, allowNull);
			return Convert.ToUInt32(value);
		}

		public static int ReadIntFromNode(
			ICoreSerializeNode serializeNode, string name, bool allowNull)
		{
			object value = ReadObjectFromNode(serializeNode, name, allowNull);
			return Convert.ToInt32(value);
		}

		public static double ReadDoubleFromNode(
			ICoreSerializeNode serializeNode, string name, bool allowNull)
		{
			object value = ReadObjectFromNode(serializeNode, name, allowNull);
			if (value == null)
			{
				return 0;
			}
			if (value is double)
			{
				return (double)value;
			}
			else
			{
				// Values that are not doubles are parsed as text in German culture after dots
				// become commas, so both "2.5" and "2,5" read as 2.5.
				string val = value.ToString().Replace('.', ',');
				IFormatProvider culture = new System.Globalization.CultureInfo("de-DE");
				return Convert.ToDouble(val, culture);
			}
		}

		/// <summary>
		/// A selection value is the Selection attribute of the child node called name; an absent
		/// child or attribute counts as not found.
		/// </summary>
		private static object ReadObjectFromSelectionNode(
			ICoreSerializeNode serializeNode, string name, bool allowNull)
		{
			ICoreSerializeNode child = GetChildSerializeNode(serializeNode, name);
			bool contains = true;
			if (child == null)
			{
				contains = false;
			}
			else if (!child.Attributes.Contains("Selection"))
			{
				contains = false;
			}

			if (contains)
			{
				return child.Attributes["Selection"].Value;
			}

			if (allowNull)
			{
				return null;
			}

			throw new Exception("Element not found:" + name);
		}

		public static string ReadStringFromSelectionNode(
			ICoreSerializeNode serializeNode, string name, bool allowNull)
		{
			object value = ReadObjectFromSelectionNode(serializeNode, name, allowNull);
			if (value == null)
			{
				return null;
			}

			return value as string;
		}

		public static int ReadIntFromSelectionNode(
			ICoreSerializeNode serializeNode, string name, bool allowNull)
		{
			object value = ReadObjectFromSelectionNode(serializeNode, name, allowNull);
			return Convert.ToInt32(value);
		}

		private static void WriteObjectToSelectionNode(
			ICoreSerializeNode serializeNode, string nodeName, string value)
		{
			// Writes the form that ReadObjectFromSelectionNode reads back: a new child node
			// holding only a Selection attribute.
			ICoreSerializeNode child = serializeNode.Nodes.Create(nodeName);
			ICoreSerializeAttribute attr = child.Attributes.Create("Selection");
			attr.Value = value;
		}

		public static void WriteStringToSelectionNode(
			ICoreSerializeNode serializeNode, string nodeName, string value)
		{
			WriteObjectToSelectionNode(serializeNode, nodeName, value);
		}
		public static ICoreSerializeNode GetChildSerializeNode(
			ICoreSerializeNode parent, string childName)
		{
			if (parent == null) throw new ArgumentNullException("parent");

			// Returns the first child with that exact name, or null.
			foreach (var child in parent.Nodes)
				if (child.Name == childName) return child;
			return null;
		}

		public static ICoreSerializeNode GetChildSerializeNode(
			ICoreSerializeNode parent, string attributeName, string attributeValue)
		{
			if (parent == null) throw new ArgumentNullException("parent");

			foreach (var child in parent.Nodes)
			{
				foreach (var attribute in child.Attributes)
				{
					// Returns the first child having any attribute of that name whose value, as a
					// string, equals attributeValue with an ordinal, case-sensitive comparison.
					if (attribute.Name == attributeName && attribute.Value.ToString() == attributeValue) return child;
				}
			}
			return null;
		}

		public static ICoreSerializeElement GetChildSerializeElement(
			ICoreSerializeNode parent, string childName)
		{
			if (parent == null) throw new ArgumentException("parent");

			foreach (var child in parent.Elements)
			{
				if (child.Name == childName) return child;
			}
			return null;
		}

	}

}
