using System;

namespace LorbeRel.Teams.Domain.Exceptions
{
    /// <summary>
    /// Keeps the raw content that failed to deserialize, so that it appears in ToString.
    /// </summary>
    public class FailedDeserializeException : DomainException
    {
        private string _toString;

        public FailedDeserializeException(Exception innerException, string initialContent, Action<string, Exception> logAction)
            : base(innerException, (s, e) => { })
        {
            InitialContent = initialContent;

            logAction.Invoke(Message, this);
        }

        public FailedDeserializeException(string message, string initialContent, Action<string, Exception> logAction)
            : base(message, (s, e) => { })
        {
            InitialContent = initialContent;

            logAction.Invoke(Message, this);
        }

        public FailedDeserializeException(string message, string initialContent, Exception innerException, Action<string, Exception> logAction)
            : base(message, innerException, (s, e) => { })
        {
            InitialContent = initialContent;

            logAction.Invoke(Message, this);
        }

        public string InitialContent { get; }

        public override string ToString()
        {
            // The string is cached once the exception has been thrown. Text built before, as by
            // the log in the constructor, is not kept, so it cannot hide the stack trace.
            var text = _toString ?? $"-->{base.ToString()}\n-->InitialContent: {InitialContent}";
            return StackTrace == null ? text : _toString = text;
        }
    }
}
