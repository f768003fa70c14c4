// Stand-in for MQTTnet 3.0.16 (namespace MQTTnet.Exceptions): the exceptions that
// LorbeRel.Teams.Infrastructure's MqttNotificationsService catches.
using System;

namespace MQTTnet.Exceptions
{
    /// <summary>
    /// The server could not be reached, refused the connection, did not answer in time, or the
    /// connection broke.
    /// </summary>
    public class MqttCommunicationException : Exception
    {
        public MqttCommunicationException(string message)
            : base(message)
        {
        }

        public MqttCommunicationException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }

    /// <summary>
    /// The server sent a packet that MQTT 3.1.1 does not allow at that point.
    /// </summary>
    public class MqttProtocolViolationException : Exception
    {
        public MqttProtocolViolationException(string message)
            : base(message)
        {
        }
    }
}
