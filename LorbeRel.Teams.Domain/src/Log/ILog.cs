/*
 * Logging contract: Init takes a context string, four severity methods take an optional message
 * and exception, and UiAction records intents or analytics events. Dispose returns a Task.
 */
using LorbeRel.Teams.Domain.Analytics.Requests;
using System;
using System.Threading.Tasks;

namespace LorbeRel.Teams.Domain.Log
{
    public interface ILog
    {
        void Init(string context);
        void Info(string message = null, Exception exception = null);
        void Warn(string message = null, Exception exception = null);
        void Error(string message = null, Exception exception = null);
        void Fatal(string message = null, Exception exception = null);

        /// <summary>
        /// The intent overloads take a UiIntent with or without details. The third overload takes
        /// an AnalyticEventBase from Analytics.Requests.
        /// </summary>
        void UiAction(UiIntent intent, string details);
        // Analytics
        void UiAction(UiIntent intent);
        void UiAction(AnalyticEventBase analyticEvent);

        /// <summary>
        /// ILog does not extend IDisposable, so a using statement does not apply and callers await
        /// this method directly.
        /// </summary>
        Task Dispose();
    }
}
