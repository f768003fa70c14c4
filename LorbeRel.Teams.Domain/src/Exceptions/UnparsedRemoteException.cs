/*
 * Describes a remote error whose response could not be parsed, keeping the raw response code, body
 * and extra info for diagnostics. Both constructors give DomainException a no-op logger and log
 * only after setting the properties, so text built while logging includes the body and info.
 * ToString prefixes each part with "-->" and lists extra info entries indented by three spaces.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace LorbeRel.Teams.Domain.Exceptions
{
    public class UnparsedRemoteException : DomainException
    {
        private string _toString;

        /// <summary>
        /// For example, response code 502 gives the message "Couldn't parse remote server error,
        /// response code was 502".
        /// </summary>
        public UnparsedRemoteException(int responseCode,
            string responseBody,
            Dictionary<string, string> additionalInfo,
            Action<string, Exception> logAction)
            : base($"Couldn't parse remote server error, response code was {responseCode}", (s, e) => { })
        {
            ResponseCode = responseCode;
            ResponseBody = responseBody;
            AdditionalInfo = additionalInfo;

            logAction.Invoke(Message, this);
        }

        /// <summary>
        /// Lets subclasses such as InternalServerException supply their own message and attach the
        /// inner exception.
        /// </summary>
        public UnparsedRemoteException(string message,
            Exception innerException,
            int responseCode,
            string responseBody,
            Dictionary<string, string> additionalInfo,
            Action<string, Exception> logAction)
            : base(message, innerException, (s, e) => { })
        {
            ResponseCode = responseCode;
            ResponseBody = responseBody;
            AdditionalInfo = additionalInfo;

            logAction.Invoke(Message, this);
        }

        public int ResponseCode { get; }
        public string ResponseBody { get; }
        public Dictionary<string, string> AdditionalInfo { get; }

        public override string ToString()
        {
            // The result is cached after the first build once thrown. Later changes to
            // AdditionalInfo are not reflected.
            if (_toString != null)
            {
                return _toString;
            }

            var infoBuilder = new StringBuilder("-->");
            infoBuilder.AppendLine(base.ToString());
            infoBuilder.AppendLine($"-->ResponseCode: {ResponseCode}");
            infoBuilder.AppendLine("-->ResponseBody: " + ResponseBody);

            // The header appears only when there is extra info; an empty dictionary adds nothing
            // after the body line.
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
