/*
 * Publishes a WiFiChangedEvent whenever the profile name of the connected wireless interface
 * differs from the last one published. Checks run once from Init and again on every
 * NetworkAddressChanged notification, which is subscribed in the constructor. Both paths compare
 * against and update the shared _lastReportedSsid.
 */
using System;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Log;

namespace LorbeRel.Teams.Infrastructure.WiFi
{
    public class WiFiMonitoring : IInitAsync
    {
        private readonly IEvents _events;
        private readonly ILog _log;

        private string _lastReportedSsid;

        public WiFiMonitoring(IEvents events, ILog log)
        {
            _events = events;
            _log = log;

            System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged += (sender, e) => { CheckForWiFiChange(); };
        }

        public System.Threading.Tasks.Task Init()
        {
            return SyncTask.Run(CheckForWiFiChange);
        }

        private void CheckForWiFiChange()
        {
            string ssid = GetCurrentWiFi();
            // _lastReportedSsid starts as null, so if no wireless connection exists at the first
            // check, nothing is published. Losing a connection later publishes null. The field is
            // updated inside the event's constructor argument, before publishing.
            if (_lastReportedSsid != ssid)
            {
                _events.PublishAndForget(new Domain.WiFi.WiFiChangedEvent(_lastReportedSsid = ssid));
            }
        }
        
        private string GetCurrentWiFi()
        {
            var wlanClient = new SimpleWifi.Win32.WlanClient();
            if (wlanClient.Interfaces == null)
            {
                return null;
            }

            // The first interface found in the Connected state wins. A Win32Exception on one
            // interface is logged and the loop moves on to the next. A result of null means no
            // interface was connected.
            foreach (var wlanInterface in wlanClient.Interfaces)
            {
                try
                {
                    if (wlanInterface.InterfaceState == SimpleWifi.Win32.Interop.WlanInterfaceState.Connected)
                    {
                        return wlanInterface.CurrentConnection.profileName;
                    }
                }
                catch (System.ComponentModel.Win32Exception e)
                {
                    _log.Warn("Exception while trying to get WiFi CurrentConnection ProfileName ", e);
                }
            }

            return null;
        }
    }
}
