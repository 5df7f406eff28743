// The host's part: loads the CAN MultiMessage plug-in into the stand-in host and drives it from the command line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torneTec.Common.MessageHandler;
using torneTec.HostCoreServer;
using torneTec.HostCoreServer.HwResourceManagement;
using torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin;
using torneTec.HostCoreServer.Serialization;

namespace CANMM.Example
{
    public static class Program
    {
        /// <summary>
        /// Builds a root around one application and loads the plug-in type, then runs the arguments
        /// in order, each on the type's current state. It returns 0 after a full run, 1 when
        /// loading fails and 2 at the first unknown argument, and --migrate ends the run with
        /// Migrate's result. An option that takes a value reads the next argument by advancing i,
        /// so a missing value throws instead of giving an exit code.
        /// </summary>
        public static int Main(string[] args)
        {
            var root = new FunctionLibraryRoot(new Application("Application1"));
            Exception error;
            var type = FunctionBlockType.Load(typeof(CANMMTypePlugin), root, out error);
            // A null type counts as a failed load. The message then comes from error, and the
            // message log is still printed so its entries show.
            if (type == null)
            {
                Console.WriteLine("Loading the plug-in failed: " + error.Message);
                PrintMessages();
                return 1;
            }

            PrintType(type);
            // Read when each block is created, so it only affects --blocks options that come after
            // --creation-event.
            bool creationEvent = false;
            // Stays null unless --build runs. A later --build replaces the output of an earlier
            // one, while the statuses of every build are kept in shown.
            string buildOutput = null;
            // Lines collected while the arguments run and printed after the blocks, so
            // online-check results and build statuses come at the end of the output.
            var shown = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                // Taken anew for each argument, so it follows blocks created, deleted or reloaded
                // by earlier arguments. With no blocks it is the default value, and that value is
                // what --set, --link, --unlink and --delete receive.
                var first = type.FcnBlocks.FirstOrDefault();
                switch (args[i])
                {
                    case "--creation-event": creationEvent = true; break;
                    case "--blocks":
                        // --blocks n creates n blocks. A count of zero or below creates none, and
                        // a value that is not a number makes int.Parse throw.
                        for (int n = int.Parse(args[++i]); n > 0; n--) type.NewBlock(creationEvent);
                        break;
                    case "--set":
                        // The split happens only at the first '=', so a value may contain '=':
                        // Name=a=b sets Name to a=b. Without any '=', pair has one element and
                        // pair[1] throws.
                        string[] pair = args[++i].Split(new[] { '=' }, 2);
                        var check = type.Edit(first, pair[0], pair[1]);
                        if (check.HasValue) shown.Add("online check of " + pair[0] + ": " + check.Value);
                        break;
                    // Replaces type, so later arguments and the final printing work on the
                    // reopened type.
                    case "--reopen": type = type.Reopen(out error); break;
                    // The named model is opened for the root's application before the current
                    // first block is linked to it.
                    case "--link": root.Model.Open(args[++i], root.Application); root.Model.Link(first); break;
                    case "--model-change": root.Model.Change(args[++i]); break;
                    case "--unlink": root.Model.Unlink(first); break;
                    case "--delete": type.Delete(first); break;
                    case "--build":
                        IList<torneTec.HostCoreServer.ICoreMessageContainer> status;
                        buildOutput = root.Build(args[++i], type.FcnBlocks, out status);
                        shown.AddRange(status.Select(s => "build status: " + s));
                        break;
                    case "--migrate":
                        // Returns at once, so no later argument runs and the blocks are not
                        // printed.
                        return Migrate(type, args[++i], int.Parse(args[i + 2]));
                    default:
                        Console.WriteLine("Unknown argument " + args[i]);
                        return 2;
                }
            }

            // Runs after all arguments, so it shows the final state of every block.
            foreach (PluginFunctionBlock block in type.FcnBlocks) PrintBlock(block);
            if (buildOutput != null) Console.WriteLine(buildOutput);
            shown.ForEach(Console.WriteLine);
            PrintMessages();
            return 0;
        }

        /// <summary>
        /// Reads a serialized block from an XML file and hands the node to the type's Migrate with
        /// the given function library version. It then writes that node, as Migrate left it, to
        /// standard output, followed by the message log.
        /// </summary>
        private static int Migrate(FunctionBlockType type, string blockFile, int funcLibVersion)
        {
            var serializer = new XmlSerializer();
            ICoreSerializeNode node;
            using (var reader = File.OpenText(blockFile)) node = serializer.Read(reader);
            type.Migrate(funcLibVersion, node);
            serializer.Write(Console.Out, node);
            Console.WriteLine();
            PrintMessages();
            return 0;
        }

