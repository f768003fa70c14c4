/*
 * Handler that retries requests failing with NetworkException or InternalServerException, waiting
 * a random time from a list of windows between attempts.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Exceptions;

namespace DalnoTro.ClientApiSdk.Extensions.Custom
{
    public class DefaultRetryHandler : DelegatingHandler
    {
        private readonly IEnumerable<(int min, int max)> _retrySleepList;
        /// <summary>
        /// Default windows in milliseconds are 1 to 15 s, 16 to 30 s and 31 to 60 s, which allows
        /// up to four attempts in all.
        /// </summary>
        public DefaultRetryHandler() : this(new[]
        {
            (1000, 15*1000),
            (16*1000, 30*1000),
            (31*1000, 60*1000)
        })
        {
            
        }

        public DefaultRetryHandler(IEnumerable<(int min, int max)> retrySleepList)
        {
            _retrySleepList = retrySleepList;
        }
        
        
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            foreach ((int min, int max) currentRetrySleep in _retrySleepList)
            {
                try
                {
                    return await base.SendAsync(request, cancellationToken);
                }
                catch (System.Exception exception) when (exception is NetworkException || exception is InternalServerException)
                {
                    // Random.Next excludes max, so the window (1000, 15000) waits 1000 to 14999
                    // ms; cancellation during the wait ends the retries.
                    await Task.Delay(new System.Random().Next(currentRetrySleep.min, currentRetrySleep.max), cancellationToken);
                }
            }

            // This is the final attempt after the list is spent, and its exception reaches the
            // caller; an empty list means a single attempt.
            return await base.SendAsync(request, cancellationToken);
        }
    }
}
