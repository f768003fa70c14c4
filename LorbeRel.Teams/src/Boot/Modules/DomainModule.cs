/*
 * Registers the domain-layer components with Autofac when the module loads: user and organization
 * data, gateways, MFA, VPN connection and protocol choice, settings, repositories, updates,
 * shutdown, kill switch and threat blocking. Every registration uses SingleInstance and
 * AsImplementedInterfaces. The whole container therefore shares one instance of each type, and
 * other components reach it only through its interfaces, never by its concrete type. Autofac
 * creates each instance on first resolve and fills its constructor from the other registrations,
 * so the order of these lines does not set the order of construction.
 */
using System;
using Autofac;
using LorbeRel.Teams.Domain.Vpn;
using LorbeRel.Teams.Domain.ApiNotify;
using LorbeRel.Teams.Domain.AutoConnect;
using LorbeRel.Teams.Domain.Gateways;
using LorbeRel.Teams.Domain.IpInsights;
using LorbeRel.Teams.Domain.KillSwitch;
using LorbeRel.Teams.Domain.Mfa;
using LorbeRel.Teams.Domain.Organizations;
using LorbeRel.Teams.Domain.Repository;
using LorbeRel.Teams.Domain.Settings.AutoConnect;
using LorbeRel.Teams.Domain.Settings.GeneralSettings;
using LorbeRel.Teams.Domain.Settings.Protocol;
using LorbeRel.Teams.Domain.Shutdown;
using LorbeRel.Teams.Domain.ThreatBlock;
using LorbeRel.Teams.Domain.Updates;
using LorbeRel.Teams.Domain.User;
using LorbeRel.Teams.Domain.User.EssentialLoginInfos;
using LorbeRel.Teams.Domain.VpnStatus;

namespace LorbeRel.Teams.Boot.Modules
{
    /// <summary>
    /// Autofac calls this module's Load once, when the module is added to a ContainerBuilder. It
    /// only adds registrations and keeps no state.
    /// </summary>
    internal class DomainModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // If two types below expose the same interface, a single resolve of that interface
            // returns the one registered later. Resolving IEnumerable of that interface returns
            // both.
            builder.RegisterType<UserInfo>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ServiceCredentials>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<UserRemoteSettings>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<UserServices>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<User>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<Organizations>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<Gateways>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<MfaConfiguration>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<IpInsights>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ApiNotifications>().AsImplementedInterfaces().SingleInstance();
            // The qualified name picks the Vpn class inside the LorbeRel.Teams.Domain.Vpn
            // namespace, whose simple name matches the last segment of that namespace.
            builder.RegisterType<Domain.Vpn.Vpn>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<DistanceServerRatingCalculator>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<VpnTechnologyHistoryByNetwork>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<VpnProtocolChooser>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AutoConnectSettings>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<VpnProtocolSettings>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<GeneralSettings>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AutoConnect>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<CurrentUserStateRepository>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<UserSettingsAndCacheRepository>().AsImplementedInterfaces().SingleInstance();
            // The TypedParameter gives three hours to the constructor parameter of type TimeSpan.
            // Every other constructor argument is still resolved from the container.
            builder.RegisterType<Updates>().WithParameter(new TypedParameter(typeof(TimeSpan), TimeSpan.FromHours(3)))
                   .AsImplementedInterfaces()
                   .SingleInstance();
            builder.RegisterType<Domain.Shutdown.Shutdown>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<CurrentConnection>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<KillSwitch>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ThreatBlockDnsServers>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ThreatBlock>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<MultiProtocolVpnService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<VpnStateNotifications>().AsImplementedInterfaces().SingleInstance();
        }
    }
}
