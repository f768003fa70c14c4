using DalnoTro.ClientApiSdk.Extensions.Serialization;

namespace DalnoTro.ClientApiSdk.ApiFormats
{
    /// <summary>
    /// Common encoding settings.
    /// </summary>
    /// <remarks>
    ///  Basically the same as the Core API version.
    /// <para/>
    ///  This is intentional, as the SDKs are NOT core API. SDKs have different contracts to allow improvements and further optimizations that may not apply to the API.
    ///  <para/>
    ///  Contracts are expected to vary, as well as how data is stored. They can be based on the core schema, but customized for that particular SDK.
    /// </remarks>
    public static class ClientApiFormats
    {
        /// <summary>
        /// Preferred http Date/Time format.
        /// </summary>
        public const string DateTime = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Preferred JSON serialization settings.
        /// </summary>
        public static Newtonsoft.Json.JsonSerializerSettings JsonSettings
        {
            // A new settings object is built on every read, so callers may change the returned
            // instance without affecting others; cache it when calling in a hot path.
            get
            {
                // Snake case applies to both property names and enum values, so a property named
                // LastLogin maps to "last_login". Parsed dates are converted to UTC.
                return new Newtonsoft.Json.JsonSerializerSettings()
                {
                    ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver()
                    {
                        NamingStrategy = new Newtonsoft.Json.Serialization.SnakeCaseNamingStrategy()
                    },
                    Converters = { new ClientApiStringEnumConverter(typeof(Newtonsoft.Json.Serialization.SnakeCaseNamingStrategy)) },
                    DateTimeZoneHandling = Newtonsoft.Json.DateTimeZoneHandling.Utc
                };
            }
        }
    }
}
