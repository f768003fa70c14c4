using System;

namespace DalnoTro.ClientApiSdk
{
    /// <param name="identity">
    ///     Unique identifier for the current application – used by back-end systems for managing revocation,
    ///     blocking or other critical issues in a targeted way.
    /// </param>
    /// <param name="baseAuthUrl">
    ///     The URI of the server for authentication and authorization requests.
    /// </param>
    /// <param name="baseApiUrl">
    ///     The URI of the server for those requests, that require both authentication and authorization.
    /// </param>
    /// <param name="refreshTokenDuration">
    ///     <see cref="Models.Tokens.RefreshToken" /> duration, that shall be requested from the server. <br />
    ///     Can't be less than 5 minutes, can't be more than 30 days.
    /// </param>
    /// <param name="individualRequestTimeoutInSeconds">
    ///     The amount of seconds that have to pass without the intermediate
    ///     response between one header or content fragment and the next, before the request times out.
    /// </param>
    public class Configuration
    {
        /// <summary>
        /// A null refreshTokenDuration skips both range checks, because lifted comparisons with
        /// null are false, and is stored as null.
        /// </summary>
        public Configuration(string identity, string baseAuthUrl = "https://api.clientservice.example",
            string baseApiUrl = "https://api.clientservice.example",
            TimeSpan? refreshTokenDuration = default,
            int individualRequestTimeoutInSeconds = 100)
        {
            // Thirty days is accepted, since only values strictly greater fail; five minutes is
            // likewise accepted.
            if (refreshTokenDuration > TimeSpan.FromDays(30) /* One month */)
                throw new ArgumentException("RefreshTokenDuration can't be more than 30 days");
            if (refreshTokenDuration < TimeSpan.FromMinutes(5))
                throw new ArgumentException("RefreshTokenDuration can't be less than 5 minutes");

            // Identity and the URLs are not validated here; a malformed URL fails later when a
            // manager calls new Uri on it.
            Identity = identity;
            BaseAuthUrl = baseAuthUrl;
            BaseApiUrl = baseApiUrl;
            RefreshTokenDuration = refreshTokenDuration;
            IndividualRequestTimeoutInSeconds = individualRequestTimeoutInSeconds;
        }

        public string Identity { get; }

        public string BaseAuthUrl { get; }

        public string BaseApiUrl { get; }

        public TimeSpan? RefreshTokenDuration { get; }

        public int IndividualRequestTimeoutInSeconds { get; }
    }
}
