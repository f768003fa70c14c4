/*
 * Describes one IP entry with timestamps and a location. AddressParsed reparses the Address string
 * through IpParser on every read rather than storing a result.
 */
using System;
using System.Net;
using DalnoTro.Utils;

namespace DalnoTro.ClientApiSdk.Models
{
    public class Ip
    {
        public int? Id { get; set; }

        public DateTime? CreatedAt { get; set; }

        public DateTime? UpdatedAt { get; set; }

        public string Address { get; set; }

        public Option<IPAddress> AddressParsed => IpParser.Parse(Address);

        public int? Version { get; set; }

        public Location Location { get; set; }
    }
}
