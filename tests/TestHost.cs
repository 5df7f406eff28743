/*
 * Provides each test with a function library root that has the plug-in type loaded. The
 * constructor clears the message log, writes any requested piggyback descriptions, creates the
 * root and loads the type. The piggyback folder reaches the plug-in through a process environment
 * variable read during Load. The message log is also process-wide, which is why test
 * parallelization is disabled for the whole assembly. Dispose clears the variable and deletes
 * every temporary folder this host created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torneTec.Common.MessageHandler;
using torneTec.HostCoreServer;
using torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CANMM.Tests
{
    /// <summary>The stand-in host with the plug-in loaded, and the piggyback folders a test lays out.</summary>
    internal sealed class TestHost : IDisposable
    {
        /// <summary>
        /// Every temporary folder made by PiggybackFolder or Folder is recorded here, so that
        /// Dispose can delete it.
        /// </summary>
        private readonly List<string> folders = new List<string>();

        public TestHost(params string[] piggybacks)
        {
            MessageLog.Clear();
            // Each given name gets the content of PiggyA.xml. With no names, no folder is made and
            // the variable is cleared.
            string folder = piggybacks.Length == 0 ? null : PiggybackFolder(piggybacks.Select(p => new KeyValuePair<string, string>(p, File.ReadAllText(DataFile("PiggyA.xml")))).ToArray());
            Root = new FunctionLibraryRoot(new Application("App"));
            Load(folder);
        }

        /// <summary>Loads the type plug-in as the host does, with the given piggyback folder.</summary>
        public void Load(string piggybackFolder)
        {
            // The variable must be set before FunctionBlockType.Load runs. A null value removes
            // it.
            Environment.SetEnvironmentVariable("dSPACE_PiggybackConfigurations", piggybackFolder);
            Exception error;
            Type = FunctionBlockType.Load(typeof(CANMMTypePlugin), Root, out error);
            // A load error fails the calling test right here.
            Assert.Null(error);
        }

        public FunctionLibraryRoot Root { get; private set; }
        /// <summary>
        /// Each Load replaces Type, so Plugin always refers to the most recent load.
        /// </summary>
        public FunctionBlockType Type { get; set; }
        public CANMMTypePlugin Plugin { get { return (CANMMTypePlugin)Type.Plugin; } }
        /// <summary>
        /// A snapshot of the type names of the logged messages, taken when the property is read.
        /// </summary>
        public IList<string> Messages { get { return MessageLog.Messages.Select(m => m.GetType().Name).ToList(); } }

        public static string DataFile(string name) { return Path.Combine(AppContext.BaseDirectory, "Data", name); }

        /// <summary>A folder whose Bus/CANMM holds the given piggyback descriptions (file name, content).</summary>
        public string PiggybackFolder(params KeyValuePair<string, string>[] files)
        {
            // The GUID in "N" format makes each folder name unique under the temp path.
            string folder = Path.Combine(Path.GetTempPath(), "canmm-" + Guid.NewGuid().ToString("N"));
            folders.Add(folder);
            Directory.CreateDirectory(Path.Combine(folder, "Bus", "CANMM"));
            // The descriptions go into the Bus\CANMM subfolder, where the plug-in looks for them.
            foreach (var file in files) File.WriteAllText(Path.Combine(folder, "Bus", "CANMM", file.Key), file.Value);
            return folder;
        }

        public string Folder() { var f = Path.Combine(Path.GetTempPath(), "canmm-" + Guid.NewGuid().ToString("N")); folders.Add(f); Directory.CreateDirectory(f); return f; }

        public PluginFunctionBlock NewBlock(bool creationEvent = false) { return (PluginFunctionBlock)Type.NewBlock(creationEvent); }

        /// <summary>
        /// The name is relative to the plug-in section and may itself contain backslashes, as in
        /// "BlockVariations\\Variation2\\Filename".
        /// </summary>
        public static object Parameter(IPluginFunctionBlock block, string name) { return block.GetConfigParameterValue(DataModelStrings.PluginSection + "\\" + name); }

        public static IConsistentValue Value(IPluginFunctionBlock block, string name) { return block.GetConfigParameter(DataModelStrings.PluginSection + "\\" + name); }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("dSPACE_PiggybackConfigurations", null);
            // Folders are deleted recursively, and only if they still exist.
            foreach (var folder in folders) if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }
    }
}
