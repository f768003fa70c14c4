/*
 * A serializable exception type with no members of its own, offering the usual empty, message, and
 * message-plus-inner constructors.
 */
using System;

namespace LorbeRel.Teams.VpnService.ServiceHosting
{
    [Serializable]
    public class ServiceHostRunnerException : Exception
    {
        public ServiceHostRunnerException()
        { }

        public ServiceHostRunnerException(string message)
            : base(message)
        { }

        public ServiceHostRunnerException(string message, Exception inner)
            : base(message, inner)
        { }

        /// <summary>
        /// Rebuilds an instance from serialized data, which the Serializable attribute relies on.
        /// </summary>
        protected ServiceHostRunnerException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
