/*
 * Auto-connect settings contract. Trusted networks are added and removed by SSID, and the target
 * gateway is passed as an Option so no gateway can be given. Separate flags switch app-launch and
 * WiFi auto-connect.
 */
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Domain.Settings.AutoConnect
{
    public interface IAutoConnectSettings
    {
        Task AddTrustedNetwork(string ssid);
        Task RemoveTrustedNetwork(string ssid);
        Task SetAutoConnectTo(Option<Gateway> gateway);
        Task SetIsAppAutoConnectEnabled(bool newValue);
        Task SetIsWiFiAutoConnectEnabled(bool newValue);
    }
}
