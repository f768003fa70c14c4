/*
 * Base for errors that the remote API reported in a parsed form. It keeps the response code, error
 * code, error text and extra key-value info, and builds its own Message and ToString from them.
 * Both constructors store the values first and only then call the log action, so the logged text
 * includes them. For that reason the inner-exception constructor gives DomainException a no-op
 * logger. Message is cached on first read, and ToString is cached only once a stack trace exists.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace LorbeRel.Teams.Domain.Exceptions.RemoteError
{
    public abstract class RemoteErrorException : DomainException
    {
        private readonly string _errorMessage;
        private string _message;
        private string _toString;

        protected RemoteErrorException(
            Exception ex,
            int? responseCode,
            int? errorCode,
            string errorMessage,
            Dictionary<string, string> additionalInfo,
            Action<string, Exception> logAction)
            : base(ex, (s, e) => { })
        {
            ResponseCode = responseCode;
            ErrorCode = errorCode;
            _errorMessage = errorMessage;
            AdditionalInfo = additionalInfo;

            logAction.Invoke(Message, this);
        }

        /// <summary>
        /// Uses the parameterless DomainException constructor, so the overridden Message replaces
        /// Exception's default text.
        /// </summary>
        protected RemoteErrorException(
            int? responseCode,
            int? errorCode,
            string errorMessage,
            Dictionary<string, string> additionalInfo,
            Action<string, Exception> logAction)
        {
            ResponseCode = responseCode;
            ErrorCode = errorCode;
            _errorMessage = errorMessage;
            AdditionalInfo = additionalInfo;

            logAction.Invoke(Message, this);
        }

        public int? ResponseCode { get; }
        public int? ErrorCode { get; }

        public Dictionary<string, string> AdditionalInfo { get; }

        public override string Message
        {
            get
            {
                // Caching cannot go stale, because both codes are get-only and set before the
                // first read in the log call.
                if (_message != null)
                {
                    return _message;
                }

                // Error text never enters Message. For example, ErrorCode 42 with ResponseCode 400
                // gives "Error 42 (400)", a response code alone gives "Error (400)", and neither
                // gives just "Error".
                var messageBuilder = new StringBuilder("Error");

                if (ErrorCode != null)
                {
                    messageBuilder.Append($" {ErrorCode}");
                }

                if (ResponseCode != null)
                {
                    messageBuilder.Append($" ({ResponseCode})");
                }

                return _message = messageBuilder.ToString();
            }
        }

        public override string ToString()
        {
            // The result is cached, as with Message, once the exception has been thrown.
            if (_toString != null)
            {
                return _toString;
            }

            var infoBuilder = new StringBuilder("-->");
            // base.ToString() uses the overridden Message and includes the inner exception and
            // stack trace when present.
            infoBuilder.AppendLine(base.ToString());
            infoBuilder.AppendLine($"-->ResponseCode: {ResponseCode}");
            infoBuilder.AppendLine($"-->ErrorCode: {ErrorCode}");
            infoBuilder.AppendLine("-->ErrorMessage: " + _errorMessage);

            // The header is written only for a non-empty dictionary, and each entry follows
            // indented by three spaces, as "   key: value".
            if (AdditionalInfo.Count > 0)
            {
                infoBuilder.AppendLine("-->AdditionalInfo: ");
            }

            foreach (var pair in AdditionalInfo)
            {
                infoBuilder.AppendLine("   " + pair.Key + ": " + pair.Value);
            }

            // Cached only once thrown, so text built before, as by the log in the constructor,
            // cannot hide the stack trace.
            return StackTrace == null ? infoBuilder.ToString() : _toString = infoBuilder.ToString();
        }
    }
}
