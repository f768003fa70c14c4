// Stand-in for MQTTnet 3.0.16 (namespace MQTTnet.Client): the client interface and the results
// that LorbeRel.Teams.Infrastructure's MqttNotificationsService uses.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MQTTnet.Client.Connecting;
using MQTTnet.Client.Disconnecting;
using MQTTnet.Client.Options;

namespace MQTTnet.Client
{
    public interface IMqttClient
    {
        bool IsConnected { get; }

        /// <summary>
        /// Called for each message the server delivers.
        /// </summary>
        void UseApplicationMessageReceivedHandler(Action<MqttApplicationMessageReceivedEventArgs> handler);

        /// <summary>
        /// Awaited by ConnectAsync once the server has accepted the connection.
        /// </summary>
        void UseConnectedHandler(Func<MqttClientConnectedEventArgs, Task> handler);

        /// <summary>
        /// Called when an established connection drops: the server closed it, it broke, or the
        /// server stopped answering keep-alive pings. Not called for DisconnectAsync.
        /// </summary>
        void UseDisconnectedHandler(Action<MqttClientDisconnectedEventArgs> handler);

        Task ConnectAsync(MqttClientOptions options);

        Task DisconnectAsync();

        /// <summary>
        /// At least once: waits for the server's acknowledgement.
        /// </summary>
        Task<MqttClientPublishResult> PublishAsync(MqttApplicationMessage applicationMessage);

        Task<MqttClientSubscribeResult> SubscribeAsync(params MqttTopicFilter[] topicFilters);
    }

    public enum MqttClientPublishReasonCode
    {
        Success
    }

    public class MqttClientPublishResult
    {
        internal MqttClientPublishResult(MqttClientPublishReasonCode reasonCode)
        {
            ReasonCode = reasonCode;
        }

        public MqttClientPublishReasonCode ReasonCode { get; }
    }

    /// <summary>
    /// The return codes of an MQTT 3.1.1 SUBACK.
    /// </summary>
    public enum MqttClientSubscribeResultCode
    {
        GrantedQoS0 = 0x00,
        GrantedQoS1 = 0x01,
        GrantedQoS2 = 0x02,
        Failure = 0x80
    }

    public class MqttClientSubscribeResultItem
    {
        internal MqttClientSubscribeResultItem(MqttTopicFilter topicFilter, MqttClientSubscribeResultCode resultCode)
        {
            TopicFilter = topicFilter;
            ResultCode = resultCode;
        }

        public MqttTopicFilter TopicFilter { get; }

        public MqttClientSubscribeResultCode ResultCode { get; }
    }

    public class MqttClientSubscribeResult
    {
        internal MqttClientSubscribeResult(IReadOnlyList<MqttClientSubscribeResultItem> items)
        {
            Items = items;
        }

        public IReadOnlyList<MqttClientSubscribeResultItem> Items { get; }
    }
}
