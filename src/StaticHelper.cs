/*
 * Helpers for plugin configuration. Two methods add a named child under a node of a function
 * block's config tree, one turns XML string parameters into typed values by data-type name, and
 * one replaces punctuation in names with underscores.
 */
using System;
using System.Globalization;
using torneTec.HostCoreServer.Serialization;
using System.Text.RegularExpressions;

namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin
{
   /// <summary>
   /// Collection of some helper methods.
   /// </summary>
   static class StaticHelper
   {
      internal static IConsistentNode CreateSubNode(IPluginFunctionBlock functionBlock, string parentNodeName, string newNodeName)
      {
         try
         {
            IConsistentNode parentNode = functionBlock.ConfigRootNode.GetNode(parentNodeName);
            if (parentNode != null)
            {
               parentNode.Add(new ConsistentNode(newNodeName));
               // The new node is returned by looking it up again through its full path, not by
               // returning the object that was added.
               return functionBlock.ConfigRootNode.GetNode(parentNodeName + "\\" + newNodeName);
            }
         }
         catch (ArgumentOutOfRangeException)
         {
            return null;
         }
         return null;
      }

      /// <summary>
      /// parentNodeName must be the config-root path of parentNode, or the lookup after Add will
      /// not find the new child. Exceptions are not caught here.
      /// </summary>
      internal static IConsistentNode CreateSubNode(IPluginFunctionBlock functionBlock, IConsistentNode parentNode, string parentNodeName, string newNodeName)
      {
         if (parentNode != null)
         {
            parentNode.Add(new ConsistentNode(newNodeName));
            return functionBlock.ConfigRootNode.GetNode(parentNodeName + "\\" + newNodeName);
         }
         return null;
      }
      /// <summary>
      /// Converts string parameter from serializenode to specific type.
      /// </summary>
      /// <param name="value">Parameter value</param>
      /// <param name="dataType">Datatype, which is saved within the XML</param>
      internal static object ConvertStringParameter(string value, string dataType)
      {
         var provider = CultureInfo.InvariantCulture;

         switch (dataType)
         {
            case "Bool":
               // "true" and "false" in any letter case map to 1 and 0. Any other value is parsed
               // as a byte, so "TRUE" gives 1 and "2" gives 2.
               if (String.Compare(value, "true", true) == 0)
                  value = "1";
               else if (String.Compare(value, "false", true) == 0)
                  value = "0";

               return Convert.ToByte(value);
            case "UInt8":
               return Convert.ToByte(value);
            case "UInt16":
               return Convert.ToUInt16(value);
            case "UInt32":
               return Convert.ToUInt32(value);
            case "Int8":
               return Convert.ToSByte(value);
            case "Int16":
               return Convert.ToInt16(value);
            case "Int32":
               return Convert.ToInt32(value);
            case "Float32":
               // A comma decimal separator becomes a dot before invariant parsing, so "3,5" gives
               // 3.5f. The integer cases parse with the current culture.
               return Convert.ToSingle(value.Replace(',', '.'), provider);
            case "Float64":
               return Convert.ToDouble(value.Replace(',', '.'), provider);
            default:
               // Unknown data-type names return the string unchanged.
               return value;
         }
      }


      internal static string MakeCConform(string desiredVariable)
      {
         // Each space or listed punctuation character becomes one underscore. Letters and digits
         // stay, so "CAN 1.Rx" becomes "CAN_1_Rx".
         return Regex.Replace(desiredVariable, @"[ !\""#%&'()*+,-./:;<=>?\[\\\]^{|}~]", "_");
      }

   }
}
