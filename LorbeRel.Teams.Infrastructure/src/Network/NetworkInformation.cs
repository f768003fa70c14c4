/*
 * Finds the IPv4 address of the VPN adapter. The adapter is picked by a fixed interface name or
 * description. GetVpnAdapterIp runs the scan on the thread pool inside a Retry that repeats only
 * on NetworkInformationException, and falls back to None. Inside each attempt the scan is repeated
 * a few times with short delays, because the adapter may not be up yet. Results and failures go to
 * the log.
 */
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Vpn;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace LorbeRel.Teams.Infrastructure.Network
{
    public class NetworkInformation : INetworkInformation
    {
        private readonly ILog _log;
        private readonly Retry _networkInterfaceRetry;

        public NetworkInformation(ILog log)
        {
            _log = log;
            // This is set up as 20 retries spaced 200 ms apart, and only
            // NetworkInformationException triggers a retry. Any other exception is not retried
            // here.
            _networkInterfaceRetry = new Retry()
                .SetNumOfRetries(20)
                .SetSleepInBetween(TimeSpan.FromMilliseconds(200))
                .WithLog((msg, ex) => _log.Warn($"NetworkInterface -> Error: {msg}.", ex))
                .RetryOn(ex => ex is NetworkInformationException);
        }

        public Task<Option<IPAddress>> GetVpnAdapterIp()
        {
            return Task.Run(() => _networkInterfaceRetry.FallbackIfAllFail(async () =>
            {
                // Scans up to three times. Each failed scan logs an Error and waits 200 ms,
                // including after the third. A missing adapter therefore costs about 600 ms before
                // None is returned.
                for (int i = 0; i < 3; i++)
                {
                    var ip = GetAdapterUnicastAddress();
                    if (ip != null)
                        return (Option<IPAddress>)ip;
                    _log.Error("Haven't found any connected VPN adapters. Retrying...");
                    await Task.Delay(200);
                }

                _log.Warn("Haven't found any connected VPN adapters");
                return Option<IPAddress>.None;
            }, Option<IPAddress>.None));

        }

        /// <summary>
        /// Returns the first IPv4 unicast address of the first matching adapter whose status is Up.
        /// It returns null if no adapter matches, none is up, or none has IPv4.
        /// </summary>
        private IPAddress GetAdapterUnicastAddress()
        {
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                // A match on either the name or the description is enough.
                if (nic.Name == "LorbeRel Teams IKEv2 Connection" || nic.Description == "TAP-LorbeRel Teams Windows Adapter V9")
                {
                    // Matching adapters that are not Up are logged and skipped, so a later
                    // matching adapter can still supply the address.
                    if (nic.OperationalStatus != OperationalStatus.Up)
                    {
                        _log.Info($"Adapter {nic.Name} ({nic.Description}) was {nic.OperationalStatus}");
                        continue;
                    }

                    foreach (UnicastIPAddressInformation ip in nic.GetIPProperties().UnicastAddresses)
                    {
                        _log.Info($"Vpn adapter's {nic.Name} ({nic.Description}) unicast address : {ip.Address} found of AddressFamily: {ip.Address.AddressFamily}");
                        // Every address is logged, but IPv6 and other families are passed over.
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                            return ip.Address;
                    }

                    _log.Warn($"Connected adapter {nic.Name} ({nic.Description}) had no IPv4 unicast addresses");
                }
            }

            return null;
        }
    }
}
