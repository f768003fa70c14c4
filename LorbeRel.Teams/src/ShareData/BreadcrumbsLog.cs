/*
 * Decorates an ILog so that each call first goes to the wrapped logger and then leaves a Bugsnag
 * breadcrumb. That breadcrumb carries metadata with the context passed to Init, or "Unknown"
 * before Init. UI actions record their intent, details or analytic category, action and label.
 * Error and Fatal calls that carry an exception also report it to Bugsnag as a notification. The
 * client used is the shared one in the enclosing ShareData class.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LorbeRel.Teams.Domain.Analytics.Requests;
using Bugsnag;
using LorbeRel.Teams.Domain.Log;

namespace LorbeRel.Teams.ShareData
{
    public static partial class ShareData
    {
        public class BreadcrumbsLog : ILog
        {
            private readonly ILog _decorated;

            /// <summary>
            /// Every breadcrumb records this under "context", so breadcrumbs left before Init show
            /// "Unknown".
            /// </summary>
            private string _context = "Unknown";
            
            public BreadcrumbsLog(ILog decorated)
            {
                _decorated = decorated;
            }

            public void Init(string context)
            {
                _context = context;
                _decorated.Init(context);
            }

            /// <summary>
            /// Info and Warn only leave breadcrumbs; they never send a Bugsnag notification.
            /// </summary>
            public void Info(string message = null, Exception exception = null) => 
                BreadcrumbLog(_decorated.Info, message, exception);

            public void Warn(string message = null, Exception exception = null) =>
                BreadcrumbLog(_decorated.Warn, message, exception);

            /// <summary>
            /// Error and Fatal pass true, so an exception given here is also sent to Bugsnag.
            /// </summary>
            public void Error(string message = null, Exception exception = null) =>
                BreadcrumbLog(_decorated.Error, message, exception, true);

            public void Fatal(string message = null, Exception exception = null) =>
                BreadcrumbLog(_decorated.Fatal, message, exception, true);

            public void UiAction(UiIntent intent, string details)
            {
                _decorated.UiAction(intent, details);

                var metaData = CreateDefaultInfo();
                metaData.Add("intent", intent.ToString());
                metaData.Add("details", details);

                // The breadcrumb is named after the intent, and the intent is repeated in the
                // metadata.
                BugSnagClient.Breadcrumbs.Leave(intent.ToString(), BreadcrumbType.Manual, metaData);
            }
            
            public void UiAction(UiIntent intent)
            {
                _decorated.UiAction(intent);

                var metaData = CreateDefaultInfo();
                metaData.Add("intent", intent.ToString());
                
                BugSnagClient.Breadcrumbs.Leave(intent.ToString(), BreadcrumbType.Manual, metaData);
            }
            
            /// <summary>
            /// The category is stored as "type" and the action as "intent". The label is added as
            /// "details" only when it has non-whitespace text.
            /// </summary>
            public void UiAction(AnalyticEventBase analyticEvent)
            {
                _decorated.UiAction(analyticEvent);

                var metaData = CreateDefaultInfo();
                metaData.Add("type", analyticEvent.Category);
                metaData.Add("intent", analyticEvent.Action);

                if (!string.IsNullOrWhiteSpace(analyticEvent.Label))
                {
                    metaData.Add("details", analyticEvent.Label);
                }

                BugSnagClient.Breadcrumbs.Leave(analyticEvent.Action, BreadcrumbType.Manual, metaData);
            }

            /// <summary>
            /// Disposal is only forwarded; nothing Bugsnag-related is released here.
            /// </summary>
            public Task Dispose()
            {
                return _decorated.Dispose();
            }

            private void BreadcrumbLog(
                Action<string, Exception> decoratedAction,
                string message, 
                Exception ex,
                bool notifyAsHandledException = false)
            {
                // The wrapped logger is called before anything is sent to Bugsnag.
                decoratedAction.Invoke(message, ex);
                
                var metaData = CreateDefaultInfo();
                // The message is keyed by the lower-cased name of the method the delegate points
                // to, so the metadata shows which level logged it.
                metaData.Add(decoratedAction.Method.Name.ToLower(), message);
                if (ex != null)
                {
                    metaData.Add("exception", ex.ToString());
                }

                BugSnagClient.Breadcrumbs.Leave(message, BreadcrumbType.Manual, metaData);
                // Both the exception and the flag are needed. For example, Warn with an exception
                // leaves only a breadcrumb, while Error with one also notifies.
                if (ex != null & notifyAsHandledException)
                {
                    BugSnagClient.Notify(ex);
                }
            }

            /// <summary>
            /// Each call builds a fresh dictionary, so entries from one breadcrumb never carry into
            /// the next.
            /// </summary>
            private Dictionary<string, string> CreateDefaultInfo() => new Dictionary<string, string>
            {
                { "context", _context }
            };
        }
    }
}
