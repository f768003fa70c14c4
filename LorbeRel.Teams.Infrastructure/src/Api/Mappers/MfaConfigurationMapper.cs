using System.Collections.Generic;
using System.Linq;
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Infrastructure.Api.Mappers
{
    public static class MfaConfigurationMapper
    {
        /// <summary>
        /// Drops the methods the client cannot name, so only Totp, Sms and Recovery reach the
        /// screens that switch on them.
        /// </summary>
        public static List<MfaConfigurationItem> Map(List<MfaConfigurationItem> items)
        {
            return items.Where(i => i.Method != MfaType.Unknown).ToList();
        }
    }
}
