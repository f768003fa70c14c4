/*
 * Holds the single Bugsnag client and its configuration, built once in the static constructor. The
 * configuration takes the entry assembly's version and tags reports with process bitness and the
 * framework file version. Enable and the share-data setting handler both switch automatic
 * notification by setting AutoNotify on that shared configuration. SendUnhandled reports an
 * exception explicitly, marked as unhandled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using Bugsnag;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Settings.GeneralSettings;
using DalnoTro.Utils;

namespace LorbeRel.Teams.ShareData
{
    public static partial class ShareData
    {
        private const string ApiKey = "YOUR_BUGSNAG_API_KEY";

        private static readonly Configuration BugSnagConfiguration;
        private static readonly Client BugSnagClient;

        static ShareData()
        {
            BugSnagConfiguration = new Configuration(ApiKey)
            {
                AppVersion = Assembly.GetEntryAssembly()?.GetName().Version?.ToString(),
                GlobalMetadata = new[]
                {
                    new KeyValuePair<string, object>("Is64BitProcess", Environment.Is64BitProcess),
                    new KeyValuePair<string, object>("FrameworkVer", 
                        FileVersionInfo.GetVersionInfo(typeof(int).Assembly.Location).FileVersion)
                }
            };
            BugSnagClient = new Client(BugSnagConfiguration);
        }

        public static void Enable()
        {
            BugSnagConfiguration.AutoNotify = true;
        }

        public static void SendUnhandled(Exception ex)
        {
            // ForUnhandledException marks the report as an unhandled exception, unlike the plain
            // Notify calls in BreadcrumbsLog.
            BugSnagClient.Notify(ex, Bugsnag.Payload.HandledState.ForUnhandledException());
        }
        
        public class BugSnagIsShareDataEnabledChangedHandler :
            IListen<IsShareDataEnabledChangedEvent>
        {
            /// <summary>
            /// AutoNotify follows the setting's new value, so turning sharing off at runtime stops
            /// automatic reports.
            /// </summary>
            public Task Handle(IsShareDataEnabledChangedEvent e) => SyncTask.Run(() => 
                BugSnagConfiguration.AutoNotify = e.NewValue);
        }
    }
}
