/*
 * Ten screen kinds, seven prefixed Setup and three prefixed Login; none has an explicit value, so
 * declaration order sets each number.
 */
namespace LorbeRel.Teams.Mfa
{
    public enum MfaScreenType
    {
        SetupChooseMethod,
        SetupAppIntro,
        SetupAppScanCode,
        SetupAppVerify,
        SetupRecoveryCodes,
        SetupSmsPhoneNumber,
        SetupSmsVerify,
        LoginApp,
        LoginSms,
        LoginRecoveryCode
    }
}
