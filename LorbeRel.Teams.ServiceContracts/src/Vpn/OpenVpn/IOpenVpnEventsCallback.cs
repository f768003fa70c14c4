/*
 * One-way WCF callbacks for OpenVPN state changes and errors, each also passing the last
 * initiator's Windows username.
 */
using System.ServiceModel;
using LorbeRel.Teams.ServiceContracts.Vpn.Models;

namespace LorbeRel.Teams.ServiceContracts.Vpn.OpenVpn
{
    [ServiceContract]
    public interface IOpenVpnEventsCallback
    {
        [OperationContract(IsOneWay = true)]
        void StateChanged(VpnConnection args, string lastInitiatorWindowsUsername);

        [OperationContract(IsOneWay = true)]
        void ErrorOccured(OpenVpnError args, string lastInitiatorWindowsUsername);
    }
}
