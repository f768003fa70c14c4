/*
 * Adapts a FlareNet updater to the application's IUpdater interface and uses the app mode as the
 * channel name. GetUpdate checks for an update and downloads it if needed, then maps it to the
 * domain UpdateInfo. Update applies the update and passes the shutdown action through. Library
 * failures are rethrown as domain exceptions, logged as a warning when checking and as an error
 * when updating.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using DalnoTro.Utils;
using FlareNet.Core;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Updates;
using UpdateInfo = LorbeRel.Teams.Domain.Updates.UpdateInfo;

namespace LorbeRel.Teams.Infrastructure.Updates
{
    public class FlareNetUpdater : IUpdater
    {
        private readonly ILog _log;
        private readonly FlareUpdater _flareUpdater;
        private readonly string _channelName;

        public FlareNetUpdater(string url, HttpClient httpClient, ILog log, string appMode)
            : this(new FlareUpdater(url, httpClient), log, appMode)
        {
        }

        /// <summary>
        /// Lets a derived type supply a FlareUpdater instance directly instead of building one from
        /// a URL and an HttpClient.
        /// </summary>
        protected FlareNetUpdater(FlareUpdater updater, ILog log, string appMode)
        {
            _flareUpdater = updater;
            _log = log;
            _channelName = appMode;
        }

        public async Task<Option<UpdateInfo>> GetUpdate()
        {
            try
            {
                var newestUpdate = await _flareUpdater.CheckForUpdate(_channelName);
                if (newestUpdate.UpdateAvailable == false)
                {
                    return Option<UpdateInfo>.None;
                }

                // An update that is already downloaded is mapped as it is, so it is not fetched a
                // second time.
                if (newestUpdate.UpdateDownloaded)
                {
                    return Map(newestUpdate);
                }

                return Map(await _flareUpdater.DownloadUpdateAsync(_channelName));
            }
            catch (FlareException e)
            {
                throw new Domain.Exceptions.NetworkException(e, _log.Warn);
            }
        }

        public async Task Update(Action shutdownAction)
        {
            try
            {
                _log.Info("Calling UpdateAsync");
                var updated = await _flareUpdater.UpdateAsync(_channelName, shutdownAction);
                _log.Info($"UpdateAsync returned {updated}");
            }
            catch (FlareException e)
            {
                throw new Domain.Exceptions.UpdateFailedException(e, _log.Error);
            }
        }

        private static UpdateInfo Map(FlareNet.Core.UpdateInfo newestUpdate)
        {
            // AppVersionWhenGotUpdate records the running entry assembly's version at mapping
            // time, not the version of the update.
            return new UpdateInfo
            {
                Title = newestUpdate.Title,
                Description = newestUpdate.Description,
                AppVersionWhenGotUpdate = EntryAssemblyInfo.Version.ToString()
            };
        }
    }
}
