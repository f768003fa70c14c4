// Stand-in for FlareNet.Core, the updater that LorbeRel.Teams.Infrastructure's FlareNetUpdater
// wraps. It reads its own plain XML update feed over HTTP:
//
//   <updates>
//     <channel name="...">
//       <version>2.1.0.0</version>
//       <title>...</title>
//       <description>...</description>
//       <package>setup.exe</package>   (an address, absolute or relative to the feed's)
//     </channel>
//   </updates>
//
// compares a channel's version with the entry assembly's, downloads the package into a folder of
// its own under the temporary folder, and runs it.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace FlareNet.Core
{
    public class FlareUpdater
    {
        private readonly string _url;
        private readonly HttpClient _httpClient;

        public FlareUpdater(string url, HttpClient httpClient)
        {
            _url = url;
            _httpClient = httpClient;
        }

        /// <summary>
        /// Reads the feed; a channel the feed does not list has no update.
        /// </summary>
        public async Task<UpdateInfo> CheckForUpdate(string channel)
        {
            var feedUri = new Uri(_url);
            string feed;
            try
            {
                using (var response = await _httpClient.GetAsync(feedUri))
                {
                    response.EnsureSuccessStatusCode();
                    feed = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                throw new FlareException($"Could not fetch the update feed {_url}.", e);
            }

            try
            {
                var entry = XDocument.Parse(feed).Root?.Elements("channel")
                    .FirstOrDefault(c => (string)c.Attribute("name") == channel);
                if (entry == null)
                {
                    return UpdateInfo.None;
                }

                var version = Version.Parse((string)entry.Element("version") ?? "");
                var package = new Uri(feedUri, (string)entry.Element("package") ?? throw new FormatException("The channel has no package."));
                var currentVersion = Assembly.GetEntryAssembly()?.GetName().Version
                    ?? throw new FlareException("There is no entry assembly to compare the feed's version with.");

                return new UpdateInfo(
                    version > currentVersion,
                    (string)entry.Element("title"),
                    (string)entry.Element("description"),
                    package,
                    Path.Combine(Path.GetTempPath(), "FlareNet", channel, version.ToString(), Path.GetFileName(package.LocalPath)));
            }
            catch (Exception e) when (e is XmlException || e is FormatException || e is ArgumentException || e is OverflowException)
            {
                throw new FlareException($"The update feed {_url} is unreadable.", e);
            }
        }

        /// <summary>
        /// Fetches the newest package of the channel, unless it is already on disk.
        /// </summary>
        public async Task<UpdateInfo> DownloadUpdateAsync(string channel)
        {
            var update = await CheckForUpdate(channel);
            if (!update.UpdateAvailable || update.UpdateDownloaded)
            {
                return update;
            }

            var partPath = update.PackagePath + ".part";
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(update.PackagePath));
                using (var response = await _httpClient.GetAsync(update.PackageAddress, HttpCompletionOption.ResponseHeadersRead))
                {
                    response.EnsureSuccessStatusCode();
                    using (var file = File.Create(partPath))
                    {
                        await response.Content.CopyToAsync(file);
                    }
                }

                // Only a complete download takes the package's name, so a broken one is fetched
                // again next time.
                File.Move(partPath, update.PackagePath);
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is IOException || e is UnauthorizedAccessException)
            {
                throw new FlareException($"Could not download the update package {update.PackageAddress}.", e);
            }

            return update;
        }

        /// <summary>
        /// Runs the newest package of the channel (downloading it first when needed) and then
        /// calls the shutdown action so the package can replace the program. Returns false when
        /// there is no update.
        /// </summary>
        public async Task<bool> UpdateAsync(string channel, Action shutdownAction)
        {
            var update = await DownloadUpdateAsync(channel);
            if (!update.UpdateAvailable)
            {
                return false;
            }

            try
            {
                Process.Start(new ProcessStartInfo(update.PackagePath) { UseShellExecute = true });
            }
            catch (Exception e) when (e is Win32Exception || e is InvalidOperationException || e is FileNotFoundException)
            {
                throw new FlareException($"Could not run the update package {update.PackagePath}.", e);
            }

            shutdownAction?.Invoke();
            return true;
        }
    }

    public class UpdateInfo
    {
        internal static readonly UpdateInfo None = new UpdateInfo(false, null, null, null, null);

        internal UpdateInfo(bool updateAvailable, string title, string description, Uri packageAddress, string packagePath)
        {
            UpdateAvailable = updateAvailable;
            Title = title;
            Description = description;
            PackageAddress = packageAddress;
            PackagePath = packagePath;
        }

        public bool UpdateAvailable { get; }

        /// <summary>
        /// The package of this update is already in the updater's folder.
        /// </summary>
        public bool UpdateDownloaded => UpdateAvailable && File.Exists(PackagePath);

        public string Title { get; }

        public string Description { get; }

        internal Uri PackageAddress { get; }

        internal string PackagePath { get; }
    }

    /// <summary>
    /// The feed or the package could not be fetched, the feed is unreadable, or the package could
    /// not be run.
    /// </summary>
    public class FlareException : Exception
    {
        public FlareException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
