using System.Net;

namespace DalnoTro.Utils
{
    public static class IpParser
    {
        /// <summary>
        /// An address that does not parse, null included, gives None instead of throwing.
        /// </summary>
        public static Option<IPAddress> Parse(string ip) =>
            IPAddress.TryParse(ip, out var address) ? address : Option<IPAddress>.None;
    }
}
