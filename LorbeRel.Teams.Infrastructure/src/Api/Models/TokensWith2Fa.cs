using DalnoTro.ClientApiSdk.Models;
using Newtonsoft.Json;

namespace LorbeRel.Teams.Infrastructure.Api.Models
{
    /// <summary>
    /// The token response of the business API: the SDK tokens plus the multi-factor token, which
    /// is set instead of Token when a second factor is still needed.
    /// </summary>
    public class TokensWith2Fa : Tokens
    {
        [JsonProperty("2fa_token")]
        public string MfaToken { get; set; }
    }
}
