/*
 * Culture contract. Listing the available cultures is synchronous, while reading, saving and
 * applying a CultureInfo are separate asynchronous calls.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace LorbeRel.Teams.Domain.Localization
{
    public interface ICulture
    {
        List<CultureInfo> GetAvailableCultures();
        Task<CultureInfo> GetCurrentCulture();
        Task SaveCulture(CultureInfo value);
        Task ApplyCulture(CultureInfo value);
    }
}
