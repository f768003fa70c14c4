/*
 * Returns a machine region string for a SysGeoType, with an optional error logging callback.
 */
using System;

namespace LorbeRel.Teams.Domain.Localization
{
    public interface IRegionAndLanguageHelper
    {
        string GetMachineCountryOrRegion(SysGeoType geoType, Action<string, Exception> logAction = null);
    }
}
