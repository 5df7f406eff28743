// Stand-in for the HostCoreServer API: the signal chain generator, its code modules and the make input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using torneTec.HostCoreServer.ApplicationFrame;

namespace torneTec.HostCoreServer.SignalChainGenerator
{
    /// <summary>
    /// Keeps one signal chain generator per application, created on first request under a lock.
    /// Registering as a build or make participant replaces any earlier participant that is the same
    /// object or has the same BuildParticipantName. Build clears the previous output and then calls
    /// the enabled build participants phase by phase in registration order, with the advanced
    /// phases run only on advanced participants. It then renders, runs the given action, and ends
    /// with FinishIOCodeGen and CleanUp(false). Rendering evaluates each transfer function with
    /// variables named from its access point id and puts globals, resource entries and that code
    /// into SimEngine. Finally it writes every module, with each section's code stably ordered by
    /// level.
    /// </summary>
    public delegate string TransferFunction(string OutParam, string[] InParam);

    public enum ECodeSectionIndexes { Appl, UserGlobalDCPVariables, OutputOfDCPCode, RTOSALTaskAPDeclaration }

    public enum ECodeTopLevelClaims { Legacy, UserUserAndSimEngine, ChildDeclaration, ChildCode }

    public enum ECodeIncludeTypes { InQuotes, InAngleBrackets }

    public enum ECodeIncludeScopes { Declaration, Definition }

    public enum SCGPortDirection { In, Out }

    public interface IParticipant
    {
        string BuildParticipantName { get; }
    }

    public interface IMakeParticipant : IParticipant
    {
        void ProvideMakePhaseData();
    }

    public interface IBuildParticipant : IMakeParticipant
    {
        bool Enabled { get; }
        string GetClaimId(string level);
        void InitializeLocal();
        void InitializeGlobal();
        void InitializeFinish();
        void CreateCodeGenModel();
        void FinishIOCodeGen();
        void CleanUp(bool abortionFlag);
    }

    public interface IBuildParticipantAdvanced : IBuildParticipant
    {
        void AddCodeModules();
        void AddCodeClaims();
        void AddIOCode();
    }

    /// <summary>A code section (or a code function): code inserted by level, in order.</summary>
    public interface ICodeSection
    {
        void InsertCodeByLevel(string code, ECodeTopLevelClaims claim, int level);
    }

    public interface ICodeFunction : ICodeSection { }

    public class CodeSection : ICodeFunction
    {
        private readonly List<KeyValuePair<int, string>> code = new List<KeyValuePair<int, string>>();

        public void InsertCodeByLevel(string text, ECodeTopLevelClaims claim, int level) { code.Add(new KeyValuePair<int, string>(level, text)); }

        public string Code { get { return string.Concat(code.OrderBy(c => c.Key).Select(c => c.Value)); } }
    }

    public class CodeSections
    {
        private readonly Dictionary<string, CodeSection> sections = new Dictionary<string, CodeSection>();

        public ICodeSection ItemByIndex(ECodeSectionIndexes index) { return ByName(index.ToString()); }

        public CodeSection ByName(string name)
        {
            CodeSection section;
            if (!sections.TryGetValue(name, out section)) sections[name] = section = new CodeSection();
            return section;
        }

        public IEnumerable<KeyValuePair<string, CodeSection>> All { get { return sections; } }
    }

    public interface ICodeModule
    {
        string Name { get; }
        CodeSections CodeSections { get; }
        void InsertInclude(string file, ECodeIncludeTypes type, ECodeIncludeScopes scope);
    }

    public class CodeModule : ICodeModule
    {
        private readonly List<string> includes = new List<string>();

        public CodeModule(string name) { Name = name; CodeSections = new CodeSections(); }

        public string Name { get; private set; }
        public CodeSections CodeSections { get; private set; }
        public IList<string> Includes { get { return includes; } }

        public void InsertInclude(string file, ECodeIncludeTypes type, ECodeIncludeScopes scope)
        {
            string include = "#include " + (type == ECodeIncludeTypes.InQuotes ? "\"" + file + "\"" : "<" + file + ">");
            if (!includes.Contains(include)) includes.Add(include);
        }

