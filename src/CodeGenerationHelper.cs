using System;
using System.Collections.Generic;


namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin {
    /// <summary>
    /// Process-wide registry of C type definitions that all transceiver blocks share. Each entry is
    /// keyed by the struct type identifier and carries a reference count, so one block's removal
    /// keeps the snippet while other blocks still use the type.
    /// </summary>
    public sealed class CodeGenerationHelper {

        // private
        private static readonly Object CriticalSection = new Object();
        /// <summary>
        /// volatile so that the double-checked lock in Instance never hands out a reference to a
        /// half-built object.
        /// </summary>
        private static volatile CodeGenerationHelper m_Instance = null;
        /// <summary>
        /// Both dictionaries use the same key. A key has code in m_RegisteredTypes only while its
        /// count here is at least 1, as long as Add and Remove are the only writers.
        /// </summary>
        private static Dictionary<string, int> m_RegisterCount = new Dictionary<string, int>();
        private static Dictionary<string, string> m_RegisteredTypes = new Dictionary<string, string>();

        public static CodeGenerationHelper Instance {
            get {
                if (m_Instance == null) {
                    lock (CriticalSection) {
                        if (m_Instance == null) {
                            m_Instance = new CodeGenerationHelper();
                        }
                    }
                }
                return m_Instance;
            }
        }

        /// <summary>
        /// Registers a type by a specific block
        /// </summary>
        /// <param name="structType">Definition of the structure. Name = Identifier</param>
        /// <param name="code">The C-Code</param>
        public static void AddTypeAndCode(string structType, string code) {
            lock (CriticalSection) {
                // Every call counts, including ones for a type that is already known. Three blocks
                // of one type give a count of 3 and keep one snippet.
                if (m_RegisterCount.ContainsKey(structType)) {
                    m_RegisterCount[structType] = m_RegisterCount[structType] + 1;
                }
                else {
                    m_RegisterCount.Add(structType, 1);
                }

                // The code from the first registration stays. Later calls with the same key only
                // raise the count and drop their own code.
                if (!m_RegisteredTypes.ContainsKey(structType)) {
                    m_RegisteredTypes.Add(structType, code);
                }
            }
        }

        /// <summary>
        /// Removes a structure a decrements the counter
        /// </summary>
        /// <param name="structType">Definition of the structure. Name = Identifier</param>
        public static void Remove(string structType) {
            // A null key would make the dictionary lookups throw, so null is ignored here.
            if (structType == null) {
                return;
            }
            lock (CriticalSection) {
                if (m_RegisterCount.ContainsKey(structType)) {
                    m_RegisterCount[structType] = m_RegisterCount[structType] - 1;
                    // When the count drops below 1, both entries go away together. A later
                    // AddTypeAndCode then registers fresh code for that key.
                    if (m_RegisterCount[structType] < 1) {
                        m_RegisterCount.Remove(structType);
                        m_RegisteredTypes.Remove(structType);
                    }
                }
            }
        }

        /// <summary>
        /// All distinct data types, taken from all Plugin instances
        /// </summary>
        public static Dictionary<string, string> CodeSnippets {
            get {
                return m_RegisteredTypes;
            }
        }

        /// <summary>
        /// Clears all content in the collections. Should be executed when starting a complete open model run.
        /// </summary>
        public static void Clear() {
            m_RegisteredTypes.Clear();
            m_RegisterCount.Clear();
        }
    }
}