        /// <summary>
        /// The cast throws InvalidCastException if the loaded plug-in is not a CANMMTypePlugin.
        /// On-board configurations are listed by file name without extension, and piggyback
        /// configurations as they are given.
        /// </summary>
        private static void PrintType(FunctionBlockType type)
        {
            var plugin = (CANMMTypePlugin)type.Plugin;
            Console.WriteLine("Type plug-in: {0} {1} {2} - {3}", plugin.TypeId.system, plugin.TypeId.typeName, plugin.TypeId.pluginVersion, plugin.Description);
            Console.WriteLine("On-board transceiver configurations: " + string.Join(", ", plugin.OnBoardTransceiverConfigurationFilenames.Select(Path.GetFileNameWithoutExtension)));
            Console.WriteLine("Piggyback configurations: " + string.Join(", ", plugin.PiggybackConfigurationFilenames));
        }

        private static void PrintBlock(PluginFunctionBlock block)
        {
            Console.WriteLine();
            // The main block id and description are added only when MainBlockInformation is set.
            Console.WriteLine("Block " + block.Name + (block.MainBlockInformation == null ? "" : " (main block " + block.MainBlockId + ", " + block.MainBlockInformation.Description + ")"));
            Console.WriteLine("  supported channel types: " + string.Join(", ", block.SupportedChannelTypes));
            PrintNode(block.ConfigRootNode, "  ");
            foreach (PluginSignalPort port in block.SignalPorts)
            {
                var potential = port.Potential;
                Console.WriteLine("  signal port {0}: direction {1}, wiring label {2}", port.Name, port.Node.GetValue("Direction").Value, potential == null ? "-" : potential.WiringLabel);
                // Parameters are listed, one level deeper, only for ports whose node has a
                // ConfigParameters sub-node.
                var fiu = port.Node.GetNode(DataModelStrings.ConfigParameters);
                if (fiu != null) PrintNode(fiu, "    ");
            }
            foreach (IPluginFunction function in block.SubElements)
            {
                Console.WriteLine("  function " + function.Name);
                foreach (var port in function.FunctionPorts)
                {
                    // Ports that are not signals are printed as events. Only signals get
                    // direction, data type, own type and linked port ids.
                    var signal = port as IPluginFunctionSignal;
                    Console.WriteLine("    {0} {1}{2}", signal != null ? "signal" : "event", port.Name, signal == null ? "" : string.Format(" ({0}, {1}, own type {2}, links {3})", signal.Direction, signal.DataType, signal.OwnType, string.Join(",", signal.GetLinkedPortIDs(true))));
                }
            }
            var tree = block.HwRequirements.AbstractRequirementTree;
            // Either requirement part may be null and is then skipped.
            if (tree != null)
            {
                foreach (var atom in tree.DeepAtoms)
                    Console.WriteLine("  abstract requirement {0}: {1}", atom.Name, string.Join("; ", atom.RequiredProperties));
            }
            var concrete = block.HwRequirements.ConcreteRequirements;
            if (concrete != null)
            {
                foreach (var atom in concrete.InternalTree.DeepAtoms)
                {
                    var role = concrete.GetChannelRole(atom);
                    // Atoms without a channel role print '-'.
                    Console.WriteLine("  concrete requirement {0}: pin roles {1}", atom.Name, role == null ? "-" : string.Join(", ", role.PinRoles.Select(r => r.Key + "=" + r.Value)));
                }
            }
        }

        /// <summary>
        /// Walks the node recursively. A value prints on one line, with unit, range, read-only and
        /// disabled markers added only when they apply: a value X of 5 with unit A, no range and
        /// enabled prints "X = 5 A". Any other element is cast to a node and printed as a heading,
        /// with its children indented two more spaces.
        /// </summary>
        private static void PrintNode(IConsistentNode node, string indent)
        {
            foreach (var element in node)
            {
                var value = element as IConsistentValue;
                if (value != null)
                {
                    Console.WriteLine("{0}{1} = {2}{3}{4}{5}{6}", indent, value.Name, value.Value, string.IsNullOrEmpty(value.Unit) ? "" : " " + value.Unit,
                        value.Range == null ? "" : " [" + value.Range + "]", value.ReadOnly ? " read-only" : "", value.Enabled ? "" : " disabled");
                }
                else
                {
                    Console.WriteLine(indent + element.Name + ":");
                    PrintNode((IConsistentNode)element, indent + "  ");
                }
            }
        }

        /// <summary>
        /// Called at the end of a full run, of Migrate and of a failed load, but not when an
        /// unknown argument stops the run.
        /// </summary>
        private static void PrintMessages()
        {
            Console.WriteLine();
            Console.WriteLine("Messages:");
            foreach (var message in MessageLog.Messages) Console.WriteLine("  " + message);
        }
    }
}
