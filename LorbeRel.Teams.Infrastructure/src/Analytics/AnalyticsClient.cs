/*
 * Sends analytics events as form-encoded POSTs to "/v1/events" on the configured URL, logging
 * failures through a caller-supplied callback instead of throwing. TriggerEvent only enqueues the
 * send on an ActionsQueue, and Flush waits on that queue's Flush. The nested proxy lets the event
 * bus reach three private handlers that update the client id, OS name and country code. The fields
 * are built when the queued action runs, not when TriggerEvent is called, so an event queued
 * before a handler runs still picks up the newer value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Analytics;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.IpInsights;
using LorbeRel.Teams.Domain.Os;
using LorbeRel.Teams.Domain.User.Events;

namespace LorbeRel.Teams.Infrastructure.Analytics
{
    public class AnalyticsClient : IAnalyticsClient
    {
        /// <summary>
        /// Implements the listener interfaces on behalf of AnalyticsClient, which keeps its Handle
        /// methods private; a nested class may call them.
        /// </summary>
        public class AnalyticsClientEventsProxy : IListen<IpInsightsChangedEvent>,
                                                  IListen<OsInfoInitializedEvent>,
                                                  IListen<UniqueDeviceIdInitializedEvent>
        {
            private readonly AnalyticsClient _analyticsClient;

            public AnalyticsClientEventsProxy(AnalyticsClient analyticsClient)
            {
                _analyticsClient = analyticsClient;
            }

            public Task Handle(UniqueDeviceIdInitializedEvent e)
            {
                return _analyticsClient.Handle(e);
            }

            public Task Handle(OsInfoInitializedEvent e)
            {
                return _analyticsClient.Handle(e);
            }

            public Task Handle(IpInsightsChangedEvent e)
            {
                return _analyticsClient.Handle(e);
            }
        }

        private readonly HttpClient _httpClient;

        private readonly ActionsQueue _actionsQueue;

        private readonly double _screenWidth;

        private readonly double _screenHeight;

        private readonly string _appTitle;

        private readonly Random _random = new Random();

        private string _clientId;

        private string _osVersion;

        /// <summary>
        /// Null until the first IpInsightsChangedEvent, so "geoid" is left out of earlier requests
        /// by the empty-value filter in SendRequest.
        /// </summary>
        private string _countryCode;

        public AnalyticsClient(string url, double screenWidth, double screenHeight, Version version, string appTitle)
        {
            _clientId = Guid.Empty.ToString();
            _osVersion = Environment.OSVersion.VersionString;
            _actionsQueue = new ActionsQueue(ex => true);
            _screenWidth = screenWidth;
            _screenHeight = screenHeight;
            _httpClient = HttpClientFactory.Create(new Uri(url));
            // A null version gives the agent "LorbeRelTeams/0.0.0"; version 2.5.10 gives
            // "LorbeRelTeams/2.5.10".
            _httpClient.DefaultRequestHeaders.UserAgent.ParseAdd(
                $"LorbeRelTeams/{version?.Major ?? 0}.{version?.Minor ?? 0}.{version?.Build ?? 0}");
            _appTitle = appTitle;
        }

        /// <summary>
        /// Errors from the send are passed to logErrorAction, not thrown.
        /// </summary>
        public async Task TriggerEvent(string category, string action, string label, Action<string> logErrorAction)
        {
            await _actionsQueue.Enqueue(async () =>
            {
                // One Random for all events, so each request gets its own "z" value; Randoms made
                // close together could share a seed.
                await SendRequest(new Dictionary<string, string>
                {
                    {"platform", "windows"},
                    {"t", "event"},
                    {"dh", _appTitle ?? ""},
                    {"cid", _clientId ?? ""},
                    {"ua", _osVersion ?? ""},
                    {"sr", $"{_screenWidth}x{_screenHeight}"},
                    {"geoid", _countryCode ?? ""},
                    {"z", _random.Next().ToString()},
                    {"ec", category},
                    {"ea", action},
                    {"el", label}
                }, logErrorAction);
            });
        }

        public async Task Flush()
        {
            await _actionsQueue.Flush();
        }

        /// <summary>
        /// The filter drops every null or empty value, so a null label removes "el" and a null
        /// _appTitle removes "dh" from the request.
        /// </summary>
        private async Task SendRequest(Dictionary<string, string> fields, Action<string> logErrorAction)
        {
            fields = fields
                .Where(kvp => !string.IsNullOrEmpty(kvp.Value))
                .ToDictionary(k => k.Key, v => v.Value);
            // As we are doingFire and Forget it is not guaranteed that the task is going to be finished.
            // The timeout might be shorter than sending all the data in some cases like first app start. 
            using (var cancellationSource = new CancellationTokenSource(TimeSpan.FromSeconds(15)))
            {
                try
                {
                    // If the 15-second token fires, PostAsync throws, and the catch below logs it
                    // like any other failure.
                    using (var response = await _httpClient.PostAsync("/v1/events", new FormUrlEncodedContent(fields), cancellationSource.Token))
                    {
                        // An error status is a failure too, reported below.
                        response.EnsureSuccessStatusCode();
                    }
                }
                catch (Exception ex)
                {
                    // For ec "app", ea "start" and el "x", the message is "app+start x: <message>
                    // ---> <inner message>". A key the filter dropped yields a default pair with a
                    // null Value, which prints as empty. Every "lytic" is removed from both
                    // messages. With no inner exception, nothing follows the arrow.
                    logErrorAction(
                        $"{fields.FirstOrDefault(kvp => kvp.Key == "ec").Value}+{fields.FirstOrDefault(kvp => kvp.Key == "ea").Value} {fields.FirstOrDefault(kvp => kvp.Key == "el").Value}: {ex.Message.Replace("lytic", "")} ---> {ex.InnerException?.Message.Replace("lytic", "")}");
                }
            }
        }
        
        /// <summary>
        /// Each handler stores one value that later queued sends read.
        /// </summary>
        private Task Handle(UniqueDeviceIdInitializedEvent e)
        {
            return SyncTask.Run(() => _clientId = e.UniqueDeviceId);
        }

        private Task Handle(OsInfoInitializedEvent e)
        {
            return SyncTask.Run(() => _osVersion = e.FriendlyName);
        }

        private Task Handle(IpInsightsChangedEvent e)
        {
            // Only the country code of the new insights is kept.
            return SyncTask.Run(() => _countryCode = e.NewValue.CountryCode);
        }
    }
}
