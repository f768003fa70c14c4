/*
 * Entry point of the Windows service: it builds an Autofac container from ServiceModule, resolves
 * a log, sets up Bugsnag error reporting and adds a handler that logs unhandled exceptions as
 * fatal. It then hands control to ServiceHostRunner. The runner is told to run the service as
 * LocalSystem, start it automatically, build App from the container, and map its start and stop to
 * App.Start and App.Stop.
 */
using Autofac;
using Bugsnag;
using LorbeRel.Teams.VpnService.Boot;
using LorbeRel.Teams.VpnService.Log;
using LorbeRel.Teams.VpnService.ServiceHosting;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using DalnoTro.Utils;

namespace LorbeRel.Teams.VpnService
{
    public static class Program
    {
        private const string ApiKey = "YOUR_BUGSNAG_API_KEY";

        public static void Main(string[] args)
        {
            var container = BuildContainer();
            var log = container.Resolve<ILog>();
            log.Init(nameof(Program));

            try
            {
                EnableBugsnag();
                AppDomain.CurrentDomain.UnhandledException += (s, e) => log.Fatal("Unhandled exception", (Exception)e.ExceptionObject);

                ServiceHostRunner.Run(args, sc =>
                {
                    sc.UseAssemblyInfoForServiceInfo();
                    sc.ServiceName("LorbeRel.Teams.VpnService");
                    sc.RunAsLocalSystem();
                    sc.StartAutomatically();
                    sc.Service<App>(c =>
                    {
                        c.ConstructUsing(() => container.Resolve<App>());
                        c.OnStart(s => s.Start());
                        c.OnStop(s => s.Stop());
                        c.OnException(ex => log.Fatal("Host runner exception", ex));
                    });
                });
            }
            catch (Exception ex)
            {
                log.Fatal("Service start failed", ex);
                // The bare throw keeps the original stack trace after the failure is logged.
                throw;
            }
        }

        private static void EnableBugsnag()
        {
            // AppVersion is null when the entry assembly reports no version; FrameworkVer is the
            // file version of the assembly that defines int, the core runtime library.
            var cfg = new Configuration(ApiKey)
            {
                AppVersion = EntryAssemblyInfo.Version?.ToString(),
                AppType = "WindowsService",
                GlobalMetadata = new[]
                {
                    new KeyValuePair<string, object>("Is64BitProcess", Environment.Is64BitProcess),
                    new KeyValuePair<string, object>("FrameworkVer", FileVersionInfo.GetVersionInfo(typeof(int).Assembly.Location).FileVersion)
                }
            };

            var client = new Client(cfg);
        }

        private static IContainer BuildContainer()
        {
            var cb = new ContainerBuilder();
            cb.RegisterModule<ServiceModule>();
            return cb.Build();
        }
    }
}
