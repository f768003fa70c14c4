/*
 * Maps numeric error codes from RemoteErrorException to localized messages in Texts. Codes not in
 * the table, and a missing code, fall back to the unknown-error text. Callers can take the message
 * either as an expression that reads the Texts property, or as the string that expression produces
 * when it is invoked. Because each entry is an expression, the Texts property is read only when an
 * expression is compiled and invoked, not when the table is built.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using LorbeRel.Teams.Domain.Exceptions.RemoteError;
using LorbeRel.Teams.Resources;

namespace LorbeRel.Teams.Localization
{
    public static class RemoteErrorExceptionExtensions
    {
        /// <summary>
        /// The keys are API error codes and each value reads one Texts property. A code missing
        /// here, such as 1003, is reported as the unknown error.
        /// </summary>
        static readonly Dictionary<int, Expression<Func<string>>> apiExternalErrors = new()
        {
            [1001] = () => Texts.API_1001_ORGANIZATION_NOT_FOUND,
            [1002] = () => Texts.API_1002_INVALID_EMAIL_OR_PASSWORD,
            [1004] = () => Texts.API_1004_INVALID_GOOGLE_TOKEN,
            [1007] = () => Texts.API_1007_INVALID_TWO_FACTOR_CODE,
            [1008] = () => Texts.API_1008_INVALID_TWO_FACTOR_TOKEN,
            [1010] = () => Texts.API_1010_AUTH_METHOD_DISABLED,
            [1011] = () => Texts.API_1011_INVALID_AZURE_ACTIVE_DIRECTORY_TOKEN,
            [1015] = () => Texts.API_1015_UNABLE_TO_VERIFY_EMAIL_FROM_ACCESS_TOKEN,
            [1016] = () => Texts.API_1016_MISSING_2FA_CODE,
            [1018] = () => Texts.API_1018_MEMBER_WITH_EMAIL_NOT_FOUND,
            [1019] = () => Texts.API_1019_UNABLE_TO_LOGIN_INACTIVE_MEMBERS,
            [1020] = () => Texts.API_1020_MEMBER_IS_SUSPENDED,
            [1029] = () => Texts.API_1029_INVALID_CREDENTIALS,
            [1030] = () => Texts.API_1030_PROVIDER_AUTHENTICATION_FAILED,
            [1031] = () => Texts.API_1031_INVALID_ONE_LOGIN_TOKEN,
            [1032] = () => Texts.API_1032_INVALID_PROVIDER_CONFIGURATION,
            [1033] = () => Texts.API_1033_VERIFICATION_INFO_NOT_FOUND,
            [1035] = () => Texts.API_1035_TWO_FACTOR_PHONE_NUMBER_NOT_FOUND,
            [1036] = () => Texts.API_1036_SMS_AUTH_NOT_ACTIVE,
            [1037] = () => Texts.API_1037_SMS_AUTH_ALREADY_SENT,
            [1039] = () => Texts.API_1039_INVALID_RECOVERY_CODE,
            [1040] = () => Texts.API_1040_TWO_FACTOR_AUTH_REQUIRED,
            [1041] = () => Texts.API_1041_INVALID_AUTH_ERROR,
            [1042] = () => Texts.API_1042_TWO_FACTOR_AUTH_NOT_CONFIGURED,
            [1044] = () => Texts.API_1044_INVALID_PHONE_NO,
            [1145] = () => Texts.API_1145_PHONE_VALIDATION_EXCEPTION,
            [301002] = () => Texts.API_301002_ORGANIZATION_NOT_FOUND,
            [301003] = () => Texts.API_301003_MEMBER_NOT_FOUND,
            [301004] = () => Texts.API_301004_SERVER_BUNDLE_NOT_FOUND,
            [301005] = () => Texts.API_301005_LOCATION_COULD_NOT_BE_DETERMINED,
            [301006] = () => Texts.API_301006_UNABLE_TO_GET_RECOMMENDATIONS,
            [301008] = () => Texts.API_301008_INVALID_IP_ADDRESS,
            [301011] = () => Texts.API_301011_TWO_FACTOR_AUTH_ALREADY_ACTIVE,
            [301012] = () => Texts.API_301012_TWO_FACTOR_AUTH_INVALID_CODE,
            [301013] = () => Texts.API_301013_TWO_FACTOR_AUTH_SMS_ALREADY_ACTIVE,
            [301014] = () => Texts.API_301014_TWO_FACTOR_AUTH_SMS_CODE_EXPIRED,
            [301015] = () => Texts.API_301015_TWO_FACTOR_AUTH_SMS_NOT_ACTIVE,
            [301016] = () => Texts.API_301016_INVALID_PHONE_NO,
            [301017] = () => Texts.API_301017_TWO_FACTOR_AUTH_TOTP_NOT_ACTIVE,
            [301018] = () => Texts.API_301018_PHONE_NO_NOT_PROVIDED,
            [301019] = () => Texts.API_301019_TWO_FACTOR_AUTH_SMS_CODE_ALREADY_SENT,
            [301022] = () => Texts.API_301022_INVALID_TWO_FACTOR_SETUP_TOKEN,
            [301023] = () => Texts.API_301023_TWO_FACTOR_AUTH_SMS_INVALID_CODE
        };

        /// <summary>
        /// A null ErrorCode becomes -1, which is not a key, so it also gets the unknown-error
        /// expression. For example, code 1002 returns the expression for the invalid email or
        /// password text.
        /// </summary>
        public static Expression<Func<string>> GetTranslatedMessageExpression(this RemoteErrorException ex)
        {
            if (!apiExternalErrors.TryGetValue(ex.ErrorCode ?? -1, out var expression))
            {
                return () => Texts.API_UNKNOWN_ERROR;
            }

            return expression;
        }

        public static string GetTranslatedMessage(this RemoteErrorException ex)
        {
            // The expression is compiled again on every call and invoked at once, so the text
            // comes from the Texts property at that moment.
            return ex.GetTranslatedMessageExpression().Compile().Invoke();
        }
    }
}
