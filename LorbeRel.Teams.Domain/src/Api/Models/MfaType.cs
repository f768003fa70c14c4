/*
 * Unknown is -1; Totp, Sms and Recovery are fixed at 0, 1 and 2.
 */
namespace LorbeRel.Teams.Domain.Api.Models
{
    public enum MfaType
    {
        Unknown = -1,
        Totp = 0,
        Sms = 1,
        Recovery = 2
    }
}
