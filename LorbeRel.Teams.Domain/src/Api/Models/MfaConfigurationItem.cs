/*
 * Describes one MFA method, whether it is enabled, and a masked phone number.
 */
namespace LorbeRel.Teams.Domain.Api.Models
{
    public class MfaConfigurationItem
    {
        public bool Enabled { get; set; }

        public MfaType Method { get; set; }

        public string MaskedPhoneNumber { get; set; }
    }
}
