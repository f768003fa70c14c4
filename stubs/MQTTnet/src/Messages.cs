// Stand-in for MQTTnet 3.0.16 (namespace MQTTnet): the factory, application messages and topic
// filters that LorbeRel.Teams.Infrastructure's MqttNotificationsService uses.
using System;
using MQTTnet.Client;

namespace MQTTnet
{
    public class MqttFactory
    {
        public IMqttClient CreateMqttClient()
        {
            return new MqttClient();
        }
    }

    /// <summary>
    /// Quality of service of a message or subscription; the values are those of the MQTT 3.1.1
    /// packets.
    /// </summary>
    public enum MqttQualityOfServiceLevel
    {
        /// <summary>
        /// MQTTnet also defines ExactlyOnce = 2. This stub does not, so only the first two levels
        /// exist.
        /// </summary>
        AtMostOnce = 0,
        AtLeastOnce = 1
    }

    public class MqttApplicationMessage
    {
        internal MqttApplicationMessage(string topic, byte[] payload, MqttQualityOfServiceLevel qualityOfServiceLevel)
        {
            Topic = topic;
            Payload = payload;
            QualityOfServiceLevel = qualityOfServiceLevel;
        }

        /// <summary>
        /// Topic and QualityOfServiceLevel are internal and read-only here, while MQTTnet's message
        /// has public settable properties. Code outside this stub can therefore read only Payload.
        /// </summary>
        internal string Topic { get; }

        internal MqttQualityOfServiceLevel QualityOfServiceLevel { get; }

        public byte[] Payload { get; }
    }

    public class MqttApplicationMessageBuilder
    {
        private string _topic;
        private byte[] _payload = new byte[0];
        private MqttQualityOfServiceLevel _qualityOfServiceLevel = MqttQualityOfServiceLevel.AtMostOnce;

        public MqttApplicationMessageBuilder WithTopic(string topic)
        {
            _topic = topic;
            return this;
        }

        public MqttApplicationMessageBuilder WithPayload(byte[] payload)
        {
            _payload = payload ?? new byte[0];
            return this;
        }

        public MqttApplicationMessageBuilder WithAtLeastOnceQoS()
        {
            _qualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce;
            return this;
        }

        public MqttApplicationMessage Build()
        {
            if (string.IsNullOrEmpty(_topic))
            {
                throw new InvalidOperationException("A message needs a topic.");
            }

            return new MqttApplicationMessage(_topic, _payload, _qualityOfServiceLevel);
        }
    }

    public class MqttApplicationMessageReceivedEventArgs : EventArgs
    {
        internal MqttApplicationMessageReceivedEventArgs(MqttApplicationMessage applicationMessage)
        {
            ApplicationMessage = applicationMessage;
        }

        public MqttApplicationMessage ApplicationMessage { get; }
    }

    public class MqttTopicFilter
    {
        internal MqttTopicFilter(string topic, MqttQualityOfServiceLevel qualityOfServiceLevel)
        {
            Topic = topic;
            QualityOfServiceLevel = qualityOfServiceLevel;
        }

        public string Topic { get; }

        public MqttQualityOfServiceLevel QualityOfServiceLevel { get; }
    }

    public class MqttTopicFilterBuilder
    {
        private string _topic;
        private MqttQualityOfServiceLevel _qualityOfServiceLevel = MqttQualityOfServiceLevel.AtMostOnce;

        public MqttTopicFilterBuilder WithTopic(string topic)
        {
            _topic = topic;
            return this;
        }

        public MqttTopicFilterBuilder WithAtLeastOnceQoS()
        {
            _qualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce;
            return this;
        }

        public MqttTopicFilter Build()
        {
            if (string.IsNullOrEmpty(_topic))
            {
                throw new InvalidOperationException("A topic filter needs a topic.");
            }

            return new MqttTopicFilter(_topic, _qualityOfServiceLevel);
        }
    }
}
