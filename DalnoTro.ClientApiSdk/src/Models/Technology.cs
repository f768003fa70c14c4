/*
 * A protocol offered by a bundle, with its hostname and IPs; Ips defaults to an empty list.
 */
using System.Collections.Generic;

namespace DalnoTro.ClientApiSdk.Models
{
    public class Technology
    {
        public VpnProtocol Identifier { get; set; }

        public string Hostname { get; set; }

        public IList<Ip> Ips { get; set; } = new List<Ip>();
    }
}
