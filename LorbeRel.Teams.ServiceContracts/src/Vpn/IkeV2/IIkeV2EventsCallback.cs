/*
 * One-way WCF callbacks for IKEv2 state changes and errors, each also carrying the Windows
 * username of the last initiator.
 */
using System.ServiceModel;
using LorbeRel.Teams.ServiceContracts.Vpn.Models;

namespace LorbeRel.Teams.ServiceContracts.Vpn.IkeV2
{
    [ServiceContract]
    public interface IIkeV2EventsCallback
    {
        [OperationContract(IsOneWay = true)]
        void StateChanged(VpnConnection args, string lastInitiatorWindowsUsername);

        [OperationContract(IsOneWay = true)]
        void ErrorOccured(IkeV2Error args, string lastInitiatorWindowsUsername);
    }
}
