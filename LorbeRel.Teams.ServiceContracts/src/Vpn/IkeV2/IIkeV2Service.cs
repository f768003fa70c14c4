/*
 * WCF contract to connect, disconnect, query and delete the IKEv2 connection, with
 * IIkeV2EventsCallback as its duplex callback; the inherited RegisterCallback is the operation for
 * registering that callback.
 */
using System.ServiceModel;
using System.Threading.Tasks;
using LorbeRel.Teams.ServiceContracts.Vpn.Models;

namespace LorbeRel.Teams.ServiceContracts.Vpn.IkeV2
{
    [ServiceContract(CallbackContract = typeof(IIkeV2EventsCallback))]
    public interface IIkeV2Service : IServiceWithCallback
    {
        /// <summary>
        /// Every operation here is two-way, and the ones that change the connection take the
        /// initiator's Windows username.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task Connect(IkeV2VpnConnectionConfig connection, string initiatorWindowsUsername);

        [OperationContract(IsOneWay = false)]
        Task Disconnect(string initiatorWindowsUsername);

        /// <summary>
        /// Returns the connection and the last initiator's username together as a tuple.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<(VpnConnection connection, string lastInitiatorWindowsUsername)> GetCurrentConnection();

        [OperationContract(IsOneWay = false)]
        Task DeleteConnection(string initiatorWindowsUsername);
    }
}
