using System;
using Newtonsoft.Json;

namespace DalnoTro.ClientApiSdk.Models
{
    /// <summary>
    ///     Class that represents a response from the token endpoint on Client API.
    ///     It can be inherited and extended with its own custom fields if needed.
    /// </summary>
    public class Tokens
    {
        /// <summary>
        /// Null when the server omits the user id.
        /// </summary>
        public int? UserId { get; set; }

        /// <summary>
        ///     Token for API authentication. Exists for <see cref="ExpiresAt" /> time interval since the
        ///     moment of creation.
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        ///     Token that could be used to refresh <see cref="Token" />. Exists for <see cref="RefreshExpiresAt" />
        ///     time interval since the moment of creation.
        /// </summary>
        [JsonProperty("renew_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// Nullable, so code deciding on refresh must handle an unknown expiry.
        /// </summary>
        public DateTime? ExpiresAt { get; set; }

        /// <summary>
        ///     The moment in time when <see cref="RefreshToken" /> will expire.
        /// </summary>
        [JsonProperty("renew_expires_at")]
        public DateTime? RefreshExpiresAt { get; set; }

        /// <summary>
        ///     The moment in time when current <see cref="Token" /> were created on the server side.
        /// </summary>
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        ///     The moment in time when current <see cref="Token" /> were last refreshed on the server side.
        /// </summary>
        public DateTime? UpdatedAt { get; set; }
    }
}
