/*
 * WCF contract that turns blocking of non-VPN traffic on and off.
 */
using System.Threading.Tasks;
using LorbeRel.Teams.ServiceContracts.Exceptions;
using System.ServiceModel;

namespace LorbeRel.Teams.ServiceContracts.KillSwitch
{
    [ServiceContract]
    public interface IKillSwitchService
    {
        /// <summary>
        /// Both operations are two-way and declare KillSwitchApiExceptionDetails as their fault
        /// type, so failures reach the client as typed faults.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        [FaultContract(typeof(KillSwitchApiExceptionDetails))]
        Task BlockNonVpnTraffic();

        [OperationContract(IsOneWay = false)]
        [FaultContract(typeof(KillSwitchApiExceptionDetails))]
        Task StopBlockingTraffic();
    }
}
