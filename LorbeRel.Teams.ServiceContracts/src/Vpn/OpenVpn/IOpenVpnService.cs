/*
 * WCF contract to connect, disconnect and query the OpenVPN connection, with
 * IOpenVpnEventsCallback as its duplex callback.
 */
using System.ServiceModel;
using System.Threading.Tasks;
using LorbeRel.Teams.ServiceContracts.Vpn.Models;

namespace LorbeRel.Teams.ServiceContracts.Vpn.OpenVpn
{
    [ServiceContract(CallbackContract = typeof(IOpenVpnEventsCallback))]
    public interface IOpenVpnService : IServiceWithCallback
    {
        /// <summary>
        /// Connect and Disconnect are one-way, so the caller cannot observe completion or faults
        /// from the call itself.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        Task Connect(OpenVpnConnectionConfig connection, string initiatorWindowsUsername);

        [OperationContract(IsOneWay = true)]
        Task Disconnect(string initiatorWindowsUsername);

        /// <summary>
        /// OperationContract defaults to two-way, so this call returns the connection and the last
        /// initiator's username.
        /// </summary>
        [OperationContract]
        Task<(VpnConnection connection, string lastInitiatorWindowsUsername)> GetCurrentConnection();
    }
}
