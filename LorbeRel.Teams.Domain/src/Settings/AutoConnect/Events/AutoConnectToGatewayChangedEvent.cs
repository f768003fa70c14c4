/*
 * Carries the gateway chosen for auto-connect; an empty Option means no gateway is set.
 */
using LorbeRel.Teams.Domain.Api.Models;
using DalnoTro.Utils;

namespace LorbeRel.Teams.Domain.Settings.AutoConnect.Events
{
    public class AutoConnectToGatewayChangedEvent
    {
        public AutoConnectToGatewayChangedEvent(Option<Gateway> gateway)
        {
            NewGateway = gateway;
        }

        public Option<Gateway> NewGateway { get; }
    }
}