        /// <summary>The module as written: its includes, then each non-empty section.</summary>
        public string Render()
        {
            var sb = new StringBuilder();
            sb.AppendLine("// ---- code module " + Name);
            foreach (var include in includes) sb.AppendLine(include);
            foreach (var section in CodeSections.All.Where(s => s.Value.Code.Length > 0))
            {
                sb.AppendLine("// section " + section.Key);
                sb.AppendLine(section.Value.Code.TrimEnd('\n'));
            }
            return sb.ToString();
        }
    }

    public class CodeModules
    {
        private readonly List<CodeModule> modules = new List<CodeModule>();

        public ICodeModule Find(string name) { return Get(name); }

        public CodeModule Get(string name)
        {
            var module = modules.FirstOrDefault(m => m.Name == name);
            if (module == null) modules.Add(module = new CodeModule(name));
            return module;
        }

        public IList<CodeModule> All { get { return modules; } }
    }

    public class CCodeGenerator
    {
        public CCodeGenerator() { CodeModules = new CodeModules(); }
        public CodeModules CodeModules { get; private set; }
    }

    public static class CodeBuilder
    {
        public static string GenerateFcnCall(string result, string name, string[] args)
        {
            return (string.IsNullOrEmpty(result) ? "" : result + " = ") + name + "(" + string.Join(", ", args) + ");\n";
        }

        public static string GenerateAssignment(string target, string value) { return target + " = " + value + ";\n"; }

        public static string GenerateSinglelineComment(string text) { return "/* " + text + " */\n"; }
    }

