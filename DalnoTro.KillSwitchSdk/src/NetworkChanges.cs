/*
 * Raises AdapterUp when a system network address change finds an adapter with the watched
 * description or interface name. The subscription to NetworkAddressChanged exists only if one of
 * those identifiers is non-empty. Each callback enumerates all interfaces under a retry policy
 * that retries NetworkInformationException and ignores the failure if every attempt fails.
 */
using DalnoTro.Utils;
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace DalnoTro.KillSwitchSdk
{
    public class NetworkChanges
    {
        private readonly string _adapterDescription;
        private readonly string _adapterName;
        private readonly Action<string> _logger;
        private readonly Retry _networkInterfaceRetry;

        public NetworkChanges(Action<string> logger, string adapterDescription, string adapterName)
        {
            // With both identifiers empty, the object stays inert, with no logger, retry policy or
            // subscription, so AdapterUp never fires.
            if (string.IsNullOrEmpty(adapterDescription) && string.IsNullOrEmpty(adapterName))
            {
                return;
            }
            _adapterDescription = adapterDescription;
            _adapterName = adapterName;
            _logger = logger;

            // 20 retries 200 ms apart allow roughly 4 seconds of waiting before the enumeration is
            // abandoned.
            _networkInterfaceRetry = new Retry().SetNumOfRetries(20).SetSleepInBetween(TimeSpan.FromMilliseconds(200))
                .WithLog((msg, ex) => _logger.Invoke($"AddressChangedCallback-> Error: {msg}. Exception: {ex}."))
                .RetryOn(ex => ex is NetworkInformationException);

            NetworkChange.NetworkAddressChanged += NetworkChangedCallback;
        }

        public event EventHandler AdapterUp;

        /// <summary>
        /// Runs synchronously. Any adapter change that still lists a match fires
        /// the event again, not only the first appearance.
        /// </summary>
        private void NetworkChangedCallback(object sender, EventArgs e)
        {
            _networkInterfaceRetry.IgnoreIfAllFail(() =>
            {
                var adapterList = NetworkInterface.GetAllNetworkInterfaces();

                // Both checks can match in one pass, so a single address change may raise
                // AdapterUp twice.
                if (adapterList.Any(a => a.Description == _adapterDescription))
                {
                    _logger("AddressChangedCallback->adapter [" + _adapterDescription + "] found.");
                    AdapterUp?.Invoke(this, EventArgs.Empty);
                }

                if (adapterList.Any(a => a.Name == _adapterName))
                {
                    _logger("AddressChangedCallback->adapter [" + _adapterName + "] found.");
                    AdapterUp?.Invoke(this, EventArgs.Empty);
                }
            });
        }
    }
}
