/*
 * Wraps another ILog and passes every call through to it unchanged. The AnalyticEventBase overload
 * also sends the event to the analytics client before logging it. Dispose waits for the wrapped
 * logger's disposal and the analytics flush together. Callers can stack this over any ILog without
 * changing what gets written there.
 */
using System;
using System.Threading.Tasks;
using LorbeRel.Teams.Domain.Analytics;
using LorbeRel.Teams.Domain.Analytics.Requests;
using LorbeRel.Teams.Domain.Log;

// ReSharper disable once CheckNamespace
namespace LorbeRel.Teams.Infrastructure.Log
{
    public class AnalyticsLogger : ILog
    {
        private readonly ILog _decorated;
        private readonly IAnalyticsClient _analytics;

        public AnalyticsLogger(ILog decorated, IAnalyticsClient analytics)
        {
            _decorated = decorated;
            _analytics = analytics;
        }

        public void Init(string context)
        {
            _decorated.Init(context);
        }

        public void Info(string message = null, Exception exception = null)
        {
            _decorated.Info(message, exception);
        }

        public void Warn(string message = null, Exception exception = null)
        {
            _decorated.Warn(message, exception);
        }

        public void Error(string message = null, Exception exception = null)
        {
            _decorated.Error(message, exception);
        }

        public void Fatal(string message = null, Exception exception = null)
        {
            _decorated.Fatal(message, exception);
        }

        public void UiAction(UiIntent intent, string details)
        {
            _decorated.UiAction(intent, details);
        }

        public void UiAction(UiIntent intent)
        {
            _decorated.UiAction(intent);
        }

        /// <summary>
        /// The analytics client gets category, action and label first. Messages the client reports
        /// through the callback go to the wrapped logger's Warn, so they land in the same log as
        /// the event itself.
        /// </summary>
        public void UiAction(AnalyticEventBase analyticEvent)
        {
            _analytics.TriggerEvent(analyticEvent.Category, analyticEvent.Action, analyticEvent.Label, s => _decorated.Warn(s));
            _decorated.UiAction(analyticEvent);
        }

        public Task Dispose()
        {
            // Both tasks run concurrently. The returned task completes only when the wrapped
            // logger has disposed and pending analytics have flushed, and it faults if either one
            // faults.
            return Task.WhenAll(_decorated.Dispose(), _analytics.Flush());
        }
    }
}
