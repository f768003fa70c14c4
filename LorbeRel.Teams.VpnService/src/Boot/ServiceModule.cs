/*
 * Sets up the VPN service's Autofac container. It registers one shared, file-backed Serilog
 * logger, an ILog adapter that is created anew for each resolution, and singletons for the IKEv2
 * and OpenVPN managers, their connections and callbacks, the kill switch and in-process hosting.
 * Constructor arguments the container cannot infer are supplied as typed or positional parameters:
 * adapter and connection names, retry counts, executable paths and logging delegates. Each logging
 * delegate resolves its own ILog and tags it with a component name through Init. The OpenVPN
 * manager is built inside a private adapter class, and its registration returns that adapter's
 * instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autofac;
using DalnoTro.IkeV2NetworkSdk;
using DalnoTro.KillSwitchSdk;
using DalnoTro.OpenVPNNetworkSdk;
using DalnoTro.Utils;
using LorbeRel.Teams.ServiceContracts.Vpn.Models;
using LorbeRel.Teams.VpnService.KillSwitch;
using LorbeRel.Teams.VpnService.Log;
using LorbeRel.Teams.VpnService.ServiceHosting;
using LorbeRel.Teams.VpnService.Vpn;
using LorbeRel.Teams.VpnService.Vpn.Certificates;
using LorbeRel.Teams.VpnService.Vpn.IkeV2;
using LorbeRel.Teams.VpnService.Vpn.OpenVpn;
using Serilog;
using Serilog.Events;

namespace LorbeRel.Teams.VpnService.Boot
{
    public class ServiceModule : Module
    {
        /// <summary>
        /// Computed on each access as CommonApplicationData\LorbeRelTeams\slog.
        /// </summary>
        private string LogPath => GetAppLocalPath("slog");

        /// <summary>
        /// Injected through TypedParameter of type int. Autofac then fills every int constructor
        /// parameter of the target with this value.
        /// </summary>
        private const int IkeV2ConnectionRetryCount = 2;
        private const int OpenVpnConnectionRetryCount = 1;

        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder
                .Register(_ =>
                {
                    // The sink logs every level from Verbose up. Files roll at 3145728 bytes (3
                    // MiB) and five are kept, so about 15 MiB at most. SingleInstance makes every
                    // adapter write through this one logger.
                    return new LoggerConfiguration()
                        .WriteTo
                        .File(LogPath, LogEventLevel.Verbose,
                            outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                            fileSizeLimitBytes: 3145728,
                            rollOnFileSizeLimit: true,
                            retainedFileCountLimit: 5)
                        .CreateLogger();
                })
                .SingleInstance();
            // There is no SingleInstance here, so Autofac's default instance-per-dependency gives
            // each resolution its own adapter. Because of that, one component's Init call cannot
            // overwrite another's context.
            builder.RegisterType<SerilogAdapter>()
                .AsImplementedInterfaces();

            // ActionsInitiatorContext
            builder.RegisterType<ActionsInitiatorContext>()
                .SingleInstance();

            // App
            builder.RegisterType<App>()
                .AsImplementedInterfaces()
                .AsSelf()
                .SingleInstance();

            // VPN managers
            builder.RegisterType<IkeV2VpnManager<VpnStateGatewayInfo>>()
                .WithParameter((pi, cc) => pi.ParameterType == typeof(Action<string, Exception>),
                    (pi, cc) =>
                    {
                        // This delegate runs when the singleton manager is first built, so it
                        // resolves a fresh ILog just for that manager.
                        var log = cc.Resolve<ILog>();
                        // The context label becomes "IkeV2VpnManager", since nameof drops the type
                        // arguments.
                        log.Init(nameof(IkeV2VpnManager<VpnStateGatewayInfo>));
                        // ReSharper disable once AssignNullToNotNullAttribute
                        return new Action<string, Exception>(log.Error);
                    })
                .WithParameter(new TypedParameter(typeof(string), "LorbeRel Teams IKEv2 Connection"))
                .WithParameter(new TypedParameter(typeof(int), IkeV2ConnectionRetryCount))
                .SingleInstance();

            // KillSwitchManager
            builder.RegisterType<KillSwitchManager>()
                .WithParameter(new PositionalParameter(0, "TAP-LorbeRel Teams Windows Adapter V9"))
                .WithParameter(new PositionalParameter(1, "LorbeRel Teams IKEv2 Connection"))
                .WithParameter(new PositionalParameter(2, string.Empty))
                .WithParameter(
                    (pi, cc) => pi.ParameterType == typeof(Action<string>),
                    (pi, cc) =>
                    {
                        // This is a separate ILog instance, so its kill switch context does not
                        // collide with the IKEv2 manager's.
                        var log = cc.Resolve<ILog>();
                        log.Init(nameof(KillSwitchManager));
                        // Messages are logged at Info level with no exception.
                        return new Action<string>(msg => { log.Info(msg); });
                    })
                .SingleInstance();
            // The three paths are the entry assembly, LorbeRel.Teams.exe in the same folder, and
            // the OpenVPN binary for the OS bitness. They are evaluated once, when the module
            // loads, not at resolution.
            builder.RegisterType<KillSwitchAdapter>()
                .WithParameter(new TypedParameter(typeof(List<string>),
                    new List<string>
                    {
                        EntryAssemblyInfo.Location,
                        Path.Combine(Path.GetDirectoryName(EntryAssemblyInfo.Location), "LorbeRel.Teams.exe"),
                        GetOpenVpnBinaryPath()
                    }))
                .AsImplementedInterfaces()
                .SingleInstance();

            // IkeV2Connection
            builder.RegisterType<IkeV2EventsCallback>()
                .AsImplementedInterfaces()
                .AsSelf()
                .SingleInstance();
            // Registered only under its interfaces, so it cannot be resolved by its concrete type.
            builder.RegisterType<IkeV2Connection>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // InprocHost
            builder.RegisterType<InprocHostFactory>()
                .AsSelf()
                .AsImplementedInterfaces()
                .SingleInstance();

            // OpenVpnCertificateStore
            builder.RegisterType<CertificateStore>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // OpenVpnConnection
            // OpenVPN manager
            builder.RegisterType<OpenVpnOptions>()
                .WithParameter(new PositionalParameter(0, "tapcalsatra"))
                .WithParameter(new PositionalParameter(1, "TAP-LorbeRel Teams Windows Adapter V9"))
                .WithParameter(new PositionalParameter(2, "{25e5f784-3628-4951-8434-3eac5a96fb20}"))
                .WithParameter(new TypedParameter(typeof(int), OpenVpnConnectionRetryCount))
                .WithParameter(new PositionalParameter(6, GetOpenVpnBinaryPath()))
                .SingleInstance();
            // Registered only as itself. Resolving it builds the real manager with OpenVpnOptions
            // and its own ILog.
            builder.RegisterType<OpenVpnManagerAdapter>()
                .SingleInstance();
            // Because both this registration and the adapter are SingleInstance, every consumer
            // receives the same manager the adapter created.
            builder.Register<OpenVpnManager<VpnStateGatewayInfo>>(
                    (c, p) =>
                        c.Resolve<OpenVpnManagerAdapter>().RealManager)
                        .SingleInstance();
            builder.RegisterType<OpenVpnEventsCallback>()
                .AsImplementedInterfaces()
                .AsSelf()
                .SingleInstance();
            builder.RegisterType<OpenVpnConnection>()
                .AsImplementedInterfaces()
                .SingleInstance();
        }

        /// <summary>
        /// Picks the 64bit or 32bit folder from the OS bitness, not the process bitness, e.g.
        /// Resources\64bit\openvpn-lorberelteams.exe on 64-bit Windows.
        /// </summary>
        private string GetOpenVpnBinaryPath()
        {
            var osBitness = Environment.Is64BitOperatingSystem ? 64 : 32;
            return Path.Combine(Path.GetDirectoryName(EntryAssemblyInfo.Location),
                "Resources",
                $"{osBitness}bit",
                "openvpn-lorberelteams.exe");
        }

        /// <summary>
        /// The path resolves as CommonApplicationData\LorbeRelTeams\filename, for example
        /// C:\ProgramData\LorbeRelTeams\slog on a typical Windows install.
        /// </summary>
        private string GetAppLocalPath(string filename)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "LorbeRelTeams", filename);
        }

        /// <summary>
        /// The manager's constructor takes plain logging delegates. This wrapper lets Autofac
        /// inject OpenVpnOptions and ILog, and then it builds the manager by hand.
        /// </summary>
        private class OpenVpnManagerAdapter
        {
            public OpenVpnManagerAdapter
                (OpenVpnOptions openVpnOptions,
                    ILog log)
            {
                // Sets the context label to "OpenVpnManager". The same ILog then backs both
                // delegates: Info for messages and Error for errors.
                log.Init(nameof(OpenVpnManager<VpnStateGatewayInfo>));
                RealManager =
                    new OpenVpnManager<VpnStateGatewayInfo>(openVpnOptions,
                        m => { log.Info(m); },
                        log.Error);
            }

            public OpenVpnManager<VpnStateGatewayInfo> RealManager { get; }
        }
    }
}
