/*
 * Two event kinds share one payload. The offline event carries the IP insight loaded from the
 * repository, and the online event carries one just fetched from the API.
 */
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Domain.IpInsights
{
    public abstract class IpInsightsChangedEvent
    {
        protected IpInsightsChangedEvent(IpInsight ipInsight)
        {
            NewValue = ipInsight;
        }

        public IpInsight NewValue { get; }
    }
    
    public class IpInsightsChangedOnlineEvent : IpInsightsChangedEvent
    {
        public IpInsightsChangedOnlineEvent(IpInsight ipInsight) : base(ipInsight){}
    }

    public class IpInsightsChangedOfflineEvent : IpInsightsChangedEvent
    {
        public IpInsightsChangedOfflineEvent(IpInsight ipInsight) : base(ipInsight){}
    }
}
