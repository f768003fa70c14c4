/*
 * Contract for sending one analytics event as category, action and label strings, with errors
 * handed to a callback, plus a separate Flush call.
 */
using System;
using System.Threading.Tasks;

namespace LorbeRel.Teams.Domain.Analytics
{
    public interface IAnalyticsClient
    {
        Task TriggerEvent(string category, string action, string label, Action<string> logErrorAction);
        Task Flush();
    }
}
