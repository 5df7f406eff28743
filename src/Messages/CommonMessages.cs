/*
 * Defines the plugin's messages as BaseMessage subclasses. Each constructor passes a severity to
 * the base constructor and sets the same module identity: name "CAN", main module 212, sub-module
 * 101. It then sets a message code that no other class here uses and a dialog format, and finally
 * adds its arguments as parameters in the order given. MessageSender passes the same 212 and 101
 * to its wrapper, and a message built here can be handed to MessageSender.Submit or CreateContext.
 */
using System.Collections.Generic;

using torneTec.Common.MessageHandler;


namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin.Messages {

    /// <summary>
    /// General Messages
    /// </summary>
    public class TestMessage : BaseMessage {
        /// <summary>
        /// Information severity with code 1; its one argument becomes the only parameter.
        /// </summary>
        public TestMessage(string param1)
            : base(Severity.Information) {
            this.ModuleName = "CAN";
            this.MainModuleNumber = 212;
            this.SubModuleNumber = 101;
            this.MessageCode = 1;
            this.DialogFormat = DialogFormat.RtfMessage;
            this.AddParameter(param1);
        }
    }

    /// <summary>
    /// Message that describes problems during generation of the function block
    /// </summary>
    public class FUNCTIONBLOCK_CREATION_FAILED : BaseMessage {
        /// <summary>
        /// Codes 2 and 28 are the only messages here that use NoDialog. This one adds no
        /// parameters, so it carries no block-specific detail.
        /// </summary>
        public FUNCTIONBLOCK_CREATION_FAILED()
            : base(Severity.Error) {
            this.ModuleName = "CAN";
            this.MainModuleNumber = 212;
            this.SubModuleNumber = 101;
            this.MessageCode = 2;
            this.DialogFormat = DialogFormat.NoDialog;
        }
    }

    /// <summary>
    /// Reasons for failures to define the code module
    /// </summary>
    public class CODE_GENERATION_INITIALIZATION_FAILED : BaseMessage {
        /// <summary>
        /// Error with code 3; like code 2 it takes no arguments and adds no parameters.
        /// </summary>
        public CODE_GENERATION_INITIALIZATION_FAILED()
            : base(Severity.Error) {
            this.ModuleName = "CAN";
            this.MainModuleNumber = 212;
            this.SubModuleNumber = 101;
            this.MessageCode = 3;
            this.DialogFormat = DialogFormat.RtfMessage;
        }
    }

    /// <summary>
    /// Characterizes invalids Feedthrough settings
    /// </summary>
    public class INVALID_FEED_THROUGH_SETTING : BaseMessage {
        /// <summary>
        /// Warning with code 4 and no parameters. Code 26 below is a separate parameterless
        /// warning, so the two codes must stay distinct.
        /// </summary>
        public INVALID_FEED_THROUGH_SETTING()
            : base(Severity.Warning) {
            this.ModuleName = "CAN";
            this.MainModuleNumber = 212;
            this.SubModuleNumber = 101;
            this.MessageCode = 4;
            this.DialogFormat = DialogFormat.RtfMessage;
        }
    }
    /// <summary>
    /// Indicates that a deprecated transceiver configuration has been replaced with an updated one.
    /// </summary>
    public class PLUGIN_CONFIGURATION_UPDATED : BaseMessage {
        /// <summary>
        /// This is the only message here using MessageAndDetails. The function block name is added
        /// before the configuration, and that order is the order in which the parameters are
        /// stored.
        /// </summary>
        public PLUGIN_CONFIGURATION_UPDATED(string functionBlock, string configuration)
            : base(Severity.Information) {
            this.ModuleName = "CAN";
            this.MainModuleNumber = 212;
            this.SubModuleNumber = 101;
            this.MessageCode = 5;
            this.DialogFormat = DialogFormat.MessageAndDetails;
            this.AddParameter(functionBlock);
            this.AddParameter(configuration);
        }
    }

    /// <summary>
    /// Warning with code 6 and two parameters, the rejected transceiver first and the default
    /// transceiver second.
    /// </summary>
    public class INVALID_TRANSCEIVER_TYPE : BaseMessage {

        /// <summary>
        /// Initializes
        /// </summary>
        public INVALID_TRANSCEIVER_TYPE(string wrongTransceiver, string defaultTransceiver)
            : base(Severity.Warning) {
            this.ModuleName = "CAN";
            this.MainModuleNumber = 212;
            this.SubModuleNumber = 101;
            this.MessageCode = 6;
            this.DialogFormat = DialogFormat.RtfMessage;
            this.AddParameter(wrongTransceiver);
            this.AddParameter(defaultTransceiver);
        }
    }

    /// <summary>
    /// Message when the function block initialization fails
    /// </summary>
    public class FUNCTIONBLOCK_INITIALIZATION_FAILED : BaseMessage {

        /// <summary>
        /// Initializes
        /// </summary>
        /// <param name="name">Name of the function block</param>
        /// <param name="exceptionMessage">Exception message</param>
        public FUNCTIONBLOCK_INITIALIZATION_FAILED(string name, string exceptionMessage)
            : base(Severity.Warning) {
            // Warning with code 8; the parameters are the block name and then the exception
            // message text.
            this.ModuleName = "CAN";
            this.MainModuleNumber = 212;
            this.SubModuleNumber = 101;
            this.MessageCode = 8;
            this.DialogFormat = DialogFormat.RtfMessage;
            this.AddParameter(name);
            this.AddParameter(exceptionMessage);
        }
    }

    /// <summary>
    /// Message when the configuration could not be updated
    /// </summary>
    public class UPDATE_CONFIGURATION_FAILED : BaseMessage {
        /// <summary>
        /// Initializes
        /// </summary>
        /// <param name="reason">Problem description</param>
        public UPDATE_CONFIGURATION_FAILED(string reason)
            : base(Severity.Error) {
            // Error with code 9, carrying the reason as its single parameter.
            this.ModuleName = "CAN";
            this.MainModuleNumber = 212;
            this.SubModuleNumber = 101;
            this.MessageCode = 9;
            this.DialogFormat = DialogFormat.RtfMessage;
            this.AddParameter(reason);
        }
    }

    /// <summary>
    /// Warning with code 10; the block argument is its only parameter.
    /// </summary>
    public class INVALID_CONFIGURATION : BaseMessage {

        /// <summary>
        /// Initializes
        /// </summary>
        public INVALID_CONFIGURATION(string block)
            : base(Severity.Warning) {
            this.ModuleName = "CAN";
            this.MainModuleNumber = 212;
            this.SubModuleNumber = 101;
            this.MessageCode = 10;
            this.DialogFormat = DialogFormat.RtfMessage;
            this.AddParameter(block);
        }
    }

    public class DESCRIPTION_DIRECTORY_NOT_FOUND : BaseMessage {

        /// <summary>
        /// Error with code 12; the path string is stored as the single parameter exactly as passed.
        /// </summary>
        public DESCRIPTION_DIRECTORY_NOT_FOUND(string path)
            : base(Severity.Error) {
            this.ModuleName = "CAN";
            this.MainModuleNumber = 212;
            this.SubModuleNumber = 101;
            this.MessageCode = 12;
            this.DialogFormat = DialogFormat.RtfMessage;
            this.AddParameter(path);
        }
    }

    /// <summary>
    /// Message when the transceiver loading mechanism fails
    /// </summary>
    public class TRANSCEIVER_LOADING_MECHANISM_FAILED : BaseMessage {
        /// <summary>
        /// The inner exception arrives as a string, not as an exception object, and becomes the
        /// only parameter of error code 13.
        /// </summary>
        public TRANSCEIVER_LOADING_MECHANISM_FAILED(string innerException)
            : base(Severity.Error) {
            this.ModuleName = "CAN";
            this.MainModuleNumber = 212;
            this.SubModuleNumber = 101;
            this.MessageCode = 13;
            this.DialogFormat = DialogFormat.RtfMessage;
            this.AddParameter(innerException);
        }
    }

    public class TRANSCEIVER_DESCRIPTION_NOT_VALID : BaseMessage {
        /// <summary>
        /// Error with code 14; the name of the description file is the single parameter.
        /// </summary>
        public TRANSCEIVER_DESCRIPTION_NOT_VALID(string brokenDescriptionFile)
            : base(Severity.Error) {
            this.ModuleName = "CAN";
            this.MainModuleNumber = 212;
            this.SubModuleNumber = 101;
            this.MessageCode = 14;
            this.DialogFormat = DialogFormat.RtfMessage;
            this.AddParameter(brokenDescriptionFile);
        }
    }

    /// <summary>
    /// Message when no hook can be found for the specified Code module
    /// </summary>
    public class NO_CODE_MODULE_FOUND : BaseMessage {
        /// <summary>
        /// Error with code 15; the code module name is the only parameter.
        /// </summary>
        public NO_CODE_MODULE_FOUND(string codeModuleName)
            : base(Severity.Error) {
            this.ModuleName = "CAN";
            this.MainModuleNumber = 212;
            this.SubModuleNumber = 101;
            this.MessageCode = 15;
            this.DialogFormat = DialogFormat.RtfMessage;
            this.AddParameter(codeModuleName);
        }
    }

    /// <summary>
    /// Message when no piggyback configurations are present
    /// </summary>
    public class NO_PIGGYBACK_CONFIGURATIONS : BaseMessage {
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="blockname">Name for the current block</param>
        public NO_PIGGYBACK_CONFIGURATIONS(string blockname)
            : base(Severity.Warning) {
            // Warning with code 16, which takes the current block name as its one parameter.
            this.ModuleName = "CAN";
            this.MainModuleNumber = 212;
            this.SubModuleNumber = 101;
            this.MessageCode = 16;
            this.DialogFormat = DialogFormat.RtfMessage;
            this.AddParameter(blockname);
        }
    }

    /// <summary>
    /// piggyback-xml-file not found
    /// </summary>
    public class PIGGYBACK_XML_CONFIGURATION_NOT_FOUND : BaseMessage {
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="xmlFileName">XML-File that couldnt be found.</param>
        /// <param name="blockname">Name of the block.</param>
        public PIGGYBACK_XML_CONFIGURATION_NOT_FOUND(string xmlFileName, string blockname)
            : base(Severity.Error) {
            // Error with code 17 and two parameters, the XML file name first and the block name
            // second.
            this.ModuleName = "CAN";
            this.MainModuleNumber = 212;
            this.SubModuleNumber = 101;
            this.MessageCode = 17;
            this.DialogFormat = DialogFormat.RtfMessage;
            this.AddParameter(xmlFileName);
            this.AddParameter(blockname);
        }
    }

    /// <summary>
    /// Message when the file defining the bus type is missing
    /// </summary>
    public class TYPE_DESCRIPTION_FILE_NOT_EXISTING : BaseMessage {
        /// <summary>
        /// Ctor
        /// </summary>
        public TYPE_DESCRIPTION_FILE_NOT_EXISTING(string descriptionFile)
            : base(Severity.Error) {
            // Error with code 18; the description file argument is its single parameter.
            this.ModuleName = "CAN";
            this.MainModuleNumber = 212;
            this.SubModuleNumber = 101;
            this.MessageCode = 18;
            this.DialogFormat = DialogFormat.RtfMessage;
            this.AddParameter(descriptionFile);
        }
    }

    public class XML_READER_CREATION_FAILED : BaseMessage {
        /// <summary>
        /// Error with code 19; callers pass the exception message text, which becomes the only
        /// parameter.
        /// </summary>
        public XML_READER_CREATION_FAILED(string exmessage)
            : base(Severity.Error) {
            this.ModuleName = "CAN";
            this.MainModuleNumber = 212;
            this.SubModuleNumber = 101;
            this.MessageCode = 19;
            this.DialogFormat = DialogFormat.RtfMessage;
            this.AddParameter(exmessage);
        }
    }

    public class XML_FILE_NOT_VALID : BaseMessage {
        /// <summary>
        /// Error with code 20; like code 19 it takes one exception message string.
        /// </summary>
        public XML_FILE_NOT_VALID(string exmessage)
            : base(Severity.Error) {
            this.ModuleName = "CAN";
            this.MainModuleNumber = 212;
            this.SubModuleNumber = 101;
            this.MessageCode = 20;
            this.DialogFormat = DialogFormat.RtfMessage;
            this.AddParameter(exmessage);
        }
    }

    /// <summary>
    /// Message when no transceiver configurations are present
    /// </summary>
    public class NO_TRANSCEIVER_CONFIGURATIONS : BaseMessage {
        /// <summary>
        /// Ctor
        /// </summary>
        public NO_TRANSCEIVER_CONFIGURATIONS()
            : base(Severity.Error) {
            // Error with code 21 and no parameters; unlike code 16 it names no block.
            this.ModuleName = "CAN";
            this.MainModuleNumber = 212;
            this.SubModuleNumber = 101;
            this.MessageCode = 21;
            this.DialogFormat = DialogFormat.RtfMessage;
        }
    }

    /// <summary>
    /// Message when the function block has no valid model link
    /// </summary>
    public class FUNCTIONBLOCK_HAS_NO_MODEL_LINK : BaseMessage {
        /// <param name="functionName">The name of the function block.</param>
        public FUNCTIONBLOCK_HAS_NO_MODEL_LINK(object functionName)
            : base(Severity.Warning) {
            // Warning with code 22; the argument is typed object, so any value can be passed and
            // is stored as the single parameter.
            this.ModuleName = "CAN";
            this.MainModuleNumber = 212;
            this.SubModuleNumber = 101;
            this.MessageCode = 22;
            this.DialogFormat = DialogFormat.RtfMessage;
            this.AddParameter(functionName);
        }
    }

    public class PROBLEM_COPYING_BUSCFGFILE : BaseMessage {
        /// <summary>
        /// Error with code 23; it takes no arguments and adds no parameters.
        /// </summary>
        public PROBLEM_COPYING_BUSCFGFILE()
            : base(Severity.Error) {
            this.ModuleName = "CAN";
            this.MainModuleNumber = 212;
            this.SubModuleNumber = 101;
            this.MessageCode = 23;
            this.DialogFormat = DialogFormat.RtfMessage;
        }
    }

    public class DAQ_IMPLEMENTATIONFILE_MISSING : BaseMessage {
        /// <summary>
        /// Error with code 24; it adds no parameters.
        /// </summary>
        public DAQ_IMPLEMENTATIONFILE_MISSING()
            : base(Severity.Error) {
            this.ModuleName = "CAN";
            this.MainModuleNumber = 212;
            this.SubModuleNumber = 101;
            this.MessageCode = 24;
            this.DialogFormat = DialogFormat.RtfMessage;
        }
    }

    public class WARNING_AFTER_CHANNEL_TYPE_IS_CHANGED : BaseMessage {
        /// <summary>
        /// Warning with code 25; its one object argument is added as the only parameter.
        /// </summary>
        public WARNING_AFTER_CHANNEL_TYPE_IS_CHANGED(object parameter)
            : base(Severity.Warning) {
            this.ModuleName = "CAN";
            this.MainModuleNumber = 212;
            this.SubModuleNumber = 101;
            this.MessageCode = 25;
            this.DialogFormat = DialogFormat.RtfMessage;
            this.AddParameter(parameter);
        }
    }

    /// <summary>
    /// Message when the Feedthrough value is invalid
    /// </summary>
    public class INVALID_FEED_THROUGH_MODE_PARAMETER_VALUE : BaseMessage {
        /// <summary>
        /// Warning with code 26 and no parameters.
        /// </summary>
        public INVALID_FEED_THROUGH_MODE_PARAMETER_VALUE()
            : base(Severity.Warning) {
            this.ModuleName = "CAN";
            this.MainModuleNumber = 212;
            this.SubModuleNumber = 101;
            this.MessageCode = 26;
            this.DialogFormat = DialogFormat.RtfMessage;
        }

    }


    public class WARNING_AFTER_TRANSCEIVER_TYPE_IS_CHANGED : BaseMessage {
        /// <summary>
        /// Warning with code 27; like code 25 it takes one object argument as its only parameter.
        /// </summary>
        public WARNING_AFTER_TRANSCEIVER_TYPE_IS_CHANGED(object parameter)
            : base(Severity.Warning) {
            this.ModuleName = "CAN";
            this.MainModuleNumber = 212;
            this.SubModuleNumber = 101;
            this.MessageCode = 27;
            this.DialogFormat = DialogFormat.RtfMessage;
            this.AddParameter(parameter);
        }
    }

    /// <summary>
    /// Message when user defined channel name is not unique
    /// </summary>
    public class CHANNEL_NAME_IS_NOT_UNIQUE : BaseMessage {
        /// <summary>
        /// Default ctor
        /// </summary>
        /// <param name="parameter">The name of the function block.</param>
        public CHANNEL_NAME_IS_NOT_UNIQUE(object parameter) : base(Severity.Error) {
            // Error severity with code 28 and NoDialog; the single object argument becomes the
            // parameter.
            this.ModuleName = "CAN";
            this.MainModuleNumber = 212;
            this.SubModuleNumber = 101;
            this.MessageCode = 28;
            this.DialogFormat = DialogFormat.NoDialog;
            this.AddParameter(parameter);
        }
    }

    /// <summary>
    /// Message when one or more duplicated piggyback configurations have been found
    /// </summary>
    public class DUPLICATE_PIGGYBACK_CONFIGURATION : BaseMessage {

        /// <summary>
        /// Default ctor
        /// </summary>
        /// <param name="parameter">Path to the xml files</param>
        public DUPLICATE_PIGGYBACK_CONFIGURATION(object parameter)
            : base(Severity.Warning) {
            // Warning with code 29; it is the only message here whose parameter count depends on
            // its input.
            this.ModuleName = "CAN";
            this.MainModuleNumber = 212;
            this.SubModuleNumber = 101;
            this.MessageCode = 29;
            this.DialogFormat = DialogFormat.RtfMessage;

            // The argument must be a List<object>: any other type makes the cast throw, and null
            // fails when enumerated. Each element becomes a parameter in list order, so two paths
            // add two parameters and an empty list adds none.
            foreach (object arg in (List<object>)parameter) {
                this.AddParameter(arg);
            }
        }
    }
}
