/*
 * Event carrying gateways in three shapes: a list ordered by name, a list ordered by distance and
 * a dictionary for lookup by id. The constructor rejects any null argument with
 * ArgumentNullException, so every property is non-null once the event exists.
 */
using System;
using System.Collections.Generic;
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Domain.Gateways
{
    public class GatewaysChangedEvent
    {
        public GatewaysChangedEvent(
            List<Gateway> gatewaysOrderedByName,
            List<Gateway> gatewaysOrderedByDistance,
            GatewaysDictionary gatewaysDictionary)
        {
            GatewaysOrderedByName = gatewaysOrderedByName ?? throw new ArgumentNullException(nameof(gatewaysOrderedByName));
            GatewaysOrderedByDistance = gatewaysOrderedByDistance ?? throw new ArgumentNullException(nameof(gatewaysOrderedByDistance));
            GatewaysDictionary = gatewaysDictionary ?? throw new ArgumentNullException(nameof(gatewaysDictionary));
        }
        public List<Gateway> GatewaysOrderedByName { get; }
        public List<Gateway> GatewaysOrderedByDistance { get; }
        public GatewaysDictionary GatewaysDictionary { get; }
    }
}
