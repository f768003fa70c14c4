/*
 * Asynchronously reports the VPN adapter's IP address in an Option that may be empty.
 */
using System.Net;
using System.Threading.Tasks;
using DalnoTro.Utils;

namespace LorbeRel.Teams.Domain.Vpn
{
    public interface INetworkInformation
    {
        Task<Option<IPAddress>> GetVpnAdapterIp();
    }
}
