/*
 * Gets a piece of country or region information for the current Windows user through kernel32. It
 * takes the user's nation geo ID and default LCID and asks GetGeoInfo for the requested geo type.
 * Any exception is passed to the optional log callback, and an empty string is returned.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using LorbeRel.Teams.Domain.Localization;

namespace LorbeRel.Teams.Localization
{
    public class RegionAndLanguageHelper : IRegionAndLanguageHelper
    {
        public string GetMachineCountryOrRegion(SysGeoType geoType, Action<string, Exception> logAction = null)
        {
            try
            {
                var geoID = NativeMethods.GetUserGeoID(NativeMethods.GeoClass.Nation);
                var culture = NativeMethods.GetUserDefaultLCID();
                var sb = new StringBuilder(100);
                // The return value is ignored; if the call writes nothing, the buffer stays empty
                // and an empty string results. The 100-character capacity caps the result length.
                NativeMethods.GetGeoInfo(geoID, (int)geoType, sb, sb.Capacity, culture);
                return sb.ToString().Trim();
            }
            catch (Exception ex)
            {
                logAction?.Invoke("Could not get GetMachineCountryOrRegion", ex);
            }

            return string.Empty;
        }

        static class NativeMethods
        {
            internal enum GeoClass
            {
                Nation = 16,
                Region = 14
            }

            [DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
            internal static extern int GetUserGeoID(GeoClass geoClass);

            /// <summary>
            /// The LCID returned here is passed as GetGeoInfo's language identifier.
            /// </summary>
            [DllImport("kernel32.dll")]
            internal static extern int GetUserDefaultLCID();

            [DllImport("kernel32.dll")]
            internal static extern int GetGeoInfo(int geoId, int geoType, StringBuilder lpGeoData, int cchData, int langid);
        }
    }
}
