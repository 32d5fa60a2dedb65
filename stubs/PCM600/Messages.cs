// Stand-in for PCM600's tool-message log (DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage, PCMToolException)
// and its message categories (DRAVEVIO.PCM.Utility.Logging.Category). Creating a message logs it: the
// stand-in keeps every message in a static list (PCMToolMessage.Log) so that a run or a test can read them.
using System;
using System.Collections.Generic;

namespace DRAVEVIO.PCM.Utility.Logging
{
    /// <summary>Category of a tool message. Spellings that differ only in case or by a slip share a value.</summary>
    public enum Category
    {
        none = 0,
        Trace,
        Debug,
        DebugMessage,
        DebugError,
        Info,
        info = Info,
        Information,
        information = Information,
        Notification,
        Message,
        Event,
        EVENTLOG,
        Warning,
        Warring = Warning,
        exclamation,
        Error,
        ERROR = Error,
        error = Error,
        ErrorMessage,
        OperationError,
        SystemError,
        ConfigurationError,
        ToolProcessingError,
        GeneralTraceError,
        Exception,
        CatchBlockException,
        Critical,
        Fatal,
        FatalToTool,
        FatalCDS,
        Communication,
        Config,
        PCMToolPerformance,
        High
    }
}

namespace DRAVEVIO.PCM.Utility.Exceptions
{
    using DRAVEVIO.PCM.Utility.Logging;

    /// <summary>A message of the host's message log.</summary>
    public partial interface IPCMMessage
    {
        string Message { get; }
        Category Category { get; }
    }

    /// <summary>A tool message: creating one writes it to the log.</summary>
    public partial class PCMToolMessage : IPCMMessage
    {
        private static readonly List<PCMToolMessage> log = new List<PCMToolMessage>();

        /// <summary>Every message written so far, oldest first.</summary>
        public static List<PCMToolMessage> Log { get { lock (log) return new List<PCMToolMessage>(log); } }
        public static void ClearLog() { lock (log) log.Clear(); }

        private readonly string message;
        private readonly Category category;
        private readonly string source;
        private readonly string objectCaption;
        private readonly object sender;

        public PCMToolMessage(string message) : this(message, Category.Information, "", "", null) { }
        public PCMToolMessage(string message, Category category) : this(message, category, "", "", null) { }
        public PCMToolMessage(string message, Category category, string source) : this(message, category, source, "", null) { }
        public PCMToolMessage(string message, Category category, string source, string objectCaption) : this(message, category, source, objectCaption, null) { }
        public PCMToolMessage(string message, Category category, string source, string objectCaption, object sender)
        {
            this.message = message;
            this.category = category;
            this.source = source;
            this.objectCaption = objectCaption;
            this.sender = sender;
            lock (log) log.Add(this);
        }

        public string Message { get { return message; } }
        public Category Category { get { return category; } }
        public string Source { get { return source; } }
        public string ObjectCaption { get { return objectCaption; } }
        public object Sender { get { return sender; } }

        public override string ToString() { return category + ": " + message; }
    }

    /// <summary>An exception of a tool; it is also written to the message log.</summary>
    public partial class PCMToolException : Exception
    {
        private readonly Category category;

        public PCMToolException(string message) : this(message, Category.Exception) { }
        public PCMToolException(string message, Category category) : base(message)
        {
            this.category = category;
            new PCMToolMessage(message, category);
        }
        public PCMToolException(Exception innerException) : base(innerException == null ? "" : innerException.Message, innerException)
        {
            this.category = Category.Exception;
            new PCMToolMessage(Message, category);
        }

        public Category Category { get { return category; } }
    }
}
