/*
 * Carries the new trusted Wi-Fi list; a null list is rejected with ArgumentNullException, so
 * listeners always get a list.
 */
using System;
using System.Collections.Generic;

namespace LorbeRel.Teams.Domain.Settings.AutoConnect.Events
{
    public class AutoConnectTrustedNetworksChangedEvent
    {
        public AutoConnectTrustedNetworksChangedEvent(List<string> trustedWiFis)
        {
            TrustedWiFis = trustedWiFis ?? throw new ArgumentNullException(nameof(trustedWiFis));
        }

        public List<string> TrustedWiFis { get; }
    }
}