    public class TaskDescription
    {
        public TaskDescription(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public interface ITaskManagement
    {
        IList<TaskDescription> TaskDescriptions { get; }
    }

    public interface IRTOSManagerInternal
    {
        int GetBaseRateTaskID();
        ICodeFunction GetAccesspoint(int taskId, string accessPoint);
    }

    /// <summary>The application's tasks: one base-rate task, whose access points live in the RTOSAL_TASKAP module.</summary>
    public class TaskManager : ITaskManagement, IRTOSManagerInternal
    {
        private readonly CodeModules modules;

        public TaskManager(CodeModules modules) { this.modules = modules; TaskDescriptions = new List<TaskDescription> { new TaskDescription("Periodic Task 1") }; }

        public IList<TaskDescription> TaskDescriptions { get; private set; }

        public int GetBaseRateTaskID() { return 0; }

        public ICodeFunction GetAccesspoint(int taskId, string accessPoint)
        {
            return modules.Get("RTOSAL_TASKAP").CodeSections.ByName(accessPoint + " (" + TaskDescriptions[taskId].Name + ")");
        }
    }

    public class EventDescriptionData
    {
        public EventDescriptionData(string taskName, string eventIdentifier, string variable)
        {
            TaskName = taskName; EventIdentifier = eventIdentifier; Variable = variable;
        }

        public string TaskName { get; private set; }
        public string EventIdentifier { get; private set; }
        public string Variable { get; private set; }
    }

    public interface IMakeInput
    {
        void AddObjectModuleLibraryFileName(string name);
        void AddObjectModuleLibraryFilePath(string path);
    }

    public class MakeInput : IMakeInput
    {
        public MakeInput() { Files = new List<string>(); Libraries = new List<string>(); }
        public IList<string> Files { get; private set; }
        public IList<string> Libraries { get; private set; }
        public void AddObjectModuleLibraryFileName(string name) { if (!Libraries.Contains(name)) Libraries.Add(name); }
        public void AddObjectModuleLibraryFilePath(string path) { if (!Libraries.Contains(path)) Libraries.Add(path); }
    }

    public interface IBuildBypass
    {
        ICodeModule IOCodeModule { get; }
        ICodeModule SimEngineModule { get; }
    }

    public interface IMakeBypass
    {
        IMakeInput MakeInput { get; }
    }

    public interface ISignalChainGenerator : IBuildBypass, IMakeBypass
    {
        ICodeModule ModelModule { get; }
        CCodeGenerator CCodeGenerator { get; }
        object TaskManagement { get; }
        object RTOSManager { get; }
        void UnregisterBuildParticipant(IParticipant participant);
        void UnregisterMakeParticipant(IParticipant participant);
        string AddGlobalVariable(string name, string typeName, int count, bool isVolatile);
        string AddTransferFunction(string accessPointId, string name, TransferFunction function);
        void AddVariableDescription(string name, bool isGlobal, string functionId, string portId, SCGPortDirection direction, string dataType, int width, double scale, double offset, double min, double max, string[] cInOut);
        object AddResourceEntry(string initializer);
        void AddEventDescription(EventDescriptionData data);
        void ProvideMakePhaseData(string sourcePath, string includePath, string fileName);
    }

    /// <summary>One application's signal chain generator: keeps one participant per BuildParticipantName and runs the build.</summary>
    public class SignalChainGenerator : ISignalChainGenerator
    {
        private readonly List<IParticipant> participants = new List<IParticipant>();
        private readonly List<KeyValuePair<string, TransferFunction>> transferFunctions = new List<KeyValuePair<string, TransferFunction>>();
        private readonly TaskManager tasks;

        public SignalChainGenerator()
        {
            CCodeGenerator = new CCodeGenerator();
            tasks = new TaskManager(CCodeGenerator.CodeModules);
            ResetBuild();
        }

        public ICodeModule IOCodeModule { get { return CCodeGenerator.CodeModules.Find("IOCode"); } }
        public ICodeModule SimEngineModule { get { return CCodeGenerator.CodeModules.Find("SimEngine"); } }
        public ICodeModule ModelModule { get { return CCodeGenerator.CodeModules.Find("Model"); } }
        public CCodeGenerator CCodeGenerator { get; private set; }
        public object TaskManagement { get { return tasks; } }
        public object RTOSManager { get { return tasks; } }
        public IMakeInput MakeInput { get { return Make; } }
        public MakeInput Make { get; private set; }
        public IList<string> GlobalVariables { get; private set; }
        public IList<string> ResourceMap { get; private set; }
        public IList<string> VariableDescriptions { get; private set; }
        public IList<EventDescriptionData> EventDescriptions { get; private set; }
        public IList<IParticipant> Participants { get { return participants.ToList(); } }

        public void Register(IParticipant participant)
        {
            participants.RemoveAll(p => p == participant || p.BuildParticipantName == participant.BuildParticipantName);
            participants.Add(participant);
        }

        public void UnregisterBuildParticipant(IParticipant participant) { participants.Remove(participant); }
        public void UnregisterMakeParticipant(IParticipant participant) { participants.Remove(participant); }

        public string AddGlobalVariable(string name, string typeName, int count, bool isVolatile)
        {
            string variable = "g_" + name.Replace(' ', '_');
            GlobalVariables.Add(typeName + " " + variable + (count > 1 ? "[" + count + "]" : "") + ";");
            return variable;
        }

        public string AddTransferFunction(string accessPointId, string name, TransferFunction function)
        {
            transferFunctions.Add(new KeyValuePair<string, TransferFunction>(accessPointId, function));
            return "tf" + transferFunctions.Count;
        }

        public void AddVariableDescription(string name, bool isGlobal, string functionId, string portId, SCGPortDirection direction, string dataType, int width, double scale, double offset, double min, double max, string[] cInOut)
        {
            VariableDescriptions.Add(string.Format("{0} {1} {2} {3}[{4}] via {5}", functionId, portId, direction, dataType, width, string.Join(",", cInOut)));
        }

        public object AddResourceEntry(string initializer)
        {
            ResourceMap.Add(initializer);
            return ResourceMap.Count - 1;
        }

        public void AddEventDescription(EventDescriptionData data) { EventDescriptions.Add(data); }

        public void ProvideMakePhaseData(string sourcePath, string includePath, string fileName)
        {
            Make.Files.Add(System.IO.Path.Combine(sourcePath, fileName));
        }

        private void ResetBuild()
        {
            Make = new MakeInput();
            GlobalVariables = new List<string>();
            ResourceMap = new List<string>();
            VariableDescriptions = new List<string>();
            EventDescriptions = new List<EventDescriptionData>();
            transferFunctions.Clear();
            CCodeGenerator.CodeModules.All.Clear();
        }

        /// <summary>Runs the build phases over the participants, then renders; returns the rendered code modules.</summary>
        /// <param name="whileRunning">What the host does while the build runs (it collects the blocks' status).</param>
        public string Build(Action whileRunning)
        {
            ResetBuild();
            var all = participants.OfType<IBuildParticipant>().Where(p => p.Enabled).ToList();
            all.ForEach(p => p.InitializeLocal());
            all.ForEach(p => p.InitializeGlobal());
            all.ForEach(p => p.InitializeFinish());
            all.ForEach(p => p.CreateCodeGenModel());
            var advanced = all.OfType<IBuildParticipantAdvanced>().ToList();
            advanced.ForEach(p => p.AddCodeModules());
            advanced.ForEach(p => p.AddCodeClaims());
            advanced.ForEach(p => p.AddIOCode());
            all.ForEach(p => p.ProvideMakePhaseData());
            string rendered = Render();
            whileRunning();
            all.ForEach(p => p.FinishIOCodeGen());
            all.ForEach(p => p.CleanUp(false));
            return rendered;
        }

        private string Render()
        {
            var sim = CCodeGenerator.CodeModules.Get("SimEngine");
            var placed = transferFunctions.Select(tf =>
            {
                string variable = System.Text.RegularExpressions.Regex.Replace(tf.Key, "[^A-Za-z0-9_]", "_");
                return new KeyValuePair<string, string>(tf.Key, tf.Value(variable + "_out", new[] { variable + "_in" }));
            }).ToList();
            foreach (var variable in GlobalVariables) sim.CodeSections.ByName("GlobalVariables").InsertCodeByLevel(variable + "\n", ECodeTopLevelClaims.Legacy, 0);
            foreach (var entry in ResourceMap.Select((r, i) => "g_ResourceMap[" + i + "] = " + r + ";\n")) sim.CodeSections.ByName("ResourceMap").InsertCodeByLevel(entry, ECodeTopLevelClaims.Legacy, 0);
            foreach (var code in placed) sim.CodeSections.ByName(code.Key).InsertCodeByLevel(code.Value, ECodeTopLevelClaims.Legacy, 0);
            var sb = new StringBuilder();
            foreach (var module in CCodeGenerator.CodeModules.All) sb.Append(module.Render());
            foreach (var description in VariableDescriptions) sb.AppendLine("// variable " + description);
            foreach (var data in EventDescriptions) sb.AppendLine("// event " + data.EventIdentifier + " in " + data.TaskName + " -> " + data.Variable);
            sb.AppendLine("// ---- make input");
            foreach (var file in Make.Files) sb.AppendLine("file " + file);
            foreach (var lib in Make.Libraries) sb.AppendLine("library " + lib);
            return sb.ToString();
        }
    }

    public static class SignalChainGeneratorAccess
    {
        private static readonly Dictionary<ApplicationID, SignalChainGenerator> generators = new Dictionary<ApplicationID, SignalChainGenerator>();

        public static SignalChainGenerator Get(ApplicationID application)
        {
            lock (generators)
            {
                SignalChainGenerator generator;
                if (!generators.TryGetValue(application, out generator)) generators[application] = generator = new SignalChainGenerator();
                return generator;
            }
        }

        public static ISignalChainGenerator RegisterBuildParticipant(ApplicationID application, IParticipant participant)
        {
            var generator = Get(application);
            generator.Register(participant);
            return generator;
        }

        public static ISignalChainGenerator RegisterMakeParticipant(ApplicationID application, IParticipant participant)
        {
            return RegisterBuildParticipant(application, participant);
        }
    }
}
