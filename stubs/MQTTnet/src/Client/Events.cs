// Stand-in for MQTTnet 3.0.16 (namespaces MQTTnet.Client.Connecting and
// MQTTnet.Client.Disconnecting): the arguments of the connected and disconnected handlers that
// LorbeRel.Teams.Infrastructure's MqttNotificationsService sets.
using System;

namespace MQTTnet.Client.Connecting
{
    public class MqttClientConnectedEventArgs : EventArgs
    {
    }
}

namespace MQTTnet.Client.Disconnecting
{
    public class MqttClientDisconnectedEventArgs : EventArgs
    {
    }
}
