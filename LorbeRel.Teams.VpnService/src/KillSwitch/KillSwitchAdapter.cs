/*
 * Exposes the kill switch as a service: each call logs, runs the matching KillSwitchManager method
 * inside SyncTask.Run and returns the task. BlockNonVpnTraffic passes along the list of allowed
 * apps given at construction. A FirewallException from the manager is logged and rethrown as a
 * typed fault that carries its details and any Win32 error code; other exceptions are not caught
 * here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel;
using System.Threading.Tasks;
using DalnoTro.KillSwitchSdk;
using LorbeRel.Teams.ServiceContracts.Exceptions;
using LorbeRel.Teams.ServiceContracts.KillSwitch;
using LorbeRel.Teams.VpnService.Log;
using DalnoTro.Utils;

namespace LorbeRel.Teams.VpnService.KillSwitch
{
    /// <summary>
    /// WCF uses this single instance for all clients and dispatches calls into it one at a time.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class KillSwitchAdapter : IKillSwitchService
    {
        private readonly KillSwitchManager _killSwitchManager;
        private readonly List<string> _whiteListedApps;
        private readonly ILog _log;
        
        public KillSwitchAdapter(KillSwitchManager killSwitchManager, List<string> whiteListedApps, ILog log)
        {
            _killSwitchManager = killSwitchManager;
            _whiteListedApps = whiteListedApps;
            _log = log;
            _log.Init(nameof(KillSwitchAdapter));
        }

        public Task BlockNonVpnTraffic()
            => SyncTask.Run(() =>
                {
                    _log.Info("KillSwitchManager.BlockNonVpnTraffic called.");

                    try
                    {
                        _killSwitchManager.BlockNonVpnTraffic(_whiteListedApps);
                    }
                    catch (FirewallException e)
                    {
                        _log.Error("KillSwitchManager.BlockNonVpnTraffic failed.", e);
                        ThrowServiceFaultException(e);
                    }
                }
            );

        public Task StopBlockingTraffic()
            => SyncTask.Run(() =>
                {
                    _log.Info("KillSwitchManager.StopBlockingTraffic called.");

                    try
                    {
                        _killSwitchManager.StopBlockingTraffic();
                    }
                    catch (FirewallException e)
                    {
                        _log.Error("KillSwitchManager.StopBlockingTraffic failed.", e);
                        ThrowServiceFaultException(e);
                    }
                }
            );

        /// <summary>
        /// Always throws. The fault's reason is the exception message. Win32ErrorCode is the inner
        /// Win32Exception's NativeErrorCode, or null when the inner exception is missing or of
        /// another type.
        /// </summary>
        private static void ThrowServiceFaultException(FirewallException ex)
        {
            var errorDetails = new KillSwitchApiExceptionDetails
            {
                InnerExceptionDetails = new ExceptionDetail(ex),
                Win32ErrorCode = (ex.InnerException as Win32Exception)?.NativeErrorCode
            };

            throw new FaultException<KillSwitchApiExceptionDetails>(errorDetails, new FaultReason(ex.Message));
        }
    }
}
