using System;
using System.IO;

using torneTec.HostCoreServer.HwResourceManagement;

namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin {
    /// <summary>
    /// Class with all strings used in this function plugin
    /// </summary>
    internal static class PluginStrings
    {

        /// <summary>
        /// Basic strings for all blocks
        /// </summary>
        internal struct Block
        {
            public const string PluginName = "SmartHilCANMMPlugin";
            public const string LayoutFileName = "embedded://torneTec.Hcs.IOFcnLib.Plugin.TypeA.CANMM:torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin.Properties.SmartHilCANMMPlugin.layout";
            /// <summary>
            /// Same text as the plug-in name in the MigrationProvider attributes and the
            /// MigrateHelper.Finish calls.
            /// </summary>
            public const string ResourceFileName = "TypeACANMMPlugin";
            /// <summary>
            /// Same text as TypeName and as the MessageId.TYPEID message.
            /// </summary>
            public const string TreeName = "SmartHil_CANMultiMessage";
            public const string RootName = "CANMMRoot";
            public const string ChannelRole = "CANMM";
            public const string AtomicRRName = "CANChannel";
            public const string OwnType = "CANMM";
            /// <summary>
            /// Same text as TreeName.
            /// </summary>
            public const string TypeName = "SmartHil_CANMultiMessage";
            /// <summary>
            /// Same text as the MessageId.DESCRIPTION message.
            /// </summary>
            public const string Description = "CAN MultiMessage Network";
            public const string TransceiverConfigurationSchema = (@"Bus\BusPiggybackConfigurationSchema1.xsd");
            public const string TransceiverConfigurationFilePattern = (@"*.xml");
            /// <summary>
            /// The percent-delimited part is an environment variable reference. Nothing here
            /// expands it.
            /// </summary>
            public const string PiggyBackDirectoryEV = (@"%dSPACE_PiggybackConfigurations%\Bus\CANMM");
            public const string NoPiggybackConfigurationFiles = (@"_%_NoPiggybackConfigFiles_%_");
            public const string NoConfigurationLoaded = (@"_%_NoProjectLoaded_%_");
            public const string PlugInDllName = "torneTec.Hcs.IOFcnLib.Plugin.TypeA.CANMM.dll";
            /// <summary>
            /// This path is relative and joined with the platform separator. The two folders below
            /// are absolute and are resolved from the plug-in DLL when Block's static fields
            /// initialize. For a DLL in X\bin they become X\Plugins\Bus\CANMM\... If the DLL path
            /// cannot be resolved, that initialization throws TypeInitializationException.
            /// </summary>
            public static readonly string UserFilesPiggybackSubDir = Path.Combine(@"PiggybackConfigurations", @"Bus", @"CANMM");
            // Folder where all piggyback-transceivers are located
            public static readonly string PiggyBackConfigurations =
                Path.Combine(new FileInfo(AssemblyLoader.GetFullPathForFilename(PlugInDllName)).Directory.Parent.FullName, "Plugins", "Bus", "CANMM", "PiggybackConfigurations");
            // Folder where all on-board-transceivers are located
            public static readonly string OnBoardTransceiverConfigurations =
                Path.Combine(new FileInfo(AssemblyLoader.GetFullPathForFilename(PlugInDllName)).Directory.Parent.FullName, "Plugins", "Bus", "CANMM", "TransceiverConfigurations");

        }

        /// <summary>
        /// RT-Code default strings
        /// </summary>
        internal struct RtCode
        {
            // Class specific structure names and suffixes
            // Static
            public static readonly string Blank = string.Empty;
            // Constant
            public const string External = "extern";
            public const string Space = " ";
            public const string LowLine = "_";
            public const string Define = "#define";
            /// <summary>
            /// Same text as ChannelRole and OwnType.
            /// </summary>
            public const string DefinePrefix = "CANMM";
            /// <summary>
            /// The short and the long prefix hold the same text.
            /// </summary>
            public const string CustomTransceiverPrefix = (@"pb_");
            public const string CustomTransceiverPrefixLong = (@"pb_");

            internal struct Pointer
            {
                /// <summary>
                /// Pointer names get this prefix and an empty postfix.
                /// </summary>
                public const string Prefix = "pCANMM";
                public static readonly string Postfix = string.Empty;
            }


        }

        /// <summary>
        /// These are the exact setting value texts. TerminationLow uses a decimal comma ("1,6
        /// kOhm"), so comparisons must use that spelling.
        /// </summary>
        internal struct SettingValues
        {

            // String parameter value of Property TerminationOn
            internal const string TerminationOn = ("On");

            // String parameter value of Property TerminationOff
            internal const string TerminationOff = ("Off");

            // String parameter value of Property TerminationLow
            internal const string TerminationLow = ("1,6 kOhm");

            // String parameter value of Property TerminationHigh
            internal const string TerminationHigh = ("10 kOhm");

            // Unit of CAN Baud Rate
            internal static string BaudRateUnit
            {
                get
                {
                    // Returns the same constant text on every call.
                    return ("kBaud");
                }
            }

        }

        /// <summary>
        /// Strings for all function blocks
        /// </summary>
        internal struct FunctionBlock
        {
            public const string DefaultFcnModule = "DsCFcnModule::create(ErrorList,pApp)";

            internal struct MatlabBridge
            {
                public const string Name = "MatlabBridge";
                /// <summary>
                /// Both function block kinds share sorting value 1.
                /// </summary>
                public const int SortingValue = 1;

            }
            internal struct ModelCANCfgPort
            {
                public const string Name = "ModelLink";
                public const int SortingValue = 1;
            }
        }

        /// <summary>
        /// string for all M-ports
        /// </summary>
        internal struct MPort
        {
            // General Section
            internal const string GenericDataBase = (@"GenericConfigData");

            // Setting Section for all Block		
            internal const string Settings = (@"GenericConfigData\Settings");
            /// <summary>
            /// These are verbatim strings, so the backslashes stay literal and separate the nested
            /// names. Each of these paths extends GenericConfigData\Settings by one name.
            /// </summary>
            internal const string ChannelName = (@"GenericConfigData\Settings\ControllerName");
            internal const string BaudRate = (@"GenericConfigData\Settings\Baudrate");
            internal const string TransceiverType = (@"GenericConfigData\Settings\TransceiverType");
            internal const string Termination = (@"GenericConfigData\Settings\Termination");
            internal const string FeedThroughMode = (@"GenericConfigData\Settings\FeedThroughMode");
            internal const string RTDB = (@"GenericConfigData\Settings\RTDB");

            // Source Code Section Part		
            internal const string SourceGen = (@"GenericConfigData\SourceGenerationInformation");
            /// <summary>
            /// These paths extend GenericConfigData\SourceGenerationInformation by one name each.
            /// </summary>
            internal const string RtCodePrefix = (@"GenericConfigData\SourceGenerationInformation\RtCodePrefix");
            internal const string RtCodeMidpart = (@"GenericConfigData\SourceGenerationInformation\RtCodeMidpart");
            internal const string RtCodePostfix = (@"GenericConfigData\SourceGenerationInformation\RtCodePostfix");
            internal const string RtCodeDataType = (@"GenericConfigData\SourceGenerationInformation\RtCodeDataType");

            // Bus Navigator 
            internal const string CancfgName = (@"GenericConfigData\Settings\BusNavigator");

        }

        /// <summary>
        /// Strings for all fcn basic types used in RTLib
        /// </summary>
        internal struct RtCanType
        {
            public const string DsFuncCan = "DsCIoFuncCan";

        }

        /// <summary>
        /// Strings for header files that are included in the application
        /// </summary>
        internal struct RtHeader
        {
            public const string DsAppHeaderFile = "DsApplicationInterface.h";
            public const string DsFuncCanHeader = "DsIoFuncCan.h";
            public const string DsCanBoardHeader = "DsCanBoard.h";
            public const string DsCanDefHeader = "DsCanDef.h";
            public const string DsCanChHeader = "DsCanCh.h";
            public const string DsCanMsgHeader = "DsCanMsg.h";
            public const string DsCanBusStatHeader = "DsCanBusStat.h";
            public const string DsCanEfgHeader = "DsCanEfg.h";

        }

        /// <summary>
        /// Strings for all used RTLib
        /// </summary>
        internal struct RtLib
        {
            public const string CanDriver = "dscandrv";
            public const string J1939Driver = "dsj1939drv";
        }

        /// <summary>
        /// Strings for used types in C
        /// </summary>
        internal struct RtType
        {
            // Basic data types
            public const string Bool = "Bool";
            public const string Int8 = "Int8";
            public const string UInt8 = "UInt8";
            public const string Int16 = "Int16";
            public const string UInt16 = "UInt16";
            public const string Int32 = "Int32";
            public const string UInt32 = "UInt32";
            public const string Int64 = "Int64";
            public const string UInt64 = "UInt64";
            public const string Float32 = "Float32";
            public const string Float64 = "Float64";

            // Pointer of the basic data types 
            public const string BoolPtr = "BoolPtr";
            /// <summary>
            /// Each pointer type name is its basic type name followed by "Ptr".
            /// </summary>
            public const string Int8Ptr = "Int8Ptr";
            public const string UInt8Ptr = "UInt8Ptr";
            public const string Int16Ptr = "Int16Ptr";
            public const string UInt16Ptr = "UInt16Ptr";
            public const string Int32Ptr = "Int32Ptr";
            public const string UInt32Ptr = "UInt32Ptr";
            public const string Int64Ptr = "Int64Ptr";
            public const string UInt64Ptr = "UInt64Ptr";
            public const string Float32Ptr = "Float32Ptr";
            public const string Float64Ptr = "Float64Ptr";

            // special Types
            public const string GlobalChanAdressType = "DsTIocnetChannelAddress";

        }

        /// <summary>
        /// Transceiver types
        /// </summary>
        internal enum TransceiverTypes
        {
            /// <summary>
            /// On-Board transceiver Iso 11898-2
            /// </summary>
            ISO11898_2 = 1,
            /// <summary>
            /// On-Board transceiver Iso 11898-3 
            /// </summary>
            ISO11898_3 = 2,
            /// <summary>
            /// Piggyback-Transceivers
            /// </summary>
            PIGGYBACK = 3
        }


        /// <summary>
        /// Strings for version information of this plugin
        /// </summary>
        internal struct Versions
        {
            /// <summary>
            /// CANMM with Bus Signal Dropping Versions information strings
            /// </summary>
            internal struct DropBusSignal012
            {
                /// <summary>
                /// Internal version as string
                /// </summary>
                public const string InternalVersionString = ("1.1.0.2");

                /// <summary>
                /// Internal version as number
                /// </summary>
                public const int InternalVersionNumber = 12;

                /// <summary>
                /// External version
                /// </summary>
                public const string ExternalPluginVersion = ("1.1");
            }
            /// <summary>
            /// CANMM with Truck and Trailer communication
            /// </summary>
            internal struct TruckAndTrailer015
            {
                /// <summary>
                /// Internal version as string
                /// </summary>
                public const string InternalVersionString = ("1.1.1");

                /// <summary>
                /// Internal version as number
                /// </summary>
                public const int InternalVersionNumber = 15;

                /// <summary>
                /// External version
                /// </summary>
                public const string ExternalPluginVersion = ("1.1.1");
            }
            /// <summary>
            /// CANMM with proper controller channel naming in OpenSourceGeneration
            /// </summary>
            internal struct London010
            {
                /// <summary>
                /// Internal version as string
                /// </summary>
                public const string InternalVersionString = ("1.1.0.1");

                /// <summary>
                /// Internal version as number
                /// </summary>
                public const int InternalVersionNumber = 10;

                /// <summary>
                /// External version
                /// </summary>
                public const string ExternalPluginVersion = ("1.1");
            }
            /// <summary>
            /// Initial CANMM Plugin
            /// </summary>
            internal struct Initial001
            {
                /// <summary>
                /// Internal version as string
                /// </summary>
                public const string InternalVersionString = ("1.0");

                /// <summary>
                /// Internal version as number
                /// </summary>
                public const int InternalVersionNumber = 1;

                /// <summary>
                /// External version
                /// </summary>
                public const string ExternalPluginVersion = ("1.0");
            }
        }
    }
}
