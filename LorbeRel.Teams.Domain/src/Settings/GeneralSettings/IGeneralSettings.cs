/*
 * Four asynchronous boolean setters: data sharing, kill switch, threat blocking and VPN
 * notifications.
 */
using System.Threading.Tasks;

namespace LorbeRel.Teams.Domain.Settings.GeneralSettings
{
    public interface IGeneralSettings
    {
        Task SetIsShareDataEnabled(bool newValue);
        Task SetIsKillSwitchEnabled(bool newValue);
        Task SetIsThreatBlockEnabled(bool newValue);
        Task SetAreVpnNotificationsEnabled(bool newValue);
    }
}
