// Stand-in for the HostCoreServer API: the message service (messages, wrapper, containers).
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.MessageHandler;

namespace torneTec.Common.MessageHandler
{
    /// <summary>
    /// Collects module messages in one process-wide list. MessageWrapper.Submit appends to
    /// MessageLog, and reading MessageLog returns a copy taken under a lock. BaseMessage.ToString
    /// gives severity, module numbers, code, type name and each parameter cut to its first line. A
    /// context built from a message wraps that text in a CoreMessageContainer, and Dispose on the
    /// wrapper or the context does nothing.
    /// </summary>
    public enum Severity { Information, Warning, Error }

    public enum DialogFormat { NoDialog, RtfMessage, MessageAndDetails }

    /// <summary>A message of a module: severity, module numbers, code and parameters.</summary>
    public class BaseMessage
    {
        private readonly List<object> parameters = new List<object>();

        public BaseMessage(Severity severity) { Severity = severity; }

        public Severity Severity { get; private set; }
        public string ModuleName { get; set; }
        public int MainModuleNumber { get; set; }
        public int SubModuleNumber { get; set; }
        public int MessageCode { get; set; }
        public DialogFormat DialogFormat { get; set; }
        public IList<object> Parameters { get { return parameters; } }

        public void AddParameter(object parameter) { parameters.Add(parameter); }

        public override string ToString()
        {
            return string.Format("{0} {1}/{2} {3} {4}({5})", Severity, MainModuleNumber, SubModuleNumber, MessageCode, GetType().Name,
                string.Join(", ", parameters.Select(p => (Convert.ToString(p) ?? "").Split('\n')[0].TrimEnd())));
        }
    }

    /// <summary>The messages submitted so far, in order; the host shows them.</summary>
    public static class MessageLog
    {
        private static readonly List<BaseMessage> messages = new List<BaseMessage>();

        public static IList<BaseMessage> Messages { get { lock (messages) { return messages.ToList(); } } }

        public static void Add(BaseMessage message) { lock (messages) { messages.Add(message); } }

        public static void Clear() { lock (messages) { messages.Clear(); } }
    }
}

namespace torneTec.Common.MessageHandler.MessageWrapper
{
    public interface IContext : IDisposable
    {
        torneTec.HostCoreServer.ICoreMessage ContextMessage { get; }
    }

    /// <summary>Submits messages of one module to the message service.</summary>
    public class MessageWrapper : IDisposable
    {
        public MessageWrapper(int mainModuleNumber, int subModuleNumber, string moduleName)
        {
            MainModuleNumber = mainModuleNumber; SubModuleNumber = subModuleNumber; ModuleName = moduleName;
        }

        public int MainModuleNumber { get; private set; }
        public int SubModuleNumber { get; private set; }
        public string ModuleName { get; private set; }

        public void Submit(BaseMessage message) { MessageLog.Add(message); }

        public IContext CreateContext(BaseMessage message) { return new Context(message); }

        public void Dispose() { }

        private class Context : IContext
        {
            public Context(BaseMessage message)
            {
                ContextMessage = new torneTec.HostCoreServer.CoreMessageContainer(message.Severity, message.ToString());
            }

            public torneTec.HostCoreServer.ICoreMessage ContextMessage { get; private set; }

            public void Dispose() { }
        }
    }
}

namespace torneTec.HostCoreServer
{
    public interface ICoreMessage
    {
        Severity Severity { get; }
        string Message { get; }
    }

    public interface ICoreMessageContainer : ICoreMessage
    {
        IList<ICoreMessageContainer> SubContainers { get; }
        void AddSubContainer(ICoreMessageContainer container);
    }

    public class CoreMessageContainer : ICoreMessageContainer
    {
        private readonly List<ICoreMessageContainer> subContainers = new List<ICoreMessageContainer>();

        public CoreMessageContainer(Severity severity, string message) { Severity = severity; Message = message; }

        public Severity Severity { get; private set; }
        public string Message { get; private set; }
        public IList<ICoreMessageContainer> SubContainers { get { return subContainers; } }

        public void AddSubContainer(ICoreMessageContainer container) { subContainers.Add(container); }

        public override string ToString() { return Severity + " " + Message; }
    }
}
