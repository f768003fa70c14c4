namespace LorbeRel.Teams.Domain.Localization
{
    /// <summary>
    /// https://docs.microsoft.com/en-us/windows/win32/api/winnls/ne-winnls-sysgeotype
    /// </summary>
    public enum SysGeoType
    {
        //  Geographical location information types
        GeoNation          = 0x0001,   // geographical nation 
        GeoLatitude        = 0x0002,   // latitude of geographic center of the location (decimal degrees)
        GeoLongitude       = 0x0003,   // longitude of geographic center of the location (decimal degrees)
        GeoIso2            = 0x0004,   // two-letter ISO 3166 abbreviation for the name of the nation
        GeoIso3            = 0x0005,   // three-letter ISO 3166 abbreviation for the name of the nation
        GeoRfc1766         = 0x0006,   // RFC 1766 code for the nation
        GeoLcid            = 0x0007,   // language code identifier (LCID) for the language used at the location
        GeoFriendlyName    = 0x0008,   // user-friendly name of the location in the language of the current user
        GeoOfficialName    = 0x0009,   // official name of the location in the language of the current user
        GeoTimezones       = 0x000A,   // comma-separated list of timezones in use in the location
        GeoOfficialLanguages = 0x000B, // comma-separated list of two-letter ISO 639 abbreviations for languages in use in the location
        GeoIsoUnNumber     = 0x000C,   // UN M.49 numeric code assigned to the geographic region
        GeoParent          = 0x000D,   // identifier for the geographic region that contains the location
        GeoDialingCode     = 0x000E,   // country code for phone numbers at the location
        GeoCurrencyCode    = 0x000F,   // three-letter ISO 4217 code for the currency
        GeoCurrencySymbol  = 0x0010,   // currency symbol for monetary amounts
        GeoName            = 0x0011,   // two-letter ISO 3166 abbreviation for the name of the nation
        GeoId              = 0x0012,   // identifier for the current geographic location
    }
}
