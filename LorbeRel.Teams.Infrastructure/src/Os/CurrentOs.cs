/*
 * When initialized, builds one OsInfoInitializedEvent describing the running OS and publishes it.
 * It starts from Environment.OSVersion, giving a version string and a "major.minor" number. It
 * then tries to refine both from the WMI Win32_OperatingSystem class, adding the caption, version
 * and any service pack. If the WMI query throws, the error is logged and the Environment values
 * are used. In every case "Microsoft" is stripped from the friendly string before publishing.
 */
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Os;
using System;
using System.Linq;
using System.Management;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace LorbeRel.Teams.Infrastructure.Os
{
    public class CurrentOs : IInitAsync
    {
        private readonly ILog _log;
        private readonly IEvents _events;

        public CurrentOs(ILog log, IEvents events)
        {
            _log = log;
            _events = events;
        }

        public Task Init()
        {
            return _events.Publish(CreateOsVersionEvent());
        }

        private OsInfoInitializedEvent CreateOsVersionEvent()
        {
            var friendlyOsVersion = Environment.OSVersion.VersionString;
            // This gives a value like "6.2" from the major and minor parts. It is kept unless WMI
            // reports a version starting with "10".
            var osVersion = $"{Environment.OSVersion.Version.Major}.{Environment.OSVersion.Version.Minor}";

            try
            {
                var mosCaption = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                // Only the first returned instance is used. With none, the Environment values stay
                // in place.
                var mosCaptionInstance = mosCaption.Get().OfType<ManagementObject>().FirstOrDefault();
                if (mosCaptionInstance != null)
                {
                    // Missing properties become "(no caption)" or "(no version)" instead of
                    // failing.
                    var caption = mosCaptionInstance.GetPropertyValue("Caption")?.ToString() ?? "(no caption)";
                    var version = mosCaptionInstance.GetPropertyValue("Version")?.ToString() ?? "(no version)";
                    friendlyOsVersion = $"{caption} {version}";
                    // A WMI version such as "10.0.x" sets osVersion to exactly "10.0", whatever
                    // Environment reported.
                    if (version.StartsWith("10"))
                        osVersion = "10.0";

                    // The "as ushort?" cast yields null when the property is missing or of another
                    // type. GetValueOrDefault then turns that into 0, so no service pack suffix is
                    // added.
                    var servicePackMajor = (mosCaptionInstance.GetPropertyValue("ServicePackMajorVersion") as ushort?).GetValueOrDefault();
                    var servicePackMinor = (mosCaptionInstance.GetPropertyValue("ServicePackMinorVersion") as ushort?).GetValueOrDefault();
                    if (servicePackMajor > 0 || servicePackMinor > 0)
                    {
                        // For example, values 1 and 0 append " SP v1.0".
                        friendlyOsVersion += $" SP v{servicePackMajor}.{servicePackMinor}";
                    }
                }
            }
            catch (Exception exception)
            {
                _log.Error($"Could not GetFriendlyCurrentOsVersion because of: {exception}");
            }

            // For example, a caption starting "Microsoft Windows" becomes "Windows". Trim removes
            // the space left at the front.
            friendlyOsVersion = friendlyOsVersion.Replace("Microsoft", string.Empty).Trim();
            
            return new OsInfoInitializedEvent(friendlyOsVersion, osVersion);
        }
    }
}
