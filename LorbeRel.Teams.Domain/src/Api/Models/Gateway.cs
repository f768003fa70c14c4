/*
 * Describes a gateway by numeric id, string identifier, type and name, along with the servers it
 * offers.
 */
using System.Collections.Generic;

namespace LorbeRel.Teams.Domain.Api.Models
{
    public class Gateway
    {
        public int Id { get; set; }

        public string Identifier { get; set; }

        public GatewayType Type { get; set; }

        public string Name { get; set; }

        public IEnumerable<Server> Servers { get; set; }
    }
}
