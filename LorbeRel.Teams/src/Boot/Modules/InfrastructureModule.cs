/*
 * Registers the application's infrastructure services in an Autofac container: a rolling file
 * logger, a LiteDB repository, API clients and their handler factories, the two VPN stacks with
 * the kill switch, auto-start, updates, analytics, and OS and network helpers. Endpoint URLs
 * depend on the static IsTestApi flag, and the updater stage depends on AppMode. Load reads most
 * of these values once, while it builds the parameters, so both must be set before the container
 * is built. Nearly every registration is SingleInstance; the file logger's lambda and HttpClient
 * are the exceptions noted below.
 */
using Autofac;
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.Extensions;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.Serialization;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Analytics;
using LorbeRel.Teams.Domain.User;
using LorbeRel.Teams.Infrastructure;
using LorbeRel.Teams.Infrastructure.Analytics;
using LorbeRel.Teams.Infrastructure.Api;
using LorbeRel.Teams.Infrastructure.Api.Extensions;
using LorbeRel.Teams.Infrastructure.Api.Handlers;
using LorbeRel.Teams.Infrastructure.Api.Models;
using LorbeRel.Teams.Infrastructure.ApiNotify;
using LorbeRel.Teams.Infrastructure.AutoStart;
using LorbeRel.Teams.Infrastructure.KillSwitch;
using LorbeRel.Teams.Infrastructure.Log;
using LorbeRel.Teams.Infrastructure.Network;
using LorbeRel.Teams.Infrastructure.Os;
using LorbeRel.Teams.Infrastructure.Repository;
using LorbeRel.Teams.Infrastructure.Service;
using LorbeRel.Teams.Infrastructure.ServiceChannel;
using LorbeRel.Teams.Infrastructure.Updates;
using LorbeRel.Teams.Infrastructure.Vpn;
using LorbeRel.Teams.Infrastructure.WiFi;
using Serilog;
using Serilog.Core;
using System;
using System.IO;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using Module = Autofac.Module;
using System.Windows;
namespace LorbeRel.Teams.Boot.Modules
{
	internal class InfrastructureModule : Module
	{
		internal static string GetHelpUrl { get; } = "https://support.company.example/hc/en-us/requests/new";

		internal static Environment AppMode { get; set; } = Environment.Default;

		/// <summary>
		/// Unlike the private URL properties, which Load captures once, this is re-evaluated on
		/// every read.
		/// </summary>
		internal static string WebUrl => IsTestApi
			? "https://cp-test.company.example"
			: "https://cp.company.example";

		/// <summary>
		/// Switches every endpoint in this module between the test and production hosts; setting it
		/// after Load only affects WebUrl.
		/// </summary>
		internal static bool IsTestApi { get; set; }

		private string AuthUrl => IsTestApi
			? "https://auth-test.company.example"
			: "https://auth.company.example";

		private string ApiUrl => IsTestApi
			? "https://api-test.company.example"
			: "https://api.company.example";

		private string AnalyticsUrl => IsTestApi
			? "https://applytics-test.company.example"
			: "https://applytics.product.example";

		/// <summary>
		/// Resolves to the "settings" entry under the per-user LorbeRelTeams folder; see
		/// GetAppLocalPath.
		/// </summary>
		private string DbPath
			=> GetAppLocalPath("settings");

		private string LogPath
			=> GetAppLocalPath("log");

