/*
 * Carries the current WiFi SSID, or none, to listeners.
 */
using DalnoTro.Utils;

namespace LorbeRel.Teams.Domain.WiFi
{
    public class WiFiChangedEvent
    {
        public WiFiChangedEvent(Option<string> ssid)
        {
            Ssid = ssid;
        }

        public Option<string> Ssid { get; }
    }
}