		protected override void Load(ContainerBuilder builder)
		{
			base.Load(builder);

			// The lambda runs on first resolve, so LogPath is read then. 3145728 bytes is 3 MiB;
			// on reaching it Serilog rolls to a new file and keeps at most 5 files.
			builder
				.Register(_ => new LoggerConfiguration()
				.WriteTo.File(LogPath, fileSizeLimitBytes: 3145728, rollOnFileSizeLimit: true, retainedFileCountLimit: 5)
				.CreateLogger())
				.SingleInstance();

			// Not SingleInstance, so each resolve yields a new adapter; LogWireModule relies on
			// this when it calls Init per component.
			builder
				.RegisterType<SerilogAdapter>()
				.AsImplementedInterfaces();

			// Every resolved Domain.Log.ILog is wrapped in an AnalyticsLogger.
			builder.RegisterDecorator<AnalyticsLogger, Domain.Log.ILog>();

			// DbPath is the repository's only string constructor argument, matched by type.
			builder
				.RegisterType<LiteDbRepository>()
				.WithParameter(new TypedParameter(typeof(string), DbPath))
				.AsImplementedInterfaces()
				.SingleInstance();

			builder
				.RegisterType<Configuration>()
				.WithParameter(new PositionalParameter(0, "")) // Passed dynamically
				.WithParameter(new PositionalParameter(1, AuthUrl))
				.WithParameter(new PositionalParameter(2, ApiUrl))
				.SingleInstance();

			builder
				.RegisterType<TokensStorageExtension>()
				.AsImplementedInterfaces()
				.SingleInstance();
			// Gets its own inline Configuration, matched by type, so it does not share the
			// container's Configuration above; only AuthUrl is set from this module, alongside the
			// empty strings, null and 100.
			builder
				.RegisterType<TokensRefreshExtension<TokensWith2Fa>>()
				.WithParameter(
					new TypedParameter(
					typeof(Configuration),
					new Configuration(
						"",
						"",
						AuthUrl,
						null,
						100)))
				.SingleInstance();

			builder
				.RegisterType<B2BExceptionMapExtension>()
				.As<ExceptionMapExtension>()
				.SingleInstance();

			builder
				.RegisterType<MfaSetupTokenStorage>()
				.SingleInstance();
			// Default registration: plain resolves of the factory's interfaces get this instance.
			builder
				.RegisterType<B2BHandlersFactory>()
				.AsImplementedInterfaces()
				.SingleInstance();
			// A second, separate instance built with true and reachable only by the name
			// "ForAuthentication", so it does not replace the default one.
			builder
				.RegisterType<B2BHandlersFactory>()
				.WithParameter(new TypedParameter(typeof(bool), true)) // Authentication handlers
				.Named<ICustomHandlersFactory>("ForAuthentication")
				.SingleInstance();

			// Any constructor parameter of type ICustomHandlersFactory gets the named
			// authentication factory instead of the default.
			builder
				.RegisterType<B2BAuthenticationApi>()
				.WithParameter(
					(pi, cc) => pi.ParameterType == typeof(ICustomHandlersFactory),
					(pi, cc) => cc.ResolveNamed<ICustomHandlersFactory>("ForAuthentication"))
				.AsImplementedInterfaces()
				.SingleInstance();

			builder
				.RegisterType<B2BGatewaysApi>()
				.AsImplementedInterfaces()
				.SingleInstance();
			builder
				.RegisterType<B2BUserApi>()
				.AsImplementedInterfaces()
				.SingleInstance();
			builder
				.RegisterType<B2BIpApi>()
				.AsImplementedInterfaces()
				.SingleInstance();
			builder
				.RegisterType<B2BConnectionsApi>()
				.AsImplementedInterfaces()
				.SingleInstance();

			builder
				.RegisterType<Uid>()
				.AsImplementedInterfaces()
				.SingleInstance();
			builder
				.RegisterType<MqttNotificationsService>()
				.AsImplementedInterfaces()
				.SingleInstance();
			builder
				.RegisterType<CurrentOsUsername>()
				.AsImplementedInterfaces()
				.SingleInstance();
			builder
				.RegisterType<InprocChannelFactory>()
				.AsImplementedInterfaces()
				.SingleInstance();

			// Registered only as its concrete type, so consumers must depend on IkeV2VpnService
			// itself; the same holds for OpenVpnService.
			builder
				.RegisterType<IkeV2VpnService>()
				.SingleInstance();
			builder
				.RegisterType<KillSwitchService>()
				.AsImplementedInterfaces()
				.SingleInstance();
			builder
				.RegisterType<IkeV2Adapter>()
				.AsImplementedInterfaces()
				.SingleInstance();
			builder
				.RegisterType<OpenVpnService>()
				.SingleInstance();
			builder
				.RegisterType<OpenVpnAdapter>()
				.AsImplementedInterfaces()
				.SingleInstance();

			builder
				.RegisterType<WindowsService>()
				.WithParameter(new TypedParameter(typeof(string), "LorbeRel.Teams.VpnService"))
				.AsImplementedInterfaces()
				.SingleInstance();

			builder
				.RegisterType<WiFiMonitoring>()
				.AsImplementedInterfaces()
				.SingleInstance();

			// Positions 0 to 2 are the Run registry key path, the entry assembly title and its
			// location.
			builder
				.RegisterType<WinRegistryAutoStart>()
				.WithParameter(new PositionalParameter(0, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"))
				.WithParameter(new PositionalParameter(1, EntryAssemblyInfo.Title))
				.WithParameter(new PositionalParameter(2, EntryAssemblyInfo.Location))
				.AsImplementedInterfaces()
				.SingleInstance();

			// Without SingleInstance each resolve creates a new HttpClient.
			builder
				.RegisterType<HttpClient>();
			// Only positions 0 and 3 are fixed; the other constructor arguments come from the
			// container. AppMode is mapped once, here.
			builder
				.RegisterType<FlareNetUpdater>()
				.WithParameter(new PositionalParameter(0, "https://downloads.product.example/win/latest/update.xml"))
				.WithParameter(new PositionalParameter(3, StageMapper.Map(AppMode)))
				.AsImplementedInterfaces()
				.SingleInstance();

			// Screen width and height are read from SystemParameters once, at Load; Version is
			// matched by type rather than position. AsSelf also lets the concrete class be
			// resolved directly.
			builder
				.RegisterType<AnalyticsClient>()
				.WithParameter(new PositionalParameter(0, AnalyticsUrl))
				.WithParameter(new PositionalParameter(1, SystemParameters.PrimaryScreenWidth))
				.WithParameter(new PositionalParameter(2, SystemParameters.PrimaryScreenHeight))
				.WithParameter(new TypedParameter(typeof(Version), EntryAssemblyInfo.Version))
				.WithParameter(new PositionalParameter(4, EntryAssemblyInfo.Title))
				.AsImplementedInterfaces()
				.AsSelf()
				.SingleInstance();
			builder
				.RegisterType<AnalyticsClient.AnalyticsClientEventsProxy>()
				.AsImplementedInterfaces()
				.SingleInstance();

			builder
				.RegisterType<CurrentOs>()
				.AsImplementedInterfaces()
				.SingleInstance();

			builder
				.RegisterType<NetworkChangeHandler>()
				.AsImplementedInterfaces()
				.SingleInstance();
			builder
				.RegisterType<NetworkInformation>()
				.AsImplementedInterfaces()
				.SingleInstance();
		}

		/// <summary>
		/// Resolves under the roaming ApplicationData folder, for example "settings" becomes
		/// ApplicationData\LorbeRelTeams\settings.
		/// </summary>
		private string GetAppLocalPath(string filename)
			=> Path.Combine(
				System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
				"LorbeRelTeams",
				filename);
	}
}
